// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIContent, GUISkin, Event; Unity itself is absent):
// styles keep their settings and measure text roughly; nothing is drawn and no button is ever clicked.
using System.Linq;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        Ignore = 11,
        Used = 12
    }

    /// <summary>The GUI event being handled; with no GUI events here, OnGUI code that a host calls sees a repaint.</summary>
    public class Event
    {
        public EventType type { get; set; }

        public static Event current { get; set; } = new Event { type = EventType.Repaint };
    }

    public class GUIContent
    {
        public GUIContent()
        {
        }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; } = "";
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            font = other.font;
            fontSize = other.fontSize;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
        }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public Font font { get; set; }
        /// <summary>0 means the font's default size (13 pixels, as Unity's built-in font).</summary>
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }

        /// <summary>A rough measure with no font: each character half the font size wide, each line 1.2 font sizes high.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : 13f;
            string[] lines = (content?.text ?? "").Split('\n');
            return new Vector2(lines.Max(l => l.Length) * size * 0.5f, Mathf.Ceil(lines.Length * size * 1.2f));
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle box { get; set; } = new GUIStyle { alignment = TextAnchor.UpperCenter };
        public GUIStyle label { get; set; } = new GUIStyle { wordWrap = true };
        public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
        public static Color contentColor { get; set; } = Color.white;

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        /// <summary>No GUI event ever clicks it.</summary>
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return false;
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }
    }
}
