/*
 * Read-only view of a save slot: id, path, emptiness and validity, chapter and act, save and play
 * time, gold, serialization version and a string array of stats.
 */
using System;

public interface SlotInfo
{
	
	int Id { get; }
	string FullPathName { get; }
	
	
	bool IsEmpty { get; }
	bool IsValid { get; }
	
	string ChapterTitle { get; }
	string ActNumber { get; }
	
	DateTime SavedTime { get; }
	TimeSpan PlayTime { get; }
	int Gold { get; }
	int SerializationVersion { get; }
	
	string[] FlurryStats();
	
}
