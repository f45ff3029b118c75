using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controls the popup which displays the results of meditation actions, including
/// any random events which interrupt meditation.
/// </summary>
public class MeditatePopupController : PopupController {
	private enum MeditationState {
		Success,
		Interrupted,
		Ambush
	}
	
	#region Gameobject wireup properties
	public GameObject messageRoot;
	public GameObject actionRoot;
	public Transform iconLeft;
	public Transform iconCenter;
	public Transform iconAmbush;
	public Transform iconRight;
	public LWConsumablePowerGui healthBar;
	public LWConsumablePowerGui enduranceBar;
	public LWConsumablePowerGui kaiBar;
	public float maxMeditationTime;
	public float kaiHealingMultiplier;
	public float[] ambushProbability;
	public float kaiSixthSenseMultiplier;
	#endregion
	
	private float meditationTime;
	private float ambushLambda;
	private bool meditationStarted;
	private MeditationState meditationState;
	
	/// <summary>
	/// Gets whether or not the player can meditate in their current situation.
	/// This method checks to see if there are any stats which aren't at their
	/// maximum value.
	/// </summary>
	/// <returns>True if the player can meditate now; false otherwise.</returns>
	public static bool IsMeditationUseful() {
		
		LWApplication lwApp = LWApplication.GetInstance();
		if (Debug.isDebugBuild && lwApp.Settings.GetBool("Book/Debug/MeditationCheat", false)) {
			return true;
		}
		
		PlayerState player = lwApp.CurrentPlayerState;
		
		float health = player.Health.Value;
		float endurance = player.Endurance.Value;
		float kai = player.KaiPower.Value;
		
		float maxHealth = player.Health.MaxValueMod;
		float maxEndurance = player.Endurance.MaxValueMod;
		float maxKai = player.KaiPower.MaxValueMod;
		
		return Mathf.Max(
			maxHealth - health,
			maxEndurance - endurance,
			maxKai - kai
			) > 0;
	}
	
	/// <summary>
	/// Prepares the popup to display either an unsuccessful atempt to meditate, or an
	/// option to begin meditating.
	/// </summary>
	/// <param name="mapLocked">Whether or not the current story map is locked.</param>
	/// <param name="questActive">Whether or not there are active areas on the current map.</param>
	/// <param name="alreadyMeditated">Whether or not the player has already meditated at the current location.</param>
	/// <param name="meditation">The meditation activity available at the current location, or None if there is no
	/// meditation allowed here.</param>
	public void Initialize(bool mapLocked, bool questActive, bool alreadyMeditated, MapSchema.Meditation meditation) {
		
		LWApplication lwApp = LWApplication.GetInstance();
		
		PlayerState player = lwApp.CurrentPlayerState;
		
		float health = player.Health.Value;
		float endurance = player.Endurance.Value;
		float kai = player.KaiPower.Value;
		
		float maxHealth = player.Health.MaxValueMod;
		float maxEndurance = player.Endurance.MaxValueMod;
		float maxKai = player.KaiPower.MaxValueMod;
		
		float healthDeficit = maxHealth - health;
		float enduranceDeficit = maxEndurance - endurance;
		float kaiDeficit = maxKai - kai;
		
		float maxDeficit = Mathf.Max(
			healthDeficit,
			enduranceDeficit,
			kaiDeficit
			);
		
		string message;
		
		BookPageButton yesButton = objYesButton.GetComponent<BookPageButton>();
		
		if (mapLocked) {
			message = GUILocalization.Instance.Localize("MEDITATION_MAP_LOCKED",
				"You can't meditate while you are writing your own story.");
			yesButton.SetEnabled(false);
		} else if (questActive) {
			message = GUILocalization.Instance.Localize("MEDITATION_QUEST_ACTIVE",
				"You can't meditate here until you have thoroughly explored the area.");
			yesButton.SetEnabled(false);
		} else if (alreadyMeditated) {
			message = GUILocalization.Instance.Localize("MEDITATION_ALREADY_MEDITATED",
				"You can't meditate too often. You need to move further before you can meditate again.");
			yesButton.SetEnabled(false);
		} else if (meditation == MapSchema.Meditation.Disallowed) {
			message = GUILocalization.Instance.Localize("MEDITATION_DISALLOWED_HERE",
				"This is not a proper place to meditate. You need to find a better location.");
			yesButton.SetEnabled(false);
		} else if (maxDeficit == 0) {
			message = GUILocalization.Instance.Localize("MEDITATION_NOT_NEEDED",
				"You feel totally rested already. Meditating now won't improve your status.");
			yesButton.SetEnabled(false);
		} else {
			float maxStat = Mathf.Max(
				maxHealth,
				maxEndurance,
				maxKai
				);
			
			float statRegenRate = maxStat / maxMeditationTime;
			meditationTime = maxDeficit / statRegenRate;
			
			if (player.HasKaiTechnique(StorySchema.Icon.KaiHealing)) {
				meditationTime *= kaiHealingMultiplier;
			}
			float ambushChance = ambushProbability[((int) meditation)-1];
			if (player.HasKaiTechnique(StorySchema.Icon.KaiSixthSense)) {
				ambushChance *= kaiSixthSenseMultiplier;
			}
			
			if (Debug.isDebugBuild && lwApp.Settings.GetBool("Book/Debug/SkipCombat", false)) {
				ambushLambda = 0;
			} else {
				ambushLambda = Mathf.Log(1 - ambushChance) / -maxMeditationTime;
			}
			
			message = GUILocalization.Instance.Localize("MEDITATION_PROMPT_"+meditation.ToString().ToUpper(), null);
		}
		
		SetMessage(message);
	}
	
