using UnityEngine;

/// <summary>
/// Full-screen blur on the camera it sits on; the layers the camera leaves out (the held product)
/// stay sharp. blurStrength runs from 0 (none) upward and is driven by GameLogicManager.
/// </summary>
public class SimpleBlur : MonoBehaviour
{
	public float blurStrength = 0.0f;
}
