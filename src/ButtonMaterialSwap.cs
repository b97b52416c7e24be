/*
 * Swaps the material on the sibling UIButton's first image, showing Material_On while a finger is
 * on the button and Material_Off otherwise.
 */
using UnityEngine;

public class ButtonMaterialSwap : MonoBehaviour {

	UIButton ButRef;
	public Material Material_Off;
	public Material Material_On;

	// Use this for initialization
	void Start () {
		ButRef = GetComponent<UIButton>();

		ButRef.getImageAt(0).renderer.sharedMaterial = Material_Off;
	}

	public void ButtonOnGotFinger( UIButton b) {
		ButRef.getImageAt(0).renderer.sharedMaterial = Material_On;
	}

	public void ButtonOnLostFinger( UIButton b) {
		ButRef.getImageAt(0).renderer.sharedMaterial = Material_Off;
	}

}
