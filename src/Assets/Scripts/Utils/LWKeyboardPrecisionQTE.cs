using System;
using UnityEngine;
using P31RestKit;
using MiniJSONX;
using Prime31;

/// <summary>
/// LW_QTE that can work with directional buttons (e.g. On PC).
/// </summary>
public class LWKeyboardPrecisionQTE : LWQTE
{
	/// <summary>
	/// How long will the QTE take in seconds.
	/// </summary>
	private float seconds;
	
	/// <summary>
	/// Curve for success depending on stopping time.
	/// This is lerped to for +/- buttons.
	/// </summary>
	private AnimationCurve successCurve;
    private AnimationCurve scaleAmountCurve;
	
	private LWGameButton button;
	private float timer;
	private float scaleAmount;
	private LWPrecisionQTEGraphics qteGraphics;
	
	/// <summary>
	/// Optional delegate called when QTE ends.
	/// </summary>
	private Action OnQteEndedCallback;
	
	/// <summary>
	/// When false, this disables the input until reset by calling EnableInput()
	/// </summary>
	private bool inputIsEnabled;
	
	public void EnableInput()
	{
		this.inputIsEnabled = true;
	}

	public void DisableInput()
	{
		this.inputIsEnabled = false;
	}
	
	////////////////////////////////////////////////////////////////////////////////
	/// Properties
	////////////////////////////////////////////////////////////////////////////////
	
	public float Seconds
	{
		set
		{
			this.seconds = value;
		}
	}
	
	public AnimationCurve SuccessCurve
	{
		set
		{
			this.successCurve = value;
		}
	}
	
    public AnimationCurve ScaleAmountCurve
    {
        set
        {
            this.scaleAmountCurve = value;
        }
    }
	
	/// <summary>
	/// Called when the object is initialized.
	/// </summary>
	protected void Awake()
	{
		this.button = GetComponent<LWGameButton>();
		this.qteGraphics = GetComponent<LWPrecisionQTEGraphics>();
		this.OnQteEndedCallback = null;
		this.Disable();
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	protected void Update()
	{
        if (!this.enabled)
        {
            return;
        }

        if (this.timer < this.seconds)
        {
            // Need this as otherwise it lingers on 1 for too
            // long near the start, which can look like the 
            // success window failed to show.
            this.timer = Mathf.Min(seconds, this.timer + TimeManager.Instance.GetUnscaledDeltaTime());
            this.scaleAmount = this.scaleAmountCurve.Evaluate(this.timer / this.seconds);
            this.qteGraphics.SetScaleAmount(this.scaleAmount);

            if (this.inputIsEnabled)
            {
                KeyBindingManager keyBindings = KeyBindingManager.Instance;
                if (keyBindings.GetVirtualKeyDown("QTE", "Action"))
                {
                    OnActionButtonPressed();
                }
                else if (keyBindings.GetVirtualKeyDown("QTE", "Right") ||
                         keyBindings.GetVirtualKeyDown("QTE", "Left") ||
                         keyBindings.GetVirtualKeyDown("QTE", "Up") ||
                         keyBindings.GetVirtualKeyDown("QTE", "Down"))
                {
                    this.qteGraphics.PlayFailAnimation(this.OnQteEndedCallback);
                    this.SendResult(0);
                    this.Disable();
                }
            }
        }
        else
        {
            this.qteGraphics.PlayFailAnimation(this.OnQteEndedCallback);
            this.SendResult(0);
            this.Disable();
        }
	}
	
	public void Setup(LWPrecisionQTEDescriptor qteDescriptor, bool healthConsumingQte)
	{
		// HACK - qte descriptors don't specify combat/item
		this.combat = true;
		
		// HACK - invalidate delegate
		this.OnQteEndedCallback = null;
		
		this.Seconds = qteDescriptor.Seconds;
		this.OutputHandler = qteDescriptor.Handler;
		this.ScaleAmountCurve = qteDescriptor.ScaleAmountCurve;
		this.SuccessCurve = qteDescriptor.SuccessCurve;
		Vector3 position = this.transform.localPosition;
		position = (Vector3)qteDescriptor.ScreenPosition;
		this.transform.localPosition = position;

		this.qteGraphics.SetHealthConsuming(healthConsumingQte);
		this.EnableInput();
	}
	
	/// <summary>
	/// Enable the specified onQteEndedCallback.
	/// </summary>
	public void Enable(Action onQteEndedCallback)
	{
		if (onQteEndedCallback == null)
		{
			throw (new Exception("Delegate must be non-null"));
		}

		this.OnQteEndedCallback = onQteEndedCallback;
		this.Enable ();
	}
	
	/// <summary>
	/// Enable this QTE.
	/// </summary>
	public void Enable()
	{
		this.qteGraphics.Initialize();
		this.qteGraphics.ShowButton();
		this.timer = 0;
		this.button.Show();
		this.enabled = true;
	}

	/// <summary>
	/// Disable this QTE.
	/// </summary>
	public void Disable()
	{
		this.button.Disable();
		this.qteGraphics.HideButton();
		this.enabled = false;
	}
	
	private void OnActionButtonPressed()
	{
		// Not accepting input
		if (!this.enabled)
		{
			return;
		}
		
		if (this.scaleAmount > perfectScaleThreshold)
		{
			this.qteGraphics.PlayFailAnimation(this.OnQteEndedCallback);
			this.SendResult(0);
		}
		else if (this.scaleAmount <= perfectScaleThreshold && scaleAmount > this.succesScaleThreshold)
		{
			this.qteGraphics.PlaySuccessAnimation(this.OnQteEndedCallback);
			
			this.SendResult(1);
		}
		else 
		{
			this.qteGraphics.PlaySuccessAnimation(this.OnQteEndedCallback);
			
			this.SendResult(this.successCurve.Evaluate((this.succesScaleThreshold - scaleAmount) / this.succesScaleThreshold));
		}
		
		this.Disable();
	}
	
	public float perfectScaleThreshold = .196f;
	public float succesScaleThreshold = .11f;
	
	////////////////////////////////////////////////////////////////////////////////
	/// LWQTE overrides
	////////////////////////////////////////////////////////////////////////////////
	protected override void LogFlurryEvent(string success)
	{
		Flurry.LogEvent (combat ? "QTE_COMBAT_PRECISION" : "QTE_BOOK_PRECISION", 
				 new string[] { "@success", success,
		                        "seconds", this.seconds.ToString()});

	}
}
