using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The sound cues of an object by key, made from sound bank descriptions.
/// </summary>
public class SoundBank
{
    Dictionary<string, SoundCue> cues = new Dictionary<string, SoundCue>();

    /// <summary>
    /// Makes the cues of desc, children of parent, on the audio channel desc names.
    /// </summary>
    public void LoadCues(SoundBankDesc desc, Transform parent)
    {
        AudioManager.Channel channel = AudioManager.instance.GetChannel(desc.channel);
        foreach(SoundBankDesc.Entry entry in desc.cues)
            cues[entry.key] = SoundCue.Instantiate(entry.key, entry.cue, channel, parent);
    }

    public SoundCue GetCue(string key)
    {
        SoundCue cue;
        cues.TryGetValue(key, out cue);
        return cue;
    }

    /// <summary>
    /// The cue of this bank, else the cue of the shared bank taken or cloned for parent and kept in this bank.
    /// </summary>
    public SoundCue GetCue(string key, SoundBank sharedBank, ISoundCueAttachPointProvider parent)
    {
        SoundCue cue = GetCue(key);
        if(cue == null && sharedBank != null)
        {
            SoundCue sharedCue = sharedBank.GetCue(key);
            if(sharedCue != null)
            {
                cue = sharedCue.StealOrClone(parent);
                cues[key] = cue;
            }
        }
        return cue;
    }

    public bool PlayCue(string key)
    {
        SoundCue cue = GetCue(key);
        if(cue == null)
            return false;

        cue.Play();
        return true;
    }

    public bool StopCue(string key)
    {
        SoundCue cue = GetCue(key);
        if(cue == null)
            return false;

        cue.Stop();
        return true;
    }

    public void Dispose()
    {
        foreach(SoundCue cue in cues.Values)
        {
            if(cue != null)
                cue.Dispose();
        }
        cues.Clear();
    }

    public void RemoveFromAudioChannelAndDispose()
    {
        foreach(SoundCue cue in cues.Values)
        {
            if(cue != null)
            {
                cue.RemoveFromAudioChannel();
                cue.Dispose();
            }
        }
        cues.Clear();
    }
}
