using System;
using UnityEngine;
using System.Collections.Generic;

/**
 * This provides access to the initial Gui State and all elements in it.
 */
public class LWPlayerGui : MonoBehaviour
{	
	// GUI Elements in the PlayerbaseGui
	public GameObject barsGui;
	public GameObject kaiButton;
	public GameObject beltGui;
	public GameObject pauseMask;
	public GameObject enemyBarsGui;
	
	public LWConsumablePowerGui healthBar;
	public LWConsumablePowerGui kaiBar;
	public LWConsumablePowerGui enduranceBar;
	public LWConsumablePowerGui shadowBar;
	public GameObject[] shadowSteps;
	public LWTacticalTimeGUI tacticalProgressBar;
	public LWPlayerGuiElement pauseButton;

	// non standard gui elements
	public LWConsumablePowerGui enemyHealthBar;
	public LWConsumablePowerGui darkLonewolfHealthBar;
	public LWConsumablePowerGui enemyKaiBar;
	public LWConsumablePowerGui enemyManaBar;
	public LWConsumablePowerGui enemyEnduranceBar;
	public LWBuffsBar enemyBuffsBar;
	public Transform enemyBuffsBar1;
	public Transform enemyBuffsBar2;
	public Transform enemyBuffsBar3;
	public UISprite enemyHeadIcon;
	public UISprite gunzarAmuletIcon;
	public GameObject darkLonewolfHeadIcon;
	private LWGameButton kaiGameButton;

	// belt1
	private LWBeltGui lwBeltGui;
	private LWPlayerGuiElement beltGuiElement;
	
	// weapon gui
	public RangedWeaponGui rangedWeaponGui;
	
	public DamageCounterManager damageCounterManager;
		
	// player counters
	public DigitalCounterScreen playerDamageCounter;
	public DigitalCounterScreen playerCureCounter;
	public DigitalCounterScreen playerDebuffCounter;
	public LWBuffsBar playerBuffsBar;

	// selectors
	public CombatGuiActionSelector weaponsActionSelector;
	public CombatGuiActionSelector rangedActionSelector;
	public CombatGuiActionSelector sosActionSelector;
	public GameObject kaiActionSelector;
	public GameObject genericSelectorPrefab;
	private Dictionary<Transform, CombatGuiActionSelector> genericSelectors;

	// game over menu
	public CombatGameOverMenu gameOverMenu;

	// pause menu
	private GameObject pauseMenuPrefab;
	public Transform pauseMenuRoot;
	[HideInInspector]
	public PausePopup pauseMenu;
	
	// armor
    public UISprite armorDamageIcon;
    public string armorDurabilityStepIcon1;
    public string armorDurabilityStepIcon0;
    private int previousDurabilityStep;
    public UnscaledAnimationPlayer armorDamageGlow;

	// achievements
	public LWCombatAchievementNotifier achievementNotifier;
	
	private void Awake ()
	{	
		kaiGameButton = kaiActionSelector.GetComponent<LWGameButton>();
		lwBeltGui = beltGui.GetComponent<LWBeltGui>();
		beltGuiElement = beltGui.GetComponent<LWPlayerGuiElement>();
		genericSelectors = new Dictionary<Transform, CombatGuiActionSelector>();
		
		pauseMenuPrefab = Resources.Load ("Combat/Prefabs/Gui/PauseMenuPrefab") as GameObject;
		GameObject pauseMenuClone = Instantiate (pauseMenuPrefab) as GameObject;
		Transform pauseMenuTransform = pauseMenuClone.transform;
		pauseMenuTransform.parent = pauseMenuRoot;
		pauseMenuTransform.localPosition = Vector3.zero;
		pauseMenuTransform.localScale = Vector3.one;
		pauseMenu = pauseMenuClone.GetComponent<PausePopup>();
		pauseMenuClone.SetActive (false);
		
		previousDurabilityStep = 0;
	}
	
	public void Start ()
	{
	    shadowBar.gameObject.SetActive (false);
	}
	
