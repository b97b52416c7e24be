using UnityEngine;

//This class defines behavior settings for using widgets within a UIScrollView
public class UIScrollViewBoundsSetting : MonoBehaviour 
{
    public enum BoundsCalculation
    {
        IncludeInCalculation,
        /// <summary>
        /// Children with this setting are skipped when UIScrollView computes its content bounds.
        /// </summary>
        ExcludeFromCalculation,
    }

    public BoundsCalculation CalculationSetting;
}