	/// <summary>
	/// Determines whether the player is allowed to dismiss the popup
	/// after having clicked a button.
	/// </summary>
	/// <param name="button">Button.</param>
	/// <returns>True if the player can dismiss the popup; false otherwise.</returns>
	protected override bool CanDismiss(StandardButton button) {
		switch (button) {
		case StandardButton.Yes:
			if (!meditationStarted) {
				meditationStarted = true;
				StartCoroutine(BeginMeditate());
			}
			return false;
		case StandardButton.No:
			meditationState = MeditationState.Interrupted;
			return false;
		default:
			return !meditationStarted;
		}
	}
	
	/// <summary>
	/// Begin the meditation process, displaying the timer and
	/// updating player stats.
	/// </summary>
	/// <returns>IEnumerator.</returns>
	private IEnumerator BeginMeditate() {
		
		AudioManager.instance.StopMusic();
		
		PageInputBypass.Instance.Enable();
		
		var exitPlayer = new ContentAnimationPlayer(messageRoot, "Exit");
		yield return StartCoroutine(exitPlayer.RunUntilFinished());
		messageRoot.SetActive(false);
		objYesButton.SetActive(false);
		actionRoot.SetActive(true);
		
		BookPageButton noButton = objNoButton.GetComponent<BookPageButton>();
		noButton.SetEnabled(false);
		
		PlayerState playerState = LWApplication.GetInstance().CurrentPlayerState;
		healthBar.ConsumablePower = playerState.Health;
		enduranceBar.ConsumablePower = playerState.Endurance;
		kaiBar.ConsumablePower = playerState.KaiPower;
		
		var introPlayer = new ContentAnimationPlayer(actionRoot, "Intro");
		yield return StartCoroutine(introPlayer.RunUntilFinished());
		
		meditationState = MeditationState.Success;
		
		SetTitle(GUILocalization.Instance.Localize("MEDITATION_ACTIVITY", "You meditate..."));
		
		Vector3 leftInitPos = iconLeft.transform.localPosition;
		Vector3 rightInitPos = iconRight.transform.localPosition;
		
		// Refill the player's stats.
		float startHealth = playerState.Health.Value;
		float startEndurance = playerState.Endurance.Value;
		float startKaiPower = playerState.KaiPower.Value;
		
		float maxHealth = playerState.MaxHealthMod;
		float maxEndurance = playerState.MaxEnduranceMod;
		float maxKaiPower = playerState.MaxKaiMod;
		
		float amountToRefill = Mathf.Max(
			maxHealth - startHealth,
			maxEndurance - startEndurance,
			maxKaiPower - startKaiPower);
		
		// Determine when an ambush may take place.
		float ambushTime = ambushLambda > 0 ? Mathf.Log(1 - UnityEngine.Random.value) / -ambushLambda : float.MaxValue;
		
		// Ensure that meditation takes a minimum length of time so it isn't confusing.
		if (meditationTime < 2) {
			if (ambushTime > meditationTime) {
				ambushTime = float.MaxValue;
			}
			meditationTime = 2.0f;
		}
		
		// Ensure that an ambush will not occur too soon.
		ambushTime = Mathf.Max(ambushTime, 1.5f);
		
		Log.LogInfo("Meditating for {0}, ambush expected at {1}", meditationTime, ambushTime);
		
		AudioManager am = AudioManager.instance;
		
		am.PlaySound("sfx_meditation_start");
		SoundCue soundOne = am.GetCue("sfx_meditation_loop_01");
		soundOne.FadeIn(2.0f);
		yield return new WaitForSeconds(2f);
		
		// Enable interrupts.
		noButton.SetEnabled(true);
		
		PageInputBypass.Instance.Disable();
		
		soundOne.FadeOut(meditationTime);
		SoundCue soundTwo = am.GetCue("sfx_meditation_loop_02");
		soundTwo.FadeIn(meditationTime);
		
		// Perform the meditation.
		float ambushT = ambushTime / meditationTime;
		float meditationProgress = 0;
		yield return TimeManager.AnimateValueRealTime(this, meditationTime, true, delegate(float t) {
			
			playerState.Health.Value = Mathf.Min(maxHealth, startHealth + t * amountToRefill);
			playerState.Endurance.Value = Mathf.Min(maxEndurance, startEndurance + t * amountToRefill);
			playerState.KaiPower.Value = Mathf.Min(maxKaiPower, startKaiPower + t * amountToRefill);
			
			iconLeft.transform.localPosition = Vector3.Lerp(leftInitPos, Vector3.zero, t);
			iconRight.transform.localPosition = Vector3.Lerp(rightInitPos, Vector3.zero, t);
			
			if (t > ambushT) {
				meditationState = MeditationState.Ambush;
			}
			
			meditationProgress = t;
			
			return meditationState == MeditationState.Success;
		});
		
		soundTwo.FadeOut(2f);
		PageInputBypass.Instance.Enable();
		
		// Disable interrupts again.
		noButton.SetEnabled(false);
		
		// Fade out
		UISprite spriteLeft = iconLeft.Find("icon").GetComponent<UISprite>();
		UISprite spriteRight = iconRight.Find("icon").GetComponent<UISprite>();
		
		LogFlurryEvent(meditationState, meditationProgress);
		
		StandardButton button;
		switch (meditationState) {
		case MeditationState.Success:
			SetTitle(GUILocalization.Instance.Localize("MEDITATION_SUCCESS", "You feel fully rested"));
			button = StandardButton.Yes;
			iconCenter.gameObject.SetActive(true);
			UISprite spriteCenter = iconCenter.Find("icon").GetComponent<UISprite>();
			spriteCenter.alpha = 0;
			
			am.PlaySound("sfx_meditation_end", 0.2f);
			
			TimeManager.AnimateValueRealTime(this, 1.0f, true, delegate(float t) {
				spriteLeft.alpha = (1 - t);
				spriteCenter.alpha = t;
				spriteRight.alpha = (1 - t);
			}, delegate() {
				iconLeft.gameObject.SetActive(false);
				iconRight.gameObject.SetActive(false);
			});
			break;
		case MeditationState.Interrupted:
			SetTitle(GUILocalization.Instance.Localize("MEDITATION_PLAYER_INTERRUPTED", "You feel rested enough"));
			button = StandardButton.Yes;
			break;
		case MeditationState.Ambush:
		default:
			SetTitle(GUILocalization.Instance.Localize("MEDITATION_PLAYER_AMBUSH", "Enemies are approaching!"));
			button = StandardButton.No;
			iconAmbush.gameObject.SetActive(true);
			Vector3 leftPos = iconLeft.transform.localPosition;
			Vector3 rightPos = iconRight.transform.localPosition;
			
			am.PlaySound("sfx_worldmap_interrupt_in");
			
			TimeManager.AnimateValueRealTime(this, 0.5f, true, delegate(float t) {
				spriteLeft.alpha = (1 - t);
				spriteRight.alpha = (1 - t);
				iconLeft.transform.localPosition = Vector3.Lerp(leftPos, leftInitPos, t);
				iconRight.transform.localPosition = Vector3.Lerp(rightPos, rightInitPos, t);
			}, delegate() {
				iconLeft.gameObject.SetActive(false);
				iconRight.gameObject.SetActive(false);
			});
			break;
		}
		
		// Display the result for a couple seconds.
		yield return new WaitForSeconds(3.0f);
		
		// Exit the meditation state.
		if (meditationState != MeditationState.Ambush) {
			AudioManager.instance.PlayBookMusic(AudioManager.BookMusic.Story);
		}
		Dismiss(button, null);
		PageInputBypass.Instance.Disable();
	}
	
	/// <summary>
	/// Log a Flurry event which tracks the outcome of a meditation event.
	/// </summary>
	/// <param name="meditationState">Meditation state.</param>
	/// <param name="meditationProgress">Meditation progress.</param>
	private void LogFlurryEvent(MeditationState meditationState, float meditationProgress) {
		List<string> list = new List<string>{
			"node", Book.Instance.GetCurrentNodeLongId(),
			"location", Book.Instance.GetCurrentLocationLongId(),
			"time", string.Format("{0}s", Mathf.RoundToInt(meditationTime)),
			"@result"
		};
		
		switch (meditationState) {
		case MeditationState.Success:
			list.Add("fully healed");
			list.Add("detailedResult");
			list.Add("fully healed");
			break;
		case MeditationState.Interrupted:
			list.Add("canceled");
			list.Add("detailedResult");
			list.Add(string.Format("canceled after {0}0%", Mathf.RoundToInt(10*meditationProgress)));
			break;
		case MeditationState.Ambush:
			list.Add("ambush");
			list.Add("detailedResult");
			list.Add(string.Format("ambush after {0}0%", Mathf.RoundToInt(10*meditationProgress)));
			break;
		}
		
		Flurry.LogEvent("MEDITATION", list.ToArray());
	}
}