	/*
     * Makes everything visible
     * 
     * This method is not intended to be called directly, the GuiManager()
     * is supposed to be used instead.
     */
	public void ShowAll ()
	{
		barsGui.SetActive (true);
		
		beltGuiElement.Opaque ();
		beltGui.SetActive (true);
		
		kaiGameButton.Show();
		
		pauseButton.Opaque ();

		enemyBarsGui.SetActive(true);
		
		ShowArmorDurability();
		
		LWArenaManager.guiManager.ResetGui();
	}
	
	/*
	 * Makes everything invisible
	 * 
	 * This method is not intended to be called directly, the GuiManager()
	 * is supposed to be used instead.
	 */
	public void HideAll ()
	{
		barsGui.SetActive (false);
		
		beltGuiElement.Hide ();
		beltGui.SetActive (false);
		
		kaiGameButton.Hide();
		
		pauseButton.Hide ();

		enemyBarsGui.SetActive(false);
		
		HideArmorDurability();
	}
	
	// globals state functions
	public void DisableBelt ()
	{
		beltGuiElement.Transparent ();
	}
	
	public void DisableKai ()
	{
		kaiGameButton.Hide();
	}
	
	public void EnableBelt ()
	{
		beltGuiElement.Opaque ();			
	}
	
	public void EnableKai ()
	{
		kaiGameButton.Show();
	}

	public void EnablePause ()
	{
		pauseButton.Opaque ();
	}

	public void HideBelt ()
	{
		beltGuiElement.Hide ();		
	}
	
	public void HideKai ()
	{
		kaiGameButton.Hide();
	}
	
	public void HidePause ()
	{
		pauseButton.Hide ();
	}
	
	public void ShowEnemyBars ()
	{
		enemyBarsGui.SetActive(true);
	}
	
	public void HideEnemyBars ()
	{
		enemyBarsGui.SetActive(false);
	}
	
	public void ShowArmorDurability ()
	{
        armorDamageIcon.transform.parent.gameObject.SetActive(true);
	}
	
	public void HideArmorDurability ()
	{
	    armorDamageIcon.transform.parent.gameObject.SetActive(false);
	}
	
	/**
	 * Shows the generic action selector that is used for special cases like: Harvest,
	 * open chest, touch statue, read inscription, consume potion...
	 * 
	 * PRE: 
	 * - No other generic selector is being shown at this time with the same transform
	 */
	public void ShowGenericSelector (Transform selectorTarget, EventHandler onClickAction, object param = null)
	{
		if (genericSelectors.ContainsKey (selectorTarget))
		{
			throw new Exception ("A generic selector for the same transform is already shown!");
		}
		GameObject genericSelectorClone = Instantiate (genericSelectorPrefab) as GameObject;
		Transform genericSelectorTransform = genericSelectorClone.transform;
		genericSelectorTransform.parent = transform;
		genericSelectorTransform.localPosition = Vector3.zero;
		genericSelectorTransform.localRotation = Quaternion.identity;
		genericSelectorTransform.localScale = new Vector3 (1.5f, 1.5f, 1f);
		CombatGuiActionSelector actionSelector = genericSelectorClone.GetComponent<CombatGuiActionSelector>();
		actionSelector.SetTarget (selectorTarget);
		actionSelector.SetClickAction (onClickAction, param);
		actionSelector.Show ();
		actionSelector.Selectable = true;
		genericSelectors.Add (selectorTarget, actionSelector);
	}

	/**
	 * Hides and destroys a generic selector
	 * 
	 * PRE: 
	 * - The specified generic selector is being shown
	 */
	public void HideGenericSelector (Transform selectorTarget)
	{
		if (!genericSelectors.ContainsKey (selectorTarget))
		{
			throw new Exception ("There is no shown generic selector for the specified transform.");
		}
		CombatGuiActionSelector selector = genericSelectors [selectorTarget];
		genericSelectors.Remove (selectorTarget);
		selector.Hide ();
		Destroy (selector.gameObject);
	}

	public void HideAllGenericSelectors ()
	{
		foreach (CombatGuiActionSelector selector in genericSelectors.Values)
		{
			selector.Hide ();
			Destroy (selector.gameObject);
		}
		genericSelectors.Clear ();
	}
	
