/*
 * Shows one save slot on the data selection screen. It looks up the slot's info by slotIndex,
 * picks the four label texts, and sets which icons and delete control are visible, then passes the
 * texts to SetSlotLabels. An empty slot shows only a localized new-game label. A filled slot shows
 * act, chapter, play time and gold, or a corrupted label when its metadata can't be reloaded from
 * disk. The refresh runs every time the component is enabled.
 */
using System;
using UnityEngine;

public class DataSelectionSlot : MonoBehaviour
{
    /// <summary>
    /// Index passed to LWApplication.GetSlotInfo to pick the slot this widget shows.
    /// </summary>
    public int slotIndex;
    public UniTextBox emptyLabel;
    public UniTextBox nameLabel;
    public UniTextBox playtimeLabel;
    public UniTextBox goldLabel;
    public UISprite horizontalSeparator;
    public UISprite verticalSeparator;
    public UISprite playtimeSprite;
    public UISprite goldSprite;
    public BookGuiButton continueButton;
    public BookGuiButton deleteButton;
    /// <summary>
    /// Hidden for empty slots; shown for filled or corrupted ones.
    /// </summary>
    public GameObject deleteButtonPatch;

    public void UpdateSlotAppearance()
    {
        LWApplication app = LWApplication.GetInstance();
        SlotInfo slotInfo = app.GetSlotInfo(slotIndex);

        string emptyLabelText;
        string nameLabelText;
        string playTimeLabelText;
        string goldLabelText;

        if (slotInfo.IsEmpty)
        {
            emptyLabelText = GUILocalization.Instance.Localize("MENU_LABEL_NEW_GAME", "New Game");
            nameLabelText = string.Empty;
            playTimeLabelText = string.Empty;
            goldLabelText = string.Empty;

            deleteButtonPatch.SetActive(false);

            playtimeSprite.alpha = 0f;
            goldSprite.alpha = 0f;
            horizontalSeparator.alpha = 0f;
            verticalSeparator.alpha = 0f;
        }
        else
        {
            emptyLabelText = string.Empty;

            //update metadata from disk if needed.
            bool isCorrupted = false;
            // Metadata is only reread when the slot info is not valid. A false result from the
            // disk update marks the slot corrupted and skips the act, time and gold texts.
            if (!slotInfo.IsValid)
            {
                isCorrupted = !app.UpdateSlotMetadataFromDisk(slotInfo.Id);
            }

            if (!isCorrupted)
            {
                string actLabel = GUILocalization.Instance.Localize("MENU_LABEL_ACT", "Act");
                string chapterLabel = GUILocalization.Instance.Localize("MENU_LABEL_CHAPTER", "Chapter");

                nameLabelText = string.Format("{0} {1} - {2} {3}", actLabel, slotInfo.ActNumber, chapterLabel, slotInfo.ChapterTitle);

                TimeSpan timeSpan = slotInfo.PlayTime;
                // Hours are summed across days so the clock never wraps. For example, 1 day 2 h 3
                // min 4 s gives "26:03:04". Negative spans or more than 9999 days show "Cheat"
                // instead.
                if (timeSpan.Days >= 0 && timeSpan.Days <= 9999)
                {
                    playTimeLabelText = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Days * 24 + timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                }
                else
                {
                    playTimeLabelText = "Cheat";
                }

                // Gold outside 0 to 9,999,999 is shown as "Cheat" rather than a number.
                if (slotInfo.Gold >= 0 && slotInfo.Gold <= 9999999)
                {
                    goldLabelText = string.Format("{0:D}", slotInfo.Gold);
                }
                else
                {
                    goldLabelText = "Cheat";
                }
            }
            else
            {
                nameLabelText = GUILocalization.Instance.Localize("MENU_LABEL_CORRUPTED", "Corrupted");
                playTimeLabelText = string.Empty;
                goldLabelText = string.Empty;
            }

            // Corrupted slots still get the delete control and full-opacity icons, the same as
            // readable ones.
            deleteButtonPatch.SetActive(true);

            playtimeSprite.alpha = 1f;
            goldSprite.alpha = 1f;
            horizontalSeparator.alpha = 1f;
            verticalSeparator.alpha = 1f;
        }

        SetSlotLabels(emptyLabelText, nameLabelText, playTimeLabelText, goldLabelText);
    }

    /// <summary>
    /// Writes a label and calls FormatText only when its text actually changed, so repeated
    /// refreshes with the same values leave the labels untouched.
    /// </summary>
    public void SetSlotLabels(string emptyLabelText, string nameLabelText, string playTimeLabelText, string goldLabelText)
    {
        if (emptyLabel.text != emptyLabelText)
        {
            emptyLabel.text = emptyLabelText;
            emptyLabel.FormatText(null, false);
        }

        if (nameLabel.text != nameLabelText)
        {
            nameLabel.text = nameLabelText;
            nameLabel.FormatText(null, false);
        }

        if (playtimeLabel.text != playTimeLabelText)
        {
            playtimeLabel.text = playTimeLabelText;
            playtimeLabel.FormatText(null, false);
        }

        if (goldLabel.text != goldLabelText)
        {
            goldLabel.text = goldLabelText;
            goldLabel.FormatText(null, false);
        }
    }

    private void OnEnable()
    {
        UpdateSlotAppearance();
    }
}
