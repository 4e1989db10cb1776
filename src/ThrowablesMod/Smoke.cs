/*
 * Smoke clouds. Start adds a cloud that follows its source transform while that exists, pours
 * puffs for Seconds, and lingers until Hang seconds after it started. Update, run each frame,
 * moves every cloud, emits its puffs, destroys its hiss once pouring stops and removes it at
 * EndAt; while clouds exist, it also retints the puffs by time of day every 3 unscaled seconds.
 * Active supplies the spheres that Vision tests for line of sight. The list it returns is refilled
 * on each call.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ThrowablesMod;

/// <summary>
/// Smoke grenades: a cloud pours out for a while, hangs on, and hides what's behind it.
/// </summary>
internal static class Smoke
{
    public const float Seconds = 15f;
    /// <summary>
    /// Lifetime counted from Start, so a cloud lingers 27 s after it stops pouring.
    /// </summary>
    public const float Hang = 42f;

    private static readonly List<Cloud> All = new();
    private static readonly List<(Vector3, float)> Spheres = new();
    private static float _nextShade;

    private sealed class Cloud
    {
        public Transform Src;
        public Vector3 Pos;
        public float Start;
        public float EmitUntil;
        public float EndAt;
        /// <summary>
        /// This starts at 0, so the first Update emits a catch-up burst (see the catch-up limit in
        /// the puff loop).
        /// </summary>
        public float NextPuff;
        public AudioSource Hiss;
    }

    /// <summary>How light the smoke is drawn: full by day, dark at night, blended at dawn and dusk.</summary>
    private static float Daylight()
    {
        try
        {
            var h = S1API.GameTime.TimeManager.GetMinutesFrom24HourTime(S1API.GameTime.TimeManager.CurrentTime) / 60f;
            if (h >= 7f && h <= 18f) return 1f;
            if (h >= 21f || h <= 5f) return 0.32f;
            // Dawn ramps from 5 to 7 h and dusk from 18 to 21 h. For example, at 6 h or at 19.5 h
            // the value is 0.66, and any failure to read the time gives full daylight.
            return h < 12f ? Mathf.Lerp(0.32f, 1f, (h - 5f) / 2f) : Mathf.Lerp(1f, 0.32f, (h - 18f) / 3f);
        }
        catch { return 1f; }
    }

    public static void Start(Transform src, Vector3 at)
    {
        var now = Time.time;
        var c = new Cloud { Src = src, Pos = at, Start = now, EmitUntil = now + Seconds, EndAt = now + Hang };
        c.Hiss = Sfx.At(at, "hiss", 0.7f, true, 35f);
        All.Add(c);
    }

    /// <summary>
    /// True while any cloud from this source has not yet reached EndAt.
    /// </summary>
    public static bool Busy(Transform src)
    {
        foreach (var c in All)
            if (c.Src == src && Time.time < c.EndAt) return true;
        return false;
    }

    /// <summary>The clouds thick enough to hide behind, as centre and radius.</summary>
    public static List<(Vector3, float)> Active()
    {
        Spheres.Clear();
        var now = Time.time;
        foreach (var c in All)
        {
            var age = now - c.Start;
            // No sphere is given for a cloud's first 0.6 s or after it ends.
            if (now >= c.EndAt || age < 0.6f) continue;
            // The radius grows 0.55 m per second from 1.2 m and reaches the 5.2 m cap at about 7.3
            // s. Once pouring stops it shrinks linearly; halfway through the linger it is 5.2 ×
            // 0.55 = 2.86 m, and spheres under 0.8 m are dropped.
            var r = Mathf.Min(5.2f, 1.2f + age * 0.55f);
            if (now > c.EmitUntil)
                r *= Mathf.Clamp01(1f - (now - c.EmitUntil) / (c.EndAt - c.EmitUntil) * 0.9f);
            if (r > 0.8f) Spheres.Add((c.Pos + Vector3.up * 1.2f, r));
        }
        return Spheres;
    }

    public static void Update()
    {
        var now = Time.time;
        if (All.Count > 0 && Time.unscaledTime >= _nextShade)
        {
            _nextShade = Time.unscaledTime + 3f;
            Puffs.Shade(Daylight());
        }
        // The loop runs backwards so RemoveAt does not shift the clouds still to be visited.
        for (var i = All.Count - 1; i >= 0; i--)
        {
            var c = All[i];
            if (c.Src != null) c.Pos = c.Src.position;
            if (c.Hiss != null) c.Hiss.transform.position = c.Pos;
            if (now < c.EmitUntil)
            {
                // 30 puffs per second for the first 3 s, then 16.
                var rate = now - c.Start < 3f ? 30f : 16f;
                while (c.NextPuff <= now)
                {
                    // The Max limits any backlog to 0.2 s. At 30 per second, the first frame emits
                    // about six puffs instead of one for every step since time zero.
                    c.NextPuff = Mathf.Max(c.NextPuff, now - 0.2f) + 1f / rate;
                    var dir = new Vector3(Puffs.R(-1f, 1f), 0f, Puffs.R(-1f, 1f));
                    if (dir.sqrMagnitude > 0.0001f) dir.Normalize();
                    Puffs.Emit(Puffs.Look.Smoke, c.Pos + Vector3.up * 0.15f,
                        dir * Puffs.R(0.8f, 2.4f) + Vector3.up * Puffs.R(0.3f, 1.1f),
                        Puffs.R(0.5f, 0.8f), Puffs.R(3.6f, 5.8f), Puffs.R(20f, 28f), Puffs.R(0.85f, 0.97f),
                        0.04f, 0.9f, 0f);
                }
            }
            else if (c.Hiss != null)
            {
                // The cloud outlives its hiss; only the sound goes when pouring stops.
                Object.Destroy(c.Hiss.gameObject);
                c.Hiss = null;
            }
            if (now >= c.EndAt) All.RemoveAt(i);
        }
    }

    public static void Reset()
    {
        foreach (var c in All)
            if (c.Hiss != null) Object.Destroy(c.Hiss.gameObject);
        All.Clear();
    }
}
