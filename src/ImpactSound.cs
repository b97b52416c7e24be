/*
 * On each collision, averages the relative velocity along the contact normals, turns it into a
 * volume, and posts a SetVolume event and then a PlaySound event for "SFX/Impact/" plus the
 * material's enum name, such as "SFX/Impact/Bottle".
 */
using UnityEngine;

public class ImpactSound : MonoBehaviour
{
	public enum MaterialType
	{
		Generic = 0,
		Bottle = 1,
		Jar = 2,
		Cereal = 3,
		PeanutButter = 4,
		Bread = 5,
		TunaCan = 6,
		MacNCheese = 7,
		BBQBottle = 8,
		CrackerBox = 9,
		Oreos = 10,
		WatterBottle = 11,
		Cheese = 12,
		Bananas = 13,
		MilkJug = 14,
	};
	
	public MaterialType ImpactMaterial;
	
	public float minImpactVel = 1.0f;
	public float maxImpactVel = 10.0f;
	
	private Fabric.EventManager m_EventMgr;
	
	private void Start()
	{
		m_EventMgr = Fabric.EventManager.Instance;
	}
	
	public void OnCollisionEnter(Collision c)
	{
		float velocity = 0.0f;
		foreach (ContactPoint cp in c.contacts)
		{
			velocity += Vector3.Dot(c.relativeVelocity, cp.normal);
		}
		velocity /= (float)c.contacts.Length; //get average velocity relative
		
		// With min 1 and max 10, a velocity of 5.5 gives t 0.5 and volume 0.5. Every slower hit is
		// clamped up to 0.5, and anything at or above 10 gives 1.
		float volume = Mathf.Clamp(Mathf.Lerp(0.0f,1.0f,(velocity-minImpactVel)/(maxImpactVel - minImpactVel)),0.5f,1.0f);

		// Volume is set before the play event, so the sound starts at that volume.
		m_EventMgr.PostEvent("SFX/Impact/" + ImpactMaterial.ToString(),Fabric.EventAction.SetVolume,volume);
		m_EventMgr.PostEvent("SFX/Impact/" + ImpactMaterial.ToString(),Fabric.EventAction.PlaySound,gameObject);
	}
}
