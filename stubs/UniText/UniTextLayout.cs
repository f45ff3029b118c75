// Stand-in for UniText's text layout (the UniText plug-in is absent): lines are found, not drawn. A line holds width / (fontSize / 2) characters and wraps at the last space that fits; it is fontSize * 1.2 high.
using System;
using System.Collections.Generic;

namespace com.lilly.uni.text
{
    /// <summary>One laid-out line: where it starts in the text and how many characters it shows.</summary>
    public struct UniTextLine
    {
        public int Start;
        public int Length;
    }

    public static class UniTextLayout
    {
        public const float DefaultFontSize = 32f;
        const float CharacterWidth = 0.5f;
        const float LineSpacing = 1.2f;

        public static float LineHeight(float fontSize)
        {
            return FontSize(fontSize) * LineSpacing;
        }

        public static float CharacterAdvance(float fontSize)
        {
            return FontSize(fontSize) * CharacterWidth;
        }

        static float FontSize(float fontSize)
        {
            return fontSize > 0f ? fontSize : DefaultFontSize;
        }

        /// <summary>The text's lines: its explicit lines, each wrapped at the last space that fits (mid-word when none
        /// does); no wrapping when the width is not set.</summary>
        public static List<UniTextLine> Lines(string text, float width, float fontSize)
        {
            var lines = new List<UniTextLine>();
            if (string.IsNullOrEmpty(text))
                return lines;
            int perLine = width > 0f ? Math.Max(1, (int)(width / CharacterAdvance(fontSize))) : int.MaxValue;
            int position = 0;
            while (true)
            {
                int newline = text.IndexOf('\n', position);
                int end = newline < 0 ? text.Length : newline;
                int start = position;
                while (end - start > perLine)
                {
                    int cut = text.LastIndexOf(' ', start + perLine, perLine + 1);
                    int next = cut;
                    if (cut <= start)
                        cut = next = start + perLine;
                    lines.Add(new UniTextLine { Start = start, Length = cut - start });
                    while (next < end && text[next] == ' ')
                        next++;
                    start = next;
                }
                lines.Add(new UniTextLine { Start = start, Length = end - start });
                if (newline < 0)
                    return lines;
                position = newline + 1;
            }
        }
    }
}
