using System;
using UnityEngine;

/*
 * The game's log: formats the message with its arguments and hands it to Unity's console.
 * Debug messages are written in debug builds only.
 */
public static class Log
{
	static string Format(string format, object[] args)
	{
		return (args == null || args.Length == 0) ? format : string.Format(format, args);
	}

	public static void LogDebug(string format, params object[] args)
	{
		if (Debug.isDebugBuild)
			Debug.Log(Format(format, args));
	}

	public static void LogInfo(string format, params object[] args)
	{
		Debug.Log(Format(format, args));
	}

	public static void LogWarning(string format, params object[] args)
	{
		Debug.LogWarning(Format(format, args));
	}

	public static void LogError(string format, params object[] args)
	{
		Debug.LogError(Format(format, args));
	}

	public static void LogErrorWithContext(string message, UnityEngine.Object context)
	{
		Debug.LogError(message, context);
	}

	public static void LogException(Exception exception)
	{
		Debug.LogException(exception);
	}
}