	/**
	 * Updates the HUD based on what are the current values for the specified enemy.
	 * It will show bars for the specific consumable and update it's values with the values
	 * obtained from the consumable template.
	 * 
	 * The type of consumable is able to be told by checking the value of showKaiBar.
	 * If showKaibar == true, then it means the enemy has an Kai consumable; else it has
	 * a Endurance consumable.
	 * 
	 * PRE: nothing.
	 */
	public void SetPlayerTarget (LWFighter target)
	{
		int numberOfBarsShown = 1;
		if ((target as LWEnemy).GetType () == EnemyType.DARK_LONEWOLF)
		{
			enemyHealthBar.Hide ();
			darkLonewolfHealthBar.Show ();
			darkLonewolfHealthBar.ConsumablePower = target.GetHealth ();
			darkLonewolfHeadIcon.SetActive(true);
			enemyHeadIcon.enabled = false;
		}
		else 
		{
			enemyHealthBar.Show ();
			enemyHealthBar.ConsumablePower = target.GetHealth ();
			darkLonewolfHealthBar.Hide ();
			darkLonewolfHeadIcon.SetActive(false);
			enemyHeadIcon.enabled = true;
			string headIcon = string.Format("en_bar_icon_{0}", (target as LWEnemy).GetType().ToString().ToLower());
			if (enemyHeadIcon.atlas.GetSprite(headIcon) != null)
			{
				enemyHeadIcon.spriteName = headIcon;
				enemyHeadIcon.MakePixelPerfect ();
				enemyHeadIcon.MarkAsChanged();
			}
		}
		
		if (target.showKaiBar && (target as LWEnemy).GetType () != EnemyType.GUNZAR)
		{
			numberOfBarsShown = 2;
			enemyKaiBar.Show ();
			enemyKaiBar.ConsumablePower = target.GetKai ();
		} 
		else 
		{
			enemyKaiBar.Hide ();
		}
		
		if (target.showKaiBar && (target as LWEnemy).GetType () == EnemyType.GUNZAR)
		{
			numberOfBarsShown = 2;
			enemyManaBar.Show ();
			enemyManaBar.ConsumablePower = target.GetKai ();
			gunzarAmuletIcon.enabled = true;
		} 
		else 
		{
			enemyManaBar.Hide ();
			gunzarAmuletIcon.enabled = false;
		}
		
		if (target.showEnduranceBar)
		{
			numberOfBarsShown = 3;
			enemyEnduranceBar.Show ();
			enemyEnduranceBar.ConsumablePower = target.GetEndurance ();
		} 
		else 
		{
			enemyEnduranceBar.Hide ();
		}
		
		Vector3 enemyBuffBarPosition = enemyBuffsBar.transform.localPosition;
		switch (numberOfBarsShown)
		{
			case 1: 
				enemyBuffBarPosition.y = enemyBuffsBar1.localPosition.y;
				break;
			case 2: 
				enemyBuffBarPosition.y = enemyBuffsBar2.localPosition.y;
				break;
			case 3: 
				enemyBuffBarPosition.y = enemyBuffsBar3.localPosition.y;
				break;
		}
		enemyBuffsBar.transform.localPosition = enemyBuffBarPosition; 
		
		enemyBuffsBar.ShowBuffImediate (target);
		
		foreach (TweenScale scaleTween in enemyBarsGui.GetAllComponentsInChildren<TweenScale> ())
		{
			scaleTween.Reset ();
			scaleTween.Play (false);
		}
	}
	
	public void SetBeltBag (LWItemContainer bag)
	{
		lwBeltGui.Belt = bag;		
	}
	
	/*
	 * Show values of damage done to enemies
	 */
	public void ShowEnemyDamagePoints (Transform enemyTransform, float fixedWorldY, int damage, bool isCritic)
	{
		damageCounterManager.ShowEnemyDamagePoints (enemyTransform, fixedWorldY, damage, isCritic);
	}
	
	/*
	 * Show values of debuff damage done to enemies
	 */
	public void ShowEnemyDebuffDamagePoints (Transform enemyTransform, float fixedWorldY, int damage)
	{
		damageCounterManager.ShowEnemyDebuffDamagePoints (enemyTransform, fixedWorldY, damage);
	}
	
	/*
	 * Show values of cure given to enemies
	 */
	public void ShowEnemyCurePoints (Transform enemyTransform, float fixedWorldY, int curePoints)
	{
		damageCounterManager.ShowEnemyCurePoints (enemyTransform, fixedWorldY, curePoints);
	}
	
