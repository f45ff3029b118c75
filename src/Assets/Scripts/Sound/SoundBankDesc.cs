using UnityEngine;
using System;

/// <summary>
/// A set of sound cues by key, played on one audio channel.
/// </summary>
public class SoundBankDesc : ScriptableObject
{
    [Serializable]
    public class Entry
    {
        public string key;
        public SoundCueDesc cue;
    }

    public AudioManager.ChannelType channel = AudioManager.ChannelType.SFX;
    public Entry[] cues;
}
