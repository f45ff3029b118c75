/*
 * Describes a sound and plays it on a Unity AudioSource. SoundCueDesc holds clips, random volume
 * and pitch ranges, distances and a cull threshold, and picks the next clip per play mode.
 * Instantiate builds a cue, configures its source and registers it with a channel, which then sets
 * volumes and runs fades. Play starts a clip and enables the component, and Update waits for the
 * source to stop, then plays the next clip, destroys a one-shot cue or disables itself.
 * StealOrClone hands out the cue itself once and copies after that, until Dispose releases it.
 */
using UnityEngine;
using System;

[Serializable]
public class SoundCueDesc
{
    public enum PlayMode
    {
        Random,
        Queue,
        Sequence
    }

    public enum AttachPoint
    {
        Default,
        Listener,
        Head,
        Body,
        Foot
    }

    public PlayMode playMode;
    public AttachPoint attachPoint;
    public AudioClip[] audioClips;
    public bool loop;
    public float fadeInTime;
    public float minVolume = 1f;
    public float maxVolume = 1f;
    public float minPitch = 1f;
    public float maxPitch = 1f;
    public float minDistance = 1f;
    public float maxDistance = 500f;
    public float minCullFactor = -1f; //dot product: 1 when playing next to the listener on the side where it is facing -1 when immediately behind it


    /// <summary>
    /// Each read draws a new value from the range; with the default bounds of 1 it is always 1.
    /// </summary>
    public float Volume { get { return UnityEngine.Random.Range(minVolume, maxVolume); } }
    public float Pitch { get { return UnityEngine.Random.Range(minPitch, maxPitch); } }

    #region Next Clip

    /// <summary>
    /// Queue and Sequence return the clip at idx and then advance idx with wraparound; Random picks
    /// any index and leaves idx alone. With 3 clips in Sequence from idx 0, the calls return clips
    /// 0, 1, 2 with the replay flag true, true, false, so playback stops after the last clip.
    /// audioClips needs at least one entry.
    /// </summary>
    public AudioClip GetClip(ref int idx, out bool playAgainWhenFinished)
    {
        playAgainWhenFinished = false;
        int next = idx;
        switch(playMode)
        {
            case PlayMode.Random:
                next = UnityEngine.Random.Range(0, audioClips.Length);
                break;

            // Queue never asks for replay, so each Play call moves on to the next clip.
            case PlayMode.Queue:
                if(++idx >= audioClips.Length)
                    idx = 0;
                break;
            case PlayMode.Sequence:
                if(++idx >= audioClips.Length)
                    idx = 0;
                else
                    playAgainWhenFinished = true;
                break;
        }
        return audioClips[next];
    }

    #endregion
}

[RequireComponent(typeof(AudioSource))]
public class SoundCue: MonoBehaviour
{
    #region Data

    SoundCueDesc desc;
    WeakReference<AudioManager.Channel> channel;
    int nextClipIdx;
    /// <summary>
    /// Set by PlayOneShot; Update destroys the GameObject when a one-shot cue finishes.
    /// </summary>
    bool oneShot = false;
    /// <summary>
    /// While true, the next Play resumes the current clip instead of picking a new one.
    /// </summary>
    bool paused = false;
    bool playAgainWhenFinished = false;

    /// <summary>
    /// True while StealOrClone has handed this cue out; Dispose clears it instead of destroying the
    /// object.
    /// </summary>
    bool stolen = false;

    public bool isPlaying
    { get { return audio.isPlaying; } }

    public bool isPaused
    { get { return paused; } }

    #endregion

    #region Setup

    void Awake()
    {
        audio.playOnAwake = false;
        // Starting disabled means Update only runs after a Play call enables the component.
        enabled = false;

        nextClipIdx = 0;
        oneShot = false;
        paused = false;
        stolen = false;
    }

    public void Dispose()
    {
        if(stolen)
            stolen = false;
        else
            Destroy(gameObject);
    }

    #endregion

    #region Update

    void Update()
    {
        if(desc == null || audio.isPlaying || paused)
            return;

        // Sequence mode chains its next clip here.
        if(playAgainWhenFinished)
            Play(1f);
        else if(oneShot)
            Destroy(gameObject);
        else
        {
            audio.enabled = false;
            enabled = false;
        }
    }
    #endregion

    #region Playback

    public void PlayOneShot()
    {
        oneShot = true;
        Play(1f);
    }

    public void PlayOneShot(Vector3 position)
    {
        oneShot = true;
        Play(position);
    }

    public void Play(Vector3 position)
    {
        transform.position = position;
        Play(1f);
    }

