/*
 * Holds the scene's sound bank and three volume channels, and plays music on sources it creates as
 * its children. Each channel multiplies a source's own volume by the channel volume, and a
 * per-source counter lets a newer fade or volume change cancel a running fade. Each music Play
 * method that starts a track first calls StopMusic, which detaches the current sources and fades
 * them out on a coroutine before destroying them, so a new track can begin while the old one
 * fades. Story music plays calm and tense tracks together and cross-fades them, and the instance
 * awakened last is reachable statically.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The scene's audio: the sound cues of its sound bank played by name, the music, and the volumes of the
/// Music, SFX and GUI channels.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public enum ChannelType
    {
        Music,
        SFX,
        GUI
    }

    public enum BookMusic
    {
        Title,
        Menu,
        Story
    }

    /// <summary>
    /// A group of audio sources sharing a volume. Each source keeps its own volume, scaled by the channel's.
    /// </summary>
    public class Channel
    {
        /// <summary>
        /// Per-source record. volume is the source's own level before the channel scale, and fadeId
        /// counts fades and sets so a running fade can tell it has been superseded.
        /// </summary>
        class Source
        {
            public AudioSource audio;
            public float volume = 1f;
            public int fadeId;
        }

        List<Source> sources = new List<Source>();
        float volume = 1f;

        public float Volume
        {
            get { return volume; }
            set
            {
                volume = value;
                // Drops sources whose AudioSource was destroyed (Unity's == reports them as null)
                // before writing volumes to the rest.
                sources.RemoveAll(s => s.audio == null);
                foreach(Source source in sources)
                    source.audio.volume = source.volume * volume;
            }
        }

        public void AddSource(AudioSource audio)
        {
            sources.RemoveAll(s => s.audio == null);
            Source source = new Source();
            source.audio = audio;
            sources.Add(source);
            // A new source starts at its full own volume scaled by the channel, so a channel
            // volume of 0.8 gives 0.8.
            audio.volume = source.volume * volume;
        }

        public void RemoveSource(AudioSource audio)
        {
            // The cast makes this a reference comparison, so a source is found even after its
            // object is destroyed, where Unity's == would call it null.
            sources.RemoveAll(s => (object)s.audio == audio);
        }

        public void SetSourceVolume(AudioSource audio, float sourceVolume)
        {
            // The source must have been added with AddSource first; otherwise Find returns null
            // and the next line throws a NullReferenceException.
            Source source = Find(audio);
            // Raising fadeId makes any running Fade on this source stop at its next check instead
            // of overwriting this volume.
            source.fadeId++;
            Apply(source, sourceVolume);
        }

        /// <summary>
        /// Fades the volume of a source to sourceVolume in time real seconds, on a coroutine of owner, then calls onFaded.
        /// A later fade or volume change of the same source cancels it.
        /// </summary>
        public void FadeSource(MonoBehaviour owner, AudioSource audio, float time, float sourceVolume, Action onFaded = null)
        {
            Source source = Find(audio);
            owner.StartCoroutine(Fade(source, ++source.fadeId, time, sourceVolume, onFaded));
        }

        IEnumerator Fade(Source source, int fadeId, float time, float sourceVolume, Action onFaded)
        {
            // Starts from the current volume, so a fade that interrupts another continues from
            // where that one stopped.
            float from = source.volume;
            for(float elapsed = 0f; elapsed < time; elapsed += TimeManager.Instance.GetUnscaledDeltaTime())
            {
                if(source.fadeId != fadeId)
                    yield break;
                // Example: fading from 1 to 0 over 2 seconds gives 0.75 at 0.5 seconds elapsed. A
                // time of 0 or less skips the loop and sets the target at once.
                Apply(source, Mathf.Lerp(from, sourceVolume, elapsed / time));
                yield return null;
            }

            // Checked again because a newer fade may have started during the last frame's wait; a
            // cancelled fade never calls onFaded.
            if(source.fadeId != fadeId)
                yield break;
            Apply(source, sourceVolume);

            if(onFaded != null)
                onFaded();
        }

        Source Find(AudioSource audio)
        {
            return sources.Find(s => (object)s.audio == audio);
        }

        void Apply(Source source, float sourceVolume)
        {
            source.volume = sourceVolume;
            source.audio.volume = sourceVolume * volume;
        }
    }

    #region Data

    public static AudioManager instance { get; private set; }

    /// <summary>The cues of the scene.</summary>
    public SoundBankDesc[] soundBankDesc;

    /// <summary>The music of the scene, played by PlayMusic.</summary>
    public AudioClip music;
    public AudioClip titleMusic;
    public AudioClip menuMusic;
    public AudioClip storyMusic;
    public AudioClip storyTenseMusic;
    public AudioClip creditsMusic;

    /// <summary>Real seconds of the music fade-out when StopMusic is given no time.</summary>
    public float musicFadeTime = 1f;

    /// <summary>Real seconds of the cross-fade between the calm and the tense story music.</summary>
    public float storyTenseFadeTime = 2f;

    Channel[] channels;
    SoundBank soundBank;

    List<AudioSource> musicSources = new List<AudioSource>();
    string currentMusic;
    AudioSource storyCalmSource;
    AudioSource storyTenseSource;
    bool storyMusicTense;

    public SoundBank SoundBank
    { get { return soundBank; } }

    #endregion

    #region Setup

    void Awake()
    {
        instance = this;

        // The order must follow ChannelType, since GetChannel indexes by the enum's value.
        channels = new Channel[] { new Channel(), new Channel(), new Channel() };
        Registry localUserPrefs = LWApplication.GetInstance().LocalUserPrefs;
        float sfxVolume = localUserPrefs.GetFloat("Options/SfxVolume", 1f);
        // The GUI channel takes the stored SFX volume. The defaults are 0.8 for music and 1 for
        // effects.
        UpdateAudioVolumes(localUserPrefs.GetFloat("Options/MusicVolume", 0.8f), sfxVolume, sfxVolume);

        soundBank = new SoundBank();
        if(soundBankDesc != null)
            InitSoundBank(soundBankDesc);
    }

    void OnDestroy()
    {
        if(instance == this)
            instance = null;
    }

    /// <summary>
    /// Adds the cues of the given descriptions to the sound bank of the scene.
    /// </summary>
    public void InitSoundBank(SoundBankDesc[] descs)
    {
        foreach(SoundBankDesc desc in descs)
            soundBank.LoadCues(desc, transform);
    }

    #endregion

    #region Channels

    public Channel GetChannel(ChannelType type)
    {
        return channels[(int)type];
    }

    public float GetChannelVolume(ChannelType type)
    {
        return GetChannel(type).Volume;
    }

    public void SetChannelVolume(ChannelType type, float volume)
    {
        GetChannel(type).Volume = volume;
    }

    public void UpdateAudioVolumes(float musicVolume, float sfxVolume, float guiVolume)
    {
        SetChannelVolume(ChannelType.Music, musicVolume);
        SetChannelVolume(ChannelType.SFX, sfxVolume);
        SetChannelVolume(ChannelType.GUI, guiVolume);
    }

    #endregion

    #region Sounds

    public SoundCue GetCue(string name)
    {
        return soundBank.GetCue(name);
    }

    public void PlaySound(string name, float delay = 0f)
    {
        SoundCue cue = GetCue(name);
        if(cue == null)
        {
            Log.LogWarning("PlaySound: sound '{0}' not found", name);
            return;
        }

        if(delay > 0f)
            cue.PlayDelayed(delay);
        else
            cue.Play();
    }

    /// <summary>
    /// Plays a sound that goes on playing when the scene is unloaded.
    /// </summary>
    public void PlaySoundOnLoadSceneBoundary(string name)
    {
        SoundCue cue = GetCue(name);
        if(cue == null)
        {
            Log.LogWarning("PlaySoundOnLoadSceneBoundary: sound '{0}' not found", name);
            return;
        }

        // The clone is unparented because DontDestroyOnLoad only keeps root objects; the original
        // cue stays with this manager.
        SoundCue boundaryCue = cue.Clone();
        boundaryCue.transform.parent = null;
        DontDestroyOnLoad(boundaryCue.gameObject);
        boundaryCue.PlayOneShot();
    }

    #endregion

    #region Music

    public void PlayMusic()
    {
        // The same track already playing is not restarted.
        if(currentMusic == "Scene")
            return;

        StopMusic();
        currentMusic = "Scene";
        CreateMusicSource(currentMusic, music, true).Play();
    }

    public void PlayBookMusic(BookMusic bookMusic)
    {
        // For example, Story gives "BookStory", which names the sources Music_BookStory and
        // Music_BookStoryTense.
        string name = "Book" + bookMusic;
        if(currentMusic == name)
            return;

        StopMusic();
        currentMusic = name;
        switch(bookMusic)
        {
            case BookMusic.Title:
                CreateMusicSource(name, titleMusic, true).Play();
                break;

            case BookMusic.Menu:
                CreateMusicSource(name, menuMusic, true).Play();
                break;

            case BookMusic.Story:
                Channel channel = GetChannel(ChannelType.Music);
                storyCalmSource = CreateMusicSource(name, storyMusic, true);
                storyTenseSource = CreateMusicSource(name + "Tense", storyTenseMusic, true);
                // Both tracks play together from the start so they stay in step. The stored mood,
                // which StopMusic keeps, picks which one is heard.
                channel.SetSourceVolume(storyCalmSource, storyMusicTense ? 0f : 1f);
                channel.SetSourceVolume(storyTenseSource, storyMusicTense ? 1f : 0f);
                storyCalmSource.Play();
                storyTenseSource.Play();
                break;
        }
    }

    /// <summary>
    /// Chooses the tense or the calm story music, cross-fading them if the story music is playing.
    /// </summary>
    public void SetStoryMusicTense(bool tense)
    {
        if(tense == storyMusicTense)
            return;

        storyMusicTense = tense;
        // With no story music playing, only the flag changes, and the next PlayBookMusic(Story)
        // uses it. Both story sources are set and cleared together.
        if(storyCalmSource != null)
        {
            Channel channel = GetChannel(ChannelType.Music);
            channel.FadeSource(this, storyCalmSource, storyTenseFadeTime, tense ? 0f : 1f);
            channel.FadeSource(this, storyTenseSource, storyTenseFadeTime, tense ? 1f : 0f);
        }
    }

    /// <summary>
    /// Plays the intro once, then the loop.
    /// </summary>
    public void PlayCombatMusic(AudioClip intro, AudioClip loop)
    {
        StopMusic();
        // Combat music has no same-track check, so each call restarts it.
        currentMusic = "Combat";

        float delay = 0f;
        if(intro != null)
        {
            CreateMusicSource("CombatIntro", intro, false).Play();
            // The loop is delayed by the intro's length so it begins as the intro ends. Both
            // sources are in musicSources, so StopMusic fades both.
            delay = intro.length;
        }
        CreateMusicSource(currentMusic, loop, true).PlayDelayed(delay);
    }

    public void PlayCreditsMusic()
    {
        StopMusic();
        currentMusic = "Credits";
        CreateMusicSource(currentMusic, creditsMusic, true).Play();
    }

    public void StopCreditsMusic(float fadeTime, Action onStopped)
    {
        StopMusic(fadeTime, onStopped);
    }

    public void StopMusic()
    {
        StopMusic(musicFadeTime, null);
    }

    public void StopMusic(float fadeTime)
    {
        StopMusic(fadeTime, null);
    }

    public void StopMusic(Action onStopped)
    {
        StopMusic(musicFadeTime, onStopped);
    }

    /// <summary>
    /// Fades out the music in fadeTime real seconds, then stops it and calls onStopped.
    /// </summary>
    public void StopMusic(float fadeTime, Action onStopped)
    {
        // Copying and clearing first detaches the old sources, so a track started right after this
        // call is not faded out with them. Resetting currentMusic lets that next call pass its
        // same-track check.
        List<AudioSource> sources = new List<AudioSource>(musicSources);
        musicSources.Clear();
        currentMusic = null;
        storyCalmSource = null;
        storyTenseSource = null;

        StartCoroutine(FadeOutMusic(sources, fadeTime, onStopped));
    }

    IEnumerator FadeOutMusic(List<AudioSource> sources, float fadeTime, Action onStopped)
    {
        Channel channel = GetChannel(ChannelType.Music);
        // Each FadeSource raises the source's fadeId, which cancels a story cross-fade still
        // running on it.
        foreach(AudioSource source in sources)
            channel.FadeSource(this, source, fadeTime, 0f);

        // Waits the same time on its own clock rather than on the fades' callbacks. With a
        // fadeTime of 0 the sources stop on the spot.
        for(float elapsed = 0f; elapsed < fadeTime; elapsed += TimeManager.Instance.GetUnscaledDeltaTime())
            yield return null;

        foreach(AudioSource source in sources)
        {
            source.Stop();
            channel.RemoveSource(source);
            Destroy(source.gameObject);
        }

        if(onStopped != null)
            onStopped();
    }

    AudioSource CreateMusicSource(string name, AudioClip clip, bool loop)
    {
        GameObject go = new GameObject("Music_" + name);
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;

        AudioSource source = go.AddComponent<AudioSource>();
        // playOnAwake is off so the clip only starts when a Play method calls it. AddSource gives
        // the source the Music channel volume.
        source.playOnAwake = false;
        source.clip = clip;
        source.loop = loop;
        GetChannel(ChannelType.Music).AddSource(source);
        musicSources.Add(source);

        return source;
    }

    #endregion
}
