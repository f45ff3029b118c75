using UnityEngine;

public class CountdownPopupController : PopupController 
{
    public string unmodifiedString;
	public float countdown;
	
    #region PopupController Overrides
    protected void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Counts down, refreshes the message and answers No once the time is up.
    /// </summary>
	protected void Update()
    {
		if(countdown>0)
		{
			countdown -= TimeManager.Instance.GetUnscaledDeltaTime();
			
			SetMessage(string.Format(unmodifiedString, Mathf.CeilToInt(countdown)));
			if(countdown <= 0)
			{
				ButtonClicked(StandardButton.No);
			}
		}
	}
	
    /// <summary>
    /// Every button but Back dismisses the popup.
    /// </summary>
    protected override bool CanDismiss(StandardButton button)
    {
        return (button != StandardButton.Back);
    }
    #endregion
}
