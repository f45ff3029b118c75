/*
 * Shows one technique notch on the sword progress bar. It switches the background, icon and icon
 * scale between a locked and an unlocked look, based on how many Sword of the Sun techniques the
 * player has unlocked. Its start and end transforms give the notch's x extents, which the sword
 * bar uses to place its fill.
 */
using UnityEngine;

public class EndChapterSwordTechniqueStat : MonoBehaviour {
	
	public int techniqueId;
	
	public UISprite background;
	public UIAtlas backgroundAtlas;
	public string bkgLockSprite;
	public string bkgUnlockSprite;
	
	public UISprite icon;
	public UIAtlas iconLockAtlas;
	public string iconLockSprite;
	
	public Transform start;
	public Transform end;

	public float unlockedIconScaleFactor;
	
	private PlayerState playerState;
	
	private bool forceUpdate;
	private bool isUnlocked;

	public void UpdateTechniqueStatus(bool visualEffectOnChanged) {
		bool visuallyUnlocked = GetUnlockedStatus();
		// forceUpdate, set in Awake, makes the first call draw even though isUnlocked defaults to
		// false.
		if (forceUpdate || isUnlocked != visuallyUnlocked) {
			forceUpdate = false;
			isUnlocked = visuallyUnlocked;

			LWItemTechnique technique = GetTechnique();

			// Updated visual
			background.atlas = backgroundAtlas;
			if (isUnlocked) {
				background.spriteName = bkgUnlockSprite;
				icon.atlas = technique.IconAtlasBook;
				// Unlocked notches use the technique's "_pressed" sprite variant from its book
				// atlas.
				icon.spriteName = string.Format("{0}_pressed", technique.IconName);
				icon.transform.parent.localScale = new Vector3(unlockedIconScaleFactor, unlockedIconScaleFactor, 1);
			}
			else {
				background.spriteName = bkgLockSprite;
				icon.atlas = iconLockAtlas;
				icon.spriteName = iconLockSprite;
				icon.transform.parent.localScale = Vector3.one;
			}
			icon.MakePixelPerfect();
			background.MakePixelPerfect();
		}
	}

	public float GetStartPositionX() {
		// Adds the child's local x to this notch's local x. The result is in the parent's space
		// and ignores this object's scale and rotation.
		return transform.localPosition.x + start.localPosition.x;
	}

	public float GetEndPositionX() {
		return transform.localPosition.x + end.localPosition.x;
	}

	private void Awake() {
		forceUpdate = true;
	}
	
	private void OnEnable() {
		playerState = LWApplication.GetInstance().CurrentPlayerState;
		UpdateTechniqueStatus(false);
	}

	private LWItemTechnique GetTechnique() {
		return playerState.GetTechniques(playerState.Equipment.SwordOfTheSun)[techniqueId];
	}
	
	private bool GetUnlockedStatus() {
		// techniqueId is zero-based: with 2 techniques unlocked, ids 0 and 1 show as unlocked.
		return playerState.GetNumUnlockedTechniques(playerState.Equipment.SwordOfTheSun) > techniqueId;
	}
}
