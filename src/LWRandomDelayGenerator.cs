/*
 * Returns start delays that keep calls sharing a token at least min seconds apart, adding up to
 * max minus min seconds at random when calls crowd together.
 */
using System;
using System.Collections.Generic;

public static class LWRandomDelayGenerator
{
	public static float Generate(string token, float min, float max)
	{
		float lastTime;
		// An unseen token reads as 0, so its first call gets no delay. With min 1, a call at 10 s
		// returns 0 and stores 11.
		LWRandomDelayGenerator.lastTimes.TryGetValue(token, out lastTime);
		float realtimeSinceStartup = UnityEngine.Time.realtimeSinceStartup;
		float delay;
		if (realtimeSinceStartup > lastTime)
		{
			delay = 0f;
		}
		else
		{
			delay = lastTime - realtimeSinceStartup + UnityEngine.Random.Range(0f, max - min);
		}
		Log.LogInfo("LWRandomDelayGenerator {0}, {1}, {2}", new object[]
		{
			lastTime,
			realtimeSinceStartup,
			delay
		});
		LWRandomDelayGenerator.lastTimes[token] = realtimeSinceStartup + delay + min;
		return delay;
	}

	private static Dictionary<string, float> lastTimes = new Dictionary<string, float>();
}
