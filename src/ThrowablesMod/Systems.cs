/*
 * Registers three throwable items with the helper library and the settings file. Each frame it
 * drives the crate, the shop and the effects in a fixed order, and each GUI pass draws the flash
 * and then either the shop or a hint. The shop is an immediate-mode menu drawn inside OnGUI. Its
 * Open flag is shared: the crate stops looking for the player while it is set, Kit.Busy reports
 * it, and OnGUI draws the shop instead of a hint. Closing is deferred a few frames through
 * _closeAt instead of happening on the click or keypress.
 */
using System;
using ElleFen;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using MelonLoader;
using UnityEngine;
using WoodKit;
using ZenroLix;

[assembly: MelonInfo(typeof(ThrowablesMod.ThrowCore), "Throwables", "1.0.0", null)]

namespace ThrowablesMod;

// The menu for Stan: the three throwables for sale.
internal static class Shop
{
    /// <summary>
    /// Read by the crate's update, by Kit.Busy and by OnGUI.
    /// </summary>
    public static bool Open;
    private const string MenuName = "tw_shop";
    /// <summary>
    /// Lets Update ignore Escape for the first two frames after opening.
    /// </summary>
    private static int _openedFrame;
    private static string _toast;
    private static float _toastUntil;

    // Opens the menu through the helper library and keeps the game from reading keys meanwhile.
    public static void Show()
    {
        // Guards against a second Show, for example a repeated use key, resetting the menu state.
        if (Open) return;
        Open = true;
        _closeAt = -1;
        _toast = null;
        _openedFrame = Time.frameCount;
        ElleFen.FortifyApi.OpenMenu(MenuName);
        try { Il2CppScheduleOne.GameInput.IsTyping = true; } catch { }
    }

    public static void Close()
    {
        if (!Open) return;
        Open = false;
        _closeAt = -1;
        try { Il2CppScheduleOne.GameInput.IsTyping = false; } catch { }
        // Typing is released before the menu closes, so game input resumes even if the close call
        // misbehaves.
        ElleFen.FortifyApi.CloseMenu(MenuName);
    }

    public static void Update()
    {
        if (!Open) return;
        // While a close is pending, nothing else is read; the menu closes on the scheduled frame.
        if (_closeAt >= 0)
        {
            if (Time.frameCount >= _closeAt) Close();
            return;
        }
        if (Time.frameCount - _openedFrame < 2) return;
        // Escape closes three frames later, and the Close button two; neither closes at once.
        if (InputUtil.RawDown(KeyCode.Escape)) _closeAt = Time.frameCount + 3;
    }

    private static float Price(string id)
    {
        // The registered definition's purchase price wins, rounded. Without one, the table price
        // times the multiplier is used, so a 150 molotov at multiplier 1.5 costs 225. If neither
        // is found, the price is 0.
        try { var d = Registry.GetItem<StorableItemDefinition>(id); if (d != null) return Mathf.Round(d.BasePurchasePrice); }
        catch { }
        foreach (var p in ThrowCore.Prices) if (p.Item1 == id) return Mathf.Round(p.Item2 * ThrowCore.PriceMult);
        return 0f;
    }

    private static void Buy(string id, int n)
    {
        var inv = PlayerSingleton<PlayerInventory>.Instance;
        var def = Registry.GetItem<ItemDefinition>(id);
        if (inv == null || def == null) return;
        var price = Price(id);
        float cash = 0f;
        try { cash = S1API.Money.Money.GetCashBalance(); } catch { }
        // A free item never limits the count. Otherwise the count is capped by cash, so 1000 cash
        // at 350 each lets "Buy 5" buy 2.
        var canPay = price <= 0 ? n : Mathf.FloorToInt(cash / price);
        n = Math.Min(n, canPay);
        if (n <= 0) { Toast($"Not enough cash. Stan wants ${price:N0} each, cash only."); return; }
        var inst = def.GetDefaultInstance(n);
        // Room is checked before charging, so cash is only taken when the items will fit.
        if (inst == null || !inv.CanItemFitInInventory(inst, n)) { Toast("No room in your pockets."); return; }
        // If charging throws, the method returns before anything is added.
        try { if (price > 0) S1API.Money.Money.ChangeCashBalance(-price * n, true, true); }
        catch (Exception e) { Kit.Log?.Warning("Throwables: paying Stan (" + e.Message + ")."); return; }
        inv.AddItemToInventory(inst);
        Toast($"Bought {n} x {def.Name} for ${price * n:N0}.");
    }

