/*
 * Tracks only a playing flag and timer. Play starts or restarts the timer. Update ends a
 * non-looping play once duration seconds of scaled time pass, and a looping one plays until Stop
 * is called.
 */
using UnityEngine;

public class LegacyParticleSystem : MonoBehaviour
{
    public bool loop = false;
    public float duration = 1.0f;
    public bool playOnAwake = false;

    private bool playing;
    private float timer;

    void Awake()
    {
        if (playOnAwake)
        {
            Play();
        }
    }

    void Update()
    {
        if (playing && !loop)
        {
            timer += Time.deltaTime;
            if (timer >= duration)
            {
                playing = false;
            }
        }
    }

    public void Play()
    {
        playing = true;
        timer = 0f;
    }

    public void Stop()
    {
        playing = false;
    }

    public bool IsPlaying()
    {
        return playing;
    }
}
