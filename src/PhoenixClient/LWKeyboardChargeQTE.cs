/*
 * A keyboard-driven charge quick-time event: while enabled, each press of the "QTE"/"Action"
 * virtual key adds a fixed increment to a charge level in 0..1, the level drains between presses,
 * and a countdown runs for a set number of seconds. Setup loads the descriptor, then Enable resets
 * and starts the per-frame Update. The round ends when the countdown runs out or the charge
 * reaches full. The final charge is sent as the result and compared against the first threshold to
 * choose the success or fail feedback, which later calls the stored end callback.
 */
using System;
using System.Collections;
using UnityEngine;
public class LWKeyboardChargeQTE : LWQTE
{
	public UIFilledSprite chargeSprite;
    public RingFilled chargeRing;

    public RingFilled time;
    public RingGauge timeRing;

	public float unchargeSpeed;

    public bool hasAnimations;

	
	private LWGameButton button;
    private IGauge timeGauge;

    private float seconds;
	private float chargeIncrement;
	private float threshold;
	private float timer;

    private float[] thresholds;

    public float Seconds {
        set {
            this.seconds = value;
        }
    }

    public float ChargeIncrement {
        set {
            this.chargeIncrement = value;
        }
    }

	/// <summary>
	/// The setter stores a copy of the given array, and an empty array leaves the previous
	/// thresholds unchanged.
	/// </summary>
	public float[] Thresholds {
		get {
			return this.thresholds;
		}
		set {
			if(value.Length>0) {
				this.thresholds = new float[value.Length];
				for(int i=0; i<value.Length;i++) {
					this.thresholds[i] = value[i];
				}
			}
		}
	}

    public Vector2 referenceScreenSize;


    public GameObject resultFeedbackPrefab;
    public Transform resultFeedbackSpawnPoint;

    private Action OnQteEndedCallback;

    /// <summary>
    /// The component starts disabled so that Update does nothing until Enable is called; the timer
    /// gauge is `time` when assigned, otherwise `timeRing`.
    /// </summary>
    private void Awake()
    {
        this.button = GetComponent<LWGameButton>();
        if(!hasAnimations) {
            this.button.Hide();
        }
        if( chargeSprite ) {
            chargeSprite.enabled = false;
        }
        if( chargeRing ) {
            chargeRing.enabled = false;
        }
        this.timeGauge = (IGauge)time ?? (IGauge)timeRing;
        this.timeGauge.SetEnabled(false);
        OnQteEndedCallback=null;
        this.enabled = false;
    }

    /// <summary>
    /// `combat` is set here, so any QTE set up through this method is logged as combat or
    /// finishing, never as book.
    /// </summary>
    public void Setup(LWChargeQTEDescriptor qteDescriptor, bool healthConsumingQte) {

        combat=true;
        OnQteEndedCallback=null;
        this.Seconds = qteDescriptor.Seconds;
        
        this.OutputHandler = qteDescriptor.Handler;

        this.ChargeIncrement = qteDescriptor.ChargeIncrement;
        this.Thresholds = qteDescriptor.Thresholds;
        if (this.Thresholds == null || this.Thresholds.Length == 0)
        {
            // With no thresholds, only a full charge of 1 counts as success.
            this.Thresholds = new[] { 1.0F };
        }

        Vector3 screenPosition = transform.localPosition;
        // The current local position is discarded; the descriptor's screen position replaces it
        // entirely.
        screenPosition= qteDescriptor.ScreenPosition;

        transform.localPosition = screenPosition;



        // Looks for the background as a direct child first and falls back to the nested CenterRoot
        // path; it is tinted red for health-consuming QTEs.
        Transform bgTrans = transform.FindChild("Background");
        if(bgTrans==null) {
            bgTrans = transform.FindChild("CenterRoot/Background");
        }

        bgTrans.GetComponent<UISprite>().color = healthConsumingQte ? Color.red : Color.white;
    }
	
	private void Update()
	{
		float deltaTime = TimeManager.Instance.GetUnscaledDeltaTime();
		// The timer is clamped at `seconds`, so the exact equality test below becomes true once
		// time is up.
		this.timer = Mathf.Min(this.timer + deltaTime, this.seconds);
        KeyBindingManager kbm = KeyBindingManager.Instance;
        if( kbm.GetVirtualKeyDown("QTE", "Action") ) {
            ActionButtonPressed();
        }
		if(this.threshold<1)
		{
			// The drain uses a frame time capped at 0.05 s, so a long frame cannot empty the
			// charge. For example, with unchargeSpeed 2 and a 0.1 s frame, the charge loses 0.1. A
			// full charge of 1 no longer drains.
			this.threshold = Mathf.Max(0, this.threshold - this.unchargeSpeed * Mathf.Min(deltaTime, 0.05f));
		}
        if( chargeSprite ) {
		    chargeSprite.fillAmount = this.threshold;
        }
        if( chargeRing ) {
            chargeRing.fill = this.threshold;
            chargeRing.UpdateMaterial();
        }
        // The time gauge counts down from 1 to 0. With seconds 4 and timer 1, the fill is 0.75.
        timeGauge.SetFilled(Mathf.InverseLerp(this.seconds, 0f, this.timer));
		if(this.timer == this.seconds || this.threshold == 1) {
			SendResult(threshold);
            this.enabled = false;
            // On success, Disable waits 0.25 s through the coroutine; on failure, it runs at once.
            if(threshold >= Thresholds[0]) {    
                PlaySuccessAnimation();
                StartCoroutine(DisableAfterDelay());
            }
            else {
                PlayFailAnimation();
                this.Disable();
            }

			
		}
	}