    /// <summary>
    /// Each message replaces the last one and shows for three seconds.
    /// </summary>
    private static void Toast(string s) { _toast = s; _toastUntil = Time.unscaledTime + 3f; }

    public static void Draw()
    {
        if (!Open) return;
        // Scales the panel to the screen height against 1080, clamped; a 720-pixel screen gives
        // about 0.67.
        var s = Mathf.Clamp(Screen.height / 1080f, 0.6f, 2f);
        const float W = 640f, H = 420f;
        var x0 = (Screen.width - W * s) * 0.5f;
        var y0 = (Screen.height - H * s) * 0.5f;
        // R maps coordinates in the 640 by 420 design panel to centred screen pixels. F scales
        // font sizes but never below 9.
        Rect R(float x, float y, float w, float h) => new(x0 + x * s, y0 + y * s, w * s, h * s);
        int F(int a) => Mathf.Max(9, Mathf.RoundToInt(a * s));

        var red = new Color(0.85f, 0.2f, 0.12f);
        Ui.Fill(R(0, 0, W, H), new Color(0.06f, 0.06f, 0.065f, 0.97f));
        Ui.Frame(R(0, 0, W, H), red, Mathf.Max(1f, s * 2f));
        Ui.Fill(R(0, 0, W, 6), red);
        Ui.Text(R(24, 18, W - 240, 40), "STAN'S THROWABLES", F(26), Color.white, TextAnchor.MiddleLeft, true, true);
        float cash = 0f;
        try { cash = S1API.Money.Money.GetCashBalance(); } catch { }
        Ui.Text(R(W - 240, 18, 216, 40), $"Cash: ${cash:N0}", F(17), new Color(0.6f, 0.9f, 0.55f), TextAnchor.MiddleRight, true, true);

        (string id, string desc)[] rows =
        {
            (ThrowCore.SmokeId, "A thick grey cloud for fifteen seconds. Cops can't see you through it."),
            (ThrowCore.FlashId, "A blinding flash and a bang. Anyone who sees it can't see for a few seconds."),
            (ThrowCore.MolotovId, "Breaks on whatever it hits and sets the ground on fire for twelve seconds."),
        };
        for (var i = 0; i < rows.Length; i++)
        {
            var (id, desc) = rows[i];
            // Rows sit 96 units apart with 86-unit cards, so the third ends at 352, above the
            // message line at 366.
            var ty = 74 + i * 96f;
            Ui.Fill(R(20, ty, 600, 86), new Color(0.11f, 0.11f, 0.12f));
            ItemDefinition def = null;
            // If a lookup fails, the row falls back to the raw id for its name and shows no icon.
            try { def = Registry.GetItem<ItemDefinition>(id); } catch { }
            try
            {
                if (def?.Icon != null && def.Icon.texture != null)
                    Ui.Picture(R(28, ty + 8, 70, 70), def.Icon.texture);
            }
            catch { }
            Ui.Text(R(110, ty + 8, 300, 26), def?.Name ?? id, F(19), Color.white, TextAnchor.MiddleLeft, true, true);
            Ui.Text(R(110, ty + 36, 330, 44), desc, F(13), new Color(0.75f, 0.75f, 0.78f), TextAnchor.UpperLeft, false, true);
            Ui.Text(R(440, ty + 8, 170, 26), $"${Price(id):N0}", F(19), new Color(1f, 0.85f, 0.4f), TextAnchor.MiddleRight, true, true);
            // Buying happens straight from the button click inside the GUI pass.
            if (Ui.Button(R(450, ty + 44, 74, 32), "Buy 1", true, false, F(15))) Buy(id, 1);
            if (Ui.Button(R(532, ty + 44, 80, 32), "Buy 5", true, false, F(15))) Buy(id, 5);
        }
        if (_toast != null && Time.unscaledTime < _toastUntil)
            Ui.Text(R(24, 366, W - 200, 40), _toast, F(15), new Color(1f, 0.9f, 0.6f), TextAnchor.MiddleLeft, true, true);
        if (Ui.Button(R(W - 140, 368, 120, 36), "Close", true, false, F(16))) _closeAt = Time.frameCount + 2;
    }

