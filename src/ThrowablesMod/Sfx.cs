/*
 * Builds a set of short mono sound clips at runtime by evaluating a sample function for every
 * sample. It plays them either through one shared non-positional source or through short-lived
 * sources placed in the world. Every public method calls Ensure first, which makes the shared
 * source and all the clips once. Errors are swallowed so a sound problem never stops the caller.
 * The clips are flagged against unused-asset unloading and the source's object survives scene
 * loads, so both outlive level changes.
 */
using System;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace ThrowablesMod;

// Small made-up sound effects, written sample by sample so the mod needs no audio files.
internal static class Sfx
{
    /// <summary>
    /// Filled once by Ensure and reused for every play.
    /// </summary>
    private static AudioClip _hiss, _bang, _ring, _glass, _crackle, _whoosh, _pin;
    private static AudioSource _2d;
    /// <summary>
    /// Set before any clip is built, so Ensure runs its body at most once, even if an exception
    /// interrupts it partway.
    /// </summary>
    private static bool _made;

    private static AudioClip Make(string name, float seconds, Func<float, System.Random, float> f)
    {
        // Sample count at 22050 Hz, truncated; 2 seconds gives 44100 samples.
        var n = (int)(seconds * 22050f);
        var d = new float[n];
        // Seeded from the name's length, so each clip sounds the same every run; "TW_Hiss" has 7
        // characters, giving seed 6842, and names of equal length share a noise sequence.
        var rng = new System.Random(name.Length * 977 + 3);
        for (var i = 0; i < n; i++)
            d[i] = Mathf.Clamp(f(i / 22050f, rng), -1f, 1f);
        var clip = AudioClip.Create(name, n, 1, 22050, false);
        clip.SetData(new Il2CppStructArray<float>(d), 0);
        // Keeps the unused-asset cleanup from unloading a clip that no scene object references.
        clip.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return clip;
    }

    /// <summary>
    /// Handed to the helper as a startup callback, so the clips exist before the first throw.
    /// </summary>
    public static void Prewarm() { try { Ensure(); } catch { } }

