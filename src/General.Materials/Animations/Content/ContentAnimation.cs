using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Plays the named animation clips of the Animation component on this object and
/// drives the PreInit_/PostInit_/Update_/Finalize_&lt;Animation&gt; methods of the
/// content along the clip (DefaultPreInit/DefaultPostInit/DefaultUpdate/DefaultFinalize
/// where the content has no method for that animation).
/// </summary>
public class ContentAnimation : MonoBehaviour
{
	/// <summary>
	/// The point whose height on the page delays the intro of this content.
	/// </summary>
	public Transform startLocator;
	
	/// <summary>
	/// The animation being played: its clip state, the delay before it starts and
	/// the animations that follow it.
	/// </summary>
	protected class AnimationData
	{
		public string key;
		public AnimationState state;
		public float delay;
		public bool started;
		public float speed;
		public Queue<string> nextKeys;
		public Action<ContentAnimation> onEnded;
	}
	
	protected AnimationData currentAnimationData;
	
	Animation animationComponent;
	bool initialized;
	bool hidden = true;
	string lastPlayedAnimationKey;
	
	/// <summary>
	/// Shared by all instances and keyed by concrete type. Misses are cached as null, so a missing
	/// method is searched for only once per type.
	/// </summary>
	static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache =
		new Dictionary<Type, Dictionary<string, MethodInfo>>();
	
	/// <summary>
	/// The key of the last animation that was started on this content.
	/// </summary>
	public string LastPlayedAnimationKey
	{
		get { return lastPlayedAnimationKey; }
	}
	
	#region Init
	protected virtual void DoInitComponent()
	{
		animationComponent = GetComponent<Animation>();
	}
	
	void InitComponent()
	{
		if (!initialized)
		{
			initialized = true;
			DoInitComponent();
		}
	}
	#endregion
	
	#region Public interface
	/// <summary>
	/// True while the content has not been shown by its intro animation yet
	/// (or has been taken away by its exit animation).
	/// </summary>
	public bool IsHidden()
	{
		return hidden;
	}
	
	public bool IsPlaying()
	{
		return currentAnimationData != null;
	}
	
	public bool HasAnimation(string key)
	{
		InitComponent();
		return animationComponent != null && animationComponent[key] != null;
	}
	
	/// <summary>
	/// Plays an animation. Returns false when this content has no such animation.
	/// </summary>
	public bool PlayAnimation(string key, Action<ContentAnimation> onEnded = null, float delay = 0f, float speed = 1f)
	{
		return PlayAnimation(new string[] { key }, onEnded, delay, speed);
	}
	
	/// <summary>
	/// Plays the animations one after the other; onEnded is called after the last one.
	/// </summary>
	public bool PlayAnimation(string[] keys, Action<ContentAnimation> onEnded = null, float delay = 0f, float speed = 1f)
	{
		// Every key is checked before anything is stopped. One unknown key returns false and
		// leaves the running animation untouched.
		foreach (string key in keys)
		{
			if (!HasAnimation(key))
			{
				return false;
			}
		}
		
		// The previous animation's onEnded runs here, before the new data becomes current.
		if (currentAnimationData != null)
		{
			AnimationData previousData = currentAnimationData;
			previousData.state.enabled = false;
			EndAnimation(previousData);
		}
		
		ContentAnimationDelay animationDelay = GetComponentInParent<ContentAnimationDelay>();
		if (animationDelay != null)
		{
			delay += animationDelay.GetDelay(keys[0]);
		}
		
		// Only the first key decides the hidden state, even when later keys include Intro or Exit.
		if (keys[0] == "Intro")
		{
			hidden = false;
		}
		else if (keys[0] == "Exit")
		{
			hidden = true;
		}
		
		AnimationData data = new AnimationData();
		data.speed = speed;
		data.delay = delay;
		data.onEnded = onEnded;
		data.nextKeys = new Queue<string>(keys);
		currentAnimationData = data;
		
		// PreInit and PostInit run now even when the start is delayed, so the content waits in its
		// initial state for the whole delay.
		BeginNextAnimation(data);
		if (data.delay <= 0f)
		{
			StartAnimationState(data);
		}
		return true;
	}
	
	/// <summary>
	/// Stops the current animation and calls its end delegate; a time of 0 or more
	/// (normalized) first sets the content as it is at that time of the animation.
	/// </summary>
	public void StopCurrentAnimation(float normalizedTime = 0f)
	{
		AnimationData data = currentAnimationData;
		if (data == null)
		{
			return;
		}
		
		// A negative time stops the animation without sampling or calling Update.
		if (normalizedTime >= 0f)
		{
			data.state.normalizedTime = normalizedTime;
			animationComponent.Sample();
			CallAnimationMethod("Update", data.key);
		}
		data.state.enabled = false;
		
		EndAnimation(data);
	}
	