	/*
	 * Show the icons of buffs applied to enemies
	 */
	public void ShowEnemyBuff (Transform enemyTransform, float fixedWorldY, BuffId type, bool immune = false)
	{
		damageCounterManager.ShowEnemyBuff (enemyTransform, fixedWorldY, type, immune);
	}
	
	/*
	 * Show the icons of buffs removed from enemies
	 */
	public void ShowEnemyBuffRemoval (Transform enemyTransform, float fixedWorldY, BuffId type)
	{
		damageCounterManager.ShowEnemyRemoveBuff (enemyTransform, fixedWorldY, type, false);
	}
	
	/*
	 * Show the icons of miss attack to enemies
	 */
	public void ShowEnemyMiss (Transform enemyTransform, float fixedWorldY)
	{
		damageCounterManager.ShowEnemyMiss (enemyTransform, fixedWorldY);
	}
	
	/*
	 * Show the icons of immune attack to enemies
	 */
	public void ShowEnemyImmune (Transform enemyTransform, float fixedWorldY)
	{
		damageCounterManager.ShowEnemyImmune (enemyTransform, fixedWorldY);
	}
	
	private bool IsDamageActive()
	{
		LWApplication app = LWApplication.GetInstance();
		var userPreferences = app.UserPrefs;
		return userPreferences.GetBool("Options/ShowDamageInCombat", false); 
	}
	
	/*
	 * Show values of damage done by enemies
	 */
	public void ShowPlayerDamagePoints (Transform playerTransform, float fixedWorldY, int damage, bool isCritic)
	{
		if(!IsDamageActive())
		{
			return;
		}
		
		playerDamageCounter.gameObject.SetActive (true);
		playerDamageCounter.SetColor (isCritic ? Color.yellow : Color.white);
		playerDamageCounter.SetTargetTransform (playerTransform, fixedWorldY);		
		playerDamageCounter.PopAnimation ();
		playerDamageCounter.FadeOutAfter (1f);
		playerDamageCounter.LiftAnimation (0.4f);
		playerDamageCounter.ShowNumericValue (damage, DigitalCounterOverwriteMode.SUM);
		if (damage == 0)
		{
			playerDamageCounter.SetCounterActive (false);
 		}
		else
		{
			playerDamageCounter.SetCounterActive (true);
		}
		
	}

	/*
	 * Show values of cure applied to player
	 */
	public void ShowPlayerCurePoints (Transform playerTransform, float fixedWorldY, int curePoints)
	{
		if(!IsDamageActive())
		{
			return;
		}
		playerCureCounter.gameObject.SetActive (true);
		playerCureCounter.SetColor (Color.green);
		playerCureCounter.SetTargetTransform (playerTransform, fixedWorldY);
		playerCureCounter.PopAnimation ();
		playerCureCounter.FadeOutAfter (1f);
		playerCureCounter.LiftAnimation (0.4f);
		playerCureCounter.ShowNumericValue (curePoints, DigitalCounterOverwriteMode.SUBSTITUTE);
	}

	/*
	 * Show values of debuff damage applied to player
	 */
	public void ShowPlayerDebuffDamagePoints (Transform playerTransform, float fixedWorldY, int damage)
	{
		if(!IsDamageActive())
		{
			return;
		}
		playerDebuffCounter.gameObject.SetActive (true);
		playerDebuffCounter.SetColor (Color.red);
		playerDebuffCounter.SetTargetTransform (playerTransform, fixedWorldY);
		playerDebuffCounter.PopAnimation ();
		playerDebuffCounter.FadeOutAfter (1f);
		playerDebuffCounter.LiftAnimation (0.4f);
		playerDebuffCounter.ShowNumericValue (damage, DigitalCounterOverwriteMode.SUBSTITUTE);
	}