    public void Play(float initialVolume = 1f)
    {
        // -1 turns culling off. Otherwise the cue is skipped when the dot product of its direction
        // from the listener and the listener's forward vector falls below the threshold; with 0,
        // sounds behind the listener are skipped.
        if(desc.minCullFactor > -1)
        {
            Transform listenerTransform = LWCombatListener.Instance.transform;
            if(Vector3.Dot((this.transform.position - listenerTransform.position).normalized, listenerTransform.forward) < desc.minCullFactor)
            {
                if(oneShot)
                    Destroy(gameObject);
                return;
            }
        }

        // Resuming keeps the current clip, pitch and volume.
        if(paused)
        {
            paused = false;
        }
        else
        {
            audio.clip = desc.GetClip(ref nextClipIdx, out playAgainWhenFinished);

            audio.pitch = desc.Pitch;
            audio.loop = desc.loop;

            // The source starts at 0 and the channel ramps it to the target; a target of 0 leaves
            // it silent.
            if(desc.fadeInTime > 0f)
            {
                channel.Target.SetSourceVolume(audio, 0f);
                if(desc.Volume*initialVolume > 0f)
                    channel.Target.FadeSource(this, audio, desc.fadeInTime, desc.Volume * initialVolume);
            }
            else
                channel.Target.SetSourceVolume(audio, desc.Volume*initialVolume);
        }

        audio.enabled = true;
        enabled = true;
        audio.Play();
    }

    public void PlayDelayed(float delay, float initialVolume = 1f)
    {
        if(paused)
        {
            paused = false;
        }
        else
        {
            audio.clip = desc.GetClip(ref nextClipIdx, out playAgainWhenFinished);
            channel.Target.SetSourceVolume(audio, desc.Volume*initialVolume);
            audio.pitch = desc.Pitch;
            audio.loop = desc.loop;
        }

        audio.enabled = true;
        enabled = true;
        audio.Stop();
        audio.PlayDelayed(delay);
    }

    public void Stop()
    {

        audio.Stop();
        // Clearing paused makes the next Play pick a new clip, and disabling the component keeps
        // Update from replaying or destroying the cue.
        paused = false;
        enabled = false;
    }

    public void Pause()
    {
        audio.Pause();
        paused = true;
        enabled = false;
    }

    public void FadeIn(float time)
    {
        // Starts the clip silent, then fades it to a freshly drawn description volume.
        Play(0f);
        channel.Target.FadeSource(this, audio, time, desc.Volume);
    }

    public void FadeOut(float time)
    {
        // Stop is the completion callback, so the cue stops once the fade reaches 0.
        channel.Target.FadeSource(this, audio, time, 0f, Stop);
    }

    public void SetVolume(float volume)
    {
        channel.Target.SetSourceVolume(audio, desc.Volume * volume);
    }
    #endregion


    #region Factory

    /// <summary>
    /// AddComponent also adds the required AudioSource and runs Awake before desc and channel are
    /// set. The source gets linear rolloff between the description's distances and is registered
    /// with the channel.
    /// </summary>
    public static SoundCue Instantiate(string key, SoundCueDesc desc, AudioManager.Channel channel, Transform parent)
    {
        GameObject go = new GameObject("SoundCue_" + key);
        go.transform.parent = parent;
        go.transform.localPosition = Vector3.zero;

        SoundCue cue = go.AddComponent<SoundCue>();
        cue.desc = desc;
        cue.channel = channel;

        AudioSource source = cue.audio;
        source.minDistance = desc.minDistance;
        source.maxDistance = desc.maxDistance;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.playOnAwake = false;
        channel.AddSource(source);

        return cue;
    }

    /// <summary>
    /// The first call returns this cue and marks it stolen, and later calls while it is stolen
    /// return clones. With a parent, the cue moves to the chosen attach point at its origin;
    /// without one it stays where it is.
    /// </summary>
    public SoundCue StealOrClone(ISoundCueAttachPointProvider parent)
    {
        SoundCue cue;
        if(stolen)
            cue = Clone();
        else
        {
            cue = this;
            stolen = true;
        }

        if(parent != null)
        {
            switch(desc.attachPoint)
            {
                case SoundCueDesc.AttachPoint.Listener:
                    cue.transform.parent = LWCombatListener.Instance.transform;
                    break;

                case SoundCueDesc.AttachPoint.Head:
                    cue.transform.parent = parent.GetHead();
                    break;

                // Default and any unlisted value attach to the body.
                default:
                case SoundCueDesc.AttachPoint.Body:
                    cue.transform.parent = parent.GetBody();
                    break;

                case SoundCueDesc.AttachPoint.Foot:
                    cue.transform.parent = parent.GetFoot();
                    break;
            }

            cue.transform.localPosition = Vector3.zero;
        }

        return cue;
    }

    /// <summary>
    /// The copy's Awake resets its playback flags; desc and channel are set on the copy, and its
    /// source is registered with the channel as a separate source.
    /// </summary>
    public SoundCue Clone()
    {
        GameObject go = Instantiate(gameObject) as GameObject;
        SoundCue cue = go.GetComponent<SoundCue>();
        cue.desc = desc;
        cue.channel = channel;

        AudioSource source = cue.audio;
        source.minDistance = desc.minDistance;
        source.maxDistance = desc.maxDistance;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.playOnAwake = false;
        channel.Target.AddSource(source);

        return cue;
    }

    public void RemoveFromAudioChannel()
    {
        channel.Target.RemoveSource(audio);
        channel = null;
    }
    #endregion
}
