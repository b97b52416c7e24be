/*
 * At Start, if the object has a UIImageRect, sets its renderer's shared material from the
 * MaterialList entry whose lang equals LanguageController's current language. With no match, the
 * material is left unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocalizedImageRect : MonoBehaviour
{
	[System.Serializable]
	public class LanguageMaterial
	{
		[SerializeField]
		public Material material;
		
		[SerializeField]
		public string lang = string.Empty;
	}
	
	[SerializeField]
	public List<LanguageMaterial> MaterialList = new List<LanguageMaterial>();
	
	void Start()
	{
		UIImageRect item = GetComponent<UIImageRect>();
		if(item != null)
		{
			string currentLanguage = LanguageController.GetInstance().GetCurrentLanguage();
			foreach(LanguageMaterial localizedMaterial in MaterialList)
			{
				// The loop does not stop at a match, so with duplicate lang entries the last one
				// wins.
				if(localizedMaterial.lang == currentLanguage)
				{
					item.renderer.sharedMaterial = localizedMaterial.material;
				}
			}
		}
	}
}
