// Stand-in for UnityEngine.Camera: projection data and the screen/world conversions (the camera looks
// down +Z of its transform; screen pixels from the bottom-left). Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;
		float m_Aspect;

		/// <summary>Width over height of the view, unless set.</summary>
		public float aspect
		{
			get
			{
				if (m_Aspect > 0f) return m_Aspect;
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set { m_Aspect = value; }
		}

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
		}


		/// <summary>Half the view's width and height at distance z in front of the camera.</summary>
		void HalfExtents(float z, out float halfWidth, out float halfHeight)
		{
			halfHeight = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
			halfWidth = halfHeight * aspect;
		}

		/// <summary>x, y in pixels; z the distance in world units in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfWidth, halfHeight;
			HalfExtents(local.z, out halfWidth, out halfHeight);
			Rect r = pixelRect;
			float nx = halfWidth != 0f ? local.x / halfWidth : 0f;
			float ny = halfHeight != 0f ? local.y / halfHeight : 0f;
			return new Vector3(r.x + (nx + 1f) * 0.5f * r.width, r.y + (ny + 1f) * 0.5f * r.height, local.z);
		}

		/// <summary>The world point under pixel (x, y) at distance z in front of the camera.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect r = pixelRect;
			float nx = (position.x - r.x) / r.width * 2f - 1f;
			float ny = (position.y - r.y) / r.height * 2f - 1f;
			float halfWidth, halfHeight;
			HalfExtents(position.z, out halfWidth, out halfHeight);
			return transform.position + transform.rotation * new Vector3(nx * halfWidth, ny * halfHeight, position.z);
		}

		/// <summary>From the near plane through the pixel.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 direction = orthographic ? transform.forward : origin - transform.position;
			return new Ray(origin, direction);
		}

		static bool Shows(Camera c)
		{
			return c.enabled && c.gameObject.activeInHierarchy;
		}

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera c in AllLive<Camera>())
				{
					if (Shows(c) && c.CompareTag("MainCamera")) return c;
				}
				return null;
			}
		}

		/// <summary>The enabled cameras, by depth.</summary>
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> found = new List<Camera>();
				foreach (Camera c in AllLive<Camera>())
				{
					if (Shows(c)) found.Add(c);
				}
				return found.OrderBy(c => c.depth).ToArray();
			}
		}
	}
}
