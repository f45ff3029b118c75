/*
 * Runs a popup that lets the player step through a fixed list of fonts, preview each one and save
 * the choice to user preferences. Awake builds the font list from the style descriptions of
 * testFontBox and wires the arrow and save buttons. Start then places the index on the stored
 * font. The arrows move the index with wrap-around, refresh both text boxes and enable saving.
 * Saving writes "Options/BookFont", serializes global settings and dismisses the popup with Yes.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChangeFontPopupController : PopupController
{
    public bool 					fromMainMenu;
    public UniTextBox				testFontBox;
    public GameObject				nextFontButton;
    public GameObject				previousFontButton;
    public UniTextBox				previewBox;

    /// <summary>
    /// Font asset names in the same order as the style descriptions of testFontBox;
    /// currentFontIndex is always a position in this list.
    /// </summary>
    private List<string>			allowedFonts;

    private int						currentFontIndex;
    
    public BookPageButton			saveButton;

    private bool playHover = false;
    private bool playClick = false;
    
    private void Awake()
    {
        base.Awake();

        allowedFonts = new List<string>();
        // The list is filled here, in Awake, so that Start can already look up the saved font name
        // in it.
        foreach( UniTextStyleDesc style in testFontBox.style.descriptions )
        {
            allowedFonts.Add(style.FontAsset.name);
        }

        UIEventListener listener;
        listener = UIEventListener.Get(nextFontButton); listener.onClick = OnBookFontChanged;
        listener.onHover = delegate(GameObject g, bool state) { 
            if (state) {
                this.playHover = true;
            }
        };
        listener = UIEventListener.Get(previousFontButton); listener.onClick = OnBookFontChanged;
        listener.onHover = delegate(GameObject g, bool state) { 
            if (state) {
                this.playHover = true;
            }
        };
        // The save click goes through a delegate so the shared save routine is told to play its
        // sound.
        listener = UIEventListener.Get(saveButton.gameObject); listener.onClick = delegate(GameObject g) { OnSaveButtonClicked(true); };
    }

    void Start()
    {
        Registry prefs = LWApplication.GetInstance().UserPrefs;
        // Opened from the main menu, or with no delayed value stored, the committed
        // "Options/BookFont" is shown; otherwise the pending "Options/BookFontDelayed" value is
        // shown.
        if( fromMainMenu || string.IsNullOrEmpty(prefs.GetString("Options/BookFontDelayed", string.Empty)) )
        {
            currentFontIndex = allowedFonts.IndexOf(prefs.GetString("Options/BookFont", string.Empty));
        }
        else
        {
            currentFontIndex = allowedFonts.IndexOf(prefs.GetString("Options/BookFontDelayed", string.Empty));
        }

        string fontName = allowedFonts[currentFontIndex];
        SetBookFont(fontName);

        // Saving stays off until the player actually changes font with an arrow.
        DisableSaveButton();
    }

    void OnBookFontChanged(GameObject sender)
    {
        AudioManager.instance.PlaySound("sfx_paper_select");

        // Any sender other than the next button is treated as the previous button.
        if( sender == nextFontButton )
            currentFontIndex++;
        else
            currentFontIndex--;

        // Wraps at both ends: with 3 fonts, index 2 plus one gives 3, which becomes 0, and index 0
        // minus one gives -1, which becomes 2.
        if( currentFontIndex >= allowedFonts.Count )
            currentFontIndex = 0;
        else if( currentFontIndex < 0 )
            currentFontIndex = allowedFonts.Count - 1;

        string fontName = allowedFonts[currentFontIndex];
        SetBookFont(fontName);
        EnableSaveButton();
    }
    
    private void SetBookFont(string fontName)
    {
        // The font name is both the text shown and the argument given to FormatText on the test
        // and preview boxes.
        testFontBox.text = fontName;
        testFontBox.FormatText(fontName);

        previewBox.FormatText(fontName);
    }
    
    private void EnableSaveButton()
    {
        saveButton.foregroundImage.color = Color.white;
        saveButton.collider.enabled = true;
        saveButton.blinkingForeground = true;
    }
    
    private void DisableSaveButton()
    {
        saveButton.blinkingForeground = false;
        // Dimmed to alpha 0.24 with the collider off, so the button looks inactive and cannot be
        // clicked.
        saveButton.foregroundImage.color = new Color(1f, 1f, 1f, 0.24f);
        saveButton.collider.enabled = false;
    }
    
    private void OnSaveButtonClicked(bool playSound)
    {
        if( playSound )
        {
            AudioManager.instance.PlaySound("sfx_paper_select");
        }

        Registry prefs = LWApplication.GetInstance().UserPrefs;
        // Only the committed key is written; "Options/BookFontDelayed" is left as it was.
        prefs.SetString("Options/BookFont", allowedFonts[currentFontIndex]);

        LWApplication.GetInstance().SerializeGlobalSettings();

        Dismiss(StandardButton.Yes);
    }
}
