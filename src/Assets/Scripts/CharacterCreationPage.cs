using System;
using System.Xml.Serialization;
using Gui.Popups;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using StorySchema;
using CharacterCreationStringsSchema;

public class CharacterCreationPage : MenuPage
{
	#region Enums

	private enum CreationStep
	{
		FirstStep,
		SecondStep,
		ThirdStep,
		Completed
	}

	#endregion

	#region Constants

	private const float SPEED_ANIMATION_FACTOR = 2.0f;	// Basic speed animations are too slow, they need to be speeded up

	#endregion


	#region Inspector fields

	public Transform bottomLeftMargin;
	public Transform topRightMargin;
	public UniTextBox[] textBoxes;
	public GameObject stepButton;

	#endregion

	#region Private fields

	private GameObject stepButtonActive;
	private GameObject stepButtonDone;
	private CreationStep creationStep;
	private CharacterCreationStringsSchema.CharacterCreationStrings strings;
	private List<StorySchema.Choice> selectedChoices;
	private int currentTextBoxIndex;
	private int previousTextBoxIndex;
	private int textAnimationCounter;
	private bool skipAnimation;
	private AndroidBackManager.Token backHandler;

	#endregion

	#region Public methods

	public void ExitToMainMenu()
	{
		// Ask the player if he really wants to go back to the main menu
		BookstandFsm.Instance.ShowSimplePopup(PopupType.ConfirmPopup, string.Empty, GUILocalization.Instance.Localize("BACKBUTTON_CONFIRM_EXIT_TO_MAIN_MENU", "Do you want to go back to the main menu?"), delegate()
			{
			    backHandler.Pop();
				Scroll.Instance.ClearPreviousPage();
				Scroll.Instance.RestorePreviousContent();
				Book.Instance.PushMenuPage(PageTypeEnum.MainMenu);
				Book.Instance.FullFlip(Flip.FlipType.FORWARD_CENTER);

			    Flurry.EndTimedEvent("GAME_CREATED_WITH_PROFILE", new string[] {"canceled", "true"});
			});
	}

	#endregion

	#region Unity events

	protected void Awake()
	{
		base.Awake();

		// Initialize the first creation step
		creationStep = CreationStep.FirstStep;

		// Load the character creation strings for the selected region
		strings = BookResourceManager.LoadLocalizedResourceFromXML<CharacterCreationStringsSchema.CharacterCreationStrings>("CharacterCreation");

		// Initialize the list of the chosen decisions
		selectedChoices = new List<StorySchema.Choice>();

		// Initialize the number of the active text box
		previousTextBoxIndex = -1;
		currentTextBoxIndex = 0;

		// Place all the text boxes, adjusting the width and the position with respect to the margins
		foreach(UniTextBox textBox in textBoxes)
		{
			textBox.transform.position = new Vector3(bottomLeftMargin.position.x, topRightMargin.position.y, textBox.transform.position.z);
			textBox.width = (topRightMargin.position - bottomLeftMargin.position).x;
		}

		// Initialize the first step
		CurrentTextBox.gameObject.SetActive(true);
		CurrentTextBox.text = CurrentStepStrings.undecidedText;
		CurrentTextBox.FormatText();

		stepButton.GetComponent<BookGuiButton>().OnButtonClicked = OnStepButtonClicked;

		stepButtonActive = stepButton.transform.FindChild("Active").gameObject;
		stepButtonDone = stepButton.transform.FindChild("Done").gameObject;

		PlaceStepButton();
	}

	protected override void OnPageIntroAnimationEnded()
	{
		base.OnPageIntroAnimationEnded();

		// The page initial open animation has finished, start the timed event on Flurry
		Flurry.BeginTimedEvent("GAME_CREATED_WITH_PROFILE");

		backHandler = AndroidBackManager.PushHandler(ExitToMainMenu);
	}

	#endregion

	#region Event handlers

	private void OnStepButtonClicked(GameObject sender)
	{
		// Check whether the next creation step must be performed or not
		if(creationStep != CreationStep.Completed)
		{
			BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.ScrollModal));

