using UnityEngine;

/// <summary>
/// InputManager: reading a touch by its finger id, and finding the handler under a screen point.
/// </summary>
public partial class InputManager
{
	/// <summary>
	/// The phase and screen position of the touch with this finger id this frame; fingerID -1 is the
	/// mouse, while its button is held or on the frame it was released. False when there is no such
	/// touch.
	/// </summary>
	public bool getTouchInfo( int fingerID, out TouchPhase phase, out Vector3 screenPos )
	{
		phase = TouchPhase.Ended;
		screenPos = Vector3.zero;

		if( fingerID < 0 ) {
			if( MouseDown || MouseReleased ) {
				phase = MousePhase;
				screenPos = Input.mousePosition;
				return true;
			}
			return false;
		}

		Touch[] touches = Input.touches;
		for( int i = 0; i < touches.Length; i++ ) {
			if( touches[i].fingerId == fingerID ) {
				phase = touches[i].phase;
				screenPos = new Vector3( touches[i].position.x, touches[i].position.y, 0.0f );
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The first enabled handler, in priority order, with a priority from minPriority up to but not
	/// including maxPriority, that a ray through screenPos from one of the cameras hits. The upper
	/// bound is left out so an owner searching up to its own priority never finds itself.
	/// </summary>
	protected IInputHandler findPotentialOwner( Vector3 screenPos, out Ray ray, out int cameraIndex, out Vector3 localHit, int minPriority, int maxPriority )
	{
		ray = default(Ray);
		cameraIndex = -1;
		localHit = Vector3.zero;

		if( cameras == null ) {
			return null;
		}

		foreach( IInputHandler handler in HandlerList ) {
			if( !handler.getEnabled() ) {
				continue;
			}
			int priority = handler.getPriority();
			if( priority < minPriority || priority >= maxPriority ) {
				continue;
			}

			for( int c = 0; c < cameras.Length; c++ ) {
				Camera cam = cameras[c];
				if( cam == null || !cam.enabled || !cam.gameObject.activeInHierarchy ) {
					continue;
				}
				Ray r = cam.ScreenPointToRay( screenPos );
				Vector3 hit;
				if( collisionCheck( r, handler, out hit ) ) {
					ray = r;
					cameraIndex = c;
					localHit = hit;
					return handler;
				}
			}
		}
		return null;
	}
}
