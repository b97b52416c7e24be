/*
 * Drives the global shader values _HilightThickness and _HilightColor. Thickness and colour A are
 * set on Start and on inspector edits, and each frame the colour blends from A to B by
 * HilightInterpCurve sampled at the current time.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ObjectHilighter : MonoBehaviour
{
	public AnimationCurve HilightInterpCurve;
	public float HilightWidth = 0.2f;
	public Color HilightColorA = Color.red;
	public Color HilightColorB = Color.red;
	
	// Use this for initialization
	void Start ()
	{
		Shader.SetGlobalFloat("_HilightThickness", HilightWidth);
		Shader.SetGlobalColor("_HilightColor", HilightColorA);
	}

	void Update()
	{
		// Time keeps growing, so the curve's wrap mode decides whether the blend repeats or
		// settles.
		Shader.SetGlobalColor("_HilightColor", Color.Lerp(HilightColorA, HilightColorB, HilightInterpCurve.Evaluate(Time.time)));
	}
	
	private void OnValidate()
	{
		Shader.SetGlobalFloat("_HilightThickness", HilightWidth);
		Shader.SetGlobalColor("_HilightColor", HilightColorA);
	}
}
