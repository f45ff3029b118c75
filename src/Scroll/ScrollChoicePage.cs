using System;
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
	public class ChoiceOutput
	{
		public Choice choice;
		public string destination;
		public bool successStatus;
	}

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
	ChoiceOutput            choiceOutput;

	// Shows the current branch's choices again, after the player's state changed (e.g. a belt item was used).
	public static void RefreshChoices()
	{
		if (instance != null && instance.gameObject.activeInHierarchy && instance.branch != null) {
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
		branch = inputData as OutcomeBranch;
		choiceOutput = null;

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

		// Hand the confirmed choice on; leaving the page without confirming one decides nothing.
		if (choiceOutput != null && onExit != null) {
			ChoiceOutput output = choiceOutput;
			choiceOutput = null;
			onExit(output);
		}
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

		// The choice succeeds when its first goto is the one taken.
		string firstGotoDestination = null;
		if (choice.effects != null) {
			foreach (Effect effect in choice.effects) {
				if (effect is EffectGoto) {
					firstGotoDestination = Effect.FindFirstValidGoto(new Effect[] { effect });
					break;
				}
			}
		}

		string destination = Effect.EvalImmediateEffects(choice.effects);

		ChoiceOutput output = new ChoiceOutput();
		output.choice = choice;
		output.destination = destination;
		output.successStatus = firstGotoDestination == null || firstGotoDestination == destination;

		choiceOutput = output;
		BookstandFsm.Instance.OnEvent((BookstandFsm.BookstandState state) => {
			state.OnFocusChange(BookstandFsm.FocusType.Book);
		});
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
