/*
 * Each test drives one mod feature end to end through G. It starts from G.Fresh, acts by queued
 * input or direct calls into the mod, steps frames, and then checks inventory, cash, drawn GUI,
 * vision range, health or object state. The mod loads only once per run, so a test that changes a
 * setting puts it back in a finally block.
 */
using System;
using System.Linq;
using ElleFen;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne;
using Il2CppScheduleOne.Instancing;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using ThrowablesMod;
using UnityEngine;
using Xunit;

public class Jobs
{
    /// <summary>
    /// In these tests, 1 means a person's vision is untouched and 0 means it is cut off.
    /// </summary>
    private static float Sight(NPC n) => n.Awareness.VisionCone.RangeMultiplier;

    [Fact]
    public void Items_are_registered_at_the_settings_price()
    {
        G.Fresh();
        // G.Start writes PriceMultiplier 1.5 to the settings file, and these expected prices are
        // checked against that setting.
        foreach (var (id, price) in new[] { ("tw_smoke", 375f), ("tw_flash", 525f), ("tw_molotov", 225f) })
        {
            var d = Registry.GetItem<StorableItemDefinition>(id);
            Assert.Equal(price, d.BasePurchasePrice);
            Assert.Equal(5, d.StackLimit);
            Assert.NotNull(d.Icon.texture);
        }
    }

    [Fact]
    public void Crate_stands_by_Stan_else_the_next_clear_spot_else_in_front_of_his_table()
    {
        var log = G.Log(() => G.Fresh());
        Assert.True(G.Near(G.Crate.transform.position, new Vector3(-1.8f, 0f, 2.2f)));
        Assert.DoesNotContain("no clear spot by Stan", log);

        // A post in the crate's room at the first spot, a box on the way from Stan to the second.
        G.Fresh(() =>
        {
            World.Box(new Vector3(-1.3f, 0.5f, 2.2f), new Vector3(0.2f, 1f, 0.2f));
            World.Box(new Vector3(0.9f, 1.1f, 2.7f), new Vector3(0.3f, 0.3f, 0.3f));
        });
        Assert.True(G.Near(G.Crate.transform.position, new Vector3(-2.6f, 0f, 2.2f)));

        // This slab covers every candidate spot and so forces the fallback. The fallback logs a
        // message and places the crate at the first spot's point, but turned to face -z.
        log = G.Log(() => G.Fresh(() => World.Box(new Vector3(0f, 0.25f, 2.25f), new Vector3(12f, 0.5f, 3.5f))));
        Assert.Contains("no clear spot by Stan", log);
        Assert.True(G.Near(G.Crate.transform.position, new Vector3(-1.8f, 0f, 2.2f)));
        Assert.True(G.Near(G.Crate.transform.forward, -Vector3.forward));
    }

    [Fact]
    public void Shop_sells_within_cash_and_room_and_closes_on_Escape()
    {
        G.Fresh();
        Assert.True(G.OpenShop());
        Assert.True(Cursor.visible && GameInput.IsTyping);

        G.Cash = 100f;
        G.Click("Buy 5");
        Assert.True(G.Drew("Not enough cash"));
        Assert.Equal(100f, G.Cash);

        G.Cash = 1000f;
        G.Click("Buy 5");
        // With 1000 cash, two smokes at 375 each leave 250, so Buy 5 sells only as many as the
        // cash covers.
        Assert.Equal((2, 250f), (G.Count("tw_smoke"), G.Cash));

        World.Give("tw_molotov", 35);
        G.Cash = 1000f;
        // Count checks that the second Buy 5 sells flashes. With 35 molotovs added, there is no
        // room, so nothing is sold or charged.
        G.Click("Buy 5", 2);
        Assert.True(G.Drew("No room in your pockets."));
        Assert.Equal((0, 1000f), (G.Count("tw_flash"), G.Cash));

        G.Key(KeyCode.Escape);
        // Key already ran one frame, and two more still find the player typing. Only the fourth
        // frame after Escape releases typing and the cursor.
        G.F(2);
        Assert.True(GameInput.IsTyping);
        G.F();
        Assert.False(GameInput.IsTyping || Cursor.visible);
    }

