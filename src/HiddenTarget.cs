/*
 * Acts as an invisible tap area: once Start registers it with the scene's InputManager, a finger
 * going down on it sends TappedTarget with this object's name to Target. It claims that touch by
 * returning true, refuses fingers that slide in, and counts as enabled only while both the
 * component and its object are active.
 */
using UnityEngine;

public class HiddenTarget : UIWidgetBase, IInputHandler
{
	public Transform VisualRef;
	
	#region IInputHandler implementation
	bool IInputHandler.acceptFingerDown (int id, Vector3 localPos)
	{
		if (Target != null)
		{
			Target.SendMessage("TappedTarget", gameObject.name, SendMessageOptions.DontRequireReceiver);
		}
		return true;
	}

	bool IInputHandler.acceptFingerEntered (int id, Vector3 localPos)
	{
		return false;
	}

	void IInputHandler.fingerStayed (int id, Vector3 localPos)
	{
	}

	bool IInputHandler.releaseFingerLeft (int id)
	{
		return true;
	}

	void IInputHandler.fingerUp (int id, bool wasCancel)
	{
		
	}
	
	void IInputHandler.fingerStolen (int id)
	{
	}

	GameObject IInputHandler.getGameObject ()
	{
		return gameObject;
	}
	

	int IInputHandler.getPriority ()
	{
		return Priority;
	}

	bool IInputHandler.getEnabled ()
	{
		return enabled && gameObject.activeInHierarchy;
	}
	#endregion
	
	void Start()
	{
		InputManager mgr = FindObjectOfType(typeof(InputManager)) as InputManager;
		if(mgr)
		{
			// With no InputManager in the scene the handler is never registered, so taps do
			// nothing.
			mgr.registerHandler(this);
		}	
	}
}
