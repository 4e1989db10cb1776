/*
 * Runs the burning patches a molotov leaves behind and the first-person hand that holds and throws
 * each throwable. Hand.Holding has to be called every frame an item is equipped. It shows the
 * model under the camera and, on a left click, spends one item and passes a start point and
 * velocity to Flight, which calls Fire.Start where a molotov lands. Fire.Update advances each
 * patch: it spawns flame puffs, flickers the light and deals damage on a timer. Hand.Update drops
 * the held model once Holding has not been called for more than two frames. Reset on each class
 * destroys the objects it made.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using MelonLoader;
using UnityEngine;
using UnityEngine.Rendering;
using ZenroLix;

namespace ThrowablesMod
{
    internal static class Fire
    {
        // ----- molotov: a burning patch where it landed -----


        public const float Radius = 2.3f;
        /// <summary>
        /// Each patch lives this long; its flames, puff rate and light scale down over the last
        /// three seconds.
        /// </summary>
        public const float Seconds = 12f;
        /// <summary>
        /// One burning patch. NextPuff and NextBurn are the times of the next puff and the next
        /// damage tick, and Told holds the native pointers of NPCs already handled.
        /// </summary>
        private sealed class Patch
        {
            public Vector3 Pos;
            public float Start, EndAt, NextPuff, NextBurn;
            public Light L;
            public AudioSource Crackle;
            public readonly HashSet<IntPtr> Told = new HashSet<IntPtr>();
        }
        private static readonly List<Patch> All = new List<Patch>();

        /// <summary>Whether the flames also hurt the local player.</summary>
        public static bool HurtYou = true;

        /// <summary>
        /// Snaps the point to the ground by casting 4 m down from 0.6 m above it; if nothing is hit
        /// or the cast throws, the given point is kept.
        /// </summary>
        public static void Start(Vector3 at)
        {
            try
            {
                RaycastHit h;
                if (Physics.Raycast(at + Vector3.up * 0.6f, Vector3.down, out h, 4f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                    at = h.point;
            }
            catch { }
            float now = Time.time;
            // The first damage tick comes 0.3 s after ignition; NextPuff is left at 0, so the
            // first Update starts the puff stream at once.
            var p = new Patch { Pos = at, Start = now, EndAt = now + Seconds, NextBurn = now + 0.3f };
            // If creating the light fails, L stays null, and every later use checks for that.
            try
            {
                var go = new GameObject("TW_FireLight");
                go.transform.position = at + Vector3.up * 0.8f;
                p.L = go.AddComponent<Light>();
                p.L.type = LightType.Point;
                p.L.color = new Color(1f, 0.55f, 0.18f);
                p.L.range = 9f;
                p.L.intensity = 4f;
            }
            catch { }
            Sfx.At(at, "glass", 0.9f, false, 40f);
            // The crackle's source is kept so Update and Reset can destroy its object along with
            // the patch.
            p.Crackle = Sfx.At(at, "crackle", 0.75f, true, 30f);
            All.Add(p);
            // An opening burst of 18 flame puffs flung outward, on top of the steady stream Update
            // adds.
            for (int i = 0; i < 18; i++)
                Puffs.Emit(Puffs.Look.Flame, at + new Vector3(Puffs.R(-0.4f, 0.4f), 0.2f, Puffs.R(-0.4f, 0.4f)),
                    new Vector3(Puffs.R(-3f, 3f), Puffs.R(0.5f, 2f), Puffs.R(-3f, 3f)),
                    0.4f, Puffs.R(0.8f, 1.4f), Puffs.R(0.4f, 0.7f), 1f, 0.8f, 3f);
        }

        /// <summary>
        /// Walks the patches backwards so RemoveAt never skips the next one. ramp stays 1 until the
        /// last three seconds, then falls to 0: with 1.5 s left it is 0.5.
        /// </summary>
        public static void Update()
        {
            float now = Time.time;
            var me = Player.Local;
            for (int i = All.Count - 1; i >= 0; i--)
            {
                var f = All[i];
                float left = f.EndAt - now;
                float ramp = Mathf.Clamp01(left / 3f);
                // Blazing: a continuous stream of flame puffs spread over the patch, with some
                // dark smoke; the rate and size fall off over the last seconds.
                while (f.NextPuff <= now && left > 0f)
                {
                    // Spaces puffs at 60 a second times ramp, with a floor of 15 a second.
                    // Restarting from at most 0.1 s back limits the catch-up after a long frame to
                    // about six puffs. Example: ramp 0.5 gives an interval of 1/30 s.
                    f.NextPuff = Mathf.Max(f.NextPuff, now - 0.1f)
                                 + 1f / (60f * Mathf.Max(0.25f, ramp));
                    var o = UnityEngine.Random.insideUnitCircle * Radius * (UnityEngine.Random.value < 0.6f ? 0.5f : 0.92f);
                    var at = f.Pos + new Vector3(o.x, 0.05f, o.y);
                    // Puffs shrink toward the end and toward the rim: the last factor is 1.15 at
                    // the centre and 0.6 at the edge.
                    float size = Puffs.R(0.5f, 1.05f) * (0.5f + 0.5f * ramp) * (1.15f - o.magnitude / Radius * 0.55f);
                    bool white = UnityEngine.Random.value < 0.18f; // brighter embers mixed in
                    Puffs.Emit(white ? Puffs.Look.Ember : Puffs.Look.Flame, at,
                        new Vector3(Puffs.R(-0.15f, 0.15f), Puffs.R(0.9f, 2f), Puffs.R(-0.15f, 0.15f)),
                        white ? size * 0.25f : size * 0.55f, white ? size * 0.4f : size * 1.25f,
                        Puffs.R(0.45f, 0.95f), 0.95f, 1.6f, 0.6f);
                    // About one puff in eight also sends dark smoke up from 0.8 m higher.
                    if (UnityEngine.Random.value < 0.12f)
                        Puffs.Emit(Puffs.Look.DarkSmoke, at + Vector3.up * 0.8f,
                            Vector3.up * Puffs.R(0.8f, 1.5f), 0.4f, Puffs.R(1.5f, 2.5f), Puffs.R(2.5f, 4f), 0.5f, 0.3f, 0.4f);
                }
                // Flickers between roughly 3.2 and 5.8 from Perlin noise, dimmed by ramp; the
                // patch index as the second noise input keeps patches out of step.
                if (f.L != null) f.L.intensity = (3.2f + Mathf.PerlinNoise(now * 9f, i) * 2.6f) * ramp;

                // Damage ticks every 0.5 s while the patch still has time left.
                if (now >= f.NextBurn && left > 0f)
                {
                    f.NextBurn = now + 0.5f;
                    Burn(f, me);
                }
                // Only the patch's own light and sound are destroyed here; puffs already emitted
                // live out their lives in Puffs.
                if (now >= f.EndAt)
                {
                    if (f.L != null) UnityEngine.Object.Destroy(f.L.gameObject);
                    if (f.Crackle != null) UnityEngine.Object.Destroy(f.Crackle.gameObject);
                    All.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// NPCs within Radius horizontally and 2 m vertically take 9 damage per tick, 18 a second.
        /// An exception for one NPC skips only that NPC.
        /// </summary>
        private static void Burn(Patch p, Player me)
        {
            foreach (var c in Vision.Npcs)
            {
                if (c == null) continue;
                try
                {
                    var d = c.transform.position - p.Pos;
                    if (Mathf.Abs(d.y) > 2f || new Vector2(d.x, d.z).sqrMagnitude > Radius * Radius) continue;
                    var health = c.Health;
                    if (health == null || health.IsDead) continue;
                    health.TakeDamage(9f, true);
                    // Tell each of them once who lit the fire.
                    if (p.Told.Add(c.Pointer) && me != null)
                    {
                        try { health.NotifyAttackedByPlayer(me); } catch { }
                    }
                }
                catch { }
            }
            // The local player is hurt over a smaller area, within 1.5 m horizontally, and takes 4
            // damage per tick.
            if (HurtYou && me != null)
            {
                var d = me.transform.position - p.Pos;
                if (Mathf.Abs(d.y) < 2f && new Vector2(d.x, d.z).sqrMagnitude < 2.25f)
                {
                    try { me.Health.TakeDamage(4f, true, false); } catch { }
                }
            }
        }

        /// <summary>
        /// Destroys each patch's light and sound and forgets all patches; puffs already emitted are
        /// left to Puffs.
        /// </summary>
        public static void Reset()
        {
            foreach (var f in All)
            {
                if (f.L != null) UnityEngine.Object.Destroy(f.L.gameObject);
                if (f.Crackle != null) UnityEngine.Object.Destroy(f.Crackle.gameObject);
            }
            All.Clear();
        }
    }
    internal static class Hand
    {
        // ----- the throwing hand: the model held in view, thrown on left click -----

        private static int _frame = -10;
        /// <summary>
        /// Starts well in the past, so the first throw has no cooldown and the hand shows at once.
        /// </summary>
        private static float _thrownAt = -10f;
        /// <summary>
        /// The model copy currently parented to the camera, and the item id it was made for.
        /// </summary>
        private static GameObject _held;
        private static string _heldId;

        /// <summary>
        /// Prefers the game's player camera, falls back to Camera.main, and returns null when
        /// neither exists.
        /// </summary>
        public static Transform Cam()
        {
            try
            {
                var pc = PlayerSingleton<PlayerCamera>.Instance;
                if (pc != null && pc.Camera != null) return pc.Camera.transform;
            }
            catch { }
            return Camera.main == null ? null : Camera.main.transform;
        }

        /// <summary>
        /// Records this frame so Update keeps the model, then refreshes it under the camera. The
        /// prompt text depends on the id, and any id other than smoke or flash gets the fire text.
        /// A throw needs a left press, a hidden cursor and at least 0.7 s since the last throw.
        /// </summary>
        public static bool Holding(ItemSpec s, Camera cam, Player pl, out string hint)
        {
            _frame = Time.frameCount;
            Show(s.Id, cam != null ? cam.transform : Cam());
            string did = s.Id == ThrowCore.SmokeId ? "a thick cloud the cops can't see through"
                       : s.Id == ThrowCore.FlashId ? "blinds and staggers anyone who sees it"
                       : "sets the ground on fire where it breaks";
            hint = s.Name + ": [Left Click] Throw (" + did + ")";
            if (Time.time - _thrownAt > 0.7f && ElleFen.Keys.MouseDown(0) && !Cursor.visible)
                Throw(s.Id, cam != null ? cam.transform : Cam(), pl);
            return true; // 'held' gates the prompt
        }

        private static readonly Vector3 Rest = new Vector3(0.20f, -0.20f, 0.42f);

        /// <summary>
        /// Rebuilds the copy only when there is none or the id changed. If copying fails, nothing
        /// shows this frame and the next call tries again.
        /// </summary>
        private static void Show(string id, Transform cam)
        {
            if (cam == null) return;
            if (_held == null || _heldId != id)
            {
                if (_held != null) UnityEngine.Object.Destroy(_held);
                _held = ThrowModels.Copy(id);
                _heldId = id;
                if (_held == null) return;
                _held.name = "TW_Held";
            }
            // Parenting without keeping the world position makes the local pose below relative to
            // the camera.
            if (_held.transform.parent != cam) _held.transform.SetParent(cam, false);
            // Just after a throw the hand comes back up from below.
            float dip = Mathf.Clamp01((Time.time - _thrownAt - 0.25f) / 0.35f);
            // Example: 0.425 s after a throw, dip is 0.5, so the model sits 0.125 m below Rest.
            _held.transform.localPosition = Rest + Vector3.down * 0.25f * (1f - dip); // a low carry
            _held.transform.localRotation = Quaternion.Euler(-12f, -25f, 10f);
            // Hidden for the first 0.25 s after a throw; the rise back up starts at the same
            // moment.
            _held.SetActive(Time.time - _thrownAt > 0.25f);
        }

        public static void Update()
        {
            // More than two frames without a call to Holding means the item is no longer held, so
            // the copy is destroyed.
            if (_held != null && Time.frameCount - _frame > 2)
            {
                UnityEngine.Object.Destroy(_held);
                _held = null;
                _heldId = null;
            }
        }

        /// <summary>
        /// Spends one item from the equipped slot before launching. With no slot, an empty stack or
        /// a failing quantity change, nothing is thrown and the cooldown is not restarted.
        /// </summary>
        private static void Throw(string id, Transform cam, Player pl)
        {
            if (cam == null || pl == null) return;
            var inv = PlayerSingleton<PlayerInventory>.Instance;
            var slot = inv != null ? inv.equippedSlot : null;
            if (slot == null || slot.ItemInstance == null || slot.Quantity <= 0) return;
            try { slot.ChangeQuantity(-1, false); }
            catch (Exception e) { Kit.Log?.Warning("Throwables: " + e.Message); return; }
            _thrownAt = Time.time;
            // The shot starts ahead of the camera, a little to the right and slightly below it.
            var from = cam.position + cam.forward * 0.45f + cam.right * 0.18f - cam.up * 0.12f;
            // Molotovs leave slower than the other throwables, and every throw gets 2.2 m/s of
            // extra lift.
            float speed = id == ThrowCore.MolotovId ? 14f : 16f;
            var vel = cam.forward * speed + Vector3.up * 2.2f;
            try
            {
                var cc = pl.GetComponent<CharacterController>();
                if (cc != null) vel += cc.velocity * 0.8f; // running arm keeps the run
            }
            catch { }
            Flight.Launch(id, from, vel);
            Sfx.Throw();
        }

        public static void Reset()
        {
            if (_held != null) UnityEngine.Object.Destroy(_held);
            _held = null;
            _heldId = null;
        }
    }
}