	/*
	 * Show the icons of buffs applied to the player
	 */
	public void ShowPlayerBuff (Transform playerTransform, float fixedWorldY, BuffId type, bool immune = false)
	{
		if(!IsDamageActive())
		{
			return;
		}
		playerDamageCounter.ShowApplyBuffIcon (type, immune);
		
		if (playerDamageCounter.GetValue() == 0)
		{
			playerDamageCounter.SetCounterActive (false);
		}
		else
		{
			playerDamageCounter.SetCounterActive (true);
		}
		playerDamageCounter.gameObject.SetActive (true);
		playerDamageCounter.SetTargetTransform (playerTransform, fixedWorldY);		
		playerDamageCounter.PopAnimation ();
		playerDamageCounter.FadeOutAfter (1f);
		playerDamageCounter.LiftAnimation (0.3f);
	}

	/*
	 * Show the icons of buffs removed from the player
	 */
	public void ShowPlayerBuffRemoval (Transform playerTransform, float fixedWorldY, BuffId type)
	{
		if(!IsDamageActive())
		{
			return;
		}
		playerDamageCounter.ShowRemoveBuffIcon (type);
		
		if (playerDamageCounter.GetValue() == 0)
		{
			playerDamageCounter.SetCounterActive (false);
		}
		else
		{
			playerDamageCounter.SetCounterActive (true);
		}
		playerDamageCounter.gameObject.SetActive (true);
		playerDamageCounter.SetTargetTransform (playerTransform, fixedWorldY);		
		playerDamageCounter.PopAnimation ();
		playerDamageCounter.FadeOutAfter (1f);
		playerDamageCounter.LiftAnimation (0.3f);
	}
	
	/*
	 * Show the buff applied on a enemy on the enemy bar
	 * 
	 * PRE: the BuffId as already been added to the enemy
	 */
	public void ShowEnemyBuffOnBar (LWFighter enemy, BuffId buffId)
	{
		if (LWArenaManager.combatManager.IsPlayerTarget (enemy))
		{
			enemyBuffsBar.ShowBuffImediate (enemy);
		}
	}
	
	public void HideEnemyBuffFromBar (LWFighter enemy, BuffId buffId)
	{
		if (LWArenaManager.combatManager.IsPlayerTarget (enemy))
		{
			enemyBuffsBar.ShowBuffImediate (enemy);
		}
	}
	
	/*
	 * Show the buff applied on the player on the player bar
	 * 
	 * PRE: the BuffId as already been added to the player
	 */
	public void ShowPlayerBuffOnBar (LWFighter player, BuffId buffId)
	{
		playerBuffsBar.ShowBuffImediate (player);
	}
	
	public void HidePlayerBuffFromBar (LWFighter player, BuffId buffId)
	{
		playerBuffsBar.ShowBuffImediate (player);
	}
	
	public void UpdatePlayerBars ()
	{
		healthBar.UpdateBarSize ();
		kaiBar.UpdateBarSize ();
		enduranceBar.UpdateBarSize ();
	}
	
	public void ShowDeathMessage ()
	{
		gameOverMenu.ShowDeathMessage ();
	}
	
	public void ShowGameOverMenu (CombatGameOverMenu.OnDecisionMadeDelegate onDecisionMade)
	{
		gameOverMenu.EnableMenu (onDecisionMade);
	}
	
	public void HideGameOverMenu ()
	{
		gameOverMenu.gameObject.SetActive (false);
	}

	public void NotifyAchievement (string iconName)
	{
	}
	
	public void SetArmorDurabilityStep (int step)
	{
	    if(armorDamageIcon != null)
	    {
	        switch(step)
	        {
	            case 2:
	                armorDamageIcon.enabled = false;
	                return;
	            case 1:
	                armorDamageIcon.spriteName = armorDurabilityStepIcon1;
	                break;
	            case 0:
	                armorDamageIcon.spriteName = armorDurabilityStepIcon0;
	                break;
	        }
	        
	        armorDamageIcon.enabled = true;
	        armorDamageIcon.MakePixelPerfect();
	        armorDamageIcon.MarkAsChanged();
	        
	        if(step != previousDurabilityStep)
	        {
	            previousDurabilityStep = step;
	            // Play animation effect for change
	            TweenScale controller = armorDamageIcon.transform.parent.GetComponent<TweenScale>();
	            controller.Reset();
	            controller.Play(true);
	            if (armorDamageGlow != null)
				{
	            	armorDamageGlow.PlayUnscaledAnimation ("BuffIconAppear", false, null, 1f);
				}
	        }
	    }
	}
}
