using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Game time control: pause, slow motion (fades of Time.timeScale over real time), real time waits and
/// animations, and the record of the time spent playing.
/// </summary>
public class TimeManager : MonoBehaviour
{
	private static TimeManager instance;

	/// <summary>
	/// Real seconds taken by SetPause to bring the time scale to 0 and back.
	/// </summary>
	public float pauseFadeTime = 0.5f;

	private bool paused;
	private float timeScaleBeforePause = 1f;
	private int fadeId;

	private bool slowMotionTimed;
	private float slowMotionEnd;
	private float slowMotionLeft;

	private bool recordingPlayTime;
	private float playTime;
	private float playTimeStart;

	public static TimeManager Instance
	{
		get
		{
			// Looked up lazily. When the scene has none, a manager is created that survives scene
			// loads.
			if (instance == null)
			{
				instance = FindObjectOfType(typeof(TimeManager)) as TimeManager;
				if (instance == null)
				{
					GameObject go = new GameObject("TimeManager");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<TimeManager>();
				}
			}
			return instance;
		}
	}

	void Awake()
	{
		// The first instance stays; a later one does not replace it.
		if (instance == null)
		{
			instance = this;
		}
	}

	#region Delta times

	/// <summary>
	/// The real duration of the last frame, whatever the time scale.
	/// </summary>
	public float GetUnscaledDeltaTime()
	{
		return Time.unscaledDeltaTime;
	}

	/// <summary>
	/// The real duration of the last frame, or 0 while the game is paused.
	/// </summary>
	public float GetUnpausedDeltaTime()
	{
		return paused ? 0f : Time.unscaledDeltaTime;
	}

	#endregion

	#region Pause and time scale

	public bool IsPaused()
	{
		return paused;
	}

	/// <summary>
	/// Pauses the game fading the time scale to 0, or resumes it fading the time scale back to its value before the pause.
	/// </summary>
	public void SetPause(bool pause)
	{
		// A repeated call is ignored, so the scale saved before the pause is not overwritten with
		// 0.
		if (pause == paused)
		{
			return;
		}

		paused = pause;
		if (pause)
		{
			KeepScaleBeforePause();
			// Raising fadeId stops any running fade. Only the coroutine holding the latest id
			// writes the time scale.
			StartCoroutine(FadeTimeScale(++fadeId, 0f, pauseFadeTime, 0f));
		}
		else
		{
			// A timed slow motion resumes with the real time it had left. Paused 2 s into a 5 s
			// hold, it resumes for the remaining 3 s and then fades back to 1.
			StartCoroutine(FadeTimeScale(++fadeId, timeScaleBeforePause, pauseFadeTime, slowMotionTimed ? slowMotionLeft : 0f));
		}
	}

	private void KeepScaleBeforePause()
	{
		timeScaleBeforePause = Time.timeScale;
		slowMotionLeft = slowMotionEnd - Time.realtimeSinceStartup;
		// A timed slow motion that ran out before the pause resumes to 1 instead of to its slow
		// scale.
		if (slowMotionTimed && slowMotionLeft <= 0f)
		{
			timeScaleBeforePause = 1f;
			slowMotionTimed = false;
		}
	}

	/// <summary>
	/// Pauses the game at once.
	/// </summary>
	public void SetPauseImmediately()
	{
		if (!paused)
		{
			paused = true;
			KeepScaleBeforePause();
		}

		// Stops any fade even when the game was already paused.
		fadeId++;
		Time.timeScale = 0f;
	}

	/// <summary>
	/// Fades the time scale to timeScale in fadeTime real seconds. When duration is positive, the time scale is kept
	/// for duration real seconds and then fades back to 1. While the game is paused, timeScale is the scale it resumes to.
	/// </summary>
	public void FadeTo(float timeScale, float fadeTime, float duration = 0f)
	{
		if (paused)
		{
			// While paused, only the scale to resume to changes; duration is dropped.
			timeScaleBeforePause = timeScale;
			slowMotionTimed = false;
			return;
		}

		slowMotionTimed = duration > 0f;
		StartCoroutine(FadeTimeScale(++fadeId, timeScale, fadeTime, duration));
	}

	/// <summary>
	/// Stops the fades and the pause; the caller sets the time scale.
	/// </summary>
	public void Reset()
	{
		// The time scale itself is left as it is.
		fadeId++;
		paused = false;
		timeScaleBeforePause = 1f;
		slowMotionTimed = false;
	}

	private IEnumerator FadeTimeScale(int id, float timeScale, float fadeTime, float duration)
	{
		float from = Time.timeScale;
		if (duration > 0f)
		{
			// The end counts the fade in as well as the hold.
			slowMotionEnd = Time.realtimeSinceStartup + fadeTime + duration;
		}
		// Advances on unscaled time, so the fade keeps going while the scale is near 0. A fadeTime
		// of 0 skips straight to the target.
		for (float elapsed = 0f; elapsed < fadeTime; elapsed += GetUnscaledDeltaTime())
		{
			if (id != fadeId)
			{
				yield break;
			}
			Time.timeScale = Mathf.Lerp(from, timeScale, elapsed / fadeTime);
			yield return null;
		}

		if (id != fadeId)
		{
			yield break;
		}
		Time.timeScale = timeScale;

		if (duration > 0f)
		{
			yield return WaitForRealTimeSeconds(duration);
			if (id == fadeId)
			{
				// The fade back keeps the same id, so a newer fade or pause stops it as well.
				yield return StartCoroutine(FadeTimeScale(id, 1f, fadeTime, 0f));
				if (id == fadeId)
				{
					slowMotionTimed = false;
				}
			}
		}
	}

