/*
 * G.Start loads the settings file and the mod once per run, and G.Fresh rebuilds the world. The
 * other helpers stand for player actions: each queues input for exactly one host frame and steps
 * that frame, so the action has taken effect when the helper returns.
 */
using System;
using System.IO;
using System.Linq;
using Il2CppScheduleOne;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using UnityEngine;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The one shared start (settings file, mod, world) and what a player does.</summary>
static class G
{
    /// <summary>
    /// This flag stays true for the whole run. The settings file and mod load happen only once, and
    /// a setting a test changes persists unless that test restores it.
    /// </summary>
    private static bool _up;

    public static void Start()
    {
        if (_up) return;
        _up = true;
        Directory.CreateDirectory(Path.GetDirectoryName(MelonPreferences.FilePath));
        // The file is written before the mod loads, so the mod reads PriceMultiplier 1.5 and
        // DevKeys on.
        File.WriteAllText(MelonPreferences.FilePath, "[Throwables]\nPriceMultiplier = 1.5\nDevKeys = true\n");
        MelonHost.Load(typeof(ThrowablesMod.ThrowCore).Assembly);
        World.Load();
    }

    /// <summary>A fresh world; setup runs before its first frame, then 1.1 s pass so Vision sees its people.</summary>
    public static void Fresh(Action setup = null)
    {
        Start();
        World.Unload();
        // One frame between unloading and loading lets the host's per-frame work, such as due
        // delayed destroys, run before the world is built again.
        F();
        World.Load();
        setup?.Invoke();
        F(66);
    }

    public static void F(int n = 1, float dt = 1f / 60f) { for (var i = 0; i < n; i++) MelonHost.Frame(dt); }
    /// <summary>
    /// Seconds are rounded to whole 60 Hz frames; for example, 1.9 s becomes 114 frames of 1/60 s.
    /// </summary>
    public static void Wait(float s) => F(Mathf.RoundToInt(s * 60f));
    public static void Key(KeyCode k) { Input.Pressed.Add(k); F(); }
    public static void Ctrl(KeyCode k) { Input.Held.Add(KeyCode.LeftControl); try { Key(k); } finally { Input.Held.Remove(KeyCode.LeftControl); } }
    public static void Click(string label, int nth = 1)
    {
        var c = GUI.Drawn.Where(d => d.Text == label).ElementAt(nth - 1).Rect.center;
        // GUI rects count y from the top and mouse positions count from the bottom, hence the
        // flip. ElementAt throws if GUI.Drawn holds fewer than nth labels with this text.
        Input.mousePosition = new Vector3(c.x, Screen.height - c.y, 0f);
        Input.Clicked.Add(0);
        F();
    }
    public static void Throw(string id) { World.Give(id, 1); World.Equip(id); F(); Input.Clicked.Add(0); F(); }

    public static float Cash { get => S1API.Money.Money.GetCashBalance(); set => S1API.Money.Money.ChangeCashBalance(value - Cash, false, false); }
    public static int Count(string id) => PlayerInventory.Instance.hotbarSlots.Where(s => s.ItemInstance?.ID == id).Sum(s => s.Quantity);
    public static bool Drew(string start) => GUI.Drawn.Any(d => d.Text?.StartsWith(start) == true);
    /// <summary>
    /// This returns the alpha of the first text-less full-screen rectangle drawn, or 0 when there
    /// is none.
    /// </summary>
    public static float White => GUI.Drawn.FirstOrDefault(d => d.Text == null && d.Rect.width == Screen.width && d.Rect.height == Screen.height)?.Color.a ?? 0f;
    public static GameObject Crate => GameObject.Find("tw_StansCrate");
    public static int Puffs => UnityEngine.Object.FindObjectsOfType<Renderer>().Count(r => r.name == "TW_Puff");
    public static MelonPreferences_Entry<bool> Setting(string name) => MelonPreferences.GetCategory("Throwables").CreateEntry(name, true);
    public static bool Near(Vector3 a, Vector3 b, float tol = 0.01f) => Vector3.Distance(a, b) < tol;

    /// <summary>Walks to the crate, looks at it and presses E; true if the hint showed first.</summary>
    public static bool OpenShop()
    {
        World.At(-1.8f, 4.5f);
        World.Look(Crate.transform.position + Vector3.up * 0.35f);
        F();
        // The hint is checked on the frame before E is pressed, while the player is only looking
        // at the crate.
        var hint = Drew("[E] Buy throwables from Stan (cash only)");
        Key(KeyCode.E);
        return hint;
    }

    public static string Log(Action a)
    {
        var was = Console.Out;
        var w = new StringWriter();
        Console.SetOut(w);
        try { a(); } finally { Console.SetOut(was); }
        return w.ToString();
    }
}
