using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;

namespace ZenroLix;

/// <summary>Hands the item in the equipped slot to its CustomPlace hook each frame and keeps the
/// hook's hint.</summary>
internal static class Placement
{
    public static string Hint;

    public static void Update()
    {
        Hint = null;
        if (Kit.Busy()) return;
        var inv = PlayerSingleton<PlayerInventory>.Instance;
        var spec = Catalog.Get(inv?.equippedSlot?.ItemInstance?.ID);
        // Every item of the catalog has a hook, so there is no ground placement to fall back on.
        if (spec == null || !Kit.CustomPlace.TryGetValue(spec.Id, out var hook)) return;
        var cam = PlayerSingleton<PlayerCamera>.Instance?.Camera;
        if (hook(spec, cam, Player.Local, out var hint)) Hint = hint;
    }
}