	public void StopAnimation(string key, float normalizedTime)
	{
		if (currentAnimationData != null && currentAnimationData.key == key)
		{
			StopCurrentAnimation(normalizedTime);
		}
	}
	
	/// <summary>
	/// Brings the current animation (and the ones queued after it) to its end at once.
	/// </summary>
	public void SkipCurrentAnimation()
	{
		AnimationData data = currentAnimationData;
		if (data == null)
		{
			return;
		}
		
		while (true)
		{
			if (!data.started)
			{
				StartAnimationState(data);
			}
			data.state.normalizedTime = 1f;
			animationComponent.Sample();
			data.state.enabled = false;
			CallAnimationMethod("Update", data.key);
			CallAnimationMethod("Finalize", data.key);
			
			// Finalize or a content method may have started another animation. In that case the
			// loop stops, and EndAnimation below does nothing.
			if (data.nextKeys.Count == 0 || currentAnimationData != data)
			{
				break;
			}
			BeginNextAnimation(data);
		}
		
		EndAnimation(data);
	}
	
	public void SkipAnimation(string key)
	{
		if (currentAnimationData != null && currentAnimationData.key == key)
		{
			SkipCurrentAnimation();
		}
	}
	#endregion
	
	#region Animation cycle
	void BeginNextAnimation(AnimationData data)
	{
		data.key = data.nextKeys.Dequeue();
		data.state = animationComponent[data.key];
		data.started = false;
		lastPlayedAnimationKey = data.key;
		
		data.state.speed = data.speed;
		CallAnimationMethod("PreInit", data.key);
		// The time is reset between PreInit and PostInit, so PostInit sees the clip at its start.
		data.state.time = 0f;
		CallAnimationMethod("PostInit", data.key);
	}
	
	void StartAnimationState(AnimationData data)
	{
		data.started = true;
		animationComponent.Play(data.key);
		data.state.time = 0f;
	}
	
	void EndAnimation(AnimationData data)
	{
		// Stale data returns early here. It must not clear a newer animation or call onEnded a
		// second time.
		if (currentAnimationData != data)
		{
			return;
		}
		// This is cleared before onEnded runs, so the callback can start the next animation.
		currentAnimationData = null;
		
		if (data.onEnded != null)
		{
			data.onEnded(this);
		}
	}
	
	void Update()
	{
		AnimationData data = currentAnimationData;
		if (data == null || data.started)
		{
			return;
		}
		
		// The delay counts down in scaled time and applies only before the first key.
		data.delay -= Time.deltaTime;
		if (data.delay <= 0f)
		{
			StartAnimationState(data);
		}
	}
	
	void LateUpdate()
	{
		AnimationData data = currentAnimationData;
		if (data == null || !data.started)
		{
			return;
		}
		
		// This is evaluated before Update, so Update also runs for the final frame before
		// Finalize.
		bool ended = !data.state.enabled || data.state.time >= data.state.length;
		CallAnimationMethod("Update", data.key);
		// Update may have started another animation, which then takes over.
		if (!ended || currentAnimationData != data)
		{
			return;
		}
		
		data.state.enabled = false;
		CallAnimationMethod("Finalize", data.key);
		if (currentAnimationData != data)
		{
			return;
		}
		
		if (data.nextKeys.Count > 0)
		{
			BeginNextAnimation(data);
			// Queued keys start in the same frame with no delay.
			StartAnimationState(data);
		}
		else
		{
			EndAnimation(data);
		}
	}
	#endregion
	
	#region Content methods
	void CallAnimationMethod(string phase, string key)
	{
		MethodInfo method = FindMethod(phase + "_" + key);
		if (method == null)
		{
			method = FindMethod("Default" + phase);
		}
		if (method != null)
		{
			// Found methods must take no parameters and return void to bind as an Action on this
			// instance.
			Action call = (Action)Delegate.CreateDelegate(typeof(Action), this, method);
			call();
		}
	}
	
	MethodInfo FindMethod(string name)
	{
		Type type = GetType();
		Dictionary<string, MethodInfo> methods;
		if (!methodCache.TryGetValue(type, out methods))
		{
			methods = new Dictionary<string, MethodInfo>();
			methodCache[type] = methods;
		}
		
		MethodInfo method;
		if (!methods.TryGetValue(name, out method))
		{
			// The search runs from the concrete type up to, but not including, ContentAnimation.
			// DeclaredOnly makes private methods of base classes visible at their own level, and
			// the most derived match wins.
			for (Type t = type; t != typeof(ContentAnimation) && method == null; t = t.BaseType)
			{
				method = t.GetMethod(name,
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
					null, Type.EmptyTypes, null);
			}
			methods[name] = method;
		}
		return method;
	}
	#endregion
}
