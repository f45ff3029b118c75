/*
 * Tracks which menu page is current as a small state machine. PushMenuPage moves between the four
 * states for allowed page types and throws on any other. GetCurrentPageType maps the state back to
 * its page type.
 */
using System;
using UnityEngine;

public class MenuFlowState {
	public enum StateEnum {
		MainMenu,
		CharacterCreation,
		StoryLoadingMenu,
		BeforeDisposingMenu
	}
	
	private StateEnum state;
	
	public MenuFlowState(StateEnum initialState) {
		state = initialState;
	}

	public StateEnum State {
		get {
			return state;
		}
	}
	
	/// <summary>
	/// Allowed moves: MainMenu goes to CharacterCreation or LoadingMenu. CharacterCreation goes to
	/// MainMenu or LoadingMenu, and pushing CharacterCreation again changes nothing.
	/// StoryLoadingMenu goes to MainMenu or EmptyMenu. BeforeDisposingMenu accepts no push.
	/// </summary>
	public void PushMenuPage(PageTypeEnum pageType) {
		if (state == StateEnum.MainMenu) {
			if (pageType == PageTypeEnum.CharacterCreation) {
				state = StateEnum.CharacterCreation;
				return;
			} else if (pageType == PageTypeEnum.LoadingMenu) {
				state = StateEnum.StoryLoadingMenu;
				return;
			}
		} else if (state == StateEnum.CharacterCreation) {
			if (pageType == PageTypeEnum.MainMenu) {
				state = StateEnum.MainMenu;
				return;
			} else if (pageType == PageTypeEnum.LoadingMenu) {
				state = StateEnum.StoryLoadingMenu;
				return;
			} else if (pageType == PageTypeEnum.CharacterCreation) {
				return;
			}
		} else if (state == StateEnum.StoryLoadingMenu) {
			if (pageType == PageTypeEnum.EmptyMenu) {
				state = StateEnum.BeforeDisposingMenu;
				return;
			} else if (pageType == PageTypeEnum.MainMenu) {
				state = StateEnum.MainMenu;
				return;
			}
		}
		
		// Every pair not handled above ends here, e.g. pushing LoadingMenu while already in
		// StoryLoadingMenu.
		throw new Exception(string.Format("PushMenuPage({0}) not allowed in state: {1}", pageType.ToString(), state.ToString()));
	}
	
	public PageTypeEnum GetCurrentPageType() {
		switch (state) {
			case StateEnum.MainMenu:
				return PageTypeEnum.MainMenu;
			case StateEnum.CharacterCreation:
				return PageTypeEnum.CharacterCreation;
			case StateEnum.StoryLoadingMenu:
				return PageTypeEnum.LoadingMenu;
			case StateEnum.BeforeDisposingMenu:
				return PageTypeEnum.EmptyMenu;
			default:
				throw new Exception(string.Format("Unknown page type in state {0}", state.ToString()));
		}
	}
}
