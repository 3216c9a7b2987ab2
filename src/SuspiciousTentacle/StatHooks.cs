/*
 * Lets subscribers scale a body's move speed: Init hooks RecalculateStats so that, after the
 * game's own recalculation, GetStatCoefficients is raised and the resulting moveSpeedMultAdd
 * multiplies moveSpeed.
 */
using System;
using RoR2;

namespace Aetherium.CoreModules
{
    public class StatHooks
    {
        public class StatHookEventArgs : EventArgs
        {
            public float moveSpeedMultAdd = 0f;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        public void Init()
        {
            On.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;
        }

        private static void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            orig(self);
            StatHookEventArgs args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(self, args);
            // If subscribers leave 0.3, a move speed of 7 becomes 9.1.
            self.moveSpeed *= 1 + args.moveSpeedMultAdd;
        }
    }
}
