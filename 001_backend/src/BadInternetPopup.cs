using UnityEngine;
using backend;

public class BadInternetPopup : BasePopup
{
    float TimeSinceLastChecked = 0.0f;
    public float CheckInternetInterval = 1.0f;

    /// <summary>
    /// Overridden as empty, so the back button cannot dismiss this popup.
    /// </summary>
    public override void HandleBackButton()
    {
        //Do nothing, this popup has no close button.
    }
    
    void Update()
    {
            
    }
 
}
