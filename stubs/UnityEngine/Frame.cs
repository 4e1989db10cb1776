// Stand-in for the engine's (UnityEngine's) per-frame state: Time, Input, Screen and Cursor, which
// the host sets, and GUI, which records what each frame draws instead of drawing it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Escape, Space, Return, Tab, LeftShift, LeftControl, RightControl,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    }

    public enum CursorLockMode { None, Locked, Confined }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Step(float dt)
        {
            frameCount++;
            deltaTime = dt;
            time += dt;
            unscaledTime += dt;
        }
    }

    /// <summary>The host says which keys and mouse buttons went down this frame and which are held.</summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> Pressed = new();
        public static readonly HashSet<KeyCode> Held = new();
        public static readonly HashSet<int> Clicked = new();
        /// <summary>In screen pixels, from the bottom left.</summary>
        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
        public static bool GetKey(KeyCode key) => Pressed.Contains(key) || Held.Contains(key);
        public static bool GetMouseButtonDown(int button) => Clicked.Contains(button);

        internal static void EndFrame() { Pressed.Clear(); Clicked.Clear(); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Cursor
    {
        public static bool visible { get; set; }
        public static CursorLockMode lockState { get; set; } = CursorLockMode.Locked;
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public GUIStyleState normal { get; } = new();
    }

    /// <summary>One thing drawn: a texture (Text null) or a line of text, in GUI pixels from the top left.</summary>
    public record GUIDrawn(Rect Rect, string Text, Texture Texture, Color Color, GUIStyle Style);

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>What the last frame drew, in order.</summary>
        public static readonly List<GUIDrawn> Drawn = new();

        public static void DrawTexture(Rect position, Texture image) => Drawn.Add(new GUIDrawn(position, null, image, color, null));

        public static void Label(Rect position, string text, GUIStyle style)
        {
            var c = style.normal.textColor;
            Drawn.Add(new GUIDrawn(position, text, null, new Color(c.r * color.r, c.g * color.g, c.b * color.b, c.a * color.a), style));
        }

        internal static void BeginFrame() { Drawn.Clear(); color = Color.white; }
    }
}
