using UnityEngine;

/// <summary>
/// Moves along with ParentTransform without being its child: each frame the parent's movement is
/// added to this position, so an offset set after assigning the parent is kept. Following stops
/// while the parent is inactive (e.g. back in the pool).
/// </summary>
public class QuasiParent : MonoBehaviour
{
	private Transform m_Parent = null;
	private Vector3 m_LastParentPos = Vector3.zero;
	
	public Transform ParentTransform
	{
		get
		{
			return m_Parent;
		}
		set
		{
			m_Parent = value;
			if( m_Parent != null )
			{
				m_LastParentPos = m_Parent.position;
			}
		}
	}
	
	void LateUpdate()
	{
		if( m_Parent != null && m_Parent.gameObject.activeInHierarchy )
		{
			Vector3 parentPos = m_Parent.position;
			transform.position += parentPos - m_LastParentPos;
			m_LastParentPos = parentPos;
		}
	}
}
