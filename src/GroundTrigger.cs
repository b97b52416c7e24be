/*
 * Reports each Product whose rigidbody enters this trigger to Target through an OnProductHitGround
 * message.
 */
using UnityEngine;

public class GroundTrigger : MonoBehaviour
{
	public GameObject Target;
	
	public void OnTriggerEnter(Collider other)
	{
		Product p = other.attachedRigidbody.GetComponent<Product>();
		if (p != null)
		{
			Target.SendMessage("OnProductHitGround", p, SendMessageOptions.DontRequireReceiver);			
		}
	}
}
