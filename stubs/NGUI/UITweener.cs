// Stand-in for NGUI's UITweener (NGUI is absent): the base of the tweens; advances with the frame time (real time if ignoreTimeScale) in Update, applies its value and calls onFinished when a one-shot tween ends, as NGUI does.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Style
    {
        Once,
        Loop,
        PingPong
    }

    public delegate void OnFinished(UITweener tween);

    public Style style = Style.Once;
    public bool ignoreTimeScale = true;
    public float delay;
    public float duration = 1f;

    /// <summary>Called when a one-shot tween reaches its end (either end, when played in reverse).</summary>
    public OnFinished onFinished;

    float mDuration;
    float mAmountPerDelta = 1f;
    float mFactor;
    bool mStarted;
    float mStartTime;

    float amountPerDelta
    {
        get
        {
            if (mDuration != duration)
            {
                mDuration = duration;
                mAmountPerDelta = Mathf.Abs(duration > 0f ? 1f / duration : 1000f) * Mathf.Sign(mAmountPerDelta);
            }
            return mAmountPerDelta;
        }
    }

    void Start()
    {
        Update();
    }

    void Update()
    {
        float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float time = ignoreTimeScale ? Time.realtimeSinceStartup : Time.time;
        if (!mStarted)
        {
            mStarted = true;
            mStartTime = time + delay;
        }
        if (time < mStartTime)
            return;
        mFactor += amountPerDelta * delta;
        if (style == Style.Loop)
        {
            if (mFactor > 1f)
                mFactor -= Mathf.Floor(mFactor);
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f)
            {
                mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
                mAmountPerDelta = -mAmountPerDelta;
            }
            else if (mFactor < 0f)
            {
                mFactor = -mFactor;
                mFactor -= Mathf.Floor(mFactor);
                mAmountPerDelta = -mAmountPerDelta;
            }
        }
        if (style == Style.Once && (mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            if (onFinished != null)
                onFinished(this);
            if ((mFactor == 1f && mAmountPerDelta > 0f) || (mFactor == 0f && mAmountPerDelta < 0f))
                enabled = false;
        }
        else
        {
            Sample(mFactor, false);
        }
    }

    /// <summary>Applies the tween's value at this point (0 = from, 1 = to).</summary>
    public void Sample(float factor, bool isFinished)
    {
        OnUpdate(Mathf.Clamp01(factor), isFinished);
    }

    /// <summary>Plays forward (towards to) or in reverse (towards from) from where the tween is.</summary>
    public void Play(bool forward)
    {
        mAmountPerDelta = Mathf.Abs(amountPerDelta);
        if (!forward)
            mAmountPerDelta = -mAmountPerDelta;
        enabled = true;
    }

    /// <summary>Goes back to the start of the direction it plays in, and waits out the delay again.</summary>
    public void Reset()
    {
        mStarted = false;
        mFactor = amountPerDelta < 0f ? 1f : 0f;
        Sample(mFactor, false);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    /// <summary>Starts a one-shot tween of the given kind on the object, added if it has none, as NGUI's Begin helpers do.</summary>
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T tween = go.GetComponent<T>();
        if (tween == null)
            tween = go.AddComponent<T>();
        tween.mStarted = false;
        tween.duration = duration;
        tween.mFactor = 0f;
        tween.mAmountPerDelta = Mathf.Abs(tween.amountPerDelta);
        tween.style = Style.Once;
        tween.onFinished = null;
        tween.enabled = true;
        return tween;
    }
}
