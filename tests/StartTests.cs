/*
 * Checks what the plugin's Start leaves behind: six items with their tiers, display names in the
 * language table, the growth debuff in the buff catalog, and a settings file that holds the
 * fixture's value and every setting.
 */
using System.Collections.Generic;
using System.IO;
using RoR2;
using Xunit;

namespace SuspiciousTentacle.Tests
{
    [Collection("Plugin")]
    public class StartTests
    {
        [Fact]
        public void StartRegistersTheItemsTheirStringsAndTheGrowthDebuff()
        {
            Dictionary<string, ItemTier> tiers = new Dictionary<string, ItemTier>
            {
                ["SUSPICIOUSTENTACLE_NAME"] = ItemTier.Lunar,
                ["COMMONEGG_NAME"] = ItemTier.Tier1,
                ["UNCOMMONEGG_NAME"] = ItemTier.Tier2,
                ["LEGENDARYEGG_NAME"] = ItemTier.Tier3,
                ["BOSSEGG_NAME"] = ItemTier.Boss,
                ["LUNAREGG_NAME"] = ItemTier.Lunar,
            };
            // FindItemIndex gives None for a missing name, so each item must be registered as well
            // as carry its tier.
            foreach (KeyValuePair<string, ItemTier> item in tiers)
            {
                ItemIndex itemIndex = ItemCatalog.FindItemIndex(item.Key);
                Assert.NotEqual(ItemIndex.None, itemIndex);
                Assert.Equal(item.Value, ItemCatalog.GetItemDef(itemIndex).tier);
            }
            Assert.Equal("Suspicious Tentacle", Language.GetString("SUSPICIOUSTENTACLE_NAME"));
            Assert.Equal("Lunar Egg", Language.GetString("LUNAREGG_NAME"));
            Assert.NotEqual(BuffIndex.None, BuffCatalog.FindBuffIndex("SuspiciousTentacle: Egg Growth Timer"));
        }

        [Fact]
        public void SettingsFileValueIsUsedAndEverySettingIsWritten()
        {
            // The 3 comes from the file the fixture wrote, not from the plugin's default.
            Assert.Equal(3f, SuspiciousTentacle.EggGrowthTime.Value);
            string written = File.ReadAllText(PluginFixture.ConfigPath);
            Assert.Contains("Egg Growth Time = 3", written);
            // Every setting must appear in the file, not only the two the fixture wrote.
            foreach (string key in new[] { "Enable Lunar Eggs", "Enables Belly display", "Time Between Eggs", "Uncommon Egg Rarity", "Legendary Egg Rarity", "Lunar Egg Rarity", "Boss Egg Rarity", "Slowdown Exponent" })
            {
                Assert.Contains(key + " = ", written);
            }
        }
    }
}
