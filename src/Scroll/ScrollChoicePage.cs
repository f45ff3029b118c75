using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using StorySchema;

/// <summary>
/// The scroll page of a story branch: shows the branch's choices on a circular menu,
/// shows the selected choice's description and, when one is confirmed, evaluates its effects
/// and hands the choice, its destination and its success to the exit delegate.
/// </summary>
public class ScrollChoicePage : ScrollPage
{
	/// <summary>
	/// What the exit delegate receives. successStatus is true unless a QTE failed or the choice's
	/// first goto was not the destination taken.
	/// </summary>
	public class ChoiceOutput
	{
		public Choice choice;
		public string destination;
		public bool successStatus;
	}

	/// <summary>
	/// Lets the static RefreshChoices reach the page. Only the same object clears it in OnDestroy,
	/// so a newer page is never unset by an older one.
	/// </summary>
	private static ScrollChoicePage instance;

	public UniTextBox       currentChoiceText;
	public UniTextBox       currentChoiceTextSegue;
	public GameObject       menuPrefab;
	public Transform        menuPosition;

	CircularMenuRoot        menu;
	OutcomeBranch           branch;
	Dictionary<IconKey, Choice> choiceMap;
	Action<object>          onExit;
	Vector3                 originalChoiceTextPosition;
	float                   qteResult;

	// Shows the current branch's choices again, after the player's state changed (e.g. a belt item was used).
	public static void RefreshChoices()
	{
		// FinalizePage sets branch to null, so a page that has already closed is not refreshed.
		if (instance != null && instance.gameObject.activeInHierarchy && instance.branch != null) {
			// SetChoices only adds options, so the menu is emptied first.
			instance.menu.ResetMenu();
			instance.SetChoices(instance.branch);
		}
	}

	#region Inherited members.

	public override ScrollPageType GetPageType()
	{
		return ScrollPageType.ScrollBranch;
	}

	// Pass the branch whose choices are shown.
	public override void InitializePage(object inputData, Action<object> outputDelegate)
	{
		onExit = outputDelegate;
		// inputData must be an OutcomeBranch. Anything else leaves branch null, and SetChoices
		// then fails on it.
		branch = inputData as OutcomeBranch;

		SetChoiceText(GUILocalization.Instance.Localize("BRANCH_CHOICE_PROMPT", "Make your choice!"));
		SetChoices(branch);
	}

	public override void FinalizePage()
	{
		branch = null;
		choiceMap.Clear();
		menu.ResetMenu();
	}

	public override void FocusLost()
	{
		Scroll.Instance.RestorePreviousContent();

		DeselectCheckboxes();
		menu.DisableCurrentConfirm();
	}

	public override bool CanBeRestored()
	{
		return false;
	}

	public override string[] GetTutorials()
	{
		return new string[] {"BookMultipleChoice"};
	}

	protected override void WillPlayExitAnimation()
	{
		base.WillPlayExitAnimation();
		menu.DisableCurrentOption();
		menu.DisableCurrentConfirm();
	}

	#endregion

	#region Unity events.

	protected override void Awake()
	{
		base.Awake();
		instance = this;
		choiceMap = new Dictionary<IconKey, Choice>();
		// Saved before SetChoiceText ever moves the text, so the text can always be put back here.
		originalChoiceTextPosition = currentChoiceText.transform.localPosition;

		CreateChoiceMenu();
	}

	void OnDestroy()
	{
		if (instance == this) {
			instance = null;
		}
	}

	#endregion

	#region Menu Setup

	void CreateChoiceMenu()
	{
		GameObject menuObject = Instantiate(menuPrefab) as GameObject;
		NGUITools.SetLayer(menuObject, gameObject.layer);
		menu = menuObject.GetComponent<CircularMenuRoot>();

		menu.transform.parent = menuPosition.transform;
		menu.transform.localPosition = Vector3.zero;
		menu.transform.localRotation = Quaternion.identity;
		menu.transform.localScale = Vector3.one;
	}

	void SetChoices(OutcomeBranch outcome)
	{
		choiceMap.Clear();
		foreach (Choice choice in outcome.choice) {
			// Choices sharing an icon get increasing indices, so three choices with one icon
			// become keys 0, 1 and 2.
			IconKey key = new IconKey(choice.icon, 0);
			while (choiceMap.ContainsKey(key)) {
				key.index += 1;
			}
			choiceMap.Add(key, choice);
			menu.ShowOption(key, OnOptionSelected, OnOptionConfirmed);
		}
		menu.PositionOptions();
	}

	#endregion

	#region Action handlers

	private void SetChoiceText(string choiceText)
	{
		currentChoiceText.text = choiceText;
		currentChoiceText.FormatText(null, false);
		// Apply the tri-line rule
		int pivot = currentChoiceText.TruncateToLines(3);
		if (pivot > 0) {
			Vector3 pos = originalChoiceTextPosition;
			// The first three lines move up 42 to leave room for the segue. The segue sits half of
			// three rows' height below them.
			pos.y += 42.0f;
			currentChoiceText.transform.localPosition = pos;

			currentChoiceTextSegue.enabled = true;
			currentChoiceTextSegue.text = choiceText.Substring(pivot);
			currentChoiceTextSegue.FormatText(null, false);
			pos.y -= Mathf.Ceil(currentChoiceText.GetHeightWithRows(3) * 0.5f);
			currentChoiceTextSegue.transform.localPosition = pos;
		} else {
			currentChoiceText.transform.localPosition = originalChoiceTextPosition;
			currentChoiceTextSegue.enabled = false;
		}
	}

