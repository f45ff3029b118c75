/*
 * Copies Unity log messages of chosen types into a pair of rotating files in the persistent data
 * folder. EnableLogging opens a UTF-8 writer that appends and registers a threaded log callback; a
 * later call only replaces the set of types. Each entry is written one character at a time so the
 * file size can be checked, and at the limit the current file becomes the previous one. A write
 * failure, or DisableLogging, unregisters the callback and closes the writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class DiskLogger
{
	#region Fields
	
	/// <summary>
	/// 10 MiB, that is 10,485,760 bytes, compared with the length of the current file.
	/// </summary>
	private const long LOG_FILE_SIZE = 1024 * 1024 * 10;
	
	private static bool isLogging = false;
	private static HashSet <LogType> loggedTypes;
	private static StreamWriter logWriter;
	
	#endregion
	
	#region Methods
	
	#region Private
	
	private static FileInfo GetCurrentLogFileInfo()
	{
		return new FileInfo(Path.Combine(Application.persistentDataPath, "LoneWolf.0.log"));
	}
	
	private static FileInfo GetPreviousLogFileInfo()
	{
		return new FileInfo(Path.Combine(Application.persistentDataPath, "LoneWolf.1.log"));
	}
	
	#endregion
	
	#region Public

	public static void EnableLogging(HashSet <LogType> lt)
	{
		if (isLogging)
		{
			// The set is changed in place, so the callback already registered, which reads this
			// field, sees the new types.
			loggedTypes.Clear();
			loggedTypes.UnionWith(lt);
			
			return;
		}
		
		try
		{
			logWriter = new StreamWriter(GetCurrentLogFileInfo().FullName, true, Encoding.UTF8);
			logWriter.AutoFlush = true;
		}
		catch (Exception e)
		{
			Log.LogError("Failed to open log file {0}, won't log to disk.\nCause is: {1}", GetCurrentLogFileInfo().FullName, e.ToString());
		}
		
		// If opening fails, nothing is registered and isLogging stays false, so a later call tries
		// again.
		if (logWriter == null)
			return;
		
		loggedTypes = new HashSet <LogType>(lt);
		
		Application.RegisterLogCallbackThreaded((condition, stackTrace, type) =>
		{
			if (Application.isPlaying && loggedTypes.Contains(type))
			{
				LogToDisk(condition, stackTrace, type);
			}
		});
		
		isLogging = true;
	}
	
	public static void DisableLogging()
	{
		if (isLogging)
		{
			// The callback is unregistered before the writer closes, so no message reaches a
			// closed writer.
			Application.RegisterLogCallbackThreaded(null);
			
			try
			{
				logWriter.Flush();
				logWriter.Close();
			}
			catch (Exception e)
			{
				Log.LogError("Failed to flush/close log file {0}.\nCause is: {1}", GetCurrentLogFileInfo().FullName, e.ToString());
			}
			
			logWriter = null;
			loggedTypes = null;
			isLogging = false;
		}
	}
	
	#region Static Util
	
	private static void LogToDisk(string condition, string stackTrace, LogType type)
	{
		string line = string.Format("=== {0} [{1}] ===\n{2}\n{3}\n", DateTime.Now.ToString(), type.ToString().ToUpper(), condition, stackTrace);
		char[] chars = line.ToCharArray();
		
		try
		{
			foreach (char c in chars)
			{
				// AutoFlush sends each Write to the stream, so Length is current; the file can
				// exceed the limit only by the bytes of one character.
				if (logWriter.BaseStream.Length >= LOG_FILE_SIZE)
				{
					OnLogFileFull();
				}
				
				logWriter.Write(c);
			}
		}
		catch (Exception e)
		{
			DisableLogging();
			Log.LogError("Error writing to log file {0}, stop logging to disk.\nCause is: {1}", GetCurrentLogFileInfo().FullName, e.ToString());
		}
	}
	
	private static void OnLogFileFull()
	{
		logWriter.Flush();
		logWriter.Close();
		
		// FileInfo.Delete does nothing when the previous file does not exist. Other failures here
		// reach the catch in LogToDisk, which disables logging.
		GetPreviousLogFileInfo().Delete();
		
		GetCurrentLogFileInfo().MoveTo(GetPreviousLogFileInfo().FullName);
		logWriter = new StreamWriter(GetCurrentLogFileInfo().FullName, true, Encoding.UTF8);
		logWriter.AutoFlush = true;
	} // End: OnLogFileFull
	
	#endregion
	
	#endregion
	
	#endregion
	
} // End: DiskLogger
