// Stand-in for the game's own classes (Il2CppScheduleOne...): only the members the mod calls,
// behaving as its callers expect. The world they live in is built by World.cs beside this file.
using System.Collections.Generic;
using System.Linq;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace Il2CppScheduleOne
{
    public static class GameInput
    {
        /// <summary>While set, the game reads no keys.</summary>
        public static bool IsTyping { get; set; }
    }

    /// <summary>The game's item registry; it outlives every scene.</summary>
    public class Registry
    {
        private readonly Dictionary<string, ItemDefinition> _items = new();
        public static Registry Instance { get; } = new();

        public static T GetItem<T>(string id) where T : ItemDefinition =>
            id != null && Instance._items.TryGetValue(id, out var d) ? d as T : null;

        public void AddToRegistry(ItemDefinition item) => _items[item.ID] = item;
    }
}

namespace Il2CppScheduleOne.DevUtilities
{
    /// <summary>A component of the player's of which there is one; the newest is the Instance.</summary>
    public abstract class PlayerSingleton<T> : MonoBehaviour where T : PlayerSingleton<T>
    {
        public static T Instance { get; private set; }
        protected PlayerSingleton() { Instance = (T)this; }
    }
}

namespace Il2CppScheduleOne.ItemFramework
{
    public class ItemDefinition : ScriptableObject
    {
        public string ID;
        public string Name;
        public string Description;
        public int StackLimit = 10;
        public Sprite Icon;
        public ItemInstance GetDefaultInstance(int quantity = 1) => new(this, quantity);
    }

    public class StorableItemDefinition : ItemDefinition
    {
        public float BasePurchasePrice;
    }

    public class ItemInstance
    {
        public ItemInstance(ItemDefinition definition, int quantity) { Definition = definition; Quantity = quantity; }
        public ItemDefinition Definition { get; }
        public string ID => Definition.ID;
        public int StackLimit => Definition.StackLimit;
        public int Quantity { get; set; }
    }

    public class ItemSlot
    {
        public ItemInstance ItemInstance { get; set; }
        public int Quantity => ItemInstance?.Quantity ?? 0;

        /// <summary>Adds change to the stack; a stack brought to nothing leaves the slot empty.</summary>
        public void ChangeQuantity(int change, bool force = false)
        {
            if (ItemInstance == null) return;
            ItemInstance.Quantity += change;
            if (ItemInstance.Quantity <= 0) ItemInstance = null;
        }
    }

    public class HotbarSlot : ItemSlot { }
}

namespace Il2CppScheduleOne.PlayerScripts
{
    public class Player : MonoBehaviour
    {
        /// <summary>The local player while a game is loaded, else null.</summary>
        public static Player Local { get; set; }
        public PlayerHealth Health { get; set; }
    }

    public class PlayerHealth : MonoBehaviour
    {
        public float CurrentHealth { get; private set; } = 100f;
        public void TakeDamage(float damage, bool flinch = true, bool playBloodMist = true) =>
            CurrentHealth = Mathf.Max(0f, CurrentHealth - damage);
    }

    public class PlayerCamera : DevUtilities.PlayerSingleton<PlayerCamera>
    {
        private readonly List<string> _activeUI = new();
        public Camera Camera { get; set; }
        public int ActiveUIElementCount => _activeUI.Count;
        public void AddActiveUIElement(string name) { if (!_activeUI.Contains(name)) _activeUI.Add(name); }
        public void RemoveActiveUIElement(string name) => _activeUI.Remove(name);
    }

    public class PlayerMovement : DevUtilities.PlayerSingleton<PlayerMovement>
    {
        public void Teleport(Vector3 position, Quaternion rotation, bool resetVelocity)
        {
            transform.SetPositionAndRotation(position, rotation);
            var cc = GetComponent<CharacterController>();
            if (resetVelocity && cc != null) cc.velocity = Vector3.zero;
        }
    }

    public class PlayerInventory : DevUtilities.PlayerSingleton<PlayerInventory>
    {
        public List<HotbarSlot> hotbarSlots = Enumerable.Range(0, 8).Select(_ => new HotbarSlot()).ToList();
        public HotbarSlot equippedSlot;

        private int Room(ItemInstance item) => hotbarSlots.Sum(s =>
            s.ItemInstance == null ? item.StackLimit : s.ItemInstance.ID == item.ID ? item.StackLimit - s.Quantity : 0);

        public bool CanItemFitInInventory(ItemInstance item, int quantity = 1) => item != null && Room(item) >= quantity;

        /// <summary>Tops up stacks of the same item first, then fills empty slots; what finds no room is lost.</summary>
        public void AddItemToInventory(ItemInstance item)
        {
            var left = item.Quantity;
            foreach (var s in hotbarSlots.Where(s => s.ItemInstance?.ID == item.ID).Concat(hotbarSlots.Where(s => s.ItemInstance == null)))
            {
                if (left <= 0) break;
                s.ItemInstance ??= new ItemInstance(item.Definition, 0);
                var n = System.Math.Min(left, item.StackLimit - s.Quantity);
                s.ItemInstance.Quantity += n;
                left -= n;
            }
        }
    }
}

namespace Il2CppScheduleOne.NPCs
{
    public class NPC : MonoBehaviour
    {
        public NPCHealth Health { get; set; }
        public NPCMovement Movement { get; set; }
        public NPCAwareness Awareness { get; set; }
    }

    public class NPCHealth : MonoBehaviour
    {
        public float Health { get; private set; } = 100f;
        public bool IsDead { get; private set; }
        public bool IsKnockedOut { get; private set; }
        /// <summary>Who last attacked, once told.</summary>
        public Player AttackedBy { get; private set; }

        public void TakeDamage(float damage, bool isLethal = true)
        {
            if (IsDead) return;
            Health = Mathf.Max(0f, Health - damage);
            if (Health > 0f) return;
            if (isLethal) IsDead = true;
            else IsKnockedOut = true;
        }

        public void NotifyAttackedByPlayer(Player player) => AttackedBy = player;
    }

    public class NPCMovement : MonoBehaviour
    {
        public int Stumbles { get; private set; }
        public void Stumble() => Stumbles++;
    }

    public class NPCAwareness : MonoBehaviour
    {
        public Vision.VisionCone VisionCone { get; set; }
    }
}

namespace Il2CppScheduleOne.Vision
{
    public class VisionCone : MonoBehaviour
    {
        public float RangeMultiplier { get; set; } = 1f;
        public Transform VisionOrigin { get; set; }
    }
}

namespace Il2CppScheduleOne.Dialogue
{
    public class DialogueController_ArmsDealer : MonoBehaviour { }
}

namespace Il2CppScheduleOne.Map
{
    public class FoliageRustleSound : MonoBehaviour { }
}

namespace Il2CppScheduleOne.Instancing
{
    public class InstanceObjectData
    {
        public string Id;
        public Texture2D PositionData;
        public int InstanceCount;
    }

    public class InstancingManager : MonoBehaviour
    {
        public List<InstanceObjectData> BackedInstanceObjects = new();
    }
}
