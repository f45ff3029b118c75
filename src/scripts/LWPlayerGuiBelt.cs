/*
 * Fades the belt's sprites on behalf of the base fading element and turns the belt's LWBeltGui on
 * or off as that element changes state. Awake caches each button's background, icon, glow and
 * stack-background sprites from LWBeltGui.beltButtons. Start caches each stack counter's digit
 * sprite. The base class's alpha callbacks then write into these arrays. Every array is indexed by
 * button position and sized from beltButtons.Count read in Awake.
 */
using UnityEngine;

public class LWPlayerGuiBelt : LWPlayerGuiElement
{
	public UISprite backgroundSprite;
	
	// references
	private LWBeltGui beltGui;
	
	// belt info
	private int beltButtonsCount;
	
	// sprites
	private UISprite[] buttonBackgrounds;
	private UISprite[] buttonIcons;
	private UISprite[] buttonGlows;
	
	// stack counters
	private UISprite[] buttonStackBackgrounds;
	private UISprite[] buttonStackCounters;
	
	protected override void OnFadeAlphaChanged (float currentFadeAlpha)
	{
		backgroundSprite.color = ChangeAlpha (backgroundSprite.color, currentFadeAlpha);
		for (int i = 0; i < beltButtonsCount; ++i)
		{
			buttonBackgrounds[i].color = ChangeAlpha (buttonBackgrounds[i].color, currentFadeAlpha);
			buttonIcons[i].color = ChangeAlpha (buttonIcons[i].color, currentFadeAlpha);
			buttonStackBackgrounds[i].color = ChangeAlpha (buttonStackBackgrounds[i].color, currentFadeAlpha);
			// The counters array stays null until Start runs, so a fade callback arriving before
			// then skips the digits instead of throwing.
			if (buttonStackCounters != null && buttonStackCounters[i] != null)
			{
				buttonStackCounters[i].color = ChangeAlpha (buttonStackCounters[i].color, currentFadeAlpha);
			}
		}
	}
	
	protected override void OnGlowAlphaChanged (float currentGlowAlpha)
	{
		for (int i = 0; i < beltButtonsCount; ++i)
		{
			buttonGlows[i].color = ChangeAlpha (buttonGlows[i].color, currentGlowAlpha);
		}
	}
	
	protected override void OnInitState (ElementState initialState)
	{
		if (initialState == ElementState.Opaque)
		{
			beltGui.Enable ();
		}
		else if (initialState == ElementState.Transparent)
		{
			beltGui.Disable ();
		}
		else
		{
			// Only Opaque and Transparent are accepted as starting states; any other value throws.
			throw new System.Exception (string.Format ("Invalid initial state: {0}", initialState.ToString()));
		}
	}
	
	protected override void OnStateChanged (ElementState currentState, ElementState newState)
	{
		// Enable on a fade-in or a jump straight from Hidden to Opaque, and disable on a fade-out
		// or Hidden to Transparent; any other pair of states leaves LWBeltGui unchanged.
		if (newState == ElementState.FadingIn ||
		   (currentState == ElementState.Hidden && newState == ElementState.Opaque))
		{
			beltGui.Enable ();
		}
		else if (newState == ElementState.FadingOut ||
		        (currentState == ElementState.Hidden && newState == ElementState.Transparent))
		{
			beltGui.Disable ();
		}
	}
	
	private void Awake ()
	{
		// The private Awake here hides the base one, so the base setup only runs through this
		// explicit call.
		base.Awake ();
		
		beltGui = GetComponent<LWBeltGui>();
		beltButtonsCount = beltGui.beltButtons.Count;
		
		buttonBackgrounds = new UISprite[beltButtonsCount];
		buttonIcons = new UISprite[beltButtonsCount];
		buttonGlows = new UISprite[beltButtonsCount];
		buttonStackBackgrounds = new UISprite[beltButtonsCount];
		buttonStackCounters = null; // Initialized at Start()
		
		for (int i = 0; i < beltButtonsCount; ++i)
		{
			buttonBackgrounds[i] = beltGui.beltButtons[i].GetComponent<UIImageButton>().target;
			buttonIcons[i] = beltGui.beltButtons[i].buttonIcon;
			buttonGlows[i] = beltGui.beltButtons[i].transform.FindChild ("Glow").GetComponent<UISprite>();
			buttonStackBackgrounds[i] = beltGui.beltButtons[i].transform.FindChild ("StackCounter/Background").GetComponent<UISprite>();
		}
	}
	
	private void Start ()
	{
		// Initialize stack counters, as at Awake they may not have been initialized
		buttonStackCounters = new UISprite[beltButtonsCount];
		for (int i = 0; i < beltButtonsCount; ++i)
		{
			// Only the Digit0 sprite under each counter is cached and faded; a button without this
			// path throws here.
			Transform digit = beltGui.beltButtons[i].transform.FindChild ("StackCounter/Counter/DigitRoot/Digit0");
			buttonStackCounters[i] = digit.GetComponent<UISprite>();
		}
		// base.Start runs after the digits are cached, so any fade callback it triggers already
		// sees the counters.
		base.Start ();
	}
}
