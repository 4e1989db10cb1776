using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using WoodKit;
using ZenroLix;

namespace ElleFen;

/// <summary>The kit's face to a mod: logging, drawing, keys, settings and menus.</summary>
internal static class FortifyApi
{
    public static KeyCode UseKey => KeyCode.E;
    /// <summary>The item whose icon the mod's notifications show.</summary>
    public static string NotifyIcon { get; private set; }
    public static bool DevKeys => Host.DevKeys?.Value ?? false;
    /// <summary>Whether a game is loaded.</summary>
    public static bool InGame => Player.Local != null;

    public static void Log(string s) => Kit.Log?.Msg(s);

    public static void UiFill(Rect r, Color c) => Ui.Fill(r, c);

    /// <summary>One line of text at the bottom centre of the screen.</summary>
    public static void Hint(string text)
    {
        var r = new Rect(Screen.width * 0.2f, Screen.height - 140f, Screen.width * 0.6f, 36f);
        Ui.Text(r, text, 20, Color.white, TextAnchor.MiddleCenter, true, true);
    }

    /// <summary>The key went down this frame; nothing while the game ignores keys for typing.</summary>
    public static bool KeyDown(KeyCode k) => !GameInput.IsTyping && Input.GetKeyDown(k);

    public static bool KeyHeld(KeyCode k) => !GameInput.IsTyping && Input.GetKey(k);

    public static void SetNotifyIcon(string id) => NotifyIcon = id;

    /// <summary>Counts the menu as an active UI element of the player camera and frees the cursor.</summary>
    public static void OpenMenu(string name)
    {
        var pc = PlayerSingleton<PlayerCamera>.Instance;
        if (pc != null) pc.AddActiveUIElement(name);
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public static void CloseMenu(string name)
    {
        var pc = PlayerSingleton<PlayerCamera>.Instance;
        if (pc != null) pc.RemoveActiveUIElement(name);
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
}
