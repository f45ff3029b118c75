using System;
using System.Collections.Generic;

public class LWSubtitleParser
{
    public class LWSubtitle 
    {
        public int number;
        public double startTime; // Start Time of the Subtitle
        public double endTime;  // End Time of the Subtitle
        public string text; // Text of the Subtitle
    }

    private double firstSubtitleStartTime = 0; // Time of the first subtitle
    private double lastSubtitleEndTime = 0; // Time of the last subtitle
    private List<LWSubtitle> subtitles = null; // List of the parsed subtitles. It causes memory burden when file size is big.

    //
    // Constructor
    // @param srtString	Contents of a subtitle file to parse
    //
    public LWSubtitleParser(string srtString)
    {
        // Turns a CRLF blank line into "\n\n" so blocks split as in LF files. The '\r' before it
        // stays, and ParseTime and Int32.Parse tolerate it.
        srtString = srtString.Replace("\n\r\n", "\n\n");
        srtString = srtString.Replace("\n\n\n", "\n\n");
        string[] lines = srtString.Split(new string[] { "\n\n" }, StringSplitOptions.None);
        
        subtitles = new List<LWSubtitle>();

        foreach (string line in lines)
        {
            LWSubtitleParser.LWSubtitle subtitle = ParseSubtitle(line);

            if (subtitle != null)
            {
                subtitles.Add(subtitle);
            }
    	}

        // Store start time of the first subtitle and end time of the last subtitle
        if (subtitles.Count > 0)
        {
           // Taken by position, not by min or max, so these bounds assume the blocks are in time
           // order.
           LWSubtitleParser.LWSubtitle firstSubtitle = subtitles[0] as LWSubtitleParser.LWSubtitle;
           this.firstSubtitleStartTime = firstSubtitle.startTime;
           LWSubtitleParser.LWSubtitle lastSubtitle = subtitles[subtitles.Count - 1] as LWSubtitleParser.LWSubtitle;
           this.lastSubtitleEndTime = lastSubtitle.endTime;
        }
    }

    protected LWSubtitle ParseSubtitle(string subtitleString)
    {
        string[] entries = subtitleString.Split('\n');
        // A block needs a number, a timing line and at least one text line. Shorter blocks, and
        // timing lines without exactly one "-->", are dropped.
        if (entries.Length < 3)
        {
            return null;
        }

        string[] entryTimes = entries[1].Split(new string[] { "-->" }, StringSplitOptions.None);
        if (entryTimes.Length != 2)
        {
            return null;
        }

        LWSubtitle subt = new LWSubtitle();

        // A non-numeric index throws FormatException out of the constructor.
        subt.number = Int32.Parse(entries[0]);
        subt.startTime = ParseTime(entryTimes[0]);
        subt.endTime = ParseTime(entryTimes[1]);
        subt.text = entries[2]; // Text might have multiple lines.

        for (int i = 3; i < entries.Length; ++i)
        {
            subt.text = string.Format("{0}\n{1}", subt.text, entries[i]);
        }

        return subt;
    }

    protected double ParseTime(string text)
    {
        // Trim whitespaces form the left and right of text string. Newline character is included. It also removes '\r' on Mac
        text = text.Trim(new char[] { ' ', '\n', '\r' });

        // Split milliseconds
        string[] components = text.Split(',');

        int millisec = 0;
        if (components.Length == 2) {
           // Milliseconds are read as an integer, so ",5" is 5 ms. "01:02:03,500" gives 3600 + 120
           // + 3 + 0.5 = 3723.5.
           millisec = Int32.Parse(components[1]);
        }

        // Split time
        string[] timecomps = components[0].Split(':');
        int hour = Int32.Parse(timecomps[0]);
        int min = Int32.Parse(timecomps[1]);
        int sec = Int32.Parse(timecomps[2]);
        
        double finalTime = ((double)hour) * 3600.0 + ((double)min) * 60.0 + ((double)sec) + ((double)millisec / 1000.0);
        
        return finalTime;
    }
    
    // Get subtitle at a given time
    public LWSubtitle GetSubtitleAtTime(double time)
    {
        // Early return for boundary conditions
        if (time < firstSubtitleStartTime)
        {
            return null;
        }

        // Both bounds are inclusive. With no subtitles both stay 0, so only time 0 reaches the
        // empty loop.
        if (time > lastSubtitleEndTime)
        {
            return null;
        }

        // Linear scan; for overlapping entries the first in file order wins.
        foreach (LWSubtitleParser.LWSubtitle subtitle in subtitles)
        {
            if (subtitle.startTime <= time && subtitle.endTime >= time)
            {
                return subtitle;
            }
        }
        
        return null;
    }
}
