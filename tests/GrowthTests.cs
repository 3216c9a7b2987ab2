/*
 * Drives bodies through fixed steps and checks the growth debuff the plugin keeps on a tentacle
 * holder, under the fixture's Egg Growth Time of 3. It checks the stack count and progress, the
 * slowdown, the eggs dropped as growth runs out and their tier, and that nothing grows with the
 * server off. Eggs are read from the stub's static list of dropped pickups, which Lay inspects
 * step by step. Tests that change a setting or the server flag restore it in a finally block,
 * because the plugin and its settings are shared by the whole collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace SuspiciousTentacle.Tests
{
    [Collection("Plugin")]
    public class GrowthTests
    {
        private readonly PluginFixture fixture;
        /// <summary>
        /// Runs when xUnit builds each test instance, after the collection fixture has started the
        /// plugin and registered the buff.
        /// </summary>
        private readonly BuffIndex growth = BuffCatalog.FindBuffIndex("SuspiciousTentacle: Egg Growth Timer");

        public GrowthTests(PluginFixture fixture)
        {
            this.fixture = fixture;
        }

        // Steps the body and gives the steps at which an egg was dropped, with the eggs' items.
        private static List<int> Lay(CharacterBody body, int steps, List<ItemDef> eggs)
        {
            List<int> layingSteps = new List<int>();
            for (int step = 1; step <= steps; step++)
            {
                // The droplet list is static and still holds every earlier test's eggs, so only
                // the entries added during this step are counted.
                int before = PickupDropletController.droplets.Count;
                body.FixedUpdate();
                foreach (PickupIndex droplet in PickupDropletController.droplets.Skip(before))
                {
                    layingSteps.Add(step);
                    // eggs may be null when a test only wants the steps.
                    eggs?.Add(ItemCatalog.GetItemDef(droplet.itemIndex));
                }
            }
            return layingSteps;
        }

        [Fact]
        public void GrowthAddsOneStackPerSecondAndProgressRisesAsTheyRunOut()
        {
            CharacterBody body = PluginFixture.Spawn("CommandoBody", 1);
            PluginFixture.Step(body, 1);
            // With Egg Growth Time 3, the first step leaves 3 stacks and progress 0.
            Assert.Equal(3, body.GetBuffCount(growth));
            Assert.Equal(0f, fixture.Plugin.GrowthProgress(body));

            PluginFixture.Step(body, 74);
            // After 75 steps in all, one stack has run out: 2 of 3 are left, so progress is 1/3.
            Assert.Equal(2, body.GetBuffCount(growth));
            Assert.Equal(1f / 3f, fixture.Plugin.GrowthProgress(body), 4);
        }

        [Fact]
        public void SlowdownFollowsTentaclesAndProgress()
        {
            CharacterBody body = PluginFixture.Spawn("CommandoBody", 2);
            PluginFixture.Step(body, 1);
            // Progress is still 0 after one step, so there is no slowdown yet.
            Assert.Equal(body.baseMoveSpeed, body.moveSpeed);

            PluginFixture.Step(body, 74);
            // The full slowdown uses base 2, matching the two tentacles given, raised to the
            // configured exponent, and is scaled by progress 1/3. With an exponent of 1, slow is 1
            // - 1/3 = 2/3 and the speed is the base times 1 - 2/9 = 7/9.
            float slow = 1f - 1f / (1f + Mathf.Pow(2, SuspiciousTentacle.SlowDownExponent.Value));
            Assert.Equal(body.baseMoveSpeed * (1f - slow / 3f), body.moveSpeed, 4);
        }

        [Fact]
        public void LayingDropsAnEggPerTentacleApartAndRestartsGrowth()
        {
            CharacterBody body = PluginFixture.Spawn("CommandoBody", 2);
            List<int> layingSteps = Lay(body, 200, null);

            // Two tentacles are expected to give two eggs within 200 steps.
            Assert.Equal(2, layingSteps.Count);
            // The expected gap in steps is TimeBetweenEggs over the fixed step length, rounded;
            // one step more is allowed for rounding of the timer.
            int apart = (int)Math.Round(SuspiciousTentacle.TimeBetweenEggs.Value / Time.fixedDeltaTime);
            Assert.InRange(layingSteps[1] - layingSteps[0], apart, apart + 1);
            // After the last egg the growth debuff is on again.
            Assert.True(body.HasBuff(growth));
        }

        [Fact]
        public void LayingWithNoTentacleLeftDropsOneEgg()
        {
            CharacterBody body = PluginFixture.Spawn("CommandoBody", 2);
            PluginFixture.Step(body, 1);
            // RemoveItem clamps at 0, so both tentacles are gone once growth has begun.
            body.inventory.RemoveItem(ItemCatalog.FindItemIndex("SUSPICIOUSTENTACLE_NAME"), 2);

            // Expected: a single egg, and no growth debuff afterwards.
            Assert.Single(Lay(body, 200, null));
            Assert.False(body.HasBuff(growth));
        }

        [Fact]
        public void EggTierFollowsTheRaritySettings()
        {
            float uncommon = SuspiciousTentacle.UncommonRarity.Value, legendary = SuspiciousTentacle.LegendaryRarity.Value;
            float lunar = SuspiciousTentacle.LunarRarity.Value, boss = SuspiciousTentacle.BossRarity.Value;
            try
            {
                List<ItemDef> eggs = new List<ItemDef>();
                // A legendary rarity of 100 is expected to make both eggs Tier3.
                SuspiciousTentacle.LegendaryRarity.Value = 100f;
                Lay(PluginFixture.Spawn("CommandoBody", 2), 200, eggs);
                Assert.Equal(new[] { ItemTier.Tier3, ItemTier.Tier3 }, eggs.Select(egg => egg.tier));

                eggs.Clear();
                // With every other rarity at 0, only common eggs are expected.
                SuspiciousTentacle.UncommonRarity.Value = SuspiciousTentacle.LegendaryRarity.Value = 0f;
                SuspiciousTentacle.LunarRarity.Value = SuspiciousTentacle.BossRarity.Value = 0f;
                Lay(PluginFixture.Spawn("CommandoBody", 2), 200, eggs);
                Assert.Equal(new[] { "COMMONEGG_NAME", "COMMONEGG_NAME" }, eggs.Select(egg => egg.name));
            }
            finally
            {
                SuspiciousTentacle.UncommonRarity.Value = uncommon;
                SuspiciousTentacle.LegendaryRarity.Value = legendary;
                SuspiciousTentacle.LunarRarity.Value = lunar;
                SuspiciousTentacle.BossRarity.Value = boss;
            }
        }

        [Fact]
        public void ClientGrowsNothing()
        {
            CharacterBody body = PluginFixture.Spawn("CommandoBody", 1);
            // With the server flag off, ten steps must add no growth buff.
            NetworkServer.active = false;
            try
            {
                PluginFixture.Step(body, 10);
                Assert.False(body.HasBuff(growth));
            }
            finally
            {
                NetworkServer.active = true;
            }
        }
    }
}