    /// <summary>
    /// -1 means no close is pending.
    /// </summary>
    private static int _closeAt = -1;
}

// The main script: registers the three throwables, builds Stan's crate, and runs the effects.
public sealed class ThrowCore : MelonMod
{
    /// <summary>
    /// These ids key the catalog, the price table, the shop rows and the in-hand handling alike.
    /// </summary>
    internal const string SmokeId = "tw_smoke";
    internal const string FlashId = "tw_flash";
    internal const string MolotovId = "tw_molotov";

    // The three throwables and how much they cost at Stan's, before the price multiplier.
    internal static readonly (string, float)[] Prices = {
        (SmokeId, 250f), (FlashId, 350f), (MolotovId, 150f),
    };

    /// <summary>
    /// Starts far in the past so the first error is logged at once.
    /// </summary>
    private static float _warnedAt = -100f;

    private static MelonPreferences_Entry<float> _price;
    private static MelonPreferences_Entry<bool> _hurtYou;
    /// <summary>
    /// A negative setting counts as 0, and a missing entry as 1.
    /// </summary>
    internal static float PriceMult => Mathf.Max(0f, _price?.Value ?? 1f);

    public override void OnInitializeMelon()
    {
        try
        {
            // The helper gets Prewarm to run at startup and Unloaded to run when the game unloads.
            Host.Init(this, "Throwables", "Throwables", "tw_", null,
                Sfx.Prewarm,
                Unloaded);
            Kit.Busy = () => Shop.Open;
            var cfg = MelonPreferences.GetCategory("Throwables");
            _price = cfg.CreateEntry("PriceMultiplier", 1f,
                "Price multiplier",
                "Multiplies Stan's prices for the throwables (1 = normal, 0 = free). Applies after a game restart.");
            _hurtYou = cfg.CreateEntry("FireHurtsYou", true,
                "Fire hurts you",
                "ON (default): standing in a molotov's fire hurts you too. OFF: only other people get burned.");
            Kit.PriceMultiplier = () => PriceMult;
            Kit.DevGiveKey = KeyCode.Alpha8;
            ElleFen.FortifyApi.SetNotifyIcon(SmokeId);

            // Registered with NotSold, so these items are only bought through Stan's crate menu.
            Catalog.Add(new ItemSpec
            {
                Id = SmokeId, Name = "Smoke Grenade", Kind = PlaceKind.Ground,
                Price = 250f, RotateStep = 0f, StackLimit = 5, NotSold = true,
                IconColor = new Color(0.25f, 0.30f, 0.15f),
                BuildModel = ThrowModels.Smoke,
                Description = "Pull the pin and throw it. After a second and a half it pours out a thick grey cloud for fifteen seconds. The cops can't see you through it, or in it.",
            });
            Catalog.Add(new ItemSpec
            {
                Id = FlashId, Name = "Flashbang", Kind = PlaceKind.Ground,
                Price = 350f, RotateStep = 0f, StackLimit = 5, NotSold = true,
                IconColor = new Color(0.15f, 0.15f, 0.17f),
                BuildModel = ThrowModels.Flash,
                Description = "Throw it and look away. A second and a half later it goes off with a blinding flash and a bang: anyone who sees it can't see a thing for a few seconds and staggers.",
            });
            Catalog.Add(new ItemSpec
            {
                Id = MolotovId, Name = "Molotov", Kind = PlaceKind.Ground,
                Price = 150f, RotateStep = 0f, StackLimit = 5, NotSold = true,
                IconColor = new Color(0.30f, 0.20f, 0.10f),
                BuildModel = ThrowModels.Molotov,
                Description = "A bottle of fuel with a burning rag. It breaks on whatever it hits and sets the ground on fire for twelve seconds, burning anyone who stands in it.",
            });
            // Holding one puts it in your hand for throwing instead of placing it.
            foreach (var (id, _) in Prices)
                Kit.CustomPlace[id] = Hand.Holding;

            // Set only after every registration succeeded; OnGUI draws nothing until then.
            Host.Ok = true;
            LoggerInstance.Msg("Throwables loaded. Stan, the arms dealer at the warehouse, has a crate of smoke grenades, flashbangs and molotovs.");
        }
        catch (Exception e)
        {
            LoggerInstance.Error($"Throwables couldn't start: {e.Message}. It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer.");
        }
    }

