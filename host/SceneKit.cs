using RensaVel.CoreUnitySystems.FSM;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// Pieces of a scene built the way the inspector would hold them: objects, UI rects with their
	/// mesh and blank material, texts, buttons, toggles and signals. Art is blank.
	/// </summary>
	public static class SceneKit
	{
		/// <summary>Unity's built-in UI layer; the UI camera draws it, the main camera does not.</summary>
		public const int UI_LAYER = 5;

		/// <summary>The font every text of the scene uses (made by Font()).</summary>
		public static UIFont SharedFont;

		public static GameObject Child(Transform parent, string name, Vector3 localPosition)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
			{
				go.layer = parent.gameObject.layer;
				go.transform.parent = parent;
			}
			go.transform.localPosition = localPosition;
			return go;
		}

		public static GameObject Child(Transform parent, string name)
		{
			return Child(parent, name, Vector3.zero);
		}

		public static Material BlankMaterial(string name)
		{
			Material m = new Material(Shader.Find("Unlit/Transparent"));
			m.name = name;
			return m;
		}

		/// <summary>A mesh drawn with a blank material of that name.</summary>
		public static MeshRenderer Blank(GameObject go, string name)
		{
			go.AddComponent<MeshFilter>();
			MeshRenderer renderer = go.AddComponent<MeshRenderer>();
			renderer.sharedMaterial = BlankMaterial(name);
			return renderer;
		}

		/// <summary>The scene's UIFont over one blank dynamic font.</summary>
		public static UIFont Font(Transform parent)
		{
			GameObject go = Child(parent, "Font");
			UIFont font = go.AddComponent<UIFont>();
			font.FontMaterialRef = BlankMaterial("FontMaterial");
			UIFont.LanguageFont entry = new UIFont.LanguageFont();
			entry.font = new Font("Blank");
			entry.lang = "en";
			font.UnityFontList.Add(entry);
			SharedFont = font;
			return font;
		}

		/// <summary>A UIRect (or a rect drawn by UIQuadBuilder, with its mesh and material) of that size,
		/// its pivot in its centre.</summary>
		public static T Rect<T>(Transform parent, string name, float width, float height, Vector3 localPosition) where T : UIRect
		{
			GameObject go = Child(parent, name, localPosition);
			if (typeof(UIQuadBuilder).IsAssignableFrom(typeof(T)))
				Blank(go, name);
			T rect = go.AddComponent<T>();
			rect.PivotAnchor = TextAnchor.MiddleCenter;
			rect.setSize(new Vector2(width, height), false);
			return rect;
		}

		/// <summary>A rect laid out from its upper-left corner (as the pad, the scrolled lists and the
		/// spinners measure from there).</summary>
		public static T UpperLeftRect<T>(Transform parent, string name, float width, float height, Vector3 localPosition) where T : UIRect
		{
			T rect = Rect<T>(parent, name, width, height, localPosition);
			rect.PivotAnchor = TextAnchor.UpperLeft;
			return rect;
		}

		public static UITextRect Text(Transform parent, string name, string text, float width, float height, Vector3 localPosition)
		{
			UITextRect rect = Rect<UITextRect>(parent, name, width, height, localPosition);
			rect.FontRef = SharedFont;
			rect.Text = text;
			rect.Alignment = TextAlignment.Center;
			rect.Anchor = TextAnchor.MiddleCenter;
			return rect;
		}

		public static UIImageRect Image(Transform parent, string name, float width, float height, Vector3 localPosition)
		{
			return Rect<UIImageRect>(parent, name, width, height, localPosition);
		}

		/// <summary>A button as the screens hold them: UIRect, UIButton with its Target, GameButton with
		/// its function, a blank image and (when label is given) a text child.</summary>
		public static UIButton Button(Transform parent, string name, GameButton.ButtonFunction function, GameObject target, float width, float height, Vector3 localPosition, string label = null)
		{
			return Widget<UIButton>(parent, name, function, target, width, height, localPosition, label);
		}

		/// <summary>A toggle, held as a button is.</summary>
		public static UIToggle Toggle(Transform parent, string name, GameButton.ButtonFunction function, GameObject target, float width, float height, Vector3 localPosition, string label = null)
		{
			return Widget<UIToggle>(parent, name, function, target, width, height, localPosition, label);
		}

		static T Widget<T>(Transform parent, string name, GameButton.ButtonFunction function, GameObject target, float width, float height, Vector3 localPosition, string label) where T : UIWidgetBase
		{
			T widget = Rect<UIRect>(parent, name, width, height, localPosition).gameObject.AddComponent<T>();
			widget.Target = target;
			widget.gameObject.AddComponent<GameButton>().ButtonType = function;
			Image(widget.transform, name + "Image", width, height, Vector3.zero);
			if (label != null)
				Text(widget.transform, name + "Label", label, width, height, Vector3.zero);
			return widget;
		}

		/// <summary>A Signal on the screen's object leading to endState (null: the code sets it at run time).</summary>
		public static Signal Signal(GameObject screen, State endState)
		{
			Signal signal = screen.AddComponent<Signal>();
			signal.EndState = endState;
			return signal;
		}
	}
}