    [Fact]
    public void Left_click_throws_one_of_the_equipped_throwable_unless_the_cursor_shows_or_too_soon()
    {
        G.Fresh();
        World.Give("tw_flash", 3);
        World.Equip("tw_flash");
        Cursor.visible = true;
        G.F();
        Input.Clicked.Add(0);
        G.F();
        Assert.Equal(3, PlayerInventory.Instance.equippedSlot.Quantity);
        Cursor.visible = false;
        Input.Clicked.Add(0);
        G.F();
        // A click on the very next frame comes too soon, so the two clicks throw only one flash.
        Input.Clicked.Add(0);
        G.F();
        Assert.Equal(2, PlayerInventory.Instance.equippedSlot.Quantity);
        Assert.NotNull(GameObject.Find("TW_Flashbang"));
    }

    [Fact]
    public void Smoke_hides_the_player_from_people_behind_it_until_it_is_gone()
    {
        NPC cop = null;
        G.Fresh(() => cop = World.Npc("Cop", 0f, 40f));
        World.Look(new Vector3(0f, 1.6f, 20f));
        G.Throw("tw_smoke");
        // At 1.9 s after the throw the cop still sees; by 2.9 s he does not.
        G.Wait(1.9f);
        Assert.Equal(1f, Sight(cop));
        G.Wait(1f);
        Assert.Equal(0f, Sight(cop));
        // 250 frames of 0.1 s add 25 s, and the cop stays hidden; 150 more frames add 15 s and
        // restore his sight. The smoke therefore ends between about 28 s and 43 s after the throw.
        G.F(250, 0.1f);
        Assert.Equal(0f, Sight(cop));
        G.F(150, 0.1f);
        Assert.Equal(1f, Sight(cop));
    }

    [Fact]
    public void Flashbang_blinds_people_in_sight_and_reach_and_whites_the_screen()
    {
        NPC near = null, mid = null, walled = null, far = null;
        G.Fresh(() =>
        {
            // The people are placed at x, z. From the bang at (0, 0, 10), Near is 5 m away, Mid 12
            // m and Far 15 m. Walled is also 5 m away, but with a box between it and the bang.
            near = World.Npc("Near", 5f, 10f);
            mid = World.Npc("Mid", 0f, 22f);
            walled = World.Npc("Walled", -5f, 10f);
            World.Box(new Vector3(-2.5f, 1f, 10f), new Vector3(0.5f, 2f, 2f));
            far = World.Npc("Far", 0f, 25f);
        });
        World.Look(new Vector3(0f, 0f, 10f));
        Flash.Bang(new Vector3(0f, 0f, 10f));
        G.F();
        // Blinding therefore reaches past 12 m but not 15 m, stumbling reaches past 5 m but not 12
        // m, and the box blocks both.
        Assert.Equal((0f, 1), (Sight(near), near.Movement.Stumbles));
        Assert.Equal((0f, 0), (Sight(mid), mid.Movement.Stumbles));
        Assert.Equal((1f, 0), (Sight(walled), walled.Movement.Stumbles));
        Assert.Equal((1f, 0), (Sight(far), far.Movement.Stumbles));
        Assert.True(G.White > 0.9f);
    }

    [Fact]
    public void Fire_burns_people_in_it_and_the_player_unless_turned_off()
    {
        NPC bob = null;
        G.Fresh(() => bob = World.Npc("Bob", 0f, 12f));
        World.At(0.5f, 12f);
        var me = Player.Local.Health;
        var hurt = G.Setting("FireHurtsYou");
        var on = hurt.Value;
        try
        {
            Fire.Start(new Vector3(0f, 0f, 12f));
            G.Wait(1f);
            Assert.True(bob.Health.Health < 100f);
            // The fire's damage is credited to the local player.
            Assert.Same(Player.Local, bob.Health.AttackedBy);
            Assert.True(me.CurrentHealth < 100f);
            hurt.Value = false;
            var was = (bob.Health.Health, me.CurrentHealth);
            G.Wait(1f);
            Assert.True(bob.Health.Health < was.Item1);
            Assert.Equal(was.Item2, me.CurrentHealth);
        }
        finally { hurt.Value = on; }
    }

