using UnityEngine;

//By default, these are Children of UIGroups
public class UIWidgetBase : MonoBehaviour
{

    public UIWidgetBase()
    {
    }

    //The widget designer is expected to update correctly,
    //either defaulting to below or override
    public GameObject Target; //if target is null, send to self instead
    /// <summary>
    /// Each widget returns this from getPriority to the InputManager.
    /// </summary>
    public int Priority = 50;
}
