// Small working replacement for R2API: registers items with their display rules, language strings and buffs into the stand-in game's catalogs.
using System;
using System.Collections.Generic;
using RoR2;

namespace R2API
{
    public class ItemDisplayRuleDict
    {
        private readonly ItemDisplayRule[] defaultRules;
        private readonly Dictionary<string, ItemDisplayRule[]> modelRules = new Dictionary<string, ItemDisplayRule[]>();

        public ItemDisplayRuleDict(params ItemDisplayRule[] defaultRules)
        {
            this.defaultRules = defaultRules;
        }

        public void Add(string modelName, ItemDisplayRule[] rules)
        {
            modelRules.Add(modelName, rules);
        }

        // The rules for a model: its own, else the defaults.
        public ItemDisplayRule[] this[string modelName]
        {
            get
            {
                return modelRules.TryGetValue(modelName, out ItemDisplayRule[] rules) ? rules : defaultRules;
            }
        }
    }

    public class CustomItem
    {
        public ItemDef ItemDef;
        public ItemDisplayRuleDict ItemDisplayRules;

        public CustomItem(ItemDef itemDef, ItemDisplayRuleDict itemDisplayRules)
        {
            ItemDef = itemDef;
            ItemDisplayRules = itemDisplayRules;
        }
    }

    public static class ItemAPI
    {
        public static bool Add(CustomItem item)
        {
            if (item.ItemDef == null || ItemCatalog.FindItemIndex(item.ItemDef.name) != ItemIndex.None)
            {
                return false;
            }
            // Registers straight into the catalog at once, whereas R2API queues the item and adds
            // it when the game builds its catalogs.
            ItemCatalog.Register(item.ItemDef, item.ItemDisplayRules);
            return true;
        }
    }

    public static class LanguageAPI
    {
        public static void Add(string token, string text)
        {
            Language.strings[token] = text;
        }
    }

    public static class ContentAddition
    {
        public static bool AddBuffDef(BuffDef buffDef)
        {
            if (buffDef == null || BuffCatalog.FindBuffIndex(buffDef.name) != BuffIndex.None)
            {
                return false;
            }
            BuffCatalog.Register(buffDef);
            return true;
        }
    }

    /// <summary>
    /// Empty here, while R2API's PrefabAPI provides methods such as InstantiateClone.
    /// </summary>
    public static class PrefabAPI
    {
    }
}

namespace R2API.Utils
{
    [AttributeUsage(AttributeTargets.Class)]
    public class R2APISubmoduleDependency : Attribute
    {
        public string[] SubmoduleNames;

        public R2APISubmoduleDependency(params string[] submoduleNames)
        {
            SubmoduleNames = submoduleNames;
        }
    }
}