    public void ForceFailure()
    {
        SendResult(0F);
        this.enabled = false;
        PlayFailAnimation();
        this.Disable();
    }

    private IEnumerator DisableAfterDelay() {
        yield return new WaitForSeconds(0.25F);
        this.Disable();
    }

    /// <summary>
    /// The callback is required here because it is only invoked through the spawned feedback
    /// animation.
    /// </summary>
    public void Enable(Action onQteEndedCallback)
    {
        if (onQteEndedCallback == null)
        {
            throw new Exception("Delegate must be non-null");
        }
        this.OnQteEndedCallback = onQteEndedCallback;
        this.Enable();
    }

    /// <summary>
    /// Charge and timer are reset on every Enable, so each round starts empty with the full time.
    /// </summary>
    public void Enable() {
		this.threshold = 0;
        this.timer = 0;
		
        this.button.Show();
        if( chargeSprite ) {
            chargeSprite.enabled = true;
        }
        if( chargeRing ) {
            chargeRing.enabled = true;
        }
        timeGauge.SetEnabled(true);
        timeGauge.SetFilled(1f);
        this.enabled = true;
    }

    public void Disable() {
        if( !this.hasAnimations ) {
            this.button.Hide();
        }
        if( chargeSprite ) {
            chargeSprite.enabled = false;
            chargeSprite.fillAmount=0f;
        }
        if( chargeRing ) {
            chargeRing.enabled = false;
            chargeRing.fill = 0f;
            chargeRing.UpdateMaterial();
        }
        // Turn off all sprites
        UISprite[] sprites = GetComponentsInChildren<UISprite>();
        foreach(UISprite sprite in sprites) {
            sprite.enabled=false;
        }
        timeGauge.SetEnabled(false);
        this.enabled = false;
    }

    private void ActionButtonPressed()
    {
        // Charge is capped at 1. With an increment of 0.3 and no drain, four presses give 0.3,
        // 0.6, 0.9 and then 1.0, which ends the round.
        this.threshold = Mathf.Min(this.threshold + this.chargeIncrement, 1);
    }

    public float maximumTouchDistanceAllowed = 50f;

    /// <summary>
    /// Returns null when the prefab or spawn point is unset, and then the end callback is never
    /// invoked.
    /// </summary>
    private LWCombatQTEResultFeedback SpawnFeedback() {
        if( resultFeedbackPrefab == null || resultFeedbackSpawnPoint == null ) {
            return null;
        }
        GameObject feedback = Instantiate(resultFeedbackPrefab) as GameObject;
        feedback.transform.parent = this.transform.parent;
        feedback.transform.position = resultFeedbackSpawnPoint.position;
        feedback.transform.localRotation = Quaternion.identity;
        feedback.transform.localScale = Vector3.one;
        return feedback.GetComponent<LWCombatQTEResultFeedback>();
    }

    private void PlayFailAnimation() {
        // The AutoWin debug setting only swaps the animation shown; the result already sent is
        // unchanged.
        if (LWApplication.GetInstance().Settings.GetBool("Common/Debug/QTE/AutoWin", false)) {
            this.PlaySuccessAnimation();
            return;
        };
        LWCombatQTEResultFeedback feedback = SpawnFeedback();
        if( feedback != null ) {
            feedback.PlayFailAnimation(OnQteEndedCallback);
        }
    }

    private void PlaySuccessAnimation() {
        LWCombatQTEResultFeedback feedback = SpawnFeedback();
        if( feedback != null ) {
            feedback.PlaySuccessAnimation(OnQteEndedCallback);
        }
    }

    protected override void LogFlurryEvent(string success) {
        // An increment of 100 or more is reported as a finishing QTE, whatever the value of
        // `combat`.
        Flurry.LogEvent( this.chargeIncrement>=100f?"QTE_COMBAT_FINISHING":(this.combat?"QTE_COMBAT_CHARGE":"QTE_BOOK_CHARGE"), "@success", success, "seconds", this.seconds.ToString(), "chargeIncrement", this.chargeIncrement.ToString());
    }
}
