using System;
using System.Collections.Generic;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using UnityEngine;

namespace ZenroLix;

/// <summary>What a mod hands the kit: its logger, when it is busy, its price multiplier and the
/// items it places its own way.</summary>
internal static class Kit
{
    /// <summary>The mod's logger, set by Host.Init.</summary>
    public static MelonLogger.Instance Log;
    /// <summary>While this returns true, Placement leaves the held item alone.</summary>
    public static Func<bool> Busy = () => false;
    public static Func<float> PriceMultiplier = () => 1f;
    public static KeyCode DevGiveKey;
    /// <summary>Keyed by item id: the hook that handles holding that item instead of ground placement.</summary>
    public static readonly Dictionary<string, PlaceHook> CustomPlace = new();
}

/// <summary>Called each frame while the item is held. Returns true when it handled it, with the hint to show.</summary>
internal delegate bool PlaceHook(ItemSpec s, Camera cam, Player pl, out string hint);

internal enum PlaceKind { Ground }

/// <summary>An item a mod adds to the game.</summary>
internal sealed class ItemSpec
{
    public string Id;
    public string Name;
    public string Description;
    public PlaceKind Kind;
    public float Price;
    public float RotateStep;
    public int StackLimit = 10;
    public bool NotSold;
    public Color IconColor = Color.white;
    public Func<GameObject> BuildModel;
}