    [Fact]
    public void Dev_keys_give_five_of_each_and_jump_to_the_crate_only_when_on()
    {
        G.Fresh();
        var dev = G.Setting("DevKeys");
        var on = dev.Value;
        var ids = new[] { "tw_smoke", "tw_flash", "tw_molotov" };
        try
        {
            dev.Value = false;
            var at = Player.Local.transform.position;
            G.Ctrl(KeyCode.Alpha8);
            G.Ctrl(KeyCode.Alpha7);
            Assert.All(ids, id => Assert.Equal(0, G.Count(id)));
            Assert.Equal(at, Player.Local.transform.position);
            dev.Value = true;
            G.Ctrl(KeyCode.Alpha8);
            Assert.All(ids, id => Assert.Equal(5, G.Count(id)));
            G.Ctrl(KeyCode.Alpha7);
            var c = G.Crate.transform;
            // Ctrl+7 puts the player 1.8 m from the crate against its forward direction and 0.1 m
            // up.
            Assert.True(G.Near(Player.Local.transform.position, c.position - c.forward * 1.8f + Vector3.up * 0.1f));
        }
        finally { dev.Value = on; }
    }

    [Fact]
    public void Unload_clears_crate_effects_and_shop_and_load_builds_the_crate_again()
    {
        G.Fresh();
        G.OpenShop();
        Smoke.Start(null, new Vector3(0f, 0f, 12f));
        Fire.Start(new Vector3(3f, 0f, 12f));
        G.F(30);
        Assert.True(G.Puffs > 0 && GameInput.IsTyping);
        // Within three frames of unloading, the crate, the smoke puffs and the shop's typing state
        // are gone. Loading again rebuilds the crate without the puffs.
        World.Unload();
        G.F(3);
        Assert.Null(G.Crate);
        Assert.Equal(0, G.Puffs);
        Assert.False(GameInput.IsTyping);
        World.Load();
        G.F(3);
        Assert.NotNull(G.Crate);
        Assert.Equal(0, G.Puffs);
    }

    [Fact]
    public void TreeCut_hides_trees_strictly_within_the_padded_lot_and_puts_them_back()
    {
        G.Fresh();
        float[] dx = { 0f, 12.4f, 12.5f };
        var tex = new Texture2D(dx.Length, 1, TextureFormat.RGBAFloat, false);
        // Each pixel holds one instance as x, y, z, w floats, 16 bytes in all, with w at byte 12,
        // which W reads back.
        var floats = dx.SelectMany(x => new[] { 50f + x, 0f, 50f, 1f }).ToArray();
        var bytes = new byte[floats.Length * 4];
        Buffer.BlockCopy(floats, 0, bytes, 0, bytes.Length);
        tex.LoadRawTextureData(new Il2CppStructArray<byte>(bytes));
        new GameObject("Forest").AddComponent<InstancingManager>().BackedInstanceObjects.Add(
            new InstanceObjectData { Id = "tree_oak", PositionData = tex, InstanceCount = dx.Length });
        var trees = dx.Select(x =>
        {
            var t = new GameObject("Tree" + x);
            t.transform.position = new Vector3(50f + x, 0f, 50f);
            t.AddComponent<FoliageRustleSound>();
            return t;
        }).ToArray();
        float[] W() { var raw = tex.GetRawTextureData().ToArray(); return dx.Select((_, i) => BitConverter.ToSingle(raw, i * 16 + 12)).ToArray(); }

        // Offsets 0 and 12.4 are hidden and 12.5 is not, so with strict comparison the padded edge
        // around the 10 m lot lies above 12.4 and at most 12.5. Hidden instances get w 0, and
        // their tree objects are deactivated.
        TreeCut.Add("lot", new Vector3(50f, 0f, 50f), 10f);
        G.F();
        Assert.Equal(new[] { 0f, 0f, 1f }, W());
        Assert.Equal(new[] { false, false, true }, trees.Select(t => t.activeSelf));
        TreeCut.Remove("lot");
        G.F();
        Assert.Equal(new[] { 1f, 1f, 1f }, W());
        Assert.All(trees, t => Assert.True(t.activeSelf));
        TreeCut.Add("lot", new Vector3(50f, 0f, 50f), 10f);
        G.F();
        // Unloading the world also sets every hidden instance's w back to 1.
        World.Unload();
        G.F();
        Assert.Equal(new[] { 1f, 1f, 1f }, W());
    }
}
