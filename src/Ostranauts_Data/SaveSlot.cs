/*
 * Describes one numbered save file, savegame_NNN.json in Unity's persistentDataPath, together with
 * metadata about it. The fields marked SerializeThis hold that metadata. Both constructors set
 * serializationVersion to -1, so IsValid stays false until a version of zero or more is set and
 * the file exists. IsEmpty and IsValid check the disk on every call.
 */
using System;
using System.IO;
using UnityEngine;

[Serializable]
[DoNotSerializePublic]
public class SaveSlot : SlotInfo
{
    [SerializeThis] private int id;
    [SerializeThis] private DateTime savedTime;
    [SerializeThis] private string chapterTitle;
    [SerializeThis] private string actNumber;
    [SerializeThis] private string playTime;

    [SerializeThis] private int gold;

    [SerializeThis] private int serializationVersion;

    private SaveSlot()
    {
        Init_();
    }

    /// <summary>
    /// Warns when a file already exists at the slot's path; the slot still starts with version -1
    /// rather than reading that file.
    /// </summary>
    public SaveSlot(int id)
    {
        Init_();

        this.id = id;

        if(!IsEmpty)
        {
            Log.LogWarning("Found old data saved in slot {0}", FullPathName);
        }
    }

    /// <summary>
    /// Takes the text after the savegame_ prefix of the file name as the id: a path ending in
    /// savegame_007.json gives 007, which parses as 7. A name without a numeric suffix makes
    /// int.Parse throw.
    /// </summary>
    public static int GetIdFromFullPath(string pathName)
    {
        string fileName = System.IO.Path.GetFileNameWithoutExtension(pathName);

        return int.Parse(fileName.Substring("savegame_".Length));
    }

    public int Id
    {
        get
        {
            return id;
        }
    }

    public string FullPathName
    {
        get
        {
            return MakeFullPathName(id);
        }
    }

    public static string MakeFullPathName(int id)
    {
        string folder = UnityEngine.Application.persistentDataPath;

        // The D3 format pads the id to at least three digits: id 7 gives savegame_007.json and id
        // 1234 gives savegame_1234.json.
        return System.IO.Path.Combine(folder, String.Format("savegame_{0:D3}.json", id));
    }

    public bool IsEmpty
    {
        get
        {
            return !System.IO.File.Exists(FullPathName);
        }
    }

    public bool IsValid
    {
        get
        {
            return serializationVersion >= 0 && !IsEmpty;
        }
    }

    public DateTime SavedTime
    {
        get
        {
            return savedTime;
        }

        set
        {
            savedTime = value;
        }
    }

    public string ChapterTitle
    {
        get
        {
            return chapterTitle;
        }

        set
        {
            chapterTitle = value;
        }
    }

    public string ActNumber
    {
        get
        {
            return actNumber;
        }

        set
        {
            actNumber = value;
        }
    }

    /// <summary>
    /// Stored in TimeSpan's string form; a null or unparsable string reads back as zero.
    /// </summary>
    public TimeSpan PlayTime
    {
        get
        {
            TimeSpan pt;
            if(TimeSpan.TryParse(playTime, out pt))
            {
                return pt;
            }
            else
            {
                return new TimeSpan();
            }
        }

        set
        {
            playTime = value.ToString();
        }
    }

    public int Gold
    {
        get
        {
            return gold;
        }

        set
        {
            gold = value;
        }
    }

    /// <summary>
    /// Number of the save slot format. Any invalid number means an invalid slot.
    /// </summary>
    public int SerializationVersion
    {
        get
        {
            return serializationVersion;
        }

        set
        {
            serializationVersion = value;
        }
    }

    public string[] FlurryStats()
    {
        // Play time is rounded to whole minutes and, above 20, to the nearest multiple of 15: 37
        // minutes gives 37/15 = 2.47, which rounds to 2, so the result is 30.
        int time = Mathf.RoundToInt((float)PlayTime.TotalMinutes);
        if(time > 20)
        {
            time = Mathf.RoundToInt((float)time / 15.0f) * 15;
        }

        string gold;
        // Gold from 0 to 99999 is rounded to a multiple of 250; for example 1130 gives 4.52, which
        // rounds to 5, so the result is 1250. Any other value reports cheat.
        if (Gold >= 0 && Gold < 100000)
        {
            gold = (Mathf.RoundToInt((float)Gold / 250.0f) * 250).ToString();
        }
        else
        {
            gold = "cheat";
        }

        return new string[] { "time", time.ToString(), "gold", gold };
    }

    private void Init_()
    {
        serializationVersion = -1;
    }
}