    // Called by the helper when the game unloads: clears everything.
    private static void Unloaded()
    {
        // The shop closes first so the game's typing flag is released before the effect systems
        // are cleared.
        Shop.Close();
        StanCrate.Reset();
        Flight.Reset();
        Hand.Reset();
        Smoke.Reset();
        Fire.Reset();
        Flash.Reset();
        Vision.Reset();
        Puffs.Clear();
    }

    // Runs every game frame: builds Stan's crate, then runs the effects.
    public override void OnUpdate()
    {
        // When the helper reports it isn't ready, nothing in the frame runs.
        if (!Host.Update()) return;
        try { Ui.Capture(); } catch { }
        try
        {
            // Read the setting each frame.
            Fire.HurtYou = _hurtYou?.Value ?? true;

            // The crate runs before the shop, so a menu opened this frame is seen by Shop.Update
            // in the same frame, where the two-frame guard ignores Escape.
            StanCrate.Update();
            Shop.Update();
            Hand.Update();
            Flight.Update();
            Smoke.Update();
            Fire.Update();
            Flash.Update();
            Vision.Update();
            Puffs.Update();

            // Dev keys need Ctrl held and the helper's dev mode switched on.
            var dev = (FortifyApi.KeyHeld(KeyCode.LeftControl) || FortifyApi.KeyHeld(KeyCode.RightControl)) && FortifyApi.DevKeys;
            // Dev: jump to Stan's crate.
            if (dev && FortifyApi.KeyDown(KeyCode.Alpha7) && StanCrate.Here)
            {
                var at = StanCrate.Spot;
                try
                {
                    // Places the player 1.8 units in front of the crate, turned to face it.
                    var front = StanCrate.Front * 1.8f;
                    PlayerSingleton<PlayerMovement>.Instance.Teleport(at + front + Vector3.up * 0.1f,
                        Quaternion.LookRotation(-StanCrate.Front, Vector3.up), true);
                }
                catch { }
            }
            // Dev: give five of each throwable.
            if (dev && FortifyApi.KeyDown(KeyCode.Alpha8))
            {
                // Each item is checked separately, so a full inventory can skip some and still
                // give others.
                foreach (var (id, _) in Prices)
                {
                    var d = Registry.GetItem<ItemDefinition>(id);
                    var inv = PlayerSingleton<PlayerInventory>.Instance;
                    var inst = d?.GetDefaultInstance(5);
                    if (inst != null && inv != null && inv.CanItemFitInInventory(inst, 5))
                        inv.AddItemToInventory(inst);
                }
                Kit.Log?.Msg("Dev: five of each throwable.");
            }
        }
        catch (Exception e)
        {
            // Logs at most one warning every 30 seconds, so an error repeated each frame doesn't
            // flood the log.
            if (Time.unscaledTime - _warnedAt > 30f)
            {
                _warnedAt = Time.unscaledTime;
                LoggerInstance.Warning("Throwables: " + e.Message);
            }
        }
    }

    // Draws the flash, then the shop or the hint.
    public override void OnGUI()
    {
        if (!Host.Ok || !FortifyApi.InGame) return;
        try { Flash.Draw(); } catch { }
        try
        {
            // While the shop is open, no hint is drawn.
            if (Shop.Open) { Shop.Draw(); return; }
        }
        catch { }
        // The crate's hint only shows when the placement system has no hint of its own.
        if (StanCrate.Hint != null && Placement.Hint == null) { FortifyApi.Hint(StanCrate.Hint); return; }
        Host.DrawHint();
    }
}