    private static void Ensure()
    {
        if (_made) return;
        _made = true;
        var go = new GameObject("TW_Audio");
        UnityEngine.Object.DontDestroyOnLoad(go);
        _2d = go.AddComponent<AudioSource>();
        _2d.playOnAwake = false;
        // Fully 2D, so these sounds play at the same loudness wherever the listener stands.
        _2d.spatialBlend = 0f;

        // Smoke: hissing air with low puffs underneath.
        float lp = 0f;
        // The lambda captures lp, so the filter state carries from one sample to the next.
        // Subtracting the low-passed part from the raw noise leaves only its high frequencies.
        _hiss = Make("TW_Hiss", 2f, (t, r) => {
            var w = (float)r.NextDouble() * 2f - 1f;
            lp += (w - lp) * 0.55f;
            return (w - lp) * 0.5f;
        });
        // Flash: a crack and a bang, decaying.
        float lp2 = 0f;
        // Three layers: a white-noise crack that falls to about 5% by 0.1 s, a low-passed rumble
        // fading over roughly a sixth of a second, and a 48 Hz thump.
        _bang = Make("TW_Bang", 1.2f, (t, r) => {
            var w = (float)r.NextDouble() * 2f - 1f;
            lp2 += (w - lp2) * 0.12f;
            return w * Mathf.Exp(-t * 30f) * 1.1f + lp2 * 3f * Mathf.Exp(-t * 6f)
                   + Mathf.Sin(t * Mathf.PI * 2f * 48f) * Mathf.Exp(-t * 5f) * 0.8f;
        });
        // Flash: a long ringing tone for people stuck in it.
        _ring = Make("TW_Ring", 4f, (t, r) =>
            Mathf.Sin(t * Mathf.PI * 2f * 3600f) * 0.12f * Mathf.Exp(-t * 0.8f) * Mathf.Clamp01(t / 0.2f));
        // Shatter: breaking glass.
        _glass = Make("TW_Glass", 0.7f, (t, r) => {
            // White noise, decaying within about a twentieth of a second.
            var noise = (float)r.NextDouble() * 2f - 1f;       // unfiltered, so the shards sparkle
            // A tone wobbling between 3300 and 5100 Hz, gated fully on for 30% of each 1/23-second
            // cycle and at 20% for the rest.
            var tone = Mathf.Sin(t * Mathf.PI * 2f * (4200f + 900f * Mathf.Sin(t * 37f)))
                       * (Mathf.Repeat(t * 23f, 1f) < 0.3f ? 1f : 0.2f);
            return noise * 0.8f * Mathf.Exp(-t * 18f) + tone * 0.35f * Mathf.Exp(-t * 6f);
        });
        // Fire: crackling.
        float lp3 = 0f;
        _crackle = Make("TW_Crackle", 3f, (t, r) => {
            var w = (float)r.NextDouble() * 2f - 1f;
            lp3 += (w - lp3) * 0.05f;
            // About 35 random pops a second at 22050 Hz, over a heavily smoothed rumble.
            var pop = r.NextDouble() < 0.0016 ? 1f : 0f;
            return lp3 * 1.6f + pop * 0.9f;
        });
        // Throwing: a soft whoosh.
        float lp4 = 0f;
        _whoosh = Make("TW_Whoosh", 0.45f, (t, r) => {
            var w = (float)r.NextDouble() * 2f - 1f;
            // The smoothing coefficient grows from 0.05 to 0.23 over the clip, so the noise
            // brightens as it goes.
            lp4 += (w - lp4) * (0.05f + t * 0.4f);
            // A half-sine envelope over 0.45 s, silent at both ends and loudest at 0.225 s.
            return lp4 * Mathf.Sin(Mathf.Clamp01(t / 0.45f) * Mathf.PI) * 1.4f;
        });
        // Pin: small click.
        _pin = Make("TW_Pin", 0.12f, (t, r) =>
            Mathf.Sin(t * Mathf.PI * 2f * 2400f) * Mathf.Exp(-t * 60f) * 0.6f + ((float)r.NextDouble() - 0.5f) * Mathf.Exp(-t * 90f));
    }

    public static void Throw()
    {
        try
        {
            Ensure();
            // PlayOneShot lets both clips overlap on the one shared source.
            _2d.PlayOneShot(_pin, 0.5f);
            _2d.PlayOneShot(_whoosh, 0.55f);
        }
        catch { }
    }

    // Plays a loop or a one-shot at a spot in the world, then cleans itself up.
    public static AudioSource At(Vector3 pos, string which, float volume, bool loop = false, float range = 40f)
    {
        try
        {
            Ensure();
            // Any other name gives null, so the ring, whoosh and pin clips can't be placed in the
            // world.
            var clip = which switch
            {
                "hiss" => _hiss, "bang" => _bang, "glass" => _glass, "crackle" => _crackle, _ => null
            };
            if (clip == null) return null;
            var go = new GameObject("TW_Sound");
            go.transform.position = pos;
            var src = go.AddComponent<AudioSource>();
            src.clip = clip;
            src.loop = loop;
            // Every world sound plays at half the requested volume.
            src.volume = volume * 0.5f;
            src.spatialBlend = 1f;
            // Full volume within 2 units, fading linearly to silence at the given range.
            src.rolloffMode = AudioRolloffMode.Linear;
            src.minDistance = 2f;
            src.maxDistance = range;
            src.Play();
            // One-shots remove their object 0.2 s after the clip ends. Looping sources stay alive
            // until the caller destroys them through the returned source.
            if (!loop) UnityEngine.Object.Destroy(go, clip.length + 0.2f);
            return src;
        }
        catch { return null; }
    }

    // The ringing in your ears after a flashbang.
    public static void Ring(float volume)
    {
        try
        {
            Ensure();
            // Clamped because the caller may pass a value outside 0..1.
            _2d.PlayOneShot(_ring, Mathf.Clamp01(volume));
        }
        catch { }
    }
}
