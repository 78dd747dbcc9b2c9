// Stand-in for the engine's immediate-mode GUI. No renderer: what is drawn during the Repaint event is
// recorded (Engine.Drawn), and the mouse events the player injects reach OnGUI through Event.current.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Records widgets drawn in a Repaint event into Engine.mDrawing and reads clicks from a
    /// MouseUp in Event.current, while GUILayout stacks buttons down from a cursor that Begin
    /// resets.
    /// </summary>
    public enum EventType
    {
        MouseDown = 0, mouseDown = 0,
        MouseUp = 1, mouseUp = 1,
        MouseDrag = 3, mouseDrag = 3,
        Repaint = 7,
        Layout = 8,
    }

    public class Event
    {
        public EventType type;
        public Vector2 mousePosition;
        public int button;

        public Event(EventType _type) { type = _type; }

        public static Event current { get; internal set; }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Font : Object
    {
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class GUIContent
    {
        public string text;

        public GUIContent(string _text) { text = _text; }
    }

    [Serializable]
    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    [Serializable]
    public class GUIStyle
    {
        public string name = string.Empty;
        public Font font;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();

        /// <summary>Plain metrics: each character is 0.6 of the font size wide, a line 1.2 of it high.</summary>
        public Vector2 CalcSize(GUIContent _content)
        {
            // Unity measures text with the style's font; this ignores the font, and a fontSize of
            // 0 means 16, so "Play" measures 38.4 by 19.2.
            float size = fontSize > 0 ? fontSize : 16f;
            return new Vector2((_content.text ?? string.Empty).Length * size * 0.6f, size * 1.2f);
        }
    }

    public class GUISkin : Object
    {
        public List<GUIStyle> customStyles = new List<GUIStyle>();

        public GUIStyle GetStyle(string _name)
        {
            GUIStyle style = customStyles.FirstOrDefault(s => s.name == _name);
            if (style == null) { Debug.LogWarning("Unable to find style '" + _name + "' in skin '" + name + "'"); }
            return style ?? new GUIStyle();
        }
    }

    public static class GUI
    {
        public static Color color = Color.white;

        public static void DrawTexture(Rect _rect, Texture _texture)
        {
            Record("texture", _rect, _texture == null ? string.Empty : _texture.name);
        }

        public static void Label(Rect _rect, string _text, GUIStyle _style) { Record("label", _rect, _text); }

        /// <summary>A click that ends inside the rect turns the value over.</summary>
        public static bool Toggle(Rect _rect, bool _value, string _text)
        {
            Record(_value ? "toggle on" : "toggle off", _rect, _text);
            return Clicked(_rect) ? !_value : _value;
        }

        public static bool Button(Rect _rect, string _text)
        {
            Record("button", _rect, _text);
            return Clicked(_rect);
        }

        /// <summary>
        /// Any MouseUp inside the rect counts as a click, wherever the press began, while Unity
        /// needs the press to have started on the same control.
        /// </summary>
        internal static bool Clicked(Rect _rect)
        {
            Event e = Event.current;
            return e != null && e.type == EventType.MouseUp && _rect.Contains(e.mousePosition);
        }

        private static void Record(string _kind, Rect _rect, string _text)
        {
            if (Event.current == null || Event.current.type != EventType.Repaint || color.a <= 0f) { return; }
            Engine.mDrawing.Add(new DrawRecord { owner = Engine.mGuiOwner == null ? string.Empty : Engine.mGuiOwner.name, kind = _kind, rect = _rect, text = _text });
        }
    }

    public class GUILayoutOption
    {
        internal bool mWidth;
        internal float mValue;
    }

    public static class GUILayout
    {
        private static float mCursorY;

        internal static void Begin() { mCursorY = 0f; }

        public static GUILayoutOption MinWidth(float _width) { return new GUILayoutOption { mWidth = true, mValue = _width }; }

        public static GUILayoutOption MinHeight(float _height) { return new GUILayoutOption { mWidth = false, mValue = _height }; }

        /// <summary>Laid out down the top-left corner, each at least its minimum size.</summary>
        public static bool Button(string _text, params GUILayoutOption[] _options)
        {
            Vector2 size = new GUIStyle().CalcSize(new GUIContent(_text));
            foreach (GUILayoutOption o in _options)
            {
                if (o.mWidth) { size.x = Math.Max(size.x, o.mValue); }
                else { size.y = Math.Max(size.y, o.mValue); }
            }
            Rect rect = new Rect(0f, mCursorY, size.x, size.y);
            mCursorY += size.y;
            return GUI.Button(rect, _text);
        }
    }
}