	private void OnOptionSelected(IconKey type)
	{
		Choice choice = choiceMap[type];
		SetChoiceText(choice.Description);
	}

	private void OnOptionConfirmed(IconKey type)
	{
		Choice choice = choiceMap[type];

		// A choice that holds a QTE is decided by the QTE.
		if (choice.effects != null) {
			foreach (Effect effect in choice.effects) {
				// Only the first QTE whose condition is met is played. The choice's other effects
				// are evaluated after the QTEs end.
				if (effect is EffectQTE && effect.IsConditionMet()) {
					StartCoroutine(PlayQTE(choice, effect as EffectQTE));
					return;
				}
			}
		}

		// The choice succeeds when its first goto is the one taken.
		string firstGotoDestination = null;
		if (choice.effects != null) {
			foreach (Effect effect in choice.effects) {
				if (effect is EffectGoto) {
					// Only the first goto effect counts, even if a later one is the one taken.
					firstGotoDestination = Effect.FindFirstValidGoto(new Effect[] { effect });
					break;
				}
			}
		}

		string destination = Effect.EvalImmediateEffects(choice.effects);
		// A choice with no goto always succeeds.
		Exit(choice, destination, firstGotoDestination == null || firstGotoDestination == destination);
	}

	// The QTEs of the effect's configuration, one after the other on the circular menu; the choice succeeds if all of them do.
	private IEnumerator PlayQTE(Choice choice, EffectQTE qte)
	{
		LWQTEConfiguration configuration = BookResourceManager.GetQTEConfiguration(qte.type);
		menu.DisableObjectsForQte();
		menu.EnableObjectsForQte();
		bool success = true;
		foreach (LWQTEData data in configuration.qteList) {
			menu.SetQTEIcon(data.QteIconAtlas, data.QteIconName, data.FlipQteIcon);
			// -1 means no result yet. The widget sends 0..1. With no widget the result stays -1
			// and fails any threshold above -1.
			qteResult = -1f;
			GameObject prefab = data.GetQtePrefab();
			GameObject widget = prefab != null ? Instantiate(prefab) as GameObject : null;
			if (widget != null) {
				CircularMenuRoot.AttachToParent(widget, menu.transform.FindChild("QteRoot").gameObject);
				LWQTE widgetQte = widget.GetComponent<LWQTE>();
				widgetQte.resultTarget = gameObject;
				// This must stay the name of OnBookQTEResult, since the widget sends its result as
				// a message by this name.
				widgetQte.OutputHandler = "OnBookQTEResult";
				StartQTE(widgetQte, data);
			}
			while (widget != null && qteResult < 0f) {
				yield return null;
			}
			if (widget != null) {
				Destroy(widget);
			}
			// The first failed QTE ends the sequence, and the remaining ones are not played.
			if (qteResult < data.SuccessThreshold) {
				success = false;
				break;
			}
		}

		// the menu shown for the QTE gives way to a new one for the next choices
		Destroy(menu.gameObject);
		CreateChoiceMenu();
		// The destination comes from the QTE's onSuccess or onFailure, not from the evaluated
		// effects.
		Effect.EvalImmediateEffects(choice.effects);
		Exit(choice, success ? qte.onSuccess : qte.onFailure, success);
	}

	// Gives the widget the settings of its QTE's data and starts it, for the kinds of QTE the story's choices hold.
	private static void StartQTE(LWQTE widget, LWQTEData data)
	{
		if (widget is LWPrecisionQTE) {
			LWPrecisionQTE precision = widget as LWPrecisionQTE;
			// The data of a precision widget must be LWPrecisionQTEData, or the settings below
			// fail on null.
			LWPrecisionQTEData precisionData = data as LWPrecisionQTEData;
			precision.Seconds = precisionData.Seconds;
			precision.ScaleAmountCurve = precisionData.ScaleAmountCurve;
			precision.SuccessCurve = precisionData.SuccessCurve;
			precision.Enable();
		}
	}

	// The result of the QTE being played (0..1), sent by its widget.
	private void OnBookQTEResult(float successPercentage)
	{
		qteResult = successPercentage;
	}

	private void Exit(Choice choice, string destination, bool successStatus)
	{
		ChoiceOutput output = new ChoiceOutput();
		output.choice = choice;
		output.destination = destination;
		output.successStatus = successStatus;

		// The exit delegate takes the focus back to the book; leaving the page without confirming a choice decides nothing.
		if (onExit != null) {
			onExit(output);
		}
	}

	#endregion

	#region Utilities

	private void DeselectCheckboxes()
	{
		UICheckbox[] checkBoxes = GetComponentsInChildren<UICheckbox>();
		foreach (UICheckbox checkBox in checkBoxes) {
			checkBox.isChecked = false;
		}
	}

	#endregion
}