	#endregion

	#region Play time

	public bool IsRecordingPlaytime()
	{
		return recordingPlayTime;
	}

	/// <summary>
	/// Starts or stops adding the real time that passes to the play time.
	/// </summary>
	public void RecordPlayTime(bool record)
	{
		if (record == recordingPlayTime)
		{
			return;
		}

		if (record)
		{
			// Play time is added only when recording stops; PlayTime adds the running stretch on
			// its own.
			playTimeStart = Time.realtimeSinceStartup;
		}
		else
		{
			playTime += Time.realtimeSinceStartup - playTimeStart;
		}
		recordingPlayTime = record;
	}

	public void ResetPlayTime()
	{
		playTime = 0f;
		// Restarting the start point also resets a stretch that is being recorded.
		playTimeStart = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// The time played since the last ResetPlayTime.
	/// </summary>
	public TimeSpan PlayTime
	{
		get
		{
			float seconds = playTime;
			if (recordingPlayTime)
			{
				seconds += Time.realtimeSinceStartup - playTimeStart;
			}
			return TimeSpan.FromSeconds(seconds);
		}
	}

	#endregion

	#region Real time waits and animations

	/// <summary>
	/// Waits for seconds of real time; yield it from a coroutine.
	/// </summary>
	public Coroutine WaitForRealTimeSeconds(float seconds)
	{
		return StartCoroutine(WaitRealTime(seconds, null));
	}

	/// <summary>
	/// Waits for seconds of real time on owner, then calls onEnd; may be yielded from a coroutine.
	/// </summary>
	public static Coroutine WaitForRealTimeSeconds(MonoBehaviour owner, float seconds, Action onEnd = null)
	{
		return owner.StartCoroutine(WaitRealTime(seconds, onEnd));
	}

	private static IEnumerator WaitRealTime(float seconds, Action onEnd)
	{
		float end = Time.realtimeSinceStartup + seconds;
		// Real time, so a time scale of 0 does not stall the wait.
		while (Time.realtimeSinceStartup < end)
		{
			yield return null;
		}

		if (onEnd != null)
		{
			onEnd();
		}
	}

	/// <summary>
	/// Animates a value from 0 to 1 in duration real seconds on owner, calling onStep with it every frame (eased in and out
	/// when smooth) and onEnd at the end. The animation does not advance while isPaused returns true. May be yielded.
	/// </summary>
	public static Coroutine AnimateValueRealTime(MonoBehaviour owner, float duration, bool smooth, Action<float> onStep, Action onEnd = null, Func<bool> isPaused = null)
	{
		// float.MaxValue leaves the step per frame uncapped.
		return AnimateValueRealTime(owner, duration, float.MaxValue, smooth, onStep, onEnd, isPaused);
	}

	/// <summary>
	/// As above; the value advances at most by maxDeltaTime seconds in a frame, so that long frames do not make it jump.
	/// </summary>
	public static Coroutine AnimateValueRealTime(MonoBehaviour owner, float duration, float maxDeltaTime, bool smooth, Action<float> onStep, Action onEnd = null, Func<bool> isPaused = null)
	{
		return owner.StartCoroutine(AnimateValue(duration, maxDeltaTime, smooth, t => { onStep(t); return true; }, onEnd, isPaused));
	}

	/// <summary>
	/// As above; the animation stops (calling onEnd) as soon as onStep returns false.
	/// </summary>
	public static Coroutine AnimateValueRealTime(MonoBehaviour owner, float duration, bool smooth, Func<float, bool> onStep, Action onEnd = null, Func<bool> isPaused = null)
	{
		return owner.StartCoroutine(AnimateValue(duration, float.MaxValue, smooth, onStep, onEnd, isPaused));
	}

	private static IEnumerator AnimateValue(float duration, float maxDeltaTime, bool smooth, Func<float, bool> onStep, Action onEnd, Func<bool> isPaused)
	{
		float elapsed = 0f;
		bool running = true;
		// With a duration of 0 or less the loop is skipped: onStep gets 1, then onEnd runs.
		while (running && elapsed < duration)
		{
			// With duration 2 and 0.5 s elapsed, t is 0.25. Smoothed, that is 3·0.25² − 2·0.25³ =
			// 0.15625.
			float t = elapsed / duration;
			running = onStep(smooth ? Mathf.SmoothStep(0f, 1f, t) : t);
			if (running)
			{
				yield return null;
				// Frames during which isPaused is true do not advance the animation.
				if (isPaused == null || !isPaused())
				{
					// With maxDeltaTime 0.05, a 0.3 s frame advances the value by only 0.05 s.
					elapsed += Mathf.Min(Instance.GetUnscaledDeltaTime(), maxDeltaTime);
				}
			}
		}

		// The final step of 1 runs only when onStep did not stop the animation; onEnd runs either
		// way.
		if (running)
		{
			onStep(1f);
		}

		if (onEnd != null)
		{
			onEnd();
		}
	}

	#endregion
}
