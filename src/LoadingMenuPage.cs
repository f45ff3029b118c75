using UnityEngine;

public class LoadingMenuPage : MenuPage
{
	// Rotating rings
	private const float RING_SPEED = 45.0f;

    public Transform ringBig;
	public Transform ringSmall;
	
	private bool isAnimating;
	
	private AndroidBackManager.Token backHandler;

	/// <summary>
	/// Pair each call with StopLoading, which pops the back handler pushed here and re-enables
	/// swipe.
	/// </summary>
	public void StartLoading()
	{
		// Hook back handler to swallow back presses while loading
		this.backHandler = AndroidBackManager.PushHandler(() =>
		{
		});
		
		// Disable swipe to UI
		BookstandFsm.Instance.OnEvent((s) => s.OnBookLoadingShown());
		
		// Fails if ContentRoot/TempLabel or its UniTextBox is missing.
		UniTextBox loadingText = transform.FindChild("ContentRoot/TempLabel").GetComponent<UniTextBox>();
		loadingText.text = GUILocalization.Instance.Localize("MMLOADING", "Loading...");
		loadingText.FormatText();
			
		// Start ring animation
		this.isAnimating = true;
    }
    
    public void StopLoading()
    {
		// Enable swipe to UI
		BookstandFsm.Instance.OnEvent((s) => s.OnBookLoadingHidden());

		// Remove text so no blink when stop loading - it will be reset next load anyway
	    UniTextBox loadingText = transform.FindChild("ContentRoot/TempLabel").GetComponent<UniTextBox>();
		loadingText.text = " ";
		loadingText.FormatText();

		// Stop animation
        isAnimating = false;
        
        // pop back handler so the loading process can be killed
        this.backHandler.Pop();
    }
	
	void Update()
	{
		// Declared without override, so the base Update is called explicitly to keep its per-frame
		// work.
		base.Update();
		
		// simple runtime rotating animation
		if(isAnimating)
		{
			Vector3 rotate = Vector3.zero;
			// Same 45 degrees per second counter-rotation on unpaused time as LoadingLogoPaper.
			rotate.z += RING_SPEED * TimeManager.Instance.GetUnpausedDeltaTime();
			ringBig.Rotate(rotate, Space.Self);
			
			rotate = Vector3.zero;
			rotate.z -= RING_SPEED * TimeManager.Instance.GetUnpausedDeltaTime();
			ringSmall.Rotate(rotate, Space.Self);
		}
	}
}
