/*
 * Spawns bodies through PluginFixture and checks what the plugin's item display rules put under a
 * character's model. On Huntress it expects a belly and a tentacle copy at given scales, and on
 * Toolbot nothing. Changing the inventory must still work when the model or its locator is gone.
 * The belly must hold its body, take its skin colour, grow over time, and hide its mesh when the
 * belly setting is off. Every test shares the one plugin started by the fixture, so a setting
 * changed here is put back afterwards.
 */
using RoR2;
using UnityEngine;
using Xunit;

namespace SuspiciousTentacle.Tests
{
    [Collection("Plugin")]
    public class DisplayTests
    {
        /// <summary>
        /// Compares each axis to four decimal places, because scales go through float arithmetic
        /// and an exact Equals on the vectors could fail on rounding.
        /// </summary>
        private static void AssertScale(Vector3 expected, Vector3 actual)
        {
            Assert.Equal(expected.x, actual.x, 4);
            Assert.Equal(expected.y, actual.y, 4);
            Assert.Equal(expected.z, actual.z, 4);
        }

        [Fact]
        public void DisplayRulesPutTheBellyAndTentacleOnTheModel()
        {
            Transform huntress = PluginFixture.Spawn("HuntressBody", 1).modelLocator.modelTransform;
            // With one tentacle the model is expected to get two children, in this order: the
            // belly first, then the tentacle copy, named with Instantiate's (Clone) suffix.
            Assert.Equal(2, huntress.childCount);
            Assert.NotNull(huntress.GetChild(0).GetComponent<BellyBehavior>());
            AssertScale(new Vector3(0.2f, 0.15f, 0.15f), huntress.GetChild(0).localScale);
            Assert.Equal("SuspiciousTentacle(Clone)", huntress.GetChild(1).name);
            AssertScale(new Vector3(0.025f, 0.025f, 0.025f), huntress.GetChild(1).localScale);

            // The Toolbot model, mdlToolbot, is expected to receive no follower at all.
            Assert.Equal(0, PluginFixture.Spawn("ToolbotBody", 1).modelLocator.modelTransform.childCount);
        }

        [Fact]
        public void InventoryChangesOnABodyWithoutAModelLeaveItBe()
        {
            CharacterBody body = PluginFixture.Spawn("CommandoBody", 1);
            ItemIndex tentacle = ItemCatalog.FindItemIndex("SUSPICIOUSTENTACLE_NAME");
            // With the model transform null, OnInventoryChanged skips the display step, and with
            // the locator itself null it does the same, so both gifts only count: 1 from Spawn
            // plus 1 plus 1 gives 3.
            body.modelLocator.modelTransform = null;
            body.inventory.GiveItem(tentacle, 1);
            body.modelLocator = null;
            body.inventory.GiveItem(tentacle, 1);
            Assert.Equal(3, body.inventory.GetItemCount(tentacle));
        }

        [Fact]
        public void BellyIsHandedItsBodyColouredForTheSkinAndSwellsWithGrowth()
        {
            // Spawn sets skin 1 before it gives the tentacle, so the belly is built with that skin
            // already in place.
            CharacterBody body = PluginFixture.Spawn("HuntressBody", 1, 1);
            BellyBehavior belly = body.modelLocator.modelTransform.GetComponentInChildren<BellyBehavior>();
            Assert.Same(body, belly.parentBody);
            Color color = belly.GetComponentInChildren<MeshRenderer>().material.color;
            Assert.Equal(0.196, color.r, 3);
            Assert.Equal(0.098, color.g, 3);
            Assert.Equal(0.157, color.b, 3);

            Transform mesh = belly.transform.GetChild(0);
            AssertScale(new Vector3(0.2f, 0.25f, 0.5f), mesh.localScale);
            // Each step runs the body's timers and then the belly's LateUpdate, as a frame would;
            // afterwards every axis must exceed its starting scale.
            for (int i = 0; i < 100; i++)
            {
                body.FixedUpdate();
                belly.LateUpdate();
            }
            Assert.True(mesh.localScale.x > 0.2f && mesh.localScale.y > 0.25f && mesh.localScale.z > 0.5f);
        }

        [Fact]
        public void BellyDisplayOffHidesTheBellyMesh()
        {
            // ShowBelly is static plugin state shared by every test in the collection, so the
            // finally block turns it back on even when an assert fails.
            SuspiciousTentacle.ShowBelly.Value = false;
            try
            {
                BellyBehavior belly = PluginFixture.Spawn("MercBody", 1).modelLocator.modelTransform.GetComponentInChildren<BellyBehavior>();
                Assert.False(belly.GetComponentInChildren<MeshRenderer>().enabled);
                Assert.Null(belly.parentBody);
            }
            finally
            {
                SuspiciousTentacle.ShowBelly.Value = true;
            }
        }
    }
}
