/*
 * Flashbang effects. Bang plays the bang, places and lights one reused point light, emits ember
 * and smoke puffs, and blinds each living character within Reach who has a clear line to the
 * blast. If the local camera is close and has a clear line, Bang also sets a screen whiteout.
 * Update must run every frame to fade the whiteout and the light, and Draw paints the whiteout as
 * a full-screen fill. _white, _whiteFade, _light and _lightAt are the state shared between these
 * calls.
 */
using ElleFen;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ThrowablesMod;

/// <summary>
/// Flashbangs: a bang and a burst of light that blinds the characters in reach who can see it,
/// and whites out the player's screen if they're close and looking.
/// </summary>
internal static class Flash
{
    /// <summary>
    /// Blind range in metres. A character's blind time runs from 7.5 s at the blast to 2.5 s at
    /// this edge; for example, at 6 m near is 0.6, which gives 5.5 s.
    /// </summary>
    public const float Reach = 15f;

    /// <summary>
    /// Current whiteout opacity, clamped to 0..1 when drawn; _whiteFade is how much it drops per
    /// second.
    /// </summary>
    private static float _white;
    private static float _whiteFade = 1f;
    private static Light _light;
    /// <summary>
    /// Time.time of the latest bang, used to fade the light over 0.35 s.
    /// </summary>
    private static float _lightAt;

    public static void Bang(Vector3 at)
    {
        Sfx.At(at, "bang", 1f, false, 80f);
        try
        {
            // The light is made once, kept across scene loads and reused by every bang. A failure
            // here is swallowed so the puffs and blinding still happen.
            if (_light == null)
            {
                var go = new GameObject("TW_FlashLight");
                Object.DontDestroyOnLoad(go);
                _light = go.AddComponent<Light>();
                _light.type = LightType.Point;
                _light.color = new Color(1f, 0.97f, 0.9f);
            }
            _light.transform.position = at + Vector3.up * 0.3f;
            _light.range = 28f;
            _light.intensity = 60f;
            _light.enabled = true;
            _lightAt = Time.time;
        }
        catch { }

        for (var i = 0; i < 14; i++)
            Puffs.Emit(Puffs.Look.Ember, at + Vector3.up * 0.1f, Random.onUnitSphere * Puffs.R(1f, 3f),
                0.3f, Puffs.R(1.2f, 2f), Puffs.R(0.15f, 0.3f), 1f, 0f, 4f, 0f);
        for (var i = 0; i < 6; i++)
            Puffs.Emit(Puffs.Look.Smoke, at + Vector3.up * 0.2f, Random.onUnitSphere * 0.6f + Vector3.up * 0.3f,
                0.3f, Puffs.R(1.2f, 1.8f), Puffs.R(3f, 5f), 0.45f, 0.06f, 1.4f, 0f);

        var blinded = 0;
        foreach (var n in Vision.Npcs)
        {
            if (n == null) continue;
            Vector3 eye;
            try
            {
                // Dead or knocked-out characters are skipped, and so is any character whose data
                // throws.
                if (n.Health != null && (n.Health.IsDead || n.Health.IsKnockedOut)) continue;
                eye = n.transform.position + Vector3.up * 1.6f;
            }
            catch { continue; }
            var d = Vector3.Distance(eye, at);
            if (d > Reach || !Vision.LineClear(at + Vector3.up * 0.25f, eye, n.transform)) continue;
            var near = 1f - d / Reach;
            Vision.Flash(n, 2.5f + 5f * near);
            // Within 9 m a blinded character also stumbles.
            if (d < 9f)
            {
                try { n.Movement?.Stumble(); } catch { }
            }
            blinded++;
        }
        if (blinded > 0)
            ZenroLix.Kit.Log?.Msg($"Throwables: the flashbang blinded {blinded} {(blinded == 1 ? "person" : "people")}.");

        var cam = Hand.Cam();
        if (cam == null) return;
        var dist = Vector3.Distance(cam.position, at);
        if (dist >= 18f) return;
        var me = Player.Local != null ? Player.Local.transform : null;
        // The camera ray ignores the local player's own colliders.
        if (!Vision.LineClear(cam.position, at + Vector3.up * 0.25f, me)) return;
        var facing = Vector3.Dot(cam.forward, (at - cam.position).normalized);
        // Looking away (a dot product of 0.25 or less) cuts the strength to 35%. At 6 m this gives
        // 0.667 when facing the blast and 0.233 when not, and under 3 m the strength is at least
        // 0.6.
        var strength = Mathf.Clamp01(1f - dist / 18f) * (facing > 0.25f ? 1f : 0.35f);
        if (dist < 3f) strength = Mathf.Max(strength, 0.6f);
        if (strength > 0.05f)
        {
            // Max keeps a weaker bang from dimming a whiteout that is already brighter, but the
            // fade rate is always taken from the latest bang. At strength 1, _white is 1 and fades
            // at 0.2 per second, so it lasts 5 s.
            _white = Mathf.Max(_white, Mathf.Clamp01(strength * 1.3f));
            _whiteFade = 1f / (1.5f + 3.5f * strength);
            Sfx.Ring(strength);
        }
    }

    public static void Update()
    {
        if (_white > 0f) _white = Mathf.Max(0f, _white - Time.deltaTime * _whiteFade);
        if (_light != null && _light.enabled)
        {
            var age = Time.time - _lightAt;
            // Intensity falls linearly from 60 to 0 over 0.35 s, and then the light is switched
            // off.
            _light.intensity = Mathf.Max(0f, 60f * (1f - age / 0.35f));
            if (age > 0.35f) _light.enabled = false;
        }
    }

    public static void Draw()
    {
        if (_white <= 0.01f) return;
        FortifyApi.UiFill(new Rect(0f, 0f, Screen.width, Screen.height), new Color(1f, 1f, 0.97f, Mathf.Clamp01(_white)));
    }

    public static void Reset()
    {
        _white = 0f;
        // The light is only disabled, not destroyed, so the next bang reuses it.
        if (_light != null) _light.enabled = false;
    }
}
