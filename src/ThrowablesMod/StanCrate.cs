using System;
using ElleFen;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Dialogue;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using WoodKit;
using ZenroLix;

namespace ThrowablesMod;

// A crate of throwables beside Stan, the arms dealer, on a spot of empty ground near his table.
// Looking at it and pressing the use key opens the shop.
internal static class StanCrate
{
    private static GameObject _crate;
    private static float _nextTry;
    private static int _tries;
    public static string Hint;

    public static bool Here => _crate != null;
    public static Vector3 Spot => _crate != null ? _crate.transform.position : Vector3.zero;
    // The direction the crate's front faces.
    public static Vector3 Front => _crate != null ? -_crate.transform.forward : Vector3.forward;

    public static void Reset()
    {
        if (_crate != null) UnityEngine.Object.Destroy(_crate);
        _crate = null;
        _tries = 0;
        _nextTry = 0f;
        _stanSeenAt = -1f;
        Hint = null;
    }

    public static void Update()
    {
        // Cleared every frame, so the hint shows only on frames where the crate is actually being
        // looked at.
        Hint = null;
        if (_crate == null)
        {
            // Retries every 3 s, at most 61 times. An exception sets _tries past the limit, which
            // stops all further attempts.
            if (Time.unscaledTime < _nextTry || _tries > 60 || !Registration.Registered) return;
            _nextTry = Time.unscaledTime + 3f;
            _tries++;
            try { Build(); } catch (Exception e) { Kit.Log?.Warning("Throwables: the crate at Stan's (" + e.Message + ")."); _tries = 99; }
            return;
        }
        if (Shop.Open) return;
        try
        {
            var cam = PlayerSingleton<PlayerCamera>.Instance?.Camera;
            if (cam == null || PlayerSingleton<PlayerCamera>.Instance.ActiveUIElementCount > 0) return;
            // A cheap 7 m distance check, done before the raycast.
            if ((cam.transform.position - _crate.transform.position).sqrMagnitude > 7f * 7f) return;
            if (!Physics.Raycast(cam.transform.position, cam.transform.forward, out var hit, 4f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)) return;
            // IsChildOf also accepts the crate itself, so colliders on the root count.
            if (hit.collider == null || !hit.collider.transform.IsChildOf(_crate.transform)) return;
            Hint = $"[{ElleFen.FortifyApi.UseKey}] Buy throwables from Stan (cash only)";
            if (ElleFen.FortifyApi.KeyDown(ElleFen.FortifyApi.UseKey)) Shop.Show();
        }
        catch { }
    }

    private static float _stanSeenAt = -1f;
    private static int _arsenal = -1;

    // Whether the Arsenal mod is loaded; it puts its own crate at Stan's.
    private static bool ArsenalInstalled()
    {
        // -1 means not checked yet, 0 means absent and 1 means loaded. The assembly scan runs only
        // once.
        if (_arsenal < 0)
        {
            _arsenal = 0;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                try { if (a.GetName().Name == "EldeLio.Arsenal") { _arsenal = 1; break; } } catch { }
        }
        return _arsenal == 1;
    }

    private static void Build()
    {
        var stan = UnityEngine.Object.FindObjectsOfType<DialogueController_ArmsDealer>();
        if (stan == null || stan.Length == 0) return;
        // Marks when Stan was first found. Reset clears it, so the 12 s wait restarts.
        if (_stanSeenAt < 0) _stanSeenAt = Time.unscaledTime;
        // Give Arsenal a few seconds to put up its own crate first.
        if (GameObject.Find("ar_StansArsenal") == null && Time.unscaledTime - _stanSeenAt < 12f && ArsenalInstalled()) return;

        var dealer = stan[0];
        Transform npcRoot = null;
        try { npcRoot = dealer.GetComponentInParent<NPC>()?.transform; } catch { }
        if (npcRoot == null) npcRoot = dealer.transform;
        var stand = npcRoot.position;
        var fwd = npcRoot.forward;
        fwd.y = 0f;
        fwd.Normalize();
        // A forward pointing almost straight up or down flattens to nearly zero, so it falls back
        // to world forward.
        if (fwd.sqrMagnitude < 0.5f) fwd = Vector3.forward;
        // Up crossed with forward gives the horizontal right-hand direction.
        var right = Vector3.Cross(Vector3.up, fwd);

        // Look for a spot of empty ground beside his table, at his floor level, with room for the
        // crate and a clear line to it from the front of the table.
        var target = stand + fwd * 3.2f + Vector3.up * 1.6f;
        Vector3 where = default;
        Quaternion rot = default;
        var placed = false;
        // Nearer, more likely spots are tried first: 5 distances by 10 side offsets, 50 candidates
        // in all.
        foreach (var ahead in new[] { 2.2f, 1.6f, 2.8f, 1f, 3.4f })
        {
            foreach (var side in new[] { -1.8f, 1.8f, -2.6f, 2.6f, -3.4f, 3.4f, -1.2f, 1.2f, -4.2f, 4.2f })
            {
                // The ray starts 1.5 m up and reaches 3.5 m, so it finds ground from 1.5 m above
                // to 2 m below the probe point.
                if (!Physics.Raycast(stand + right * side + fwd * ahead + Vector3.up * 1.5f,
                        Vector3.down, out var ground, 3.5f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                    continue;
                if (Mathf.Abs(ground.point.y - stand.y) > 0.4f) continue;   // a table, a counter, a shelf is never ground-level

                var face = target - ground.point;
                face.y = 0f;
                // Closer than about 0.55 m to the target horizontally, the facing direction is
                // unreliable.
                if (face.sqrMagnitude < 0.3f) continue;
                // The crate's back points at the target, so its front (-forward, as Front reads
                // it) faces Stan's side.
                var r = Quaternion.LookRotation(-face.normalized, Vector3.up);
                var at = ground.point + Vector3.up * 0.55f;
                // The box spans 1.1 x 1.0 x 0.9 m and sits 0.05 m above the ground point, so the
                // floor itself does not count as a hit.
                if (Physics.CheckBox(at, new Vector3(0.55f, 0.5f, 0.45f), r, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                    continue;
                var step = at - target;   // and the way from Stan to it, so nothing is in the road
                // The ray stops 0.5 m short of the crate centre. A hit on an NPC such as Stan does
                // not block.
                if (Physics.Raycast(target, step.normalized, out var blocked, step.magnitude - 0.5f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)
                    && (blocked.collider == null
                        || blocked.collider.GetComponentInParent<NPC>() == null))
                    continue;

                where = ground.point;
                rot = r;
                placed = true;
                break;
            }
            if (placed) break;
        }
        if (!placed)
        {
            // In front of his table and off to one side.
            where = stand + fwd * 2.2f - right * 1.8f;
            rot = Quaternion.LookRotation(-fwd, Vector3.up);
            Kit.Log?.Msg("Throwables: no clear spot by Stan, so the crate goes in front of his table.");
        }

        _crate = ThrowModels.Crate();
        _crate.name = "tw_StansCrate";
        _crate.transform.SetPositionAndRotation(where, rot);
        // Colliders for the box and the small part on top, so looking at the crate can be detected.
        var box = _crate.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0.35f, 0f);
        box.size = new Vector3(0.95f, 0.7f, 0.6f);
        var tag = _crate.AddComponent<BoxCollider>();
        tag.center = new Vector3(0.37f, 1f, 0.2f);
        tag.size = new Vector3(0.45f, 0.3f, 0.06f);
        Kit.Log?.Msg($"Throwables: the crate is at Stan's ({where.x:0.0},{where.y:0.0},{where.z:0.0}).");
    }
}
