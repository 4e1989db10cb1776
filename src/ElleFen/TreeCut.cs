#nullable disable
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.Instancing;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElleFen;

/// <summary>
/// Cuts trees down inside circular clearings.
///
/// The instanced forest keeps one position per tree in a float texture. A tree standing in a
/// clearing gets its fourth channel zeroed, so it is no longer drawn. Tree objects that carry a
/// foliage rustle sound and stand in a clearing are switched off as well. Reset puts the
/// original texture data back.
/// </summary>
internal static class TreeCut
{
    private static readonly Dictionary<string, (Vector3 centre, float radius)> Clearings = new();
    /// <summary>
    /// Keyed by texture instance ID, with a copy of the original bytes and the number of instances
    /// to scan.
    /// </summary>
    private static readonly Dictionary<int, (Texture2D tex, byte[] original, int n)> Textures = new();
    private static readonly List<GameObject> Trunks = new();
    /// <summary>
    /// Add and Remove only set this flag, so several changes in one frame cause one rebuild on the
    /// next Update.
    /// </summary>
    private static bool _dirty;

    public static void Add(string key, Vector3 centre, float radius)
    {
        if (key == null) return;
        Clearings[key] = (centre, radius);
        _dirty = true;
    }

    public static void Remove(string key)
    {
        if (key != null && Clearings.Remove(key)) _dirty = true;
    }

    public static void Update()
    {
        if (_dirty) { _dirty = false; Apply(); }
    }

    private static bool Cleared(float x, float z, float pad)
    {
        foreach (var (c, r) in Clearings.Values)
        {
            var dx = x - c.x; var dz = z - c.z;
            var rr = r + pad;
            // The check is horizontal only and the bound is strict. Example: radius 10 with pad
            // 2.5 clears a tree 12.4 away but not one 12.5 away.
            if (dx * dx + dz * dz < rr * rr) return true;
        }
        return false;
    }

    /// <summary>Rebuilds every tree texture from its original data with the trees inside a
    /// clearing zeroed, then shows the tree objects hidden before and hides those that stand in
    /// a clearing now.</summary>
    private static void Apply()
    {
        var cut = 0; var trunks = 0;
        try
        {
            Find();
            foreach (var (tex, orig, n) in Textures.Values)
            {
                if (tex == null) continue;
                // Each RGBAFloat texel is four floats (16 bytes). The rebuild starts from the
                // original data, so trees in a removed clearing come back.
                var now = new float[orig.Length / 4];
                Buffer.BlockCopy(orig, 0, now, 0, orig.Length);
                for (var i = 0; i < n; i++)
                {
                    var o = i * 4;
                    // Trees already zeroed in the original data are skipped and left out of the
                    // count.
                    if (now[o + 3] <= 0f) continue;
                    if (!Cleared(now[o], now[o + 2], 2.5f)) continue;
                    now[o + 3] = 0f; cut++;
                }
                var data = new byte[orig.Length];
                Buffer.BlockCopy(now, 0, data, 0, data.Length);
                tex.LoadRawTextureData(new Il2CppStructArray<byte>(data));
                tex.Apply(false, false);
            }

            // The tree objects: each rustle sound named after a tree belongs to one, so one
            // standing in a clearing is hidden with it.
            foreach (var t in Trunks) if (t != null) t.SetActive(true);
            Trunks.Clear();
            // With no clearings, nothing is hidden and no summary is logged.
            if (Clearings.Count > 0)
            {
                var all = UnityEngine.Object.FindObjectsOfType<Il2CppScheduleOne.Map.FoliageRustleSound>();
                for (var i = 0; i < all.Length; i++)
                {
                    var f = all[i];
                    if (f == null || !f.name.StartsWith("Tree", StringComparison.OrdinalIgnoreCase)) continue;
                    var p = f.transform.position;
                    if (!Cleared(p.x, p.z, 2.5f)) continue;
                    f.gameObject.SetActive(false);
                    Trunks.Add(f.gameObject);
                    trunks++;
                }
            }
        }
        catch (Exception ex)
        {
            // Textures rebuilt before the error keep their new data. The summary is skipped.
            FortifyApi.Log($"Trees: couldn't clear the lot ({ex.Message}).");
            return;
        }
        if (Clearings.Count > 0)
            FortifyApi.Log($"Trees: {cut} tree(s) cleared off the lot ({trunks} trunk(s)).");
    }

    /// <summary>Collects the readable float position textures of InstancingManager's tree
    /// instances, keeping a copy of their original data.</summary>
    private static void Find()
    {
        var objs = new List<InstanceObjectData>();
        try
        {
            var im = UnityEngine.Object.FindObjectOfType<InstancingManager>();
            var list = im != null ? im.BackedInstanceObjects : null;
            for (var i = 0; list != null && i < list.Count; i++) if (list[i] != null) objs.Add(list[i]);
        }
        catch { }
        foreach (var o in objs)
        {
            try
            {
                // A null Id is treated as empty, so that object is skipped.
                if ((o.Id ?? "").IndexOf("tree", StringComparison.OrdinalIgnoreCase) < 0) continue;
                var tex = o.PositionData;
                // Only readable RGBAFloat textures can be read and rewritten here. Others are
                // skipped silently.
                if (tex == null || !tex.isReadable || tex.format != TextureFormat.RGBAFloat) continue;
                var id = tex.GetInstanceID();
                // A texture already collected keeps its first copy, so cut data never replaces the
                // original.
                if (Textures.ContainsKey(id)) continue;
                var raw = tex.GetRawTextureData();
                var bytes = new byte[raw.Length];
                for (var i = 0; i < bytes.Length; i++) bytes[i] = raw[i];
                // The count is capped by the texel count. Example: 4096 bytes give 256 texels,
                // even if InstanceCount says more.
                Textures[id] = (tex, bytes, Math.Min(o.InstanceCount, bytes.Length / 16));
            }
            catch { }
        }
    }

    /// <summary>Puts the original texture data back, shows the hidden tree objects again and
    /// forgets all clearings.</summary>
    public static void Reset()
    {
        try
        {
            foreach (var (tex, orig, n) in Textures.Values)
            {
                if (tex == null) continue;
                tex.LoadRawTextureData(new Il2CppStructArray<byte>(orig));
                tex.Apply(false, false);
            }
        }
        catch { }
        foreach (var t in Trunks) if (t != null) t.SetActive(true);
        Trunks.Clear();
        // After the restore above, the next Find copies the textures again from original data.
        Textures.Clear();
        Clearings.Clear();
        _dirty = false;
    }
}