			// Next creation step: show the content of the Character Selection and its callback
			Scroll.Instance.ShowContent(ScrollPageType.CharacterSelection, GetCurrentChoiceSessions(), OnCharacterSelection);
		}
		else
		{
			BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Scroll));

			// The character creation has completed, show the content of the Character Creatation Confirm and its callback
			Scroll.Instance.ShowContent(ScrollPageType.CharacterCreationConfirm, selectedChoices, OnCharacterCreationConfirm);
		}
	}

	#endregion

	#region Private properties

	private UniTextBox CurrentTextBox { get { return textBoxes[currentTextBoxIndex]; } }
	private UniTextBox PreviousTextBox { get { return textBoxes[previousTextBoxIndex]; } }
	private CharacterCreationStringsSchema.Step CurrentStepStrings { get { return strings.step[(int)creationStep]; } }

	#endregion

	#region Private methods

	private IEnumerator NextCreationStep(List<StorySchema.Choice> lastSelectedChoices)
	{
		// Start the step button exit animation and skip if necessary
		skipAnimation = false;
		PageInputBypass.Instance.Enable();
		PageInputBypass.Instance.OnClickEventHandler += OnAnimationSkipped;

		// Disable the step button
		stepButton.collider.enabled = false;

		// Play the animation "Exit" of the step button and skip it if necessary
		ContentAnimationPlayer animationPlayer = new ContentAnimationPlayer(stepButton, "Exit", null, 0.0f, SPEED_ANIMATION_FACTOR);
		while(!animationPlayer.HasFinished())
		{
			if(skipAnimation)
			{
				animationPlayer.SkipAnimation();
			}

			yield return null;
		}

		// Prepare the strings and the values of the current text box
		string textContent = CurrentTextBox.text;
		textContent = textContent.Substring(0, textContent.LastIndexOf(CurrentStepStrings.undecidedText));

		// Add the descriptions of the choices made by the player
		foreach(StorySchema.Choice choice in lastSelectedChoices)
		{
			textContent = string.Format("{0}{1} ", textContent, CurrentStepStrings.GetChoice(CharacterCreationStringsSchema.Choice.ToChoiceValue(choice.icon)).decidedText);
		}

		// Go to the next creation step, if necessary
		switch(creationStep)
		{
		case CreationStep.FirstStep:
		case CreationStep.SecondStep:
		case CreationStep.ThirdStep:
			creationStep++;
			break;
		default:
			throw new Exception(string.Format("Unexpected creation step: {0}", creationStep.ToString()));
		}

		// Add the undecided text for the next step, if necessary
		if(creationStep != CreationStep.Completed)
		{
			textContent = string.Format("{0}{1}", textContent, CurrentStepStrings.undecidedText);
		}

		// Swap the active and the not active text containers
		textAnimationCounter = 2;
		previousTextBoxIndex = currentTextBoxIndex;
		currentTextBoxIndex = (currentTextBoxIndex + 1) % textBoxes.Length;

		// Prepare the new active text container
		CurrentTextBox.text = textContent;
		CurrentTextBox.gameObject.SetActive(true);
		CurrentTextBox.FormatText();

		// Play the animations of the text box
		PreviousTextBox.GetComponent<AppearingTextContent>().PlayAnimation("Exit", (x) => textAnimationCounter--, 0.0f, SPEED_ANIMATION_FACTOR);
		CurrentTextBox.GetComponent<AppearingTextContent>().PlayAnimation("Intro", (x) => textAnimationCounter--, 0.0f, SPEED_ANIMATION_FACTOR);

		// Wait for the end of the text box animations in order to not overlap it
		while(textAnimationCounter > 0)
		{
			if (skipAnimation)
			{
				PreviousTextBox.GetComponent<AppearingTextContent>().SkipCurrentAnimation();
				CurrentTextBox.GetComponent<AppearingTextContent>().SkipCurrentAnimation();
			}

			yield return null;
		}

		// Hide the previous step text box;
		PreviousTextBox.text = string.Empty;
		PreviousTextBox.FormatText();
		PreviousTextBox.gameObject.SetActive(false);
		
		// Place the next step button and start its intro animation, if necessary
		PlaceStepButton();
		animationPlayer = new ContentAnimationPlayer(stepButton, "Intro", null, 0.0f, SPEED_ANIMATION_FACTOR);
		while(!animationPlayer.HasFinished())
		{
			if(skipAnimation)
			{
				animationPlayer.SkipAnimation();
			}
			yield return null;
		}

		// Enable the step button again
		stepButton.collider.enabled = true;

		// All parts of the creation step have been completed
		PageInputBypass.Instance.OnClickEventHandler -= OnAnimationSkipped;
		PageInputBypass.Instance.Disable();
	}

	private Stack<List<StorySchema.Choice>> GetCurrentChoiceSessions()
	{
		ChoiceValues[][] choiceValues;

		switch(creationStep)
		{
		case CreationStep.FirstStep:
			choiceValues = new ChoiceValues[1][];
			choiceValues[0] = new ChoiceValues[] { ChoiceValues.ActReckless, ChoiceValues.ActSkillful, ChoiceValues.ActCalculating };
			break;
		case CreationStep.SecondStep:
			choiceValues = new ChoiceValues[1][];
			choiceValues[0] = new ChoiceValues[] { ChoiceValues.Axe, ChoiceValues.Sword, ChoiceValues.Mace };
			break;
		case CreationStep.ThirdStep:
			choiceValues = new ChoiceValues[4][];
			choiceValues[3] = new ChoiceValues[] { ChoiceValues.KaiHealing, ChoiceValues.KaiSurvival };
			choiceValues[2] = new ChoiceValues[] { ChoiceValues.KaiMindPower, ChoiceValues.KaiMindOverMatter };
			choiceValues[1] = new ChoiceValues[] { ChoiceValues.KaiAnimalKinship, ChoiceValues.KaiWeaponSkill };
			choiceValues[0] = new ChoiceValues[] { ChoiceValues.KaiCamouflage, ChoiceValues.KaiSixthSense };
			break;
		default:
			throw new Exception(string.Format("Unexpected creation step: {0}", creationStep.ToString()));
		}

		Stack<List<StorySchema.Choice>> choiceSessions = new Stack<List<StorySchema.Choice>>();
		foreach(ChoiceValues[] cv in choiceValues)
		{
			List<StorySchema.Choice> newSession = new List<StorySchema.Choice>();

			foreach(ChoiceValues c in cv)
			{
				StorySchema.Choice choiceData = GetChoiceData((int)creationStep, c);
				newSession.Add(choiceData);
			}

			choiceSessions.Push(newSession);
		}

		return choiceSessions;
	}

	private StorySchema.Choice GetChoiceData(int stepIndex, ChoiceValues choiceValue)
	{
		return new StorySchema.Choice()
		{
			Title = strings.step[stepIndex].GetChoice(choiceValue).title,
			Description = strings.step[stepIndex].GetChoice(choiceValue).description,
			icon = CharacterCreationStringsSchema.Choice.ToStorySchemaIcon(choiceValue)
		};
	}

	#endregion

	#region Event handlers

	private void OnCharacterSelection(object outputData)
	{
		List<StorySchema.Choice> choices = outputData as List<StorySchema.Choice>;
		if(choices.Count > 0)
		{
			selectedChoices.AddRange(choices);
			StartCoroutine(NextCreationStep(choices));
		}
	}

	#endregion

	#region Private methods

	private void PlaceStepButton()
	{
		float yPos;
		switch(creationStep)
		{
		case CreationStep.FirstStep:
		case CreationStep.SecondStep:
		case CreationStep.ThirdStep:
			// This is not the final step yet, then place step button just below the bottom of the current text box
			yPos = CurrentTextBox.transform.localPosition.y - CurrentTextBox.GetHeight() - stepButton.transform.FindChild("ContentStartGrayscale").localPosition.y;
			break;
		case CreationStep.Completed:
			// This is the final step, then place step button exactly between the bottom of the current text box and the bottom margin
			yPos = Mathf.Lerp(
			    CurrentTextBox.transform.localPosition.y - CurrentTextBox.GetHeight(),
			    bottomLeftMargin.localPosition.y,
			    0.5f);
			break;
		default:
			throw new Exception(string.Format("Unexpected creation step: {0}", creationStep.ToString()));
		}

		stepButton.transform.localPosition = new Vector3(0.0f, yPos, 0.0f);

		// Renew button state
		stepButton.GetComponent<CharacterCreationStepButtonController>().IsPlayed = false;
	}

	private void OnAnimationSkipped()
	{
		skipAnimation = true;
	}

	#endregion

	#region Private methods

	private void OnCharacterCreationConfirm(object data)
	{
		stepButton.collider.enabled = false;

		bool confirmed = (bool)data;
		StartCoroutine(ConfirmCoroutine(confirmed));
	}

	// Coroutine executed as last step of the character creation
	private IEnumerator ConfirmCoroutine(bool confirmed)
	{
		// Block all clicks
		PageInputBypass.Instance.Enable();

		// Remove current back handler
		backHandler.Pop();
		backHandler = AndroidBackManager.PushHandler(() => {});

		// Play the step button animations in landscape, skip them otherwise
		ScreenOrientation orientation = DeviceOrientationManager.Instance.orientation;
		if(orientation == ScreenOrientation.LandscapeLeft ||
		   orientation == ScreenOrientation.LandscapeRight)
		{
			// Play Exit animation of active button
			ContentAnimationPlayer animationPlayer = new ContentAnimationPlayer(stepButtonActive, "Exit");
			while(!animationPlayer.HasFinished())
			{
				yield return null;
			}

			// Swap buttons
			stepButtonActive.SetActive(false);
			stepButtonDone.SetActive(true);

			// Play Intro animation of done button
			animationPlayer = new ContentAnimationPlayer(stepButtonDone, "Intro");
			while(!animationPlayer.HasFinished())
			{
				yield return null;
			}
		}
		else
		{
			// Swap buttons
			stepButtonActive.SetActive(false);
			stepButtonDone.SetActive(true);
			ContentAnimationPlayer animationPlayer = new ContentAnimationPlayer(stepButtonDone, "Intro");
			animationPlayer.SkipAnimation();
			yield return null;
		}

		// Display challenge or book
		if(confirmed)
		{
			List<StorySchema.Icon> choices = new List<Icon>();

			// Collect profiling information.
			List<string> flurryArgs = new List<string>();
			int i = 0;
			string[] finalIndentifierLabels = {"main", "weapon", "kai1", "kai2", "kai3", "kai4"};
			string[] finalIndentifiers = new string[6];
			foreach(StorySchema.Choice sc in selectedChoices)
			{
				choices.Add(sc.icon);

				flurryArgs.Add(finalIndentifierLabels[i]);
				flurryArgs.Add(finalIndentifiers[i] = sc.icon.ToString().Replace("Act", string.Empty).Replace("Kai", string.Empty));

				++i;
			}

			flurryArgs.Add("@profile");
			flurryArgs.Add(string.Join(" ", finalIndentifiers));
			flurryArgs.Add("kaiprofile");
			flurryArgs.Add(string.Join(" ", finalIndentifiers, 2, 4));
			flurryArgs.Add("date");
			flurryArgs.Add(DateTime.UtcNow.ToString("dd-MM-yyyy"));
			Flurry.EndTimedEvent("GAME_CREATED_WITH_PROFILE", flurryArgs.ToArray());

			LWApplication app = LWApplication.GetInstance();
			app.CharacterCreationChoices = choices;

			// Show intro movie
			Registry settings = app.Settings;
			string filename = settings.GetString("Book/Intro/Movie", string.Empty);
			AudioManager.instance.StopMusic(delegate {
			    BookGuiManager.Instance.PlayMovieFullscreen(filename, delegate {
			        Book.Instance.PushMenuPage(PageTypeEnum.LoadingMenu);
			        Book.Instance.FullFlip(Flip.FlipType.FORWARD_CENTER, delegate
			        {
			            PageInputBypass.Instance.Disable();
			        });
			    });
			});
		}
		else
		{
			Flurry.EndTimedEvent("GAME_CREATED_WITH_PROFILE", new string[] {"canceled", "true"});

			// Send user back to character creation
			Book.Instance.PushMenuPage(PageTypeEnum.CharacterCreation);
			Book.Instance.FullFlip(Flip.FlipType.FORWARD_CENTER, delegate
			{
				PageInputBypass.Instance.Disable();
			});
		}

		// Remove the temporary back handler
		backHandler.Pop();
}

	#endregion

}
