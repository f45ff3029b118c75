/*
 * Connects the combat options controls to stored preferences. InitializeOptions reads the music
 * and sound volumes from local preferences and the show-damage toggle from user preferences, and
 * hooks up the slider callbacks. Moving a slider changes the audio manager's channel volume right
 * away and writes the value back. ApplyOptions saves the global settings.
 */
using UnityEngine;
using LWRegistry = global::Registry;

public class CombatOptionsMenu : MonoBehaviour
{
    public GameObject saveButton;
    public TwoTextureSlider musicSlider;
    public TwoTextureSlider sfxSlider;
    public GameObject damageCheckbox;
    
    public void InitializeOptions()
    {
        LWRegistry regOptions = LWApplication.GetInstance().UserPrefs;
        LWRegistry regLocalOptions = LWApplication.GetInstance().LocalUserPrefs;

        musicSlider.OnValueChangedDelegate = OnMusicVolumeChanged;
        // When the key is missing, music volume defaults to 0.8 and sound volume (below) to 1.
        musicSlider.SetAmount( regLocalOptions.GetFloat( "Options/MusicVolume", 0.8f ) );
        
        sfxSlider.OnValueChangedDelegate = OnSfxVolumeChanged;
        sfxSlider.OnPressDelegate = OnSfxVolumePressed;
        sfxSlider.SetAmount( regLocalOptions.GetFloat( "Options/SfxVolume", 1f ) );
        
        // The Yes and No checkboxes take opposite values from the same key; with the default of
        // false, No is checked.
        damageCheckbox.transform.FindChild("Yes").GetComponent<UICheckbox>().isChecked = 
            regOptions.GetBool("Options/ShowDamageInCombat", false);
        damageCheckbox.transform.FindChild("No").GetComponent<UICheckbox>().isChecked = 
            !regOptions.GetBool("Options/ShowDamageInCombat", false);

        EnableSaveButton(false);
    }
    
    public void ApplyOptions()
    {        
        LWApplication LWP = LWApplication.GetInstance();   
        LWP.SerializeGlobalSettings();
    }

    private void EnableSaveButton(bool val)
    {
    }

    private void OnMusicVolumeChanged(GameObject sender, float value)
    {
        Log.LogInfo("Setting music volume to {0}", value );
        LWRegistry localSettings = LWApplication.GetInstance().LocalUserPrefs;

        AudioManager.instance.SetChannelVolume(AudioManager.ChannelType.Music, value);
        
        localSettings.SetFloat("Options/MusicVolume", value);
    }
    private void OnSfxVolumeChanged(GameObject sender, float value)
    {
        LWRegistry localSettings = LWApplication.GetInstance().LocalUserPrefs;
        AudioManager.instance.SetChannelVolume(AudioManager.ChannelType.SFX, value);
        // One slider drives both the SFX and the GUI channels.
        AudioManager.instance.SetChannelVolume(AudioManager.ChannelType.GUI, value);
        localSettings.SetFloat("Options/SfxVolume", value);
    }

    private void OnSfxVolumePressed(GameObject sender, bool pressed)
    {
        // The click sound plays when the slider is released, not on every change while dragging.
        if (!pressed)
        {
            AudioManager.instance.PlaySound("sfx_paper_switch");
        }
    }

    public void OnDamageActivated(bool state)
    {
        AudioManager.instance.PlaySound("sfx_paper_switch");
        LWRegistry regOptions = LWApplication.GetInstance().UserPrefs;
        // The damage option is stored in UserPrefs, while the volumes go to LocalUserPrefs.
        regOptions.SetBool("Options/ShowDamageInCombat", state);
    }
}
