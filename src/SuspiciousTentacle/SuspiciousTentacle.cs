/*
 * Adds a lunar item, the Suspicious Tentacle, to Risk of Rain 2, along with five tiers of egg
 * items that it periodically produces. At startup, Start loads the embedded asset bundle, binds
 * the config, defines and registers the items, language tokens and a stacking debuff, and then
 * subscribes to game hooks. While a body carries a tentacle, GrowEgg keeps the debuff's stacks
 * running as a countdown timer, and AddGrowthDebuff slows movement more as the countdown advances.
 * When the last stack expires, SpawnEgg rolls egg tiers into a per-body queue, and GrowEgg drops
 * those eggs one at a time, spaced by a configured pause. BellyBehavior instances on the item
 * display are then linked back to this plugin so the belly can react to growth.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using R2API;
using R2API.Utils;
using UnityEngine;
using RoR2;
using UnityEngine.Networking;

namespace SuspiciousTentacle
{
    /// <summary>
    /// The plugin cannot load without R2API, and the ItemAPI, LanguageAPI and PrefabAPI submodules
    /// are requested because items, tokens and prefabs are registered through them.
    /// </summary>
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]

    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(LanguageAPI), nameof(PrefabAPI))]
    public class SuspiciousTentacle : BaseUnityPlugin
    {
        public const string PluginGUID = "com.SyraRio.SuspiciousTentacle";
        public const string PluginName = "SuspiciousTentacle";
        public const string PluginVersion = "1.0.4";

        /// <summary>
        /// Stat hook helper. Start initialises it and then subscribes AddGrowthDebuff to its
        /// GetStatCoefficients event, which is how the movement slow reaches the stat calculation.
        /// </summary>
        private Aetherium.CoreModules.StatHooks hooks = new Aetherium.CoreModules.StatHooks();

        /// <summary>
        /// Shared description text used for all five egg description tokens in AddTokens.
        /// </summary>
        string EggDesc = "Can be used as an item for cauldrons and printers";

        /// <summary>
        /// Per-body countdown in seconds until the next queued egg drops. SpawnEgg resets it to 0
        /// and GrowEgg decrements and rewinds it.
        /// </summary>
        private Dictionary<CharacterBody, float> EggSpawnTimers = new Dictionary<CharacterBody, float>();
        /// <summary>
        /// Per-body FIFO of egg item definitions waiting to be dropped. SpawnEgg fills it, GrowEgg
        /// empties it one egg per pause, and a body's entry is created the first time it lays eggs.
        /// </summary>
        private Dictionary<CharacterBody, Queue<ItemDef>> eggQueue = new Dictionary<CharacterBody, Queue<ItemDef>>();

        //Expanding belly
        private static GameObject TentaclePrefab;
        /// <summary>
        /// The belly display prefab. AssetLoad attaches a BellyBehavior to it, so every display
        /// copy that the game spawns carries that component.
        /// </summary>
        private static GameObject BellyPrefab;
        /// <summary>
        /// Asset bundle read from the embedded resource. AssetLoad must run before CreateBuff,
        /// DefineItems and TentacleDisplayRules, because all of them load sprites or prefabs from
        /// it.
        /// </summary>
        public static AssetBundle bundle;
        /// <summary>
        /// Stacking debuff whose stack count is used as a seconds-remaining timer for the current
        /// egg batch.
        /// </summary>
        private BuffDef EggGrowthDebuff;

        //config
        public static ConfigEntry<float> EggGrowthTime { get; set; }
        /// <summary>
        /// Pause in seconds between consecutive eggs of one batch, used by GrowEgg after each drop.
        /// </summary>
        public static ConfigEntry<float> TimeBetweenEggs { get; set; }
        /// <summary>
        /// The rarity values are percent chances (0-100) passed to Util.CheckRoll. Each tier is
        /// rolled independently per egg in SpawnEgg.
        /// </summary>
        public static ConfigEntry<float> UncommonRarity { get; set; }
        public static ConfigEntry<float> LegendaryRarity { get; set; }
        public static ConfigEntry<float> LunarRarity { get; set; }

        /// <summary>
        /// Boss roll percentage. In SpawnEgg it overrides uncommon and lunar results but is itself
        /// overridden by a legendary success.
        /// </summary>
        public static ConfigEntry<float> BossRarity { get; set; }
        /// <summary>
        /// Exponent applied to the tentacle count in AddGrowthDebuff's slow formula.
        /// </summary>
        public static ConfigEntry<float> SlowDownExponent { get; set; }
        /// <summary>
        /// Controls both whether the lunar egg is registered in LoadItems and whether SpawnEgg may
        /// pick it.
        /// </summary>
        public static ConfigEntry<bool> UseLunar { get; set; }
        /// <summary>
        /// When false, the handlers hide the belly mesh instead of linking it to the body.
        /// </summary>
        public static ConfigEntry<bool> ShowBelly { get; set; }

        /// <summary>
        /// The item definitions are created at class load so DefineItems can fill them and
        /// LoadItems can register them. Their itemIndex values are only meaningful after the game's
        /// item catalog has taken them in.
        /// </summary>
        private static ItemDef SusTentacleItemDef = ScriptableObject.CreateInstance<ItemDef>();
        private static ItemDef CommonEggItemDef = ScriptableObject.CreateInstance<ItemDef>();
        private static ItemDef UncommonEggItemDef = ScriptableObject.CreateInstance<ItemDef>();
        private static ItemDef LegendaryEggItemDef = ScriptableObject.CreateInstance<ItemDef>();
        private static ItemDef BossEggItemDef = ScriptableObject.CreateInstance<ItemDef>();
        private static ItemDef LunarEggItemDef = ScriptableObject.CreateInstance<ItemDef>();

        /// <summary>
        /// The order here matters. AssetLoad must come first because later steps read the bundle,
        /// ApplyConfigs must precede LoadItems because LoadItems reads UseLunar, and DefineItems
        /// must fill the definitions before LoadItems registers them.
        /// </summary>
        public void Start()
        {
            AssetLoad();
            ApplyConfigs();
            hooks.Init();

            DefineItems();
            AddTokens();

            CreateBuff();


            LoadItems();


            // GrowEgg runs on every physics tick for every body, and SpawnEgg fires when a body
            // loses the last stack of any buff. Both filter internally for the tentacle and growth
            // debuff.
            On.RoR2.CharacterBody.FixedUpdate += GrowEgg;
            On.RoR2.CharacterBody.OnBuffFinalStackLost += SpawnEgg;


            // These two hooks keep the slow and the belly display in sync on clients and whenever
            // inventories change.
            On.RoR2.CharacterBody.OnClientBuffsChanged += CharacterBody_OnClientBuffsChanged;
            RoR2.CharacterBody.onBodyInventoryChangedGlobal += CharacterBody_onBodyInventoryChangedGlobal;

            Aetherium.CoreModules.StatHooks.GetStatCoefficients += AddGrowthDebuff;
        }

        /// <summary>
        /// Registers each item with R2API. The tentacle uses its per-character display rules, while
        /// the eggs share one dictionary with no default rules.
        /// </summary>
        private void LoadItems()
        {
            // An ItemDisplayRuleDict with no default rules, so the eggs have no on-body display.
            var normalRule = new R2API.ItemDisplayRuleDict(null);
            var tentacleRule = TentacleDisplayRules();

            if (!R2API.ItemAPI.Add(new CustomItem(SusTentacleItemDef, tentacleRule)))
            {
                Debug.Log("SusTent: Error Loading SusTentacle Item");
            }
            if (!R2API.ItemAPI.Add(new CustomItem(CommonEggItemDef,normalRule)))
            {
                Debug.Log("SusTent: Error Loading SusTentacle Item");
            }
            if (!R2API.ItemAPI.Add(new CustomItem(UncommonEggItemDef, normalRule)))
            {
                Debug.Log("SusTent: Error Loading SusTentacle Item");
            }
            if (!R2API.ItemAPI.Add(new CustomItem(LegendaryEggItemDef, normalRule)))
            {
                Debug.Log("SusTent: Error Loading SusTentacle Item");
            }
            // The lunar egg is only added when enabled. SpawnEgg checks the same flag, so it never
            // queues the unregistered definition.
            if(UseLunar.Value)
                if (!R2API.ItemAPI.Add(new CustomItem(LunarEggItemDef, normalRule)))
                {
                    Debug.Log("SusTent: Error Loading SusTentacle Item");
                }

            if (!R2API.ItemAPI.Add(new CustomItem(BossEggItemDef, normalRule)))
            {
                Debug.Log("SusTent: Error Loading SusTentacle Item");
            }

        }

        /// <summary>
        /// Binds every setting under three config sections. The defaults are the third argument,
        /// e.g. a 60 second batch and a 0.5 second pause between eggs.
        /// </summary>
        private void ApplyConfigs()
        {
            UseLunar = Config.Bind<bool>("Config", "Enable Lunar Eggs", false, "Enables Lunar eggs. Only use if you have a mod like LunarScrap that can use them");
            ShowBelly = Config.Bind<bool>("Config", "Enables Belly display", true, "Enables the expanding belly display when growing an egg");
            EggGrowthTime = Config.Bind<float>("Config", "Egg Growth Time", 60f, "How long each batch of eggs takes");
            TimeBetweenEggs = Config.Bind<float>("Config", "Time Between Eggs", 0.5f, "How long the pause between eggs is when laying a batch");
            UncommonRarity = Config.Bind<float>("Drop Rate", "Uncommon Egg Rarity", 35f, "Chance at getting an Uncommon Egg. (Set between 0-100)");
            LegendaryRarity = Config.Bind<float>("Drop Rate", "Legendary Egg Rarity", 5f, "Chance at getting an Legendary Egg. (Set between 0-100)");
            LunarRarity = Config.Bind<float>("Drop Rate", "Lunar Egg Rarity", 10f, "Chance at getting an Lunar Egg. (Set between 0-100)");
            BossRarity = Config.Bind<float>("Drop Rate", "Boss Egg Rarity", 10f, "Chance at getting an Boss Egg. (Set between 0-100)");

            // As implemented in AddGrowthDebuff, the maximum slow is 1 - 1/(1 + count^exponent).
            // With one tentacle that gives 1 - 1/2 = 0.5 regardless of the exponent.
            SlowDownExponent = Config.Bind<float>("Debuff", "Slowdown Exponent", 0.99f, "Max Slowdown is calculated using the formula: 1-1/(1+tentacleCount)^exponent. Between 0-1 is a good value");
        }
        /// <summary>
        /// Reads the asset bundle from a resource embedded in this assembly, then loads the belly
        /// and tentacle display prefabs from it.
        /// </summary>
        private static void AssetLoad()
        {
            // The stream is disposed after LoadFromStream returns, so the bundle is read while the
            // stream is still open.
            using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SuspiciousTentacle.belly"))
            {
                bundle = AssetBundle.LoadFromStream(assetStream);
            }
            Debug.Log("SusTent: Assets loaded");


            // The component is only added if the prefab was found, so a missing asset leaves
            // BellyPrefab null instead of throwing here.
            BellyPrefab = bundle.LoadAsset<GameObject>("Assets/Resources/BellyBase.prefab");
            if(BellyPrefab)
                BellyPrefab.AddComponent<BellyBehavior>();

            TentaclePrefab = bundle.LoadAsset<GameObject>("Assets/Resources/SuspiciousTentacle.prefab");
        }

        /// <summary>
        /// Builds display placement for the tentacle item. The constructor's array is the fallback
        /// used for any model without its own entry, and each Add supplies a belly rule and a
        /// tentacle rule for one named survivor model.
        /// </summary>
        private ItemDisplayRuleDict TentacleDisplayRules()
        {
            // This local is not referenced by any rule below; every rule sets its own localScale.
            Vector3 tentScale = new Vector3(0.4f, 0.4f, 0.4f);

            R2API.ItemDisplayRuleDict displayRules = new R2API.ItemDisplayRuleDict(new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    // Each pair places the belly on the "Stomach" child and the tentacle model on
                    // a pelvis-like child. Positions, angles and scales are per-model fitting
                    // values.
                    ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = BellyPrefab,
                    childName = "Stomach",
                    localPos = new Vector3( 0F, 0.07F, -0.01F),
                    localAngles = new Vector3(277.1241F, 359.5891F, 261.3644F),
                    localScale = new Vector3(0.25F, 0.15F, 0.2F),
                },


                new ItemDisplayRule
                {
                    ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = TentaclePrefab, //Model
                    childName = "Pelvis",
                    localPos = new Vector3( 0F, 0.0604F, -0.0569F),
                    localAngles = new Vector3( 63.3116F, 0F, 323.8518F),
                    localScale = new Vector3(0.0250F, 0.0250F, 0.0250F)
                },
            });

            // Entries are keyed by the character model's name, and the values override the
            // fallback rules for that model.
            displayRules.Add("mdlHuntress", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = BellyPrefab,
                    childName = "Stomach",
                    localPos =  new Vector3( 0F, 0F, 0F),
                    localAngles =  new Vector3( 293.9061F, 350.9999F, 270.0001F),
                    localScale =  new Vector3( 0.2F, 0.15F, 0.15F),
                },
                new ItemDisplayRule
                {
                    ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = TentaclePrefab, //Model
                    childName = "Pelvis",
                    localPos = new Vector3( 0F, 0.0929F, -0.0146F),
                    localAngles = new Vector3( 50.6317F, 0F, 0F),
                    localScale =  new Vector3( 0.025F, 0.025F, 0.025F),
                },
            });


            // An empty array means nothing is displayed on this model, in place of the fallback
            // rules.
            displayRules.Add("mdlToolbot", new ItemDisplayRule[0]);


            displayRules.Add("mdlEngi", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = BellyPrefab,
                    childName = "Stomach",
                    localPos =  new Vector3( -0.0001F, -0.0265F, -0.012F),
                    localAngles =  new Vector3( 281.6966F, 351F, 270.0001F),
                    localScale =  new Vector3( 0.2F, 0.175F, 0.2F),
                },
                new ItemDisplayRule
                {
                    ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = TentaclePrefab, //Model
                    childName = "Pelvis",
                    localPos = new Vector3( 0F, 0.1035F, -0.058F),
                    localAngles = new Vector3( 57.6637F, 0F, 0F),
                    localScale =  new Vector3( 0.025F, 0.025F, 0.025F),
                },
            });

            displayRules.Add("mdlMage", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = BellyPrefab,
                    childName = "Stomach",
                    localPos =  new Vector3( 0.0101F, -0.0003F, 0.0271F),
                    localAngles =  new Vector3( 285.4578F, 356.7288F, 263.8447F),
                    localScale =  new Vector3( 0.2F, 0.15F, 0.15F),
                },
                new ItemDisplayRule
                {
                    ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = TentaclePrefab, //Model
                    childName = "Pelvis",
                    localPos = new Vector3( 0F, 0.1035F, -0.058F),
                    localAngles = new Vector3( 57.6637F, 0F, 0F),
                    localScale =  new Vector3( 0.025F, 0.025F, 0.025F),
                },
            });

            displayRules.Add("mdlMerc", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = BellyPrefab,
                    childName = "Stomach",
                    localPos =  new Vector3( -0.0005F, -0.0722F, 0.0158F),
                    localAngles =  new Vector3( 278.2904F, 333.7606F, 288.1437F),
                    localScale =  new Vector3( 0.2F, 0.15F, 0.175F),
                },
                new ItemDisplayRule
                {
                    ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = TentaclePrefab, //Model
                    childName = "Pelvis",
                    localPos = new Vector3( 0F, 0.1692F, -0.038F),
                    localAngles = new Vector3( 52.8342F, 0F, 0F),
                    localScale =  new Vector3( 0.025F, 0.025F, 0.025F),
                },
            });

            // An empty array means nothing is displayed on this model.
            displayRules.Add("mdlTreebot", new ItemDisplayRule[0]);


            displayRules.Add("mdlLoader", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = BellyPrefab,
                    childName = "Stomach",
                    localPos =  new Vector3( -0.0001F, -0.0229F, 0.0099F),
                    localAngles =  new Vector3( 280.0172F, 338.5141F, 282.8109F),
                    localScale =  new Vector3( 0.2F, 0.17F, 0.175F),
                },
                new ItemDisplayRule
                { //Tentacles sticking out instead of model, as it does not have a pelvis
                    ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = TentaclePrefab, //Model
                    localPos = new Vector3(-0.0128F, 0.1827F, -0.0483F),
                    localAngles = new Vector3( 72.2033F, 0F, 0F),
                    localScale =  new Vector3( 0.025F, 0.025F, 0.025F),
                },
            });
            // This model uses much larger scales and a "Hip" child for the tentacle, matching its
            // larger body proportions.
            displayRules.Add("mdlCroco", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab, //Belly
                    followerPrefab = BellyPrefab,
                    childName = "Stomach",
                    localPos =  new Vector3( 0F, -0.3115F, -0.9505F),
                    localAngles =  new Vector3( 279.7174F, 356.7131F, 90.5223F),
                    localScale =  new Vector3( 2.75F, 2.5F, 2F),
                },
                new ItemDisplayRule
                {
                    ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = TentaclePrefab, //Model
                    childName = "Hip",
                    localPos = new Vector3( 0F, 1.1898F, -1.0954F),
                    localAngles = new Vector3( 45.4947F, 0F, 0F),
                    localScale =  new Vector3( 0.35F, 0.35F, 0.3F),
                },
            });

            displayRules.Add("mdlCaptain", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = BellyPrefab,
                    childName = "Stomach",
                    localPos =  new Vector3( -0.0164F, 0.1507F, 0.0245F),
                    localAngles =  new Vector3( 288.7136F, 10.3394F, 261.6913F),
                    localScale =  new Vector3( 0.25F, 0.2F, 0.2F),
                },
                new ItemDisplayRule
                {
                    ruleType = RoR2.ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = TentaclePrefab, //Model
                    childName = "Pelvis",
                    localPos = new Vector3( 0F, 0.0519F, -0.016F),
                    localAngles = new Vector3( 72.8418F, 0F, 0F),
                    localScale =  new Vector3( 0.035F, 0.035F, 0.03F),
                },
            });

            return displayRules;
        }


        /// <summary>
        /// Creates the growth debuff and registers it through R2API. It is stackable because
        /// GrowEgg relies on one stack per remaining second.
        /// </summary>
        private void CreateBuff()
        {
            EggGrowthDebuff = ScriptableObject.CreateInstance<BuffDef>();

            EggGrowthDebuff.buffColor = new UnityEngine.Color(0, 100, 100);
            // Without stacking, the batch of timed buffs added in GrowEgg could not act as a
            // per-second countdown, and GrowthProgress would have no count to read.
            EggGrowthDebuff.canStack = true;
            EggGrowthDebuff.isDebuff = true;
            EggGrowthDebuff.name = "SuspiciousTentacle: Egg Growth Timer";
            EggGrowthDebuff.iconSprite = bundle.LoadAsset<Sprite>("Assets/Resources/EggBuffIcon.png");

            // A failed registration is only logged, and the remaining setup continues.
            bool success = R2API.ContentAddition.AddBuffDef(EggGrowthDebuff);

            if (!success)
                Debug.Log("SusTent: unable to add Buff to buff catalouge");

        }

        /// <summary>
        /// Fills in the pre-created ItemDefs. The token strings set here must match the keys added
        /// in AddTokens, and the sprites and prefabs come from the already-loaded bundle.
        /// </summary>
        private void DefineItems()
        {
            SusTentacleItemDef.name = "SUSPICIOUSTENTACLE_NAME";
            SusTentacleItemDef.nameToken = "SUSPICIOUSTENTACLE_NAME";
            SusTentacleItemDef.pickupToken = "SUSPICIOUSTENTACLE_PICKUP";
            SusTentacleItemDef.descriptionToken = "SUSPICIOUSTENTACLE_DESC";
            SusTentacleItemDef.loreToken = "SUSPICIOUSTENTACLE_LORE";
            SusTentacleItemDef.tier = ItemTier.Lunar;
            SusTentacleItemDef.pickupIconSprite = bundle.LoadAsset<Sprite>("Assets/Resources/SuspiciousTentacle.png");
            SusTentacleItemDef.pickupModelPrefab = bundle.LoadAsset<GameObject>("Assets/Resources/SuspiciousTentacleDisplay.prefab");
            SusTentacleItemDef.canRemove = true;
            SusTentacleItemDef.hidden = false;
            SusTentacleItemDef.tags = new ItemTag[]
            {
                ItemTag.OnKillEffect,
                ItemTag.HoldoutZoneRelated
            };


            //------------------
            CommonEggItemDef.name = "COMMONEGG_NAME";
            // All five eggs use the same tag pair and differ only in tokens, tier and assets.
            // WorldUnique keeps them out of the game's ordinary random drop pools, so they appear
            // through SpawnEgg.
            CommonEggItemDef.nameToken = "COMMONEGG_NAME";
            CommonEggItemDef.pickupToken = "COMMONEGG_PICKUP";
            CommonEggItemDef.descriptionToken = "COMMONEGG_DESC";
            CommonEggItemDef.loreToken = "COMMONEGG_LORE";
            CommonEggItemDef.tier = ItemTier.Tier1;
            CommonEggItemDef.pickupIconSprite = bundle.LoadAsset<Sprite>("Assets/Resources/CommonEggIcon.png");
            CommonEggItemDef.pickupModelPrefab = bundle.LoadAsset<GameObject>("Assets/Resources/CommonEgg.prefab");
            CommonEggItemDef.canRemove = true;
            CommonEggItemDef.hidden = false;
            CommonEggItemDef.tags = new ItemTag[]
            {
                ItemTag.WorldUnique,
                ItemTag.LowHealth
            };


            //------------------
            UncommonEggItemDef.name = "UNCOMMONEGG_NAME";
            UncommonEggItemDef.nameToken = "UNCOMMONEGG_NAME";
            UncommonEggItemDef.pickupToken = "UNCOMMONEGG_PICKUP";
            UncommonEggItemDef.descriptionToken = "UNCOMMONEGG_DESC";
            UncommonEggItemDef.loreToken = "UNCOMMONEGG_LORE";
            UncommonEggItemDef.tier = ItemTier.Tier2;
            UncommonEggItemDef.pickupIconSprite = bundle.LoadAsset<Sprite>("Assets/Resources/UncommonEggIcon.png");
            UncommonEggItemDef.pickupModelPrefab = bundle.LoadAsset<GameObject>("Assets/Resources/UncommonEgg.prefab");
            UncommonEggItemDef.canRemove = true;
            UncommonEggItemDef.hidden = false;
            UncommonEggItemDef.tags = new ItemTag[]
            {
                ItemTag.WorldUnique,
                ItemTag.LowHealth
            };

            //------------------
            LegendaryEggItemDef.name = "LEGENDARYEGG_NAME";
            LegendaryEggItemDef.nameToken = "LEGENDARYEGG_NAME";
            LegendaryEggItemDef.pickupToken = "LEGENDARYEGG_PICKUP";
            LegendaryEggItemDef.descriptionToken = "LEGENDARYEGG_DESC";
            LegendaryEggItemDef.loreToken = "LEGENDARYEGG_LORE";
            LegendaryEggItemDef.tier = ItemTier.Tier3;
            LegendaryEggItemDef.pickupIconSprite = bundle.LoadAsset<Sprite>("Assets/Resources/LegendaryEggIcon.png");
            LegendaryEggItemDef.pickupModelPrefab = bundle.LoadAsset<GameObject>("Assets/Resources/LegendaryEgg.prefab");
            LegendaryEggItemDef.canRemove = true;
            LegendaryEggItemDef.hidden = false;
            LegendaryEggItemDef.tags = new ItemTag[]
            {
                ItemTag.WorldUnique,
                ItemTag.LowHealth
            };

            //------------------
            LunarEggItemDef.name = "LUNAREGG_NAME";
            LunarEggItemDef.nameToken = "LUNAREGG_NAME";
            LunarEggItemDef.pickupToken = "LUNAREGG_PICKUP";
            LunarEggItemDef.descriptionToken = "LUNAREGG_DESC";
            LunarEggItemDef.loreToken = "LUNAREGG_LORE";
            LunarEggItemDef.tier = ItemTier.Lunar;
            LunarEggItemDef.pickupIconSprite = bundle.LoadAsset<Sprite>("Assets/Resources/LunarEggIcon.png");
            LunarEggItemDef.pickupModelPrefab = bundle.LoadAsset<GameObject>("Assets/Resources/LunarEgg.prefab");
            LunarEggItemDef.canRemove = true;
            LunarEggItemDef.hidden = false;
            LunarEggItemDef.tags = new ItemTag[]
            {
                ItemTag.WorldUnique,
                ItemTag.LowHealth
            };

            //------------------
            BossEggItemDef.name = "BOSSEGG_NAME";
            BossEggItemDef.nameToken = "BOSSEGG_NAME";
            BossEggItemDef.pickupToken = "BOSSEGG_PICKUP";
            BossEggItemDef.descriptionToken = "BOSSEGG_DESC";
            BossEggItemDef.loreToken = "BOSSEGG_LORE";
            BossEggItemDef.tier = ItemTier.Boss;
            BossEggItemDef.pickupIconSprite = bundle.LoadAsset<Sprite>("Assets/Resources/BossEggIcon.png");
            BossEggItemDef.pickupModelPrefab = bundle.LoadAsset<GameObject>("Assets/Resources/BossEgg.prefab");
            BossEggItemDef.canRemove = true;
            BossEggItemDef.hidden = false;
            BossEggItemDef.tags = new ItemTag[]
            {
                ItemTag.WorldUnique,
                ItemTag.LowHealth
            };


        }

        /// <summary>
        /// Registers the English text for every token used in DefineItems. Each egg reuses EggDesc
        /// as its description.
        /// </summary>
        private void AddTokens()
        {
            LanguageAPI.Add("SUSPICIOUSTENTACLE_NAME", "Suspicious Tentacle");
            LanguageAPI.Add("SUSPICIOUSTENTACLE_PICKUP", "Baby on board");
            LanguageAPI.Add("SUSPICIOUSTENTACLE_DESC", "Grow an egg<style=cStack>(+1 per stack)</style> over time.\n Decreases movement speed as the egg(s) grows. <style=cStack>Additional Tentacles increase slow effect</style>");
            LanguageAPI.Add("SUSPICIOUSTENTACLE_LORE", "It's not connected to anything, where are the eggs even comming from?");

            //Eggs
            //------------------
            LanguageAPI.Add("COMMONEGG_NAME", "Common Egg");
            LanguageAPI.Add("COMMONEGG_PICKUP", "This egg looks completely average");
            LanguageAPI.Add("COMMONEGG_DESC", EggDesc);
            LanguageAPI.Add("COMMONEGG_LORE", "EGG");


            //------------------
            LanguageAPI.Add("UNCOMMONEGG_NAME", "Uncommon Egg");
            LanguageAPI.Add("UNCOMMONEGG_PICKUP", "This egg has above average potential");
            LanguageAPI.Add("UNCOMMONEGG_DESC", EggDesc);
            LanguageAPI.Add("UNCOMMONEGG_LORE", "EGG");

            //------------------
            LanguageAPI.Add("LEGENDARYEGG_NAME", "Legendary Egg");
            LanguageAPI.Add("LEGENDARYEGG_PICKUP", "This egg has an exotic aura");
            LanguageAPI.Add("LEGENDARYEGG_DESC", EggDesc);
            LanguageAPI.Add("LEGENDARYEGG_LORE", "EGG");

            //------------------
            LanguageAPI.Add("LUNAREGG_NAME", "Lunar Egg");
            LanguageAPI.Add("LUNAREGG_PICKUP", "This egg has an Aura that is constantly shifting");
            LanguageAPI.Add("LUNAREGG_DESC", EggDesc);
            LanguageAPI.Add("LUNAREGG_LORE", "MEOW");

            //------------------
            LanguageAPI.Add("BOSSEGG_NAME", "Boss Egg");
            LanguageAPI.Add("BOSSEGG_PICKUP", "This egg has as powerful aura");
            LanguageAPI.Add("BOSSEGG_DESC", EggDesc);
            LanguageAPI.Add("BOSSEGG_LORE", "EGG");

        }

        /// <summary>
        /// Runs on any body's inventory change. If the body holds a tentacle and its model has a
        /// belly display instance, the belly is either linked to this body and plugin and
        /// recoloured, or its mesh is hidden when ShowBelly is off.
        /// </summary>
        private void CharacterBody_onBodyInventoryChangedGlobal(CharacterBody obj)
        {
            // The BellyBehavior only exists once the item display has spawned the belly prefab
            // under the model, so the model chain is null-checked before searching.
            BellyBehavior bb = obj.modelLocator && obj.modelLocator.modelTransform ? obj.modelLocator.modelTransform.GetComponentInChildren<BellyBehavior>() : null;
            if (obj.inventory.GetItemCount(SusTentacleItemDef.itemIndex) !=0 && bb)
            {
                if (ShowBelly.Value)
                {
                    bb.parentBody = obj;
                    bb.ST = this;
                    bb.ColorBelly();
                }
                else
                {
                    bb.gameObject.GetComponentInChildren<MeshRenderer>().enabled = false;
                }
            }
        }

        /// <summary>
        /// Calls the original first so the body exists, then links or hides any belly instance
        /// already under the new body's model.
        /// </summary>
        private void CharacterMaster_OnBodyStart(On.RoR2.CharacterMaster.orig_OnBodyStart orig, CharacterMaster self, CharacterBody body)
        {
            orig(self, body);

            if (body && body.modelLocator && body.modelLocator.modelTransform)
            {
                BellyBehavior bb = body.modelLocator.modelTransform.GetComponentInChildren<BellyBehavior>();
                if (bb)
                {
                    if (ShowBelly.Value) {
                        bb.parentBody = body;
                        bb.ST = this;
                    }
                    else
                    {
                        bb.gameObject.GetComponentInChildren<MeshRenderer>().enabled = false;
                    }
                }
            }
        }         

        private CharacterBody CharacterMaster_SpawnBody(On.RoR2.CharacterMaster.orig_SpawnBody orig, CharacterMaster self, Vector3 position, Quaternion rotation)
        {
            CharacterBody spawnedBody = orig(self, position, rotation);

            if (self.inventory && self.inventory.GetItemCount(ItemCatalog.FindItemIndex(SusTentacleItemDef.name)) > 0)
            {
                BellyBehavior preBB = self.GetBody().modelLocator.modelTransform.GetComponentInChildren<BellyBehavior>();
                BellyBehavior postBB = spawnedBody.modelLocator.modelTransform.GetComponentInChildren<BellyBehavior>();
                if (preBB)
                {
                    if (ShowBelly.Value)
                    {
                        preBB.parentBody = spawnedBody;
                        preBB.ST = this;
                    }
                    else
                    {
                        preBB.gameObject.GetComponentInChildren<MeshRenderer>().enabled = false;
                    }
                }
            }
            return spawnedBody;
        }


        /// <summary>
        /// Recalculates stats before the original handler so that a client also picks up the
        /// changed stack count. The slow in AddGrowthDebuff depends on the stack count, which
        /// changes every second.
        /// </summary>
        private void CharacterBody_OnClientBuffsChanged(On.RoR2.CharacterBody.orig_OnClientBuffsChanged orig, CharacterBody self)
        {
            self.RecalculateStats();
            orig(self);
        }

        private void CharacterBody_OnInventoryChanged(On.RoR2.CharacterBody.orig_OnInventoryChanged orig, CharacterBody self)
        {
            int preStack = self.inventory.GetItemCount(SusTentacleItemDef.itemIndex);
            orig(self);
            int postStack = self.inventory.GetItemCount(SusTentacleItemDef.itemIndex);
            if (preStack == 0 && postStack >= 1)
            {
                BellyBehavior bb = self.modelLocator.modelTransform.GetComponentInChildren<BellyBehavior>();
                if (bb && ShowBelly.Value)
                {
                    bb.parentBody = self;
                    bb.ST = this;
                }
                else
                {
                    bb.gameObject.GetComponentInChildren<MeshRenderer>().enabled = false;
                }
            }
        }

        /// <summary>
        /// Adds the movement slow while the growth debuff is active. The maximum slow from the
        /// tentacle count is scaled by growth progress and subtracted from the additive move speed
        /// multiplier.
        /// </summary>
        private void AddGrowthDebuff(CharacterBody sender, Aetherium.CoreModules.StatHooks.StatHookEventArgs args)
        {
            if (sender.HasBuff(EggGrowthDebuff.buffIndex))
            {
                // Worked example with exponent 0.99: 1 tentacle gives 1 - 1/(1+1) = 0.5, and 3
                // tentacles give 3^0.99 ≈ 2.97, so about 0.748. With 0 tentacles the count term is
                // 0 and the slow is 0.
                float percentGrowthSlow = (1 - (1 / (1 + Mathf.Pow(sender.inventory.GetItemCount(SusTentacleItemDef), SlowDownExponent.Value))));
                // Halfway through a batch, progress is 0.5, so one tentacle subtracts 0.25 from
                // moveSpeedMultAdd.
                percentGrowthSlow *= GrowthProgress(sender);
                args.moveSpeedMultAdd -= percentGrowthSlow;
            }
        }
        /// <summary>
        /// Returns how far the current egg batch has grown, from 0 to 1, using stacks as remaining
        /// seconds. With the default 60, a fresh batch has 60 stacks (progress 0), and 15 stacks
        /// left gives 1 - 15/60 = 0.75.
        /// </summary>
        public float GrowthProgress(CharacterBody character)
        {
            // The integer stack count is divided by a float config value, so the division is done
            // in floating point.
            return 1f - character.GetBuffCount(EggGrowthDebuff.buffIndex) / EggGrowthTime.Value;
        }

        /// <summary>
        /// Fires when the final stack of any buff expires, and reacts only to the growth debuff. It
        /// queues one egg per tentacle, at least one, then zeroes the drop timer so GrowEgg
        /// releases the first egg on its next tick.
        /// </summary>
        private void SpawnEgg(On.RoR2.CharacterBody.orig_OnBuffFinalStackLost orig, CharacterBody self, BuffDef buffDef)
        {
            if (buffDef.buffIndex == EggGrowthDebuff.buffIndex)
            {
                int eggAmount = self.inventory.GetItemCount(SusTentacleItemDef);
                // A body that lost all tentacles before its timer ran out still gets a single egg
                // for the finished batch.
                if (eggAmount == 0)
                    eggAmount = 1;
                for (int i = 0; i < eggAmount; i++)
                {
                    // Every tier is rolled on every egg, and the later checks override the earlier
                    // ones, so the priority is legendary, then boss, then lunar, then uncommon,
                    // then common. With the defaults and before any adjustment CheckRoll makes for
                    // the master, legendary is 5%, and boss is 10% × 95% = 9.5%.
                    bool uncommon = Util.CheckRoll(UncommonRarity.Value, self.master);
                    bool lunar = Util.CheckRoll(LunarRarity.Value, self.master);
                    bool boss = Util.CheckRoll(BossRarity.Value, self.master);
                    bool legendary = Util.CheckRoll(LegendaryRarity.Value, self.master);
                    ItemDef eggTier = CommonEggItemDef;
                    if (uncommon)
                        eggTier = UncommonEggItemDef;
                    // A lunar success is ignored when lunar eggs are disabled, because that
                    // definition was never registered in LoadItems.
                    if (lunar && UseLunar.Value)
                        eggTier = LunarEggItemDef;
                    if (boss)
                        eggTier = BossEggItemDef;
                    if (legendary)
                        eggTier = LegendaryEggItemDef;
                    if (!eggQueue.ContainsKey(self))
                    {
                        eggQueue.Add(self, new Queue<ItemDef>());
                    }
                    eggQueue[self].Enqueue(eggTier);
                }
                // Resetting to zero, instead of leaving a leftover pause, makes a fresh batch
                // start dropping immediately.
                EggSpawnTimers[self] = 0;
            }
            // The original handler runs for every buff, including the growth debuff.
            orig(self, buffDef);
        }

        /// <summary>
        /// Runs on the server only. It restarts the growth countdown for tentacle holders and drops
        /// queued eggs at the configured pace, then always calls the original FixedUpdate.
        /// </summary>
        private void GrowEgg(On.RoR2.CharacterBody.orig_FixedUpdate orig, CharacterBody self)
        {
            if (NetworkServer.active)
            {
                var tentCount = GetCount(self, SusTentacleItemDef);
                if (tentCount > 0)
                {
                    // A new batch starts only when no growth stack remains. This happens right
                    // after SpawnEgg has consumed the previous batch's final stack, so growth
                    // cycles continuously while the item is held.
                    if (!self.HasBuff(EggGrowthDebuff.buffIndex))
                    {
                        // Adds one timed stack per whole second, with durations 1, 2, ... up to
                        // EggGrowthTime. The stacks then expire one per second, so the count
                        // equals the remaining seconds; the default 60 gives 60 stacks. A
                        // fractional setting such as 60.5 still adds only 60.
                        for (int i = 1; i <= EggGrowthTime.Value; i++)//Create buff every second
                            self.AddTimedBuff(EggGrowthDebuff.buffIndex, i);
                    }

                }
                // Bodies that have never laid an egg have no queue entry, so the dictionary lookup
                // is guarded.
                if(eggQueue.ContainsKey(self))
                {
                    var storedEggs = eggQueue[self];
                    if (storedEggs.Count != 0)
                    {
                        float timer = EggSpawnTimers[self];
                        timer -= Time.fixedDeltaTime;

                        // The check reads the stored value from before this tick's subtraction.
                        // After a 0.5 second pause is stored, the egg drops on the first tick
                        // where the stored value has already reached zero or below.
                        if (EggSpawnTimers[self] <= 0)
                        {
                            var egg = storedEggs.Dequeue();
                            // Each egg is thrown forward at a speed between 10 and 12, plus a
                            // random offset inside a unit sphere, so consecutive eggs scatter
                            // instead of stacking.
                            var velocityScale = UnityEngine.Random.Range(0, 2.0f);
                            var rVector = UnityEngine.Random.insideUnitSphere;
                            // The egg's item name is resolved through the item and pickup catalogs
                            // at drop time to create the pickup droplet at the body's core.
                            PickupDropletController.CreatePickupDroplet(PickupCatalog.FindPickupIndex(ItemCatalog.FindItemIndex(egg.name)), self.coreTransform.position, (self.coreTransform.forward * (10 + velocityScale)) + (rVector));

                            // Rewinds the countdown to the configured pause so the next queued egg
                            // waits that long.
                            timer = TimeBetweenEggs.Value;
                        }
                        EggSpawnTimers[self] = timer;
                    }
                }
            }
            orig(self);
        }

        /// <summary>
        /// Returns 0 for a missing body or inventory, so GrowEgg can call it on every body,
        /// including those without an inventory.
        /// </summary>
        private int GetCount(CharacterBody body, ItemDef itemDef)
        {
            if (!body || !body.inventory)
            {
                return 0;
            }
            return body.inventory.GetItemCount(itemDef);
        }
        /// <summary>
        /// Master-level counterpart of GetCount, returning 0 when the master or its inventory is
        /// missing.
        /// </summary>
        private int GetCountMaster(CharacterMaster master, ItemDef itemDef)
        {
            if (!master || !master.inventory)
            {
                return 0;
            }
            return master.inventory.GetItemCount(itemDef);
        }


    }
}
