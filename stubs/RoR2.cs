// Stand-in for Risk of Rain 2: catalogs, inventories, masters and bodies with timed buffs and item displays, no network or world.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex
    {
        None = -1
    }

    public enum BuffIndex
    {
        None = -1
    }

    public enum BodyIndex
    {
        None = -1
    }

    public enum ItemTier
    {
        Tier1,
        Tier2,
        Tier3,
        Lunar,
        Boss
    }

    public enum ItemTag
    {
        OnKillEffect,
        HoldoutZoneRelated,
        WorldUnique,
        LowHealth
    }

    public enum ItemDisplayRuleType
    {
        ParentedPrefab
    }

    public struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public string childName;
        public Vector3 localPos;
        public Vector3 localAngles;
        public Vector3 localScale;
    }

    public struct PickupIndex
    {
        public readonly ItemIndex itemIndex;

        public PickupIndex(ItemIndex itemIndex)
        {
            this.itemIndex = itemIndex;
        }
    }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public string nameToken;
        public string pickupToken;
        public string descriptionToken;
        public string loreToken;
        public ItemTier tier;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public bool canRemove;
        public bool hidden;
        public ItemTag[] tags;
    }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Color buffColor;
        public bool canStack;
        public bool isDebuff;
        public Sprite iconSprite;
    }

    public class SkinDef : ScriptableObject
    {
    }

    public static class ItemCatalog
    {
        internal static readonly List<ItemDef> itemDefs = new List<ItemDef>();
        private static readonly List<R2API.ItemDisplayRuleDict> displayRules = new List<R2API.ItemDisplayRuleDict>();

        public static int itemCount
        {
            get { return itemDefs.Count; }
        }

        public static ItemIndex FindItemIndex(string name)
        {
            return (ItemIndex)itemDefs.FindIndex(itemDef => itemDef.name == name);
        }

        public static ItemDef GetItemDef(ItemIndex itemIndex)
        {
            return itemIndex == ItemIndex.None ? null : itemDefs[(int)itemIndex];
        }

        internal static void Register(ItemDef itemDef, R2API.ItemDisplayRuleDict rules)
        {
            itemDef.itemIndex = (ItemIndex)itemDefs.Count;
            itemDefs.Add(itemDef);
            displayRules.Add(rules);
        }

        internal static ItemDisplayRule[] GetDisplayRules(ItemIndex itemIndex, string modelName)
        {
            return displayRules[(int)itemIndex]?[modelName] ?? new ItemDisplayRule[0];
        }
    }

    public static class BuffCatalog
    {
        private static readonly List<BuffDef> buffDefs = new List<BuffDef>();

        public static BuffIndex FindBuffIndex(string name)
        {
            return (BuffIndex)buffDefs.FindIndex(buffDef => buffDef.name == name);
        }

        public static BuffDef GetBuffDef(BuffIndex buffIndex)
        {
            return buffDefs[(int)buffIndex];
        }

        internal static void Register(BuffDef buffDef)
        {
            buffDef.buffIndex = (BuffIndex)buffDefs.Count;
            buffDefs.Add(buffDef);
        }
    }

    public static class PickupCatalog
    {
        public static PickupIndex FindPickupIndex(ItemIndex itemIndex)
        {
            return new PickupIndex(itemIndex);
        }
    }

    public static class BodyCatalog
    {
        private static readonly List<string> bodyNames = new List<string>();

        public static string GetBodyName(BodyIndex bodyIndex)
        {
            return bodyIndex == BodyIndex.None ? null : bodyNames[(int)bodyIndex];
        }

        internal static BodyIndex FindOrAddBodyIndex(string bodyName)
        {
            if (!bodyNames.Contains(bodyName))
            {
                bodyNames.Add(bodyName);
            }
            return (BodyIndex)bodyNames.IndexOf(bodyName);
        }
    }

    public static class SkinCatalog
    {
        private static readonly string[] skinNames = { "Default", "Alt" };

        public static SkinDef GetBodySkinDef(BodyIndex bodyIndex, int skinIndex)
        {
            if (skinIndex < 0 || skinIndex >= skinNames.Length)
            {
                return null;
            }
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = "skin" + BodyCatalog.GetBodyName(bodyIndex).Replace("Body", "") + skinNames[skinIndex];
            return skinDef;
        }
    }

    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string GetString(string token)
        {
            return strings.TryGetValue(token, out string text) ? text : token;
        }
    }

    public static class Util
    {
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster)
        {
            // The master argument is ignored here, so luck never rerolls the chance; the game
            // rerolls by the master's luck.
            return percentChance > 0f && UnityEngine.Random.Range(0f, 100f) < percentChance;
        }
    }

    public static class PickupDropletController
    {
        // The droplets dropped so far: the pickups appearing in the world.
        public static readonly List<PickupIndex> droplets = new List<PickupIndex>();

        public static void CreatePickupDroplet(PickupIndex pickupIndex, Vector3 position, Vector3 velocity)
        {
            droplets.Add(pickupIndex);
            Debug.Log("Pickup dropped: " + Language.GetString(ItemCatalog.GetItemDef(pickupIndex.itemIndex).nameToken) + " at " + position);
        }
    }

    public class Inventory : MonoBehaviour
    {
        private readonly Dictionary<ItemIndex, int> itemStacks = new Dictionary<ItemIndex, int>();

        internal event Action onInventoryChanged;

        public int GetItemCount(ItemIndex itemIndex)
        {
            itemStacks.TryGetValue(itemIndex, out int count);
            return count;
        }

        public int GetItemCount(ItemDef itemDef)
        {
            return GetItemCount(itemDef.itemIndex);
        }

        public void GiveItem(ItemIndex itemIndex, int count = 1)
        {
            itemStacks[itemIndex] = GetItemCount(itemIndex) + count;
            onInventoryChanged?.Invoke();
        }

        public void RemoveItem(ItemIndex itemIndex, int count = 1)
        {
            itemStacks[itemIndex] = Math.Max(0, GetItemCount(itemIndex) - count);
            onInventoryChanged?.Invoke();
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class CharacterMaster : MonoBehaviour
    {
        public string bodyName = "CommandoBody";
        public Inventory inventory;
        private CharacterBody body;

        private void Awake()
        {
            inventory = gameObject.AddComponent<Inventory>();
        }

        public CharacterBody GetBody()
        {
            return body;
        }

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            body = new GameObject(bodyName).AddComponent<CharacterBody>();
            body.master = this;
            body.inventory = inventory;
            body.bodyIndex = BodyCatalog.FindOrAddBodyIndex(bodyName);
            body.coreTransform = body.transform;
            body.coreTransform.position = position;
            body.modelLocator = body.gameObject.AddComponent<ModelLocator>();
            body.modelLocator.modelTransform = new GameObject("mdl" + bodyName.Replace("Body", "")).transform;
            body.modelLocator.modelTransform.SetParent(body.transform);
            inventory.onInventoryChanged += body.OnInventoryChanged;
            body.RecalculateStats();
            return body;
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        private class TimedBuff
        {
            public BuffIndex buffIndex;
            public double timer;
        }

        public static event Action<CharacterBody> onBodyInventoryChangedGlobal;

        public Inventory inventory;
        public CharacterMaster master;
        public ModelLocator modelLocator;
        public Transform coreTransform;
        public BodyIndex bodyIndex = BodyIndex.None;
        public uint skinIndex;
        public float baseMoveSpeed = 7f;
        public float moveSpeed;

        private readonly Dictionary<BuffIndex, int> buffCounts = new Dictionary<BuffIndex, int>();
        private readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();
        private readonly HashSet<ItemIndex> displayedItems = new HashSet<ItemIndex>();

        public bool HasBuff(BuffIndex buffType)
        {
            return GetBuffCount(buffType) > 0;
        }

        public int GetBuffCount(BuffIndex buffType)
        {
            buffCounts.TryGetValue(buffType, out int count);
            return count;
        }

        public void AddTimedBuff(BuffIndex buffType, float duration)
        {
            // Each call here adds one stack with its own timer, whatever canStack says; the game
            // instead refreshes the timer of a buff that cannot stack.
            timedBuffs.Add(new TimedBuff { buffIndex = buffType, timer = duration });
            SetBuffCount(buffType, GetBuffCount(buffType) + 1);
        }

        public void RecalculateStats()
        {
            // Only moveSpeed is reset here, to baseMoveSpeed, before hooks run; the game
            // recomputes all of a body's stats.
            On.RoR2.CharacterBody.CallRecalculateStats(self => self.moveSpeed = self.baseMoveSpeed, this);
        }

        public void FixedUpdate()
        {
            On.RoR2.CharacterBody.CallFixedUpdate(self => self.CountDownTimedBuffs(), this);
        }

        private void CountDownTimedBuffs()
        {
            foreach (TimedBuff timedBuff in timedBuffs.ToArray())
            {
                timedBuff.timer -= Time.fixedDeltaTime;
                if (timedBuff.timer <= 0)
                {
                    timedBuffs.Remove(timedBuff);
                    SetBuffCount(timedBuff.buffIndex, GetBuffCount(timedBuff.buffIndex) - 1);
                }
            }
        }

        private void SetBuffCount(BuffIndex buffType, int count)
        {
            buffCounts[buffType] = count;
            if (count == 0)
            {
                On.RoR2.CharacterBody.CallOnBuffFinalStackLost((self, buffDef) => { }, this, BuffCatalog.GetBuffDef(buffType));
            }
            On.RoR2.CharacterBody.CallOnClientBuffsChanged(self => { }, this);
        }

        // The character model: an item coming into the inventory shows its display rules for the model.
        internal void OnInventoryChanged()
        {
            Transform modelTransform = modelLocator ? modelLocator.modelTransform : null;
            foreach (ItemDef itemDef in ItemCatalog.itemDefs)
            {
                if (inventory.GetItemCount(itemDef) > 0 && modelTransform && displayedItems.Add(itemDef.itemIndex))
                {
                    foreach (ItemDisplayRule rule in ItemCatalog.GetDisplayRules(itemDef.itemIndex, modelTransform.name))
                    {
                        if (rule.followerPrefab)
                        {
                            // Only localScale is applied here, and the copy hangs straight off the
                            // model, so childName, localPos and localAngles go unused. A display
                            // also stays after its item runs out. The game places it on the named
                            // child with the given offset and angles, and removes it when the
                            // count drops to zero.
                            UnityEngine.Object.Instantiate(rule.followerPrefab, modelTransform).transform.localScale = rule.localScale;
                        }
                    }
                }
            }
            onBodyInventoryChangedGlobal?.Invoke(this);
        }
    }
}
