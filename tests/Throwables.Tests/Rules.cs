/*
 * Tests for the throwables mod: a smoke cloud blocks NPC sight only along lines through it, a
 * cloud's radius follows a fixed timeline, a flash's white depends on distance and facing, and
 * thrown items settle on the ground. Each test starts from G.Fresh, places things, steps time with
 * G.F and checks the outcome.
 */
using System.Linq;
using Il2CppScheduleOne;
using Il2CppScheduleOne.NPCs;
using ThrowablesMod;
using UnityEngine;
using Xunit;

public class Rules
{
    [Fact]
    public void A_cloud_hides_only_sight_lines_through_it_not_beside_or_beyond_them()
    {
        NPC behind = null, beside = null, before = null;
        G.Fresh(() =>
        {
            behind = World.Npc("Behind", 0f, 25f);
            beside = World.Npc("Beside", 20f, 6f);
            before = World.Npc("Before", 0f, -3f);
        });
        // Radius 5.2 at 10 s, centre (0, 1.2, 11.5); the player's eye (0, 1.5, 6) is 5.51 away.
        Smoke.Start(null, new Vector3(0f, 0f, 11.5f));
        G.F(100, 0.1f);
        // Only the NPC whose sight line to the eye passes through the cloud should drop to 0; the
        // ones to the side and in front keep 1.
        Assert.Equal(new[] { 0f, 1f, 1f }, new[] { behind, beside, before }.Select(n => n.Awareness.VisionCone.RangeMultiplier));
    }

    [Fact]
    public void A_cloud_grows_from_0_6_s_caps_at_5_2_then_thins_and_is_gone_at_42_s()
    {
        G.Fresh();
        Smoke.Start(null, new Vector3(30f, 0f, 30f));
        // The steps add up to times of 0.55, 0.65, 5, 10, 28.5, 40 and 42.1 seconds, and each
        // radius below is checked at one of those times.
        float[] steps = { 0.55f, 0.1f, 4.35f, 5f, 18.5f, 11.5f, 2.1f };
        float[] radius = { 0f, 1.5575f, 3.95f, 5.2f, 2.86f, 0.8667f, 0f };
        for (var i = 0; i < steps.Length; i++)
        {
            G.F(1, steps[i]);
            var c = Smoke.Active();
            // An empty cloud list counts as radius 0, which covers both before the cloud appears
            // and after it is gone.
            Assert.Equal(radius[i], c.Count == 0 ? 0f : c.Single().Item2, 0.005f);
            // The centre sits 1.2 above the point where the cloud started.
            Assert.True(c.Count == 0 || G.Near(c[0].Item1, new Vector3(30f, 1.2f, 30f)));
        }
    }

    [Fact]
    public void Flash_white_depends_on_distance_and_facing()
    {
        G.Fresh();
        var eye = new Vector3(0f, 1.6f, 6f);
        // Brighter each time, so each bang's white shows over the last one's.
        foreach (var (at, facing, white) in new[]
                 {
                     (eye + Vector3.forward * 9f, false, 0.2275f),
                     (eye + Vector3.forward * 9f, true, 0.65f),
                     (eye + Vector3.forward * 2f, false, 0.78f),
                 })
        {
            // When not facing the bang, the view turns directly away from it.
            World.Look(facing ? at : eye - Vector3.forward);
            Flash.Bang(at);
            G.F();
            Assert.InRange(G.White, white - 0.01f, white);
        }
    }

    [Fact]
    public void Thrown_items_bounce_and_rest_on_the_ground_but_not_on_a_wall()
    {
        G.Fresh(() => World.Box(new Vector3(21.5f, 2f, 10f), new Vector3(1f, 4f, 4f)));
        Flight.Launch("tw_flash", new Vector3(10f, 1f, 10f), new Vector3(2f, 0f, 0f));
        Flight.Launch("tw_smoke", new Vector3(20.8f, 1.5f, 10f), new Vector3(1.5f, 0f, 0f));
        var flash = GameObject.Find("TW_Flashbang").transform;
        var smoke = GameObject.Find("TW_SmokeGrenade").transform;
        int bounces = 0;
        float y = flash.position.y, dy = 0f;
        for (var i = 0; i < 72; i++)
        {
            G.F();
            var d = flash.position.y - y;
            // A bounce is counted when the item goes from falling to rising. Frames with no
            // movement leave dy alone, so resting does not hide a later bounce.
            if (d > 0f && dy < 0f) bounces++;
            if (d != 0f) dy = d;
            y = flash.position.y;
        }
        var rest = (flash.position, smoke.position);
        G.F(12);
        Assert.True(bounces >= 1);
        Assert.Equal(rest, (flash.position, smoke.position));
        Assert.InRange(flash.position.y, 0.025f, 0.075f);
        Assert.InRange(smoke.position.y, 0.025f, 0.075f);
        // The wall's near face is at x 21, so the smoke must end on the ground in front of it.
        Assert.True(smoke.position.x < 21f);
    }
}
