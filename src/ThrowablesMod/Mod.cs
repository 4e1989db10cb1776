/*
 * Draws smoke and fire as pooled camera-facing quads, and flies thrown items until their effects
 * go off. Puffs.Emit takes a quad from the spare stack or makes a new one. Puffs.Update moves,
 * grows, fades and turns each live quad toward the camera, picks one of ten shared materials per
 * look by opacity, and returns the quad to the stack when its life ends. Materials and textures
 * are built once on first need, under a root kept across scene loads. Flight.Launch adds a shot;
 * Flight.Update applies gravity, sphere-casts each step, bounces or settles the model and, by id,
 * starts Smoke, Flash.Bang or Fire.Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using UnityEngine;
using UnityEngine.Rendering;
using ZenroLix;

namespace ThrowablesMod
{
    internal static class Puffs
    {
        // ---- Cheap camera-facing quads with a soft disc texture and a 10-step opacity ladder ----
        // ---- of materials, pooled and reused, so no particle systems are needed.              ----
        public enum Look { Smoke, DarkSmoke, Flame, Ember }
        /// <summary>
        /// One pooled quad and its motion. Born is when it starts showing, Size0 to Size1 is its
        /// growth over Life, and Stretch makes flames taller than wide.
        /// </summary>
        private sealed class Puff
        {
            public GameObject Go;
            public Renderer R;
            public Look Kind;
            public Vector3 Pos, Vel;
            public float Born, Life, Size0, Size1, Alpha, Spin, Rise, Drag, Stretch;
        }

        /// <summary>
        /// Once this many puffs are live, Emit drops new ones outright.
        /// </summary>
        private const int Max = 900;
        private static readonly List<Puff> Live = new List<Puff>();
        private static readonly Stack<Puff> Spare = new Stack<Puff>();
        private static Transform _root;
        private static Texture2D _soft, _flame;
        /// <summary>
        /// For each look, ten materials whose alpha runs from 0.1 to 1.0 in steps of 0.1.
        /// </summary>
        private static readonly Dictionary<Look, Material[]> Mats = new Dictionary<Look, Material[]>();
        private static readonly System.Random Rng = new System.Random();

        /// <summary>
        /// Uniform float between a and b from one shared System.Random; fire, throws and shots also
        /// draw their randomness from it.
        /// </summary>
        public static float R(float a, float b) { return a + (float)Rng.NextDouble() * (b - a); }

        public static int Count { get { return Live.Count; } }

        /// <summary>
        /// rise is an upward acceleration, drag a per-second damping rate, and delay moves Born
        /// into the future. A delayed puff is active but scaled to zero, so nothing shows until
        /// Update starts it.
        /// </summary>
        public static void Emit(Look kind, Vector3 at, Vector3 vel, float size0, float size1, float life,
                                float alpha, float rise = 0.06f, float drag = 1.4f, float delay = 0f)
        {
            if (Live.Count >= Max) return;
            // A spare whose quad was destroyed (with the root, or before Clear pooled it) is dropped.
            while (Spare.Count > 0 && Spare.Peek().Go == null) Spare.Pop();
            // Make returns null if creating the quad fails, and the puff is then dropped.
            Puff p = Spare.Count > 0 ? Spare.Pop() : Make();
            if (p == null) return;
            p.Kind = kind;
            p.Pos = at;
            p.Vel = vel;
            p.Born = Time.time + delay;
            p.Life = life;
            p.Size0 = size0;
            p.Size1 = size1;
            p.Alpha = alpha;
            p.Rise = rise;
            p.Drag = drag;
            bool bright = kind == Look.Flame || kind == Look.Ember;
            // Spin is in degrees a second: flames turn slowly, smoke up to 40 either way.
            p.Spin = bright ? R(-6f, 6f) : R(-40f, 40f);
            p.Stretch = kind == Look.Flame ? R(1.5f, 2.2f) : 1f;
            p.Go.transform.position = at;
            p.Go.transform.localScale = Vector3.zero;
            // Starts on the faintest material; Update moves it to the matching step.
            p.R.sharedMaterial = Mats[kind][0];
            p.Go.SetActive(true);
            Live.Add(p);
        }

        /// <summary>
        /// Creates an inactive quad under the root, with its collider removed and shadows off. A
        /// failing shadow setting is ignored; any other failure returns null.
        /// </summary>
        private static Puff Make()
        {
            try
            {
                Ensure();
                var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
                UnityEngine.Object.Destroy(go.GetComponent<Collider>());
                go.name = "TW_Puff";
                go.transform.SetParent(_root, false);
                var rend = go.GetComponent<Renderer>();
                try
                {
                    rend.shadowCastingMode = ShadowCastingMode.Off;
                    rend.receiveShadows = false;
                }
                catch { }
                go.SetActive(false);
                return new Puff { Go = go, R = rend };
            }
            catch { return null; }
        }

        /// <summary>
        /// Walks backwards so removals keep indices valid. A puff whose quad was destroyed is
        /// dropped from the list; a finished one is deactivated and pushed back on the spare stack.
        /// </summary>
        public static void Update()
        {
            if (Live.Count == 0) return;
            Transform cam = Hand.Cam();
            float now = Time.time, dt = Time.deltaTime;
            for (int i = Live.Count - 1; i >= 0; i--)
            {
                Puff x = Live[i];
                if (x.Go == null) { Live.RemoveAt(i); continue; }
                float age = now - x.Born;
                // Delayed puffs neither move nor change until their start time.
                if (age < 0f) continue;
                float t = age / x.Life;
                if (t >= 1f) { x.Go.SetActive(false); Live.RemoveAt(i); Spare.Push(x); continue; }

                // Damped drift plus a gentle rise.
                x.Vel *= Mathf.Max(0f, 1f - dt * x.Drag);
                // With drag 1.4 at 60 frames a second, the line above keeps about 97.7% of the
                // velocity each frame; rise then adds lift as an acceleration.
                x.Vel += Vector3.up * dt * x.Rise;
                x.Pos += x.Vel * dt;

                // Expansion eases OUT (fast at first, then lingers), fade tracks it.
                float size = Mathf.Lerp(x.Size0, x.Size1, 1f - (1f - t) * (1f - t));
                // Example for the size above: at t = 0.5 it is three quarters of the way from
                // Size0 to Size1. Flames and embers fade in within 0.08 s and out linearly. Smoke
                // fades in over 0.4 s and fades out by 1 - t², so it holds longer.
                bool bright = x.Kind == Look.Flame || x.Kind == Look.Ember;
                float alpha = bright ? x.Alpha * Mathf.Clamp01(age / 0.08f) * (1f - t)
                                     : x.Alpha * Mathf.Clamp01(age / 0.4f) * (1f - t * t);

                var tr = x.Go.transform;
                tr.position = x.Pos;
                tr.localScale = new Vector3(size, size * x.Stretch, size);
                if (cam != null)
                {
                    // Billboards along the line from the camera, keeping the camera's up, then
                    // rolls by Spin degrees a second.
                    tr.rotation = Quaternion.LookRotation(x.Pos - cam.position, cam.up)
                                  * Quaternion.Euler(0f, 0f, x.Spin * age);
                }
                // Snap alpha to the nearest of the ten material steps.
                int step = Mathf.Clamp(Mathf.RoundToInt(alpha * 10f) - 1, 0, 9);
                // Example for the step above: alpha 0.34 rounds to 3 and picks step 2, the 0.3
                // material. Anything under 0.15 stays on the 0.1 step, so a puff does not fully
                // vanish before its life ends.
                Material want = Mats[x.Kind][step];
                // Assigning only on change leaves the renderer alone on most frames.
                if (x.R.sharedMaterial != want) x.R.sharedMaterial = want;
            }
        }

        /// <summary>Takes a brightness (0..1); smoke dims with it.</summary>
        private static float _shade = -1f;
        /// <summary>
        /// Does nothing until the materials exist, or when k has moved less than 0.02 since the
        /// last applied value; _shade starting at -1 makes the first call apply. Light smoke scales
        /// fully with k, dark smoke only between 60% and 100%, and flame and ember are left alone.
        /// </summary>
        public static void Shade(float k)
        {
            if (Mats.Count == 0 || Mathf.Abs(k - _shade) < 0.02f) return;
            _shade = k;
            Tint(Look.Smoke, new Color(0.72f, 0.73f, 0.74f) * k);
            Tint(Look.DarkSmoke, new Color(0.12f, 0.11f, 0.1f) * Mathf.Lerp(0.6f, 1f, k));
        }
        /// <summary>
        /// Recolours all ten shared materials of a look in place, keeping each step's alpha, so
        /// live puffs change at once.
        /// </summary>
        private static void Tint(Look kind, Color c)
        {
            var arr = Mats[kind];
            for (int i = 0; i < arr.Length; i++)
            {
                var col = new Color(c.r, c.g, c.b, (i + 1) / 10f);
                arr[i].color = col;
                if (arr[i].HasProperty("_BaseColor")) arr[i].SetColor("_BaseColor", col);
            }
        }

        /// <summary>
        /// Deactivates every live puff and pools them all at once, without destroying any quad.
        /// </summary>
        public static void Clear()
        {
            foreach (var p in Live)
                if (p.Go != null) p.Go.SetActive(false);
            foreach (var p in Live) Spare.Push(p);
            Live.Clear();
        }

        // ----- the textures and materials: soft discs, ten opacity steps -----

        // Ten materials per look: transparent unlit materials fading over ten steps (0.1..1.0).
        // Smoke uses a soft lumpy disc; flame a tighter disc with fewer lumps, drawn additively.
        private static void Ensure()
        {
            // The root is kept across scene loads so pooled quads survive them, and it is
            // recreated if destroyed. Textures and materials are built only once.
            if (_root == null)
            {
                var f = new GameObject("TW_Fx");
                UnityEngine.Object.DontDestroyOnLoad(f);
                _root = f.transform;
            }
            if (Mats.Count > 0) return;
            _soft = Soft(64, 7, 0.42f, "TW_SoftTex");
            _flame = Soft(64, 4, 0.30f, "TW_FlameTex");
            Mats[Look.Smoke] = Set("Smoke", new Color(0.72f, 0.73f, 0.74f), _soft, false);
            Mats[Look.DarkSmoke] = Set("DarkSmoke", new Color(0.12f, 0.11f, 0.10f), _soft, false);
            Mats[Look.Flame] = Set("Flame", new Color(1.00f, 0.36f, 0.05f), _flame, true);
            Mats[Look.Ember] = Set("Ember", new Color(1.00f, 0.58f, 0.14f), _flame, true);
        }

        private static Material[] Set(string name, Color c, Texture2D tex, bool additive)
        {
            // Uses the URP unlit shader when present, otherwise the built-in transparent unlit
            // one.
            var sh = Shader.Find("Universal Render Pipeline/Unlit") ?? Shader.Find("Unlit/Transparent");
            var arr = new Material[10];
            for (int i = 0; i < 10; i++)
            {
                float a = (i + 1) / 10f;
                var col = new Color(c.r, c.g, c.b, a);
                // Flagged so unloading unused assets does not free materials the arrays still
                // hold.
                var m = new Material(sh) { name = "TW_" + name + "_" + i, hideFlags = HideFlags.DontUnloadUnusedAsset };
                m.color = col;
                // URP surface settings are applied where possible; if one throws, the material
                // keeps whatever was set before it.
                try
                {
                    if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", col);
                    m.mainTexture = tex;
                    if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                    m.SetFloat("_Surface", 1f); // transparent
                    // In URP, _Blend 2 selects additive and 0 alpha blending.
                    m.SetFloat("_Blend", additive ? 2f : 0f);
                    m.SetOverrideTag("RenderType", "Transparent");
                    m.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
                    m.SetInt("_DstBlend", additive ? (int)BlendMode.One : (int)BlendMode.OneMinusSrcAlpha);
                    m.SetInt("_ZWrite", 0);
                    m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                    if (additive) m.EnableKeyword("_BLENDMODE_ADD");
                    // Additive flame draws after the alpha-blended smoke in the transparent queue.
                    m.renderQueue = additive ? 3150 : 3100;
                }
                catch { }
                arr[i] = m;
            }
            return arr;
        }

        /// <summary>
        /// White disc texture: a soft core, `lumps` random blobs around it and a faded rim so the
        /// quad's edges never show.
        /// </summary>
        private static Texture2D Soft(int n, int lumps, float core, string name)
        {
            // Four bytes per pixel, matching RGBA32.
            byte[] px = new byte[n * n * 4];
            // Seeded from the name length and lump count, so each texture comes out the same on
            // every run.
            var rng = new System.Random(name.Length * 31 + lumps);
            var cx = new Vector3[lumps];
            // Each lump stores its centre, x and y within ±0.3 of the middle, and its radius, 0.16
            // to 0.30, in z.
            for (int i = 0; i < cx.Length; i++)
                cx[i] = new Vector3((float)rng.NextDouble() * 0.6f - 0.3f,
                                    (float)rng.NextDouble() * 0.6f - 0.3f,
                                    0.16f + (float)rng.NextDouble() * 0.14f);
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    // u and v run from -0.5 to 0.5 across the texture, so r is the distance from
                    // the centre in texture widths.
                    float u = (x + 0.5f) / n - 0.5f, v = (y + 0.5f) / n - 0.5f;
                    float r = Mathf.Sqrt(u * u + v * v);
                    // The core falls linearly from 1 at the centre to 0 at radius core; a lump can
                    // lift a pixel to at most 0.8.
                    float a = Mathf.Clamp01(1f - r / core);
                    foreach (var l in cx)
                    {
                        float du = u - l.x, dv = v - l.y;
                        a = Mathf.Max(a, 0.8f * Mathf.Clamp01(1f - Mathf.Sqrt(du * du + dv * dv) / l.z));
                    }
                    // Smoothstep, which softens both ends of the falloff.
                    a = a * a * (3f - 2f * a);
                    // Rim fade: at r = 0.49 alpha is halved, and from 0.5 outward, corners
                    // included, it is 0.
                    if (r > 0.48f) a *= Mathf.Clamp01((0.5f - r) / 0.02f);
                    int i = (y * n + x) * 4;
                    px[i] = px[i + 1] = px[i + 2] = 255; // white; the tint comes from the material
                    px[i + 3] = (byte)(a * 255);
                }
            }
            var tex = new Texture2D(n, n, TextureFormat.RGBA32, false) { name = name };
            tex.wrapMode = TextureWrapMode.Clamp;
            // LoadRawTextureData takes an Il2Cpp array, so the bytes are passed as one.
            tex.LoadRawTextureData(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<byte>(px));
            // Uploads without mipmaps and drops the CPU copy, so the pixels cannot be read back
            // afterwards.
            tex.Apply(false, true);
            tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return tex;
        }
    }

    /// <summary>
    /// Thrown projectiles: flight under gravity, bouncing, coming to rest and the fuses that set
    /// off smoke, flash or fire.
    /// </summary>
    internal static class Flight
    {
        /// <summary>
        /// One thrown item: its model, the position and velocity Update integrates, a random spin,
        /// and flags for coming to rest and for a fired smoke fuse.
        /// </summary>
        private sealed class Shot
        {
            public string Id;
            public GameObject Go;
            public Vector3 Pos, Vel, SpinAxis;
            public float Born, SpinRate;
            public bool Resting, Fired;
        }

        private static readonly List<Shot> All = new List<Shot>();
        private const float Gravity = 9.81f;

        /// <summary>
        /// Nothing is thrown if the model copy fails. Otherwise the shot tumbles about a mostly
        /// horizontal random axis at 400 to 720 degrees a second.
        /// </summary>
        public static void Launch(string id, Vector3 from, Vector3 vel)
        {
            var go = ThrowModels.Copy(id);
            if (go == null) return;
            go.transform.position = from;
            All.Add(new Shot
            {
                Id = id, Go = go, Pos = from, Vel = vel, Born = Time.time,
                SpinAxis = new Vector3(Puffs.R(-1f, 1f), Puffs.R(-0.3f, 0.3f), Puffs.R(-1f, 1f)).normalized,
                SpinRate = Puffs.R(400f, 720f),
            });
        }

        public static void Update()
        {
            float dt = Time.deltaTime, now = Time.time;
            // A zero or negative frame time, as while paused, leaves every shot untouched.
            if (dt <= 0f) return;
            for (int i = All.Count - 1; i >= 0; i--)
            {
                var s = All[i];
                if (s.Go == null) { All.RemoveAt(i); continue; }
                float age = now - s.Born;
                if (!s.Resting)
                {
                    // Gravity is added to the velocity before this frame's step is taken.
                    s.Vel += Vector3.down * Gravity * dt;
                    var step = s.Vel * dt;
                    RaycastHit hit;
                    if (Hit(s.Pos, step, out hit))
                    {
                        // A molotov bursts into fire where it lands; everything else bounces
                        // and comes to rest.
                        if (s.Id == ThrowCore.MolotovId)
                        {
                            Fire.Start(hit.point);
                            UnityEngine.Object.Destroy(s.Go);
                            All.RemoveAt(i);
                            continue;
                        }
                        // Pushed 5 cm off the surface so the next cast does not start inside it;
                        // the bounce keeps 35% of the reflected speed.
                        s.Pos = hit.point + hit.normal * 0.05f;
                        s.Vel = Vector3.Reflect(s.Vel, hit.normal) * 0.35f;
                        s.SpinRate *= 0.5f;
                        // Rests only on ground whose normal is within about 57 degrees of straight
                        // up, and only below 1.1 m/s. A floor hit at 10 m/s leaves 3.5 m/s, so it
                        // takes more bounces.
                        if (s.Vel.magnitude < 1.1f && hit.normal.y > 0.55f)
                        {
                            s.Resting = true; s.Vel = Vector3.zero;
                            s.Pos = hit.point + hit.normal * 0.03f;
                            Settle(s, hit.normal);
                        }
                    }
                    else s.Pos += step;
                    s.Go.transform.position = s.Pos;
                    if (!s.Resting) s.Go.transform.Rotate(s.SpinAxis, s.SpinRate * dt, Space.World);
                }
                // The smoke fuse runs from launch, whether or not the grenade has landed. The
                // model stays until Smoke.Hang has passed and Smoke no longer reports its transform
                // busy, since the cloud is tied to that transform.
                if (s.Id == ThrowCore.SmokeId)
                {
                    // The smoke fuse goes off 1.5 s after launch.
                    if (!s.Fired && age >= 1.5f)
                    {
                        s.Fired = true;
                        Smoke.Start(s.Go.transform, s.Pos);
                    }
                    if (s.Fired && !Smoke.Busy(s.Go.transform) && age > Smoke.Hang)
                    {
                        UnityEngine.Object.Destroy(s.Go);
                        All.RemoveAt(i);
                    }
                    // Smoke shots never reach the fuse handling below.
                    continue;
                }
                // Flash goes off 1.5 s after launch. A molotov that has hit nothing within 8 s
                // bursts where it is. Any other id has no fuse and is removed only by falling
                // below -200.
                bool fuse = s.Id == ThrowCore.FlashId ? age >= 1.5f
                                                      : (s.Id == ThrowCore.MolotovId && age > 8f);
                if (fuse)
                {
                    if (s.Id == ThrowCore.FlashId) Flash.Bang(s.Pos);
                    else if (s.Id == ThrowCore.MolotovId) Fire.Start(s.Pos);

                    UnityEngine.Object.Destroy(s.Go);
                    All.RemoveAt(i);
                }
                else if (s.Pos.y < -200f) { UnityEngine.Object.Destroy(s.Go); All.RemoveAt(i); }
            }
        }

        /// <summary>Lay the model flat against the ground it came to rest on, keeping its heading.</summary>
        private static void Settle(Shot s, Vector3 normal)
        {
            // The heading is the model's up axis laid onto the ground plane. If that axis is
            // nearly along the normal, world forward laid onto the plane is used instead.
            var fwd = Vector3.ProjectOnPlane(s.Go.transform.up, normal);
            if (fwd.sqrMagnitude < 1e-4f) fwd = Vector3.ProjectOnPlane(Vector3.forward, normal);
            // The rotation takes the ground normal as up before the 90-degree turn about local X,
            // and the model is set 3.2 cm off the surface.
            s.Go.transform.rotation = Quaternion.LookRotation(fwd.normalized, normal) * Quaternion.Euler(90f, 0f, 0f);
            s.Go.transform.position = s.Pos + normal * 0.032f;
        }

        /// <summary>
        /// Finds the nearest hit along this frame's step with a 3.5 cm sphere cast. The cast's
        /// results come unsorted, so the closest is chosen by distance, and a cast that throws
        /// counts as no hit.
        /// </summary>
        private static bool Hit(Vector3 from, Vector3 step, out RaycastHit best)
        {
            best = default(RaycastHit);
            float dist = step.magnitude;
            // A step this short casts nothing.
            if (dist < 1e-5f) return false;
            bool found = false;
            try
            {
                // A small sphere, not a ray; players are skipped.
                var all = Physics.SphereCastAll(from, 0.035f, step / dist, dist, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
                float bestD = float.MaxValue;
                foreach (var h in all)
                {
                    if (h.collider == null) continue;
                    if (h.collider.GetComponentInParent<Il2CppScheduleOne.PlayerScripts.Player>() != null) continue;
                    if (h.distance <= 0f && h.point == Vector3.zero) continue; // overlap at launch
                    if (h.distance < bestD) { bestD = h.distance; best = h; found = true; }
                }
            }
            catch { }
            return found;
        }

        /// <summary>
        /// Destroys every shot's model and forgets the shots, so no pending fuse goes off
        /// afterwards.
        /// </summary>
        public static void Reset()
        {
            foreach (var s in All) if (s.Go != null) UnityEngine.Object.Destroy(s.Go);
            All.Clear();
        }
    }
}
