/*
 * Runs the end-of-chapter summary page as a small state machine. InitializePage starts Intro, and
 * coroutines then run Step1 (replaying choices and awarding crystals), Step2 (vitality, Kai power
 * and endurance sliders) and Step3 (sword progress and technique unlock). The page then waits in
 * Confirm until the confirm button moves it to Exit. Each coroutine starts the next through
 * Transition, which throws on any state pair it does not list. Step1 saves the crystal counts on
 * the current game so a visit without progression can rebuild them, the confirm handler clears
 * them, and coroutines poll flags set by widget callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EndChapterPage : 
	ScrollPage
	{
		/// <summary>
		/// Places one crystal: round is the index of the branch choice during whose replay the
		/// crystal is added, and stat is the widget that receives it.
		/// </summary>
		private struct CrystalDesc
		{
			public int round;
			public EndChapterCrystalStat stat;
		}

        /// <summary>
        /// Per-stat working data for GetCrystalsDesc: the summed influence and the number of
        /// crystals it earns against the mean influence.
        /// </summary>
        struct StatDesc
        {
            public int influenceValue;
            public int crystals;
            public EndChapterCrystalStat stat;
        }

		/// <summary>
		/// Transition allows only the listed pairs, in the order Hidden, Intro, Step1, Step2,
		/// Step3, Confirm, Exit, with Intro also able to jump straight to Confirm.
		/// </summary>
		private enum StateEnum
		{
			Hidden,
			Intro,
			Step1,
			Step2,
			Step3,
			Confirm,
			Exit
		}

		public struct PageInputData
		{
			/// <summary>
			/// When true the steps animate and wait; when false they apply their results at once.
			/// OnCharacterProgressionSkipped can clear it mid-sequence.
			/// </summary>
			public bool playCharacterProgression;
			public bool lastChapter;
			/// <summary>
			/// Gates the analytics event and, together with lastChapter, the games-finished
			/// increment in OnConfirmButtonClicked.
			/// </summary>
			public bool shouldLogOnFlurry;
		}

		private StateEnum state;
		private PageInputData inputData;
		private System.Action<object> outputDelegate;
		/// <summary>
		/// Set by OnChoiceTransitionEnd and polled every frame by Step1State.
		/// </summary>
		private bool choiceTransitionEnded;
		/// <summary>
		/// Set by OnSwordUpdateEnd and polled every frame by Step3State.
		/// </summary>
		private bool swordUpdateEnded;
		
		#region PAGE OVERRIDES
		
		public override ScrollPageType GetPageType()
		{
			return ScrollPageType.EndChapter;
		}
		
		/// <summary>
		/// Must be called while the page is Hidden, because the Intro transition throws from any
		/// other state. Without progression, the crystal widgets are refilled without animation
		/// from the counts Step1State saved on the game.
		/// </summary>
		public override void InitializePage(object inputData, System.Action<object> outputDelegate)
		{
			this.outputDelegate = outputDelegate;
			this.inputData = (PageInputData)inputData;

			if (this.inputData.playCharacterProgression)
			{
				choiceButton.SetInitialChoiceSymbol(false, false, null);
			}
			else
			{
				choiceButton.SetFinalChoiceSymbol(false, false, null);
				strengthStat.ResetCrystals();
				intelligenceStat.ResetCrystals();
				dexterityStat.ResetCrystals();

				GameState game = LWApplication.GetInstance().CurrentGame;
				for (int i = 0; i < game.EndChapterStrengthCrystals; ++i)
					strengthStat.AddCrystal(false, false);

				for (int i = 0; i < game.EndChapterIntelligenceCrystals; ++i)
					intelligenceStat.AddCrystal(false, false);

				for (int i = 0; i < game.EndChapterDexterityCrystals; ++i)
					dexterityStat.AddCrystal(false, false);
			}

			Transition(StateEnum.Intro);
			AudioManager.instance.SetStoryMusicTense(false);
		}
		
		/// <summary>
		/// Valid only once the page has reached Exit; from any other state Transition throws.
		/// </summary>
		public override void FinalizePage()
		{
			Transition(StateEnum.Hidden);
		}
		
		/// <summary>
		/// Valid only from Confirm or Exit; other states make Transition throw.
		/// </summary>
		public override void FocusLost()
		{
			Transition(StateEnum.Exit);
			Scroll.Instance.RestorePreviousContent();
		}
		
		/// <summary>
		/// Only Confirm is moved to Exit here, since Transition would throw from the earlier
		/// states.
		/// </summary>
		public override void PlayExitAnimation(OnAnimationEnded onEnded)
		{
			if (state == StateEnum.Confirm)
				Transition(StateEnum.Exit);

            base.PlayExitAnimation(onEnded);
        }
        #endregion
        #region FSM

        #region MONO_BEHAVIOUR
		
		/// <summary>
		/// Wires the confirm click and parents a fresh copy of the decorations prefab under the
		/// ContentRoot child. Its local position, rotation and scale are reset so it sits at that
		/// root's origin.
		/// </summary>
		private void Awake()
		{
			base.Awake();

			confirmButton.OnButtonClicked = OnConfirmButtonClicked;

			state = StateEnum.Hidden;

			GameObject prefab = BookResourceManager.GetEndChapterDecorationsPrefab();
			GameObject decorInstance = Object.Instantiate(prefab) as GameObject;
			Transform t = decorInstance.transform;
			t.parent = this.transform.FindChild("ContentRoot");
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;

		}
		#endregion
		
		/// <summary>
		/// Disabling the sender's collider stops a second click from repeating the reset, logging
		/// and output. Clearing the saved crystal counts keeps a later visit from rebuilding them,
		/// and the Exit transition requires the page to be in Confirm.
		/// </summary>
		private void OnConfirmButtonClicked(GameObject sender)
		{
			sender.collider.enabled = false;
			Scroll.Instance.ClearPreviousPage();

			(confirmButton.foregroundImage.GetComponent<TweenAlpha>()).enabled = false;
			var game = LWApplication.GetInstance().CurrentGame;
			game.CharacterProgressionViewed = false;
			game.EndChapterDexterityCrystals = 0;
			game.EndChapterStrengthCrystals = 0;
			game.EndChapterIntelligenceCrystals = 0;
			Transition(StateEnum.Exit);

			if (inputData.shouldLogOnFlurry)
			{
				LWApplication app = LWApplication.GetInstance();

                // Tags alternate key and value strings, with the slot and player stats first,
                // followed by the games-finished count and the two day-month-year dates.
                List<string> tags = new List<string>();
				tags.AddRange(app.GetSlotInfo(app.CurrentSelectedSlot).FlurryStats());
				tags.AddRange(app.CurrentPlayerState.FlurryStats());
				tags.Add("gamesFinished");
				tags.Add(app.GetGamesFinished().ToString());
				tags.Add("date");
				tags.Add(System.DateTime.UtcNow.ToString("dd-MM-yyyy"));
				tags.Add("creationDate");
				tags.Add(app.CurrentGame.GetCreationDate().ToString("dd-MM-yyyy"));
				Flurry.LogEvent("BOOK_END_CHAPTER_" + app.CurrentStory.storyId.ToUpper(), tags.ToArray());

				// The games-finished count rises only when logging is on and this is the last
				// chapter.
				if (inputData.lastChapter)
					app.IncrementGamesFinished();
			}

			outputDelegate(null);
		}
		
		/// <summary>
		/// Applies one allowed change and starts the matching coroutine or button setup. On the
		/// short Intro route to Confirm, this method enables the pulsing confirm tween itself. On
		/// the Step3 route, Step3State has already enabled it, and this method only unhides the
		/// back button that IntroState hid.
		/// </summary>
		private void Transition(StateEnum nextState)
		{
			if (state == StateEnum.Hidden && nextState == StateEnum.Intro)
			{
				state = nextState;
				StartCoroutine(IntroState());
			}
			else if (state == StateEnum.Intro && nextState == StateEnum.Confirm)
			{
				state = nextState;
				(confirmButton).Enable();
				(confirmButton.foregroundImage.GetComponent<TweenAlpha>()).enabled = true;
			}
			else if (state == StateEnum.Intro && nextState == StateEnum.Step1)
			{
				state = nextState;
				StartCoroutine(Step1State());
			}
			else if (state == StateEnum.Step1 && nextState == StateEnum.Step2)
			{
				state = nextState;
				StartCoroutine(Step2State());
			}
			else if (state == StateEnum.Step2 && nextState == StateEnum.Step3)
			{
				state = nextState;
				StartCoroutine(Step3State());
			}
			else if (state == StateEnum.Step3 && nextState == StateEnum.Confirm)
			{
				state = nextState;
				(confirmButton).Enable();
				ScrollBackButton.Instance.ForceHide = false;
			}
			else if (state == StateEnum.Confirm && nextState == StateEnum.Exit)
			{
				state = nextState;
				(confirmButton.foregroundImage.GetComponent<TweenAlpha>()).enabled = false;
			}
			else if (state == StateEnum.Exit && nextState == StateEnum.Hidden)
			{
				state = nextState;
			}
            else if (state == StateEnum.Exit && nextState == StateEnum.Exit)
            {
                state = nextState;
            }
			else
			{
				// Any unlisted pair lands here, such as FinalizePage before Exit or a second
				// InitializePage.
				throw new System.Exception(string.Format("Invalid transition: {0} -> {1}", state.ToString(), nextState.ToString()));
			}
		}
		
		/// <summary>
		/// When animating, the crystals are emptied so Step1State can add them one by one, and the
		/// confirm and back buttons stay off until Confirm. Waits at least one frame, then until
		/// the scroll's content transition ends.
		/// </summary>
		private IEnumerator IntroState()
		{
			if (inputData.playCharacterProgression)
			{
                dexterityStat.ResetCrystals();
				intelligenceStat.ResetCrystals();
                strengthStat.ResetCrystals();

                (confirmButton).Disable();
				ScrollBackButton.Instance.ForceHide = true;
			}

			yield return null;
			while (Scroll.Instance.IsInContentTransition)
				yield return null;

			if (inputData.playCharacterProgression)
				Transition(StateEnum.Step1);
			else
				Transition(StateEnum.Confirm);
		}
		
		private IEnumerator Step1State()
        {
            // The input bypass lets a click anywhere skip the animation by clearing
            // playCharacterProgression; Step3State disables it and removes the handler.
            PageInputBypass.Instance.Enable();
            PageInputBypass.Instance.OnClickEventHandler += OnCharacterProgressionSkipped;
			// calculate crystal count:
            LWApplication application = LWApplication.GetInstance();
            var branchChoices = application.CurrentGame.GetBranchChoiceData(application.CurrentStory.storyId);
			ChoiceInfluenceTable.InfluenceData totalInfluenceData = GetTotaInfluenceData(branchChoices);

            // choices for crystal values (round) are calculated here:
			CrystalDesc[] crystalDescs = GetCrystalsDesc(branchChoices, totalInfluenceData);

			var playerState = LWApplication.GetInstance().CurrentPlayerState;

            int strCrystalCount = 0;
            int intCrystalCount = 0;
            int dexCrystalCount = 0;

            foreach (var cd in crystalDescs)
            {
                if (cd.stat.statType == EndChapterCrystalStat.StatType.Strength)
                    ++strCrystalCount;
                if (cd.stat.statType == EndChapterCrystalStat.StatType.Intelligence)
                    ++intCrystalCount;
                if (cd.stat.statType == EndChapterCrystalStat.StatType.Dexterity)
                    ++dexCrystalCount;
            }
            // Saved so that InitializePage can rebuild the same crystals without animation.
            application.CurrentGame.EndChapterStrengthCrystals = strCrystalCount;
            application.CurrentGame.EndChapterIntelligenceCrystals = intCrystalCount;
            application.CurrentGame.EndChapterDexterityCrystals = dexCrystalCount;

            int crystalsAdded = 0;
			// Replays each choice, then adds every crystal whose round equals this index. Rounds
			// never decrease, so a single cursor walks the array. With no choices the loop never
			// runs and no crystal is added.
			for (int i = 0; i < branchChoices.Count; ++i)
			{
				if (inputData.playCharacterProgression)
				{
					choiceTransitionEnded = false;
					choiceButton.SetChoice(branchChoices[i].action, true, true, OnChoiceTransitionEnd);
					while (!choiceTransitionEnded)
						yield return null;
				}

				while (crystalsAdded < crystalDescs.Length && crystalDescs[crystalsAdded].round == i)
				{
					crystalDescs[crystalsAdded].stat.AddCrystal(inputData.playCharacterProgression, true);
					crystalsAdded += 1;
				}

				if (inputData.playCharacterProgression)
					yield return null;
			}

			choiceTransitionEnded = false;
			// The final symbol is shown, and waited for, only when at least one choice was
			// replayed.
			if (branchChoices.Count > 0)
			{
				choiceButton.SetFinalChoiceSymbol(inputData.playCharacterProgression, false, OnChoiceTransitionEnd);
				while (!choiceTransitionEnded)
					yield return null;
			}

			playerState.Health.Refresh(true);
			playerState.Endurance.Refresh(true);
			playerState.KaiPower.Refresh(true);

            Transition(StateEnum.Step2);
        }
		
		/// <summary>
		/// Waits the configured first delay, then updates the three sliders in a fixed order. The
		/// per-stat delay is waited only when that slider changed and animation is still on, and
		/// both delays default to 0 when unset.
		/// </summary>
		private IEnumerator Step2State()
        {
            LWApplication application = LWApplication.GetInstance();
            float firstStatStartDelay = application.Settings.GetFloat("Book/EndChapter/FirstStatStartDelay", 0f);
            float statStartDelay = application.Settings.GetFloat("Book/EndChapter/StatStartDelay", 0f);

            yield return new WaitForSeconds(firstStatStartDelay);

            bool statChanged = vitalityStat.UpdateStatValue(inputData.playCharacterProgression);
			if (statChanged && inputData.playCharacterProgression)
            {
				yield return new WaitForSeconds(statStartDelay);
            }

			statChanged = kaiPowerStat.UpdateStatValue(inputData.playCharacterProgression);
			if (statChanged && inputData.playCharacterProgression)
            {
				yield return new WaitForSeconds(statStartDelay);
            }
            
            statChanged = enduranceStat.UpdateStatValue(inputData.playCharacterProgression);
			if (statChanged && inputData.playCharacterProgression)
            {
				yield return new WaitForSeconds(statStartDelay);
            }

			Transition(StateEnum.Step3);
		}
		
        /// <summary>
        /// Applies the pending sword progress from the save and waits for the sword widget to
        /// report the end of its update. Reaching SwordOfTheSunProgressionStepPoints unlocks one
        /// more technique, capped at three, resets progress in both equipment and save, and shows
        /// that technique's popup.
        /// </summary>
        private IEnumerator Step3State()
        {
            LWApplication application = LWApplication.GetInstance();
			PlayerState playerState = application.CurrentPlayerState;
			LWEquipment equipment = playerState.Equipment;

            equipment.SwordOfTheSunProgression = application.CurrentSave.SwordOfTheSunNextProgression;
			swordUpdateEnded = false;
			swordStat.UpdateSwordProgress(inputData.playCharacterProgression, OnSwordUpdateEnd);
			while (!swordUpdateEnded)
				yield return null;

            if (equipment.SwordOfTheSunProgression == LWEquipment.SwordOfTheSunProgressionStepPoints)
            {
                // unlock:
                int techniquesUnlocked = playerState.GetNumUnlockedTechniques(equipment.SwordOfTheSun);
                int numUnlockedTechnique = techniquesUnlocked + 1;
                if (numUnlockedTechnique > 3) numUnlockedTechnique = 3;
                playerState.SetNumUnlockedTechniques(equipment.SwordOfTheSun, numUnlockedTechnique);
                application.CurrentPlayerState.Equipment.SwordOfTheSunProgression = 0;
                application.CurrentSave.SwordOfTheSunNextProgression = 0;

                EndChapterSwordTechniqueStat techniqueStat = null;
                foreach (var s in swordStat.GetComponentsInChildren<EndChapterSwordTechniqueStat>())
                {
                    // Technique ids are zero-based, so the n-th unlocked technique has id n-1;
                    // going from 1 to 2 unlocked picks id 1.
                    if (s.techniqueId == numUnlockedTechnique - 1)
                    {
                        techniqueStat = s;
                        break;
                    }
                }
                techniqueStat.UpdateTechniqueStatus(inputData.playCharacterProgression);
                if (inputData.playCharacterProgression)
                    yield return new WaitForSeconds(1.5f);
                

                // show popup description:
                ItemTechniquesStringsSchema.ItemTechniquesStrings strings = ItemTechniquesStringsSchema.ItemTechniquesStrings.GetInstance();
                LWItemTechnique unlockedTechnique = playerState.GetTechniques(equipment.SwordOfTheSun)[techniqueStat.techniqueId];
                ItemTechniquesStringsSchema.ItemTechnique t = strings.GetTechniqueStrings(unlockedTechnique.Prototype.id);
                BookstandFsm.Instance.ShowSimplePopup(
                    PopupType.SimpleItemInfoPopup,
                    t.shortDesc,
                    playerState.FormatStatsString(t.longDesc, unlockedTechnique),
                    null,null,null,new Vector3());
            }

			// Plays the end sound after a short pause when animating, then re-enables the confirm
			// tween and releases the input bypass before entering Confirm.
			if (inputData.playCharacterProgression)
			{
				yield return new WaitForSeconds(0.5f);
				AudioManager.instance.PlaySound("sfx_end_button");
			}
			(confirmButton.foregroundImage.GetComponent<TweenAlpha>()).enabled = true;
			PageInputBypass.Instance.Disable();
            PageInputBypass.Instance.OnClickEventHandler -= OnCharacterProgressionSkipped;
            Transition(StateEnum.Confirm);
		}
		
		private void OnChoiceTransitionEnd()
		{
			choiceTransitionEnded = true;
		}
		
		private void OnSwordUpdateEnd()
		{
			swordUpdateEnded = true;
		}

        /// <summary>
        /// Only ever clears the flag, so later steps skip their animations and waits; nothing here
        /// turns it back on.
        /// </summary>
        private void OnCharacterProgressionSkipped()
        {
            if (inputData.playCharacterProgression)
            {
                inputData.playCharacterProgression = false;
            }
        }

		/// <summary>
		/// Compares right to left, so sorting puts the highest influenceValue first.
		/// </summary>
		private static int StatDescComparer(StatDesc left, StatDesc right)
		{
			return Comparer<int>.Default.Compare(right.influenceValue, left.influenceValue);
		}
		
		/// <summary>
		/// Sums each choice's strength, intelligence and dexterity influence, looked up from the
		/// settings registry. An empty list returns the freshly created value unchanged.
		/// </summary>
		private ChoiceInfluenceTable.InfluenceData GetTotaInfluenceData(List<DecidedStoryBranch> choices)
		{
			Registry registry = LWApplication.GetInstance().Settings;
			ChoiceInfluenceTable.InfluenceData totalData = new ChoiceInfluenceTable.InfluenceData();
			foreach (var choice in choices)
			{
				ChoiceInfluenceTable.InfluenceData data = ChoiceInfluenceTable.GetInfluenceData(registry, choice.action);
				totalData.dexterity += data.dexterity;
				totalData.intelligence += data.intelligence;
				totalData.strength += data.strength;
			}
			return totalData;
		}
		
		/// <summary>
		/// Always builds three crystals. v is choices per crystal, and each crystal's round is the
		/// last choice of its share. With 7 choices, v is 2.33 and the rounds are 1, 3 and 6; with
		/// 2 choices, clamping gives 0, 0 and 1.
		/// </summary>
		private CrystalDesc[] GetCrystalsDesc(List<DecidedStoryBranch> branchChoices, ChoiceInfluenceTable.InfluenceData totalInfluenceData)
		{
            CrystalDesc[] ret = new CrystalDesc[3];
			float v = (float)(branchChoices.Count) / (ret.Length);
			for (int i = 0; i < ret.Length; ++i)
			{
				ret[i].round = Mathf.Clamp(Mathf.FloorToInt(v*(i+1)) - 1, 0, int.MaxValue);
			}
			
            // The divisor is the integer mean of the three totals, and a stat earns one crystal
            // per mean. Since the largest total is at least the mean, the top stat earns at least
            // one crystal. A mean of 0 or less sets every total to 1, which gives one crystal per
            // stat.
            int divisor = (totalInfluenceData.strength + totalInfluenceData.dexterity + totalInfluenceData.intelligence) / 3;
            // 0-protection.
            if (divisor <= 0)
            {
                totalInfluenceData.strength = 1;
                totalInfluenceData.dexterity = 1;
                totalInfluenceData.intelligence = 1;
                divisor = 1;
            }
            StatDesc strDesc = new StatDesc();
            strDesc.stat = strengthStat;
            strDesc.influenceValue = totalInfluenceData.strength;
            strDesc.crystals = strDesc.influenceValue / divisor;

            StatDesc dexDesc = new StatDesc();
            dexDesc.stat = dexterityStat;
            dexDesc.influenceValue = totalInfluenceData.dexterity;
            dexDesc.crystals = dexDesc.influenceValue / divisor;

            StatDesc intDesc = new StatDesc();
            intDesc.stat = intelligenceStat;
            intDesc.influenceValue = totalInfluenceData.intelligence;
            intDesc.crystals = intDesc.influenceValue / divisor;

            StatDesc[] data =
            {
				strDesc,
                intDesc,
				dexDesc
            };
			
			System.Array.Sort(data, StatDescComparer);
			
			// Example: strength 9, intelligence 2 and dexterity 1 give a divisor of 4 and 2
			// strength crystals. Intelligence beats dexterity, so the result is strength,
			// strength, intelligence. Strength 12 with the others at 0 earns 3, so all three go to
			// strength.
			if (data[0].crystals >= 3) // if 3 or more points for one stat, they are all that one
			{
				ret[0].stat = data[0].stat;
				ret[1].stat = data[0].stat;
				ret[2].stat = data[0].stat;
				
				// With fewer than three choices, all three crystals appear on the last choice.
				if (branchChoices.Count < 3) // fix if fewer than 3 total branches
				{
					ret[0].round = branchChoices.Count-1;
					ret[1].round = branchChoices.Count-1;
					ret[2].round = branchChoices.Count-1;
				}
			}
			else if (data[0].crystals == 2 && data[1].influenceValue == data[2].influenceValue)
			{
				// The top stat earns two and the other two tie, so the top stat takes all three.
				ret[0].stat = data[0].stat;
				ret[1].stat = data[0].stat;
				ret[2].stat = data[0].stat;
			}
			else if (data[0].crystals == 2 && data[1].influenceValue > data[2].influenceValue)
			{
				ret[0].stat = data[0].stat;
				ret[1].stat = data[0].stat;
				ret[2].stat = data[1].stat;
			}
			else if (data[0].influenceValue == data[1].influenceValue || data[1].influenceValue == data[2].influenceValue)
			{
				// Reached only when the top stat earns exactly one crystal; any tie gives one
				// crystal per stat, as with the 1, 1, 1 totals after the zero guard.
				ret[0].stat = data[0].stat;
				ret[1].stat = data[1].stat;
				ret[2].stat = data[2].stat;
			}
			else
			{
				// All totals differ: strength 5, intelligence 4 and dexterity 3 give a divisor of
				// 4 and 1 strength crystal, so the result is strength, strength, intelligence.
				ret[0].stat = data[0].stat;
				ret[1].stat = data[0].stat;
				ret[2].stat = data[1].stat;
			}

			return ret;
		}

		#endregion

		#region UNITY_SETUP

		/// <summary>
		/// The methods above use these widgets without null checks.
		/// </summary>
		public BookGuiButton confirmButton;
		public EndChapterChoiceButton choiceButton;
		public EndChapterCrystalStat dexterityStat;
		public EndChapterCrystalStat intelligenceStat;
		public EndChapterCrystalStat strengthStat;
		public EndChapterSliderStat vitalityStat;
		public EndChapterSliderStat enduranceStat;
		public EndChapterSliderStat kaiPowerStat;
		public EndChapterSwordStat swordStat;


		#endregion
	}
