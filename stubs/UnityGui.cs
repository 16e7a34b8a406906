// Stand-in for the Unity engine's immediate-mode GUI, events and screen (UnityEngine), for building and running the plug-in without the engine.
// Nothing is drawn: a label is written to the console, the stand-in's screen.
using System;

namespace UnityEngine
{
    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
        public static int depth { get; set; }
        public static Color color { get; set; } = Color.white;

        public static void DrawTexture(Rect position, Texture image)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style) { Console.WriteLine("GUI.Label " + position + ": " + text); }
    }

    public class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public Font font { get; set; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) throw new ArgumentNullException("other");
            fontSize = other.fontSize;
            wordWrap = other.wordWrap;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            normal = new GUIStyleState { textColor = other.normal.textColor };
            font = other.font;
        }

        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public Font font { get; set; }

        /// <summary>
        /// A plain estimate with characters half the font size wide and lines 1.2 times its height.
        /// </summary>
        public float CalcHeight(GUIContent content, float width)
        {
            float inner = Math.Max(1f, width - padding.left - padding.right);
            int lines = 0;
            foreach (string line in (content == null || content.text == null ? "" : content.text).Split('\n'))
                lines += wordWrap ? Math.Max(1, (int)Math.Ceiling(line.Length * fontSize * .5 / inner)) : 1;
            return lines * fontSize * 1.2f + padding.top + padding.bottom;
        }
    }

    public class GUIContent
    {
        public GUIContent(string text) { this.text = text; }
        public string text { get; set; }
    }

    public class Font : Object
    {
        private Font() { }

        /// <summary>
        /// Finds no font file: the font is named after the first name asked for.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            if (fontnames == null) throw new ArgumentNullException("fontnames");
            return new Font { name = fontnames.Length > 0 ? fontnames[0] : "" };
        }
    }

    public enum EventType { Layout, Repaint }

    public class Event
    {
        // Set by the engine's loop around each OnGUI pass.
        public static Event current { get; set; }
        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }
}

namespace UnityEngine.Rendering
{
    // A namespace without types does not exist for `using`; this one is there for the plug-in's using.
    internal static class NamespaceMarker
    {
    }
}
