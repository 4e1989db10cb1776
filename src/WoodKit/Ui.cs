using UnityEngine;

namespace WoodKit;

/// <summary>Immediate-mode drawing for menus. Buttons answer the left click that Capture saw this
/// frame, not the engine's own GUI events.</summary>
internal static class Ui
{
    private static Vector2 _click;
    private static int _clickFrame = -1;

    /// <summary>Called from OnUpdate: keeps this frame's left click, in GUI coordinates (from the top left).</summary>
    public static void Capture()
    {
        if (!Input.GetMouseButtonDown(0)) return;
        _click = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        _clickFrame = Time.frameCount;
    }

    public static void Fill(Rect r, Color c)
    {
        var was = GUI.color;
        GUI.color = c;
        GUI.DrawTexture(r, Texture2D.whiteTexture);
        GUI.color = was;
    }

    public static void Frame(Rect r, Color c, float width)
    {
        Fill(new Rect(r.x, r.y, r.width, width), c);
        Fill(new Rect(r.x, r.y + r.height - width, r.width, width), c);
        Fill(new Rect(r.x, r.y, width, r.height), c);
        Fill(new Rect(r.x + r.width - width, r.y, width, r.height), c);
    }

    public static void Text(Rect r, string text, int size, Color colour, TextAnchor anchor, bool bold, bool shadow)
    {
        var style = new GUIStyle { fontSize = size, alignment = anchor, fontStyle = bold ? FontStyle.Bold : FontStyle.Normal, wordWrap = true };
        if (shadow)
        {
            style.normal.textColor = new Color(0f, 0f, 0f, 0.7f * colour.a);
            GUI.Label(new Rect(r.x + 1f, r.y + 1f, r.width, r.height), text, style);
        }
        style.normal.textColor = colour;
        GUI.Label(r, text, style);
    }

    public static void Picture(Rect r, Texture tex) => GUI.DrawTexture(r, tex);

    /// <summary>Draws a button; true once, for the captured click inside an enabled one.</summary>
    public static bool Button(Rect r, string label, bool enabled, bool selected, int size)
    {
        var face = !enabled ? new Color(0.2f, 0.2f, 0.2f) : selected ? new Color(0.55f, 0.16f, 0.1f) : new Color(0.25f, 0.25f, 0.27f);
        Fill(r, face);
        Text(r, label, size, enabled ? Color.white : new Color(0.55f, 0.55f, 0.55f), TextAnchor.MiddleCenter, true, false);
        if (!enabled || _clickFrame != Time.frameCount || !r.Contains(_click)) return false;
        _clickFrame = -1;
        return true;
    }
}
