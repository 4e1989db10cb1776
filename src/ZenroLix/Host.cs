using System;
using ElleFen;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using WoodKit;

namespace ZenroLix;

/// <summary>The mod's link to the game: settings, and the game loading and unloading.</summary>
internal static class Host
{
    /// <summary>Set by the mod once its start succeeded; until then nothing runs.</summary>
    public static bool Ok;
    internal static MelonPreferences_Entry<bool> DevKeys;
    private static Action _loaded, _prewarm, _unloaded;
    private static bool _inGame, _prewarmed;

    public static void Init(MelonMod mod, string name, string category, string prefix, Action loaded, Action prewarm, Action unloaded)
    {
        Kit.Log = mod.LoggerInstance;
        _loaded = loaded;
        _prewarm = prewarm;
        _unloaded = unloaded;
        var cfg = MelonPreferences.CreateCategory(category, name);
        DevKeys = cfg.CreateEntry("DevKeys", false, "Dev keys",
            "ON: Ctrl+7 jumps to Stan's crate and Ctrl+8 gives five of each item. OFF (default): neither.");
    }

    /// <summary>Called first in each OnUpdate. Returns whether the mod runs this frame.</summary>
    public static bool Update()
    {
        if (!Ok) return false;
        var inGame = Player.Local != null;
        if (inGame != _inGame)
        {
            _inGame = inGame;
            try
            {
                if (inGame)
                {
                    Registration.Register();
                    // The prewarm runs with the first load only; loaded runs with every one.
                    if (!_prewarmed) { _prewarmed = true; _prewarm?.Invoke(); }
                    _loaded?.Invoke();
                }
                else
                {
                    _unloaded?.Invoke();
                    TreeCut.Reset();
                }
            }
            catch (Exception e) { Kit.Log?.Warning("Kit: " + (inGame ? "loading" : "unloading") + " (" + e.Message + ")."); }
        }
        if (!inGame) return false;
        Placement.Update();
        TreeCut.Update();
        return true;
    }

    public static void DrawHint()
    {
        if (Placement.Hint != null) FortifyApi.Hint(Placement.Hint);
    }
}
