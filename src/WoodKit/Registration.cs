/*
 * Makes one storable item per catalog entry, priced at the catalog price times Kit.PriceMultiplier
 * and given a plain square icon of its colour, then adds each item to the game's registry.
 */
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne;
using Il2CppScheduleOne.ItemFramework;
using UnityEngine;
using ZenroLix;

namespace WoodKit;

/// <summary>Puts the catalog's items into the game's registry, once, when the game is first loaded.</summary>
internal static class Registration
{
    /// <summary>
    /// Set only after the whole loop has run, so a call that throws partway leaves it false, and
    /// the next call walks the catalog again.
    /// </summary>
    public static bool Registered;

    public static void Register()
    {
        if (Registered) return;
        var n = 0;
        foreach (var s in Catalog.All)
        {
            var def = ScriptableObject.CreateInstance<StorableItemDefinition>();
            def.name = s.Id;
            def.ID = s.Id;
            def.Name = s.Name;
            def.Description = s.Description;
            def.StackLimit = s.StackLimit;
            // The multiplier is read once, here: a price of 40 with a multiplier of 1.5 gives 60,
            // and later changes to the multiplier don't reach items already made.
            def.BasePurchasePrice = s.Price * Kit.PriceMultiplier();
            def.Icon = Icon(s.Id, s.IconColor);
            Registry.Instance.AddToRegistry(def);
            n++;
        }
        Registered = true;
        Kit.Log?.Msg($"Kit: {n} item(s) registered.");
    }

    /// <summary>A plain square of the item's colour.</summary>
    private static Sprite Icon(string id, Color c)
    {
        const int n = 32;
        var px = new byte[n * n * 4];
        for (var i = 0; i < px.Length; i += 4)
        {
            // Each channel is clamped and then truncated, so 0.5 gives 127. Alpha is always 255,
            // so the colour's own alpha is dropped.
            px[i] = (byte)(Mathf.Clamp01(c.r) * 255);
            px[i + 1] = (byte)(Mathf.Clamp01(c.g) * 255);
            px[i + 2] = (byte)(Mathf.Clamp01(c.b) * 255);
            px[i + 3] = 255;
        }
        var tex = new Texture2D(n, n, TextureFormat.RGBA32, false) { name = id + "_icon" };
        tex.LoadRawTextureData(new Il2CppStructArray<byte>(px));
        tex.Apply(false, false);
        tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return Sprite.Create(tex, new Rect(0f, 0f, n, n), new Vector2(0.5f, 0.5f));
    }
}
