// The start: the host's part and no more. It loads the built mod as MelonLoader does into the
// stand-in world, then plays commands from standard input, one a line ('#' starts a comment).
// Frames advance, at 60 a second, only on 'wait' and 'frames' (and one for each key or click).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Il2CppScheduleOne;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using S1API.GameTime;
using S1API.Money;
using UnityEngine;

static class Program
{
    /// <summary>
    /// Every number is read and written with the invariant culture, so "1.5" parses and prints the
    /// same whatever the machine's locale.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// For each audio source, counts how many entries of its Played list are already copied into
    /// Sounds, so that Frame takes only the new ones.
    /// </summary>
    private static readonly Dictionary<AudioSource, int> Heard = new();
    private static readonly List<string> Sounds = new();

    static int Main()
    {
        MelonHost.Load(Path.Combine(AppContext.BaseDirectory, "ThrowablesMod.dll"));
        World.Load();
        // One frame runs before any input is read, so the first command meets the world as a frame
        // has left it.
        Frame();
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            // Everything from the first '#' on is dropped, so "wait 2 # let it land" runs as "wait
            // 2". A line that is only a comment becomes empty and is skipped without being echoed.
            var cmd = line.Split('#')[0].Trim();
            if (cmd.Length == 0) continue;
            Console.WriteLine("> " + cmd);
            // Only bad arguments are caught and reported. "wait" with no number throws
            // IndexOutOfRangeException on a[1], "wait x" throws FormatException, and an unknown
            // key name throws ArgumentException. Any other exception ends the run.
            try { Run(cmd); }
            catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentException)
            {
                Console.WriteLine("  ? " + e.Message);
            }
        }
        return 0;
    }

    private static float F(string s) => float.Parse(s, Inv);

    private static void Run(string cmd)
    {
        var a = cmd.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Holds the text after the command word with its inner spaces kept, so 'click' can match
        // labels of several words.
        var rest = cmd.Substring(a[0].Length).Trim();
        switch (a[0])
        {
            // Sets the balance to an absolute amount by passing the difference: with 500 held,
            // "cash 200" changes it by -300.
            case "cash": Money.ChangeCashBalance(F(a[1]) - Money.GetCashBalance(), false, false); break;
            case "time": TimeManager.CurrentTime = int.Parse(a[1], Inv); break;
            case "npc": World.Npc(a[1], F(a[2]), F(a[3])); break;
            case "box": World.Box(new Vector3(F(a[1]), F(a[2]), F(a[3])), new Vector3(F(a[4]), F(a[5]), F(a[6]))); break;
            case "at": World.At(F(a[1]), F(a[2])); break;
            // This case is tested before the plain 'look' case, so "look crate" aims 0.35 above
            // the crate's position. Any other argument is read as three coordinates.
            case "look" when a[1] == "crate":
                var crate = GameObject.Find("tw_StansCrate");
                if (crate == null) Console.WriteLine("  no crate");
                else World.Look(crate.transform.position + Vector3.up * 0.35f);
                break;
            case "look": World.Look(new Vector3(F(a[1]), F(a[2]), F(a[3]))); break;
            case "give": World.Give(a[1], int.Parse(a[2], Inv)); break;
            case "equip": if (!World.Equip(a[1])) Console.WriteLine("  none of " + a[1] + " in the hotbar"); break;
            // A single digit maps to the number row, so "3" gives Alpha3. Any other name is
            // matched to a KeyCode ignoring case.
            case "key": Input.Pressed.Add(Key(a[1])); Frame(); break;
            // Control is held only for the one frame of the key press, so "ctrl s" makes a single
            // Ctrl+S.
            case "ctrl":
                Input.Held.Add(KeyCode.LeftControl);
                Input.Pressed.Add(Key(a[1]));
                Frame();
                Input.Held.Remove(KeyCode.LeftControl);
                break;
            case "click": Click(a, rest); break;
            // Seconds become frames at 60 a second, rounded to even: 0.5 gives 30, and 0.001 gives
            // none.
            case "wait": Frames(Mathf.RoundToInt(F(a[1]) * 60f)); break;
            case "frames": Frames(int.Parse(a[1], Inv)); break;
            case "show": Show(); break;
            case "unload": World.Unload(); Frame(); break;
            case "load": World.Load(); Frame(); break;
            default: Console.WriteLine("  ? unknown command"); break;
        }
    }

    /// <summary>A key name, or a digit for the number row.</summary>
    private static KeyCode Key(string s) => s.Length == 1 && char.IsDigit(s[0]) ? KeyCode.Alpha0 + (s[0] - '0') : Enum.Parse<KeyCode>(s, true);

    private static void Frames(int n)
    {
        for (var i = 0; i < n; i++) Frame();
    }

    /// <summary>One frame, then what it played is noted for the next 'show'.</summary>
    private static void Frame()
    {
        MelonHost.Frame();
        foreach (var src in UnityEngine.Object.FindObjectsOfType<AudioSource>())
        {
            // A source not yet in Heard gets 0, so all of its plays are taken the first time it is
            // seen.
            Heard.TryGetValue(src, out var seen);
            // Only entries past the count already seen are added: with 2 seen and 5 played, the
            // last 3 are noted and Heard becomes 5.
            foreach (var (clip, volume) in src.Played.Skip(seen))
                Sounds.Add($"{clip?.name}{(src.loop ? " (loop)" : "")} at volume {volume:0.00}");
            Heard[src] = src.Played.Count;
        }
        // A dictionary key is never a real null, so this drops only sources whose == null test
        // holds, which is the engine's sign of a destroyed object. The keys are copied to a list
        // first so the dictionary can be changed inside the loop.
        foreach (var gone in Heard.Keys.Where(k => k == null).ToList()) Heard.Remove(gone);
    }

    /// <summary>The texts the last frame drew, a shadow and its text counted once.</summary>
    private static List<GUIDrawn> Texts()
    {
        var texts = new List<GUIDrawn>();
        // Neighbouring entries with the same text merge, keeping the later one: drawn "Buy",
        // "Buy", "Sell" gives the second "Buy" and "Sell". The same label drawn in two separate
        // places stays twice.
        foreach (var d in GUI.Drawn.Where(d => d.Text != null))
            if (texts.Count == 0 || texts[^1].Text != d.Text) texts.Add(d);
            else texts[^1] = d;
        return texts;
    }

    /// <summary>'click X Y' in screen pixels from the top left, or 'click LABEL [N]', the Nth text drawn with that label.</summary>
    private static void Click(string[] a, string rest)
    {
        Vector2 at;
        if (a.Length == 3 && float.TryParse(a[1], NumberStyles.Float, Inv, out var x) && float.TryParse(a[2], NumberStyles.Float, Inv, out var y))
            at = new Vector2(x, y);
        else
        {
            var label = rest;
            var nth = 1;
            var texts = Texts();
            // A trailing number counts as an index only when the whole rest is not itself drawn:
            // "click Buy 2" picks the second "Buy" unless a text "Buy 2" is on screen. A failed
            // TryParse leaves nth at 0, and Skip with 0 or less skips nothing, so the first match
            // is taken.
            if (!texts.Any(t => t.Text == label) && a.Length > 2 && int.TryParse(a[^1], out nth))
                label = rest.Substring(0, rest.LastIndexOf(' '));
            var match = texts.Where(t => t.Text == label).Skip(nth - 1).FirstOrDefault();
            if (match == null) { Console.WriteLine("  nothing drawn as \"" + label + "\""); return; }
            at = match.Rect.center;
        }
        // Drawn rects count y from the top and the mouse counts it from the bottom, so y is
        // flipped: on a screen 1080 high, a text centred at y 100 is clicked at 980.
        Input.mousePosition = new Vector3(at.x, Screen.height - at.y, 0f);
        Input.Clicked.Add(0);
        Frame();
    }

    private static string P(Vector3 v) => string.Format(Inv, "({0:0.00}, {1:0.00}, {2:0.00})", v.x, v.y, v.z);

    private static void Show()
    {
        Console.WriteLine(string.Format(Inv, "  frame {0}, {1:0.00} s", Time.frameCount, Time.time));
        var texts = Texts();
        foreach (var d in GUI.Drawn)
        {
            // Entries without text print as fills when drawn with the plain white texture and as
            // pictures otherwise. Of the texts, only those that Texts kept are listed, so a shadow
            // is not printed twice.
            if (d.Text == null)
                Console.WriteLine(d.Texture == Texture2D.whiteTexture ? $"  fill {d.Rect} {d.Color}" : $"  picture {d.Texture?.name} {d.Rect}");
            else if (texts.Contains(d))
                Console.WriteLine($"  text \"{d.Text}\" {d.Rect}");
        }
        Console.WriteLine(string.Format(Inv, "  cash: ${0:N0}", Money.GetCashBalance()));
        var me = Player.Local;
        // Without a local player no game is loaded, so the rest is skipped. Sounds is not cleared
        // on this path, so its entries carry over to the next 'show'.
        if (me == null) { Console.WriteLine("  (in the menu)"); return; }
        var inv = PlayerInventory.Instance;
        var slots = inv.hotbarSlots.Where(s => s.ItemInstance != null)
            .Select(s => $"{s.ItemInstance.ID} x{s.Quantity}{(s == inv.equippedSlot ? " (equipped)" : "")}").ToList();
        Console.WriteLine("  inventory: " + (slots.Count == 0 ? "empty" : string.Join(", ", slots)));
        Console.WriteLine(string.Format(Inv, "  player: {0}, health {1:0}", P(me.transform.position), me.Health.CurrentHealth));
        foreach (var n in UnityEngine.Object.FindObjectsOfType<NPC>())
            Console.WriteLine(string.Format(Inv, "  person {0}: {1}, health {2:0}, sight x{3:0.00}{4}{5}", n.name, P(n.transform.position),
                n.Health.Health, n.Awareness.VisionCone.RangeMultiplier, n.Movement.Stumbles > 0 ? $", stumbled {n.Movement.Stumbles}x" : "",
                n.Health.AttackedBy != null ? ", told of an attack" : ""));
        var cam = PlayerCamera.Instance.Camera.transform;
        // What the player holds is taken to be the active children of the camera's transform.
        var held = Enumerable.Range(0, cam.childCount).Select(cam.GetChild).Where(t => t.gameObject.activeSelf).Select(t => t.name).ToList();
        Console.WriteLine("  in hand: " + (held.Count == 0 ? "nothing" : string.Join(", ", held)));
        // Models in the world: every root with something drawn in it, but the pool of puffs and the player.
        var roots = UnityEngine.Object.FindObjectsOfType<Transform>()
            .Where(t => t.parent == null && t.name != "TW_Fx" && t.GetComponent<Player>() == null && t.GetComponentInChildren<Renderer>() != null);
        foreach (var t in roots) Console.WriteLine($"  object {t.name} at {P(t.position)}");
        // Puffs are grouped by the part of the material name from its fourth character up to its
        // last '_', so "TW_Gas_07" counts under "Gas". A name whose last '_' comes before its
        // fourth character, or that has no '_', makes Substring throw ArgumentOutOfRangeException.
        // Main reports that as a bad argument.
        var puffs = UnityEngine.Object.FindObjectsOfType<Renderer>().Where(r => r.name == "TW_Puff")
            .GroupBy(r => r.sharedMaterial.name.Substring(3, r.sharedMaterial.name.LastIndexOf('_') - 3))
            .Select(g => $"{g.Key} {g.Count()}").ToList();
        Console.WriteLine("  puffs: " + (puffs.Count == 0 ? "none" : string.Join(", ", puffs)));
        foreach (var l in UnityEngine.Object.FindObjectsOfType<Light>().Where(l => l.enabled))
            Console.WriteLine(string.Format(Inv, "  light {0} at {1}, intensity {2:0.0}, range {3:0}", l.name, P(l.transform.position), l.intensity, l.range));
        Console.WriteLine("  sounds since the last show: " + (Sounds.Count == 0 ? "none" : string.Join("; ", Sounds)));
        // Cleared after printing, so each 'show' reports only what played since the one before.
        Sounds.Clear();
    }
}
