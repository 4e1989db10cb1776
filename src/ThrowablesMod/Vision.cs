/*
 * Blinds NPC vision cones by setting RangeMultiplier to 0. Each cone gets a Blind record, keyed by
 * its native pointer, that holds the multiplier it had when first seen, a flash deadline and a
 * smoke flag. Apply sets the range to 0 while either the flag or the deadline holds, and back to
 * the saved value otherwise. Flash is called when a flashbang goes off. Every 0.2 s, Update sets
 * or clears the smoke flag from Smoke.Active, reapplies every record and drops the records that no
 * longer blind. Reset restores every saved multiplier.
 */
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Vision;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ThrowablesMod;

/// <summary>
/// Blinds characters' vision cones: for a while after a flashbang, and as long as a smoke
/// cloud sits between their eyes and the player.
/// </summary>
internal static class Vision
{
    private static readonly Dictionary<IntPtr, Blind> All = new();
    private static NPC[] _npcs = Array.Empty<NPC>();
    private static float _nextList;
    private static float _nextCheck;

    private sealed class Blind
    {
        public VisionCone Vc;
        /// <summary>
        /// Read only when the record is created. While it exists, a zeroed range is never taken as
        /// the original.
        /// </summary>
        public float Orig;
        public float FlashUntil;
        public bool Smoke;
    }

    /// <summary>All characters in the scene, looked up at most once a second.</summary>
    public static NPC[] Npcs
    {
        get
        {
            // Refreshed at most once a second of unscaled time; a failed lookup gives an empty
            // array.
            if (Time.unscaledTime >= _nextList)
            {
                _nextList = Time.unscaledTime + 1f;
                try { _npcs = Object.FindObjectsOfType<NPC>(); }
                catch { _npcs = Array.Empty<NPC>(); }
            }
            return _npcs;
        }
    }

    public static VisionCone ConeOf(NPC n)
    {
        try
        {
            // The awareness cone comes first, then any child cone, inactive ones included.
            var vc = n.Awareness?.VisionCone;
            if (vc != null) return vc;
        }
        catch { }
        try { return n.GetComponentInChildren<VisionCone>(true); }
        catch { return null; }
    }

    private static Blind Get(VisionCone vc)
    {
        if (vc == null) return null;
        if (!All.TryGetValue(vc.Pointer, out var b))
        {
            b = new Blind { Vc = vc, Orig = vc.RangeMultiplier };
            All[vc.Pointer] = b;
        }
        return b;
    }

    public static void Flash(NPC n, float seconds)
    {
        var b = Get(ConeOf(n));
        if (b == null) return;
        // Max keeps a shorter flash from cutting an existing one short.
        b.FlashUntil = Mathf.Max(b.FlashUntil, Time.time + seconds);
        Apply(b);
    }

    private static void Apply(Blind b)
    {
        try
        {
            var range = b.Smoke || Time.time < b.FlashUntil ? 0f : b.Orig;
            // The multiplier is written only when it differs from the target.
            if (b.Vc != null && !Mathf.Approximately(b.Vc.RangeMultiplier, range))
                b.Vc.RangeMultiplier = range;
        }
        catch { }
    }

    public static void Update()
    {
        if (Time.time < _nextCheck) return;
        _nextCheck = Time.time + 0.2f;
        var player = Player.Local;
        var clouds = Smoke.Active();
        if (clouds.Count > 0 && player != null)
        {
            var eye = player.transform.position + Vector3.up * 1.5f;
            foreach (var n in Npcs)
            {
                if (n == null) continue;
                var pos = n.transform.position;
                // 3600 is 60 squared, so characters farther than 60 m from the player's eye are
                // skipped and keep whatever smoke flag they had.
                if ((pos - eye).sqrMagnitude > 3600f) continue;
                var vc = ConeOf(n);
                if (vc == null) continue;
                // Without a vision origin, a point 1.6 m above the character is used.
                var from = vc.VisionOrigin != null ? vc.VisionOrigin.position : pos + Vector3.up * 1.6f;
                var hidden = false;
                foreach (var (c, r) in clouds)
                    if (Through(from, eye, c, r)) { hidden = true; break; }
                if (hidden)
                {
                    var blind = Get(vc);
                    if (blind != null && !blind.Smoke) { blind.Smoke = true; Apply(blind); }
                }
                else if (All.TryGetValue(vc.Pointer, out var seen) && seen.Smoke)
                {
                    seen.Smoke = false;
                    Apply(seen);
                }
            }
        }

        // This pass also runs with no clouds; in that case it clears every smoke flag, restores
        // ranges whose flash has expired and drops their records.
        var done = new List<IntPtr>();
        foreach (var kv in All)
        {
            var b = kv.Value;
            // A destroyed cone's record is dropped without restoring anything.
            if (b.Vc == null) { done.Add(kv.Key); continue; }
            if (clouds.Count == 0) b.Smoke = false;
            Apply(b);
            if (!b.Smoke && Time.time >= b.FlashUntil) done.Add(kv.Key);
        }
        foreach (var k in done) All.Remove(k);
    }

    /// <summary>Whether the segment a–b passes within r of c.</summary>
    private static bool Through(Vector3 a, Vector3 b, Vector3 c, float r)
    {
        var d = b - a;
        var len = d.sqrMagnitude;
        // Projects c onto the segment and clamps the result to its ends. For a=(0,0,0),
        // b=(10,0,0), c=(5,2,0) and r=3: t is 0.5, the closest point is (5,0,0), and 4 < 9 gives
        // true.
        var t = len < 0.0001f ? 0f : Mathf.Clamp01(Vector3.Dot(c - a, d) / len);
        return (a + d * t - c).sqrMagnitude < r * r;
    }

    public static void Reset()
    {
        foreach (var b in All.Values)
        {
            try { if (b.Vc != null) b.Vc.RangeMultiplier = b.Orig; }
            catch { }
        }
        All.Clear();
        // Npcs returns this empty array until its next one-second refresh.
        _npcs = Array.Empty<NPC>();
    }

    /// <summary>Nothing solid between a and b; characters, the player and anything under
    /// ignore don't count.</summary>
    public static bool LineClear(Vector3 a, Vector3 b, Transform ignore)
    {
        var d = b - a;
        var len = d.magnitude;
        // A segment shorter than 5 cm counts as clear.
        if (len < 0.05f) return true;
        try
        {
            // All layers but Ignore Raycast, triggers left out.
            foreach (var h in Physics.RaycastAll(a, d / len, len, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            {
                if (h.collider == null) continue;
                // Hits on the ignored object, on any character or on a player are passed over; the
                // first other hit blocks the line. If the raycast throws, the line counts as
                // clear.
                if (ignore != null && h.collider.transform.IsChildOf(ignore)) continue;
                if (h.collider.GetComponentInParent<NPC>() != null) continue;
                if (h.collider.GetComponentInParent<Player>() != null) continue;
                return false;
            }
        }
        catch { }
        return true;
    }
}
