/*
 * Displays one player stat as a row of crystal slots plus a number. AddCrystal lights the first
 * inactive slot and plays or skips its animation. It can also raise the stat by one in the shared
 * player state and refresh the number. OnEnable fetches the current player state before the first
 * refresh, so AddCrystal relies on the component having been enabled.
 */
using UnityEngine;

public class EndChapterCrystalStat :
		MonoBehaviour
	{
		public enum StatType
		{
			Dexterity,
			Strength,
            Intelligence
		}
		
		public StatType statType;
		public GameObject[] slots;
		public UniTextBox valueTextBox;

        public void AddCrystal(bool showVisualEffect, bool updateStats)
        {
            float speedFactor = LWApplication.GetInstance().Settings.GetFloat("Book/EndChapter/CrystalSpeedFactor", 0f);

            // get an empty slot:
            GameObject slotObj = null;
            // Slots are filled in array order. A slot stays active until ResetCrystals, and the
            // method throws once every slot is active.
            foreach (var slot in slots)
            {
                if (!slot.activeSelf)
                {
                    slotObj = slot;
                    break;
                }
            }
            if (slotObj == null)
                throw new System.Exception(string.Format("No more empty crystal slots in {0}", this.name));

            slotObj.SetActive(true);
            foreach (var c in slotObj.GetComponentsInChildren<ContentAnimation>())
            {
                c.PlayAnimation("AddCrystal", null, 0, speedFactor);
                // The animation is still started and then skipped, so the slot lands in its final
                // animated state without playing.
                if (!showVisualEffect)
                    c.SkipCurrentAnimation();
            }

            if (showVisualEffect)
                AudioManager.instance.PlaySound("sfx_end_gem");

            if (updateStats)
                SetStatValue(GetStatValue() + 1);

            UpdateValueTextBox(showVisualEffect);
        }

        /// <summary>
        /// Only hides the slots. It changes neither the stat nor the shown number.
        /// </summary>
        public void ResetCrystals()
        {
            foreach (var slot in slots)
            {
                slot.SetActive(false);
            }
        }
		
		#region MONO_BEHAVIOUR
		
		private void OnEnable()
		{
			playerState = LWApplication.GetInstance().CurrentPlayerState;
			UpdateValueTextBox(false);
		}
		
		private void Awake()
		{
			// -1 differs from any non-negative stat, so the first refresh in OnEnable writes the
			// text.
			statValue = -1;
		}
		
		#endregion
		
		#region STAT
		
		private int GetStatValue()
		{
            float statValueFloat = 0;
			switch (statType)
			{
                case StatType.Dexterity: statValueFloat = playerState.Dexterity; break;
                case StatType.Intelligence: statValueFloat = playerState.Intelligence; break;
                case StatType.Strength: statValueFloat = playerState.Strength; break;
                default: break;
			}
            // Stats are read as floats and rounded to the nearest integer for display and for
            // incrementing.
            return Mathf.RoundToInt(statValueFloat);
        }
		
		private void SetStatValue(int newValue)
		{
			switch (statType)
			{
                case StatType.Dexterity: playerState.Dexterity = newValue; break;
                case StatType.Intelligence: playerState.Intelligence = newValue; break;
                case StatType.Strength: playerState.Strength = newValue; break;
                default: break;
			}
		}
		
		private void UpdateValueTextBox(bool visualEffectOnChanged)
		{
			int newStatValue = GetStatValue();
			// The text is only rewritten when the value changed. The Enhance animation is not
			// restarted if it is already playing.
			if (statValue != newStatValue)
			{
				statValue = newStatValue;
				valueTextBox.text = statValue.ToString("D");
                valueTextBox.FormatText();
                if (visualEffectOnChanged)
                {
                    var anim = valueTextBox.GetComponent<EnhanceEffectTextContent>();
                    if (!anim.IsPlaying())
                        anim.PlayAnimation("Enhance");
                }
            }
        }
		
		private PlayerState playerState;
		private int statValue;
		
		#endregion
	}
