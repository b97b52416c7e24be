/*
 * A challenge met by scanning RecipeList's products in order within one round. m_RecipeIndex
 * counts how many leading items have been matched, and OnGameReset sets it back to 0.
 */
using UnityEngine;
using RensaVel.Localization;


public class Challenge_Recipe : Challenge
{
	//=========================================================================
	// TUNABLES
	//=========================================================================
	public Product[] RecipeList;
	
	
	//=========================================================================
	private int m_RecipeIndex = 0;
	
	
	
	//=========================================================================
	public override bool ShouldShowProgress
	{
		get { return false;	}
	}
	
	
	//=========================================================================
	public override string LocalisedDescription
	{
		get
		{
			string joinedList = string.Empty;
			if (RecipeList != null)
			{
				for (int i = 0; i < RecipeList.Length; i++)
				{	
					joinedList += RecipeList[i].GetLocalizedName();
					if (i < RecipeList.Length - 1)
						joinedList += LocUtil.Localize("{CHALLENGE_RECIPE_LIST_SEPARATOR}") + " ";
				}
			}
			
			return string.Format(LocUtil.Localize("{CHALLENGE_RECIPE_DESC}"),joinedList);
		}
	}
	
	
	//=========================================================================
	public override string LocalizedProgressToast
	{
		get { 
			string joinedList = "<c:255,0,0>";
			if (RecipeList != null)
			{
				for (int i = 0; i < RecipeList.Length; i++)
				{	
					joinedList += RecipeList[i].GetLocalizedName();
					
					// The tag opened before the first name is closed after the last matched item,
					// so the matched prefix is set apart; the toast is only wanted once at least
					// one item has matched.
					if (m_RecipeIndex-1 == i)
						joinedList += "</>"; 
					if (i < RecipeList.Length - 1)
						joinedList += LocUtil.Localize("{CHALLENGE_RECIPE_LIST_SEPARATOR}") + " ";
				}
			}
			return string.Format(LocUtil.Localize("{CHALLENGE_RECIPE_DESC}"),joinedList);
		}
	}
	//=========================================================================
	public override void OnGameReset()
	{
		m_RecipeIndex = 0;				
	}	
	
	
	//=========================================================================
	public override bool OnProductScanned(Product p)
	{
		if (RecipeList == null)
			return false;
		
		// Follow the breadcrumbs
		if (m_RecipeIndex < RecipeList.Length)
		{
			// Example with recipe A, B, C: A gives 1, a second A is a repeat and keeps 1, B gives
			// 2, D resets to 0, and A at index 2 restarts at 1.
			if (RecipeList[m_RecipeIndex].ProductName == p.ProductName)
			{
				m_RecipeIndex++;
			}
			else
			{	
				// Matching scans aren't followup;
				bool repeated = (m_RecipeIndex > 0 && RecipeList[m_RecipeIndex-1].ProductName == p.ProductName);
				
				if (!repeated)
				{
					// Resets, certainly.
					if (RecipeList[0].ProductName == p.ProductName)	
						m_RecipeIndex = 1;
					else
						m_RecipeIndex = 0;
				}
			}
		}
		
		// Once the index reaches the length it no longer changes, so the result stays true until
		// OnGameReset.
		return (m_RecipeIndex == RecipeList.Length);
	}
	
	
	//=========================================================================
	public override bool WantsToShowProgressToast()
	{
		return (m_RecipeIndex > 0);
	}

	
	//=========================================================================
	public override void ProductSpawnOverrideCheck(string productName, ref float startTime, ref float endTime, ref int weight)
	{
		for (int i = 0; i < RecipeList.Length; i++)
		{
			if (productName == RecipeList[i].ProductName)
			{
				// Recipe products get startTime raised to at least 30 and endTime set to 9999.9;
				// weight is left unchanged.
				startTime = Mathf.Max(startTime, 30.0f);
				endTime = 9999.9f;
			}
		}
	}
}
