// Stand-in for the world that the game loads: flat ground, the player with camera, inventory and
// movement, Stan the arms dealer behind his table, other people and solid boxes; and leaving it
// for the menu, which destroys every object not kept with DontDestroyOnLoad.
using System.Linq;
using Il2CppScheduleOne.Dialogue;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Vision;
using UnityEngine;

namespace Il2CppScheduleOne
{
    public static class World
    {
        public static readonly Vector3 PlayerStart = new(0f, 0f, 6f);

        /// <summary>Stan stands at the origin facing +z, his table just in front of him.</summary>
        public static void Load()
        {
            if (Player.Local != null) return;
            Box(new Vector3(0f, -0.5f, 0f), new Vector3(400f, 1f, 400f)).name = "Ground";
            Box(new Vector3(0f, 0.45f, 0.9f), new Vector3(1.8f, 0.9f, 0.7f)).name = "Table";
            var stan = Npc("Stan", 0f, 0f);
            var dialogue = new GameObject("Dialogue");
            dialogue.transform.SetParent(stan.transform, false);
            dialogue.AddComponent<DialogueController_ArmsDealer>();

            var go = new GameObject("Player");
            var player = go.AddComponent<Player>();
            player.Health = go.AddComponent<PlayerHealth>();
            go.AddComponent<CharacterController>();
            go.AddComponent<PlayerMovement>();
            go.AddComponent<PlayerInventory>();
            var eye = new GameObject("Camera");
            eye.transform.SetParent(go.transform, false);
            eye.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            eye.AddComponent<PlayerCamera>().Camera = eye.AddComponent<Camera>();
            go.transform.SetPositionAndRotation(PlayerStart, Quaternion.Euler(0f, 180f, 0f));
            Player.Local = player;
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        public static void Unload()
        {
            foreach (var go in GameObject.Live.Where(g => g.transform.parent == null && !g.Kept).ToList())
                Object.Destroy(go);
            Player.Local = null;
        }

        /// <summary>A person standing at (x, 0, z): a solid body, eyes 1.6 m up that see at full range.</summary>
        public static NPC Npc(string name, float x, float z)
        {
            var go = new GameObject(name);
            go.transform.position = new Vector3(x, 0f, z);
            var body = go.AddComponent<BoxCollider>();
            body.center = new Vector3(0f, 0.9f, 0f);
            body.size = new Vector3(0.5f, 1.8f, 0.4f);
            var npc = go.AddComponent<NPC>();
            npc.Health = go.AddComponent<NPCHealth>();
            npc.Movement = go.AddComponent<NPCMovement>();
            npc.Awareness = go.AddComponent<NPCAwareness>();
            var eyes = new GameObject("Vision");
            eyes.transform.SetParent(go.transform, false);
            eyes.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            var cone = eyes.AddComponent<VisionCone>();
            cone.VisionOrigin = eyes.transform;
            npc.Awareness.VisionCone = cone;
            return npc;
        }

        /// <summary>A solid box by its centre and size.</summary>
        public static GameObject Box(Vector3 centre, Vector3 size)
        {
            var go = new GameObject("Box");
            go.transform.position = centre;
            go.AddComponent<BoxCollider>().size = size;
            return go;
        }

        public static void At(float x, float z) =>
            Player.Local.transform.position = new Vector3(x, Player.Local.transform.position.y, z);

        /// <summary>Turns the player's camera to look at a point.</summary>
        public static void Look(Vector3 point)
        {
            var cam = PlayerCamera.Instance.Camera.transform;
            cam.rotation = Quaternion.LookRotation(point - cam.position);
        }

        public static void Give(string id, int quantity)
        {
            var def = Registry.GetItem<ItemDefinition>(id);
            if (def != null) PlayerInventory.Instance.AddItemToInventory(def.GetDefaultInstance(quantity));
        }

        /// <summary>Equips the first hotbar slot holding the item; false when there is none.</summary>
        public static bool Equip(string id)
        {
            var inv = PlayerInventory.Instance;
            inv.equippedSlot = inv.hotbarSlots.FirstOrDefault(s => s.ItemInstance?.ID == id);
            return inv.equippedSlot != null;
        }
    }
}
