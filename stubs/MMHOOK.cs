// Stand-in for the generated On.RoR2 hooks (MMHOOK): each event wraps the game's method, the last hook added runs first and is handed the next as orig.
using System;

namespace On.RoR2
{
    public static class CharacterBody
    {
        public delegate void orig_FixedUpdate(global::RoR2.CharacterBody self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, global::RoR2.CharacterBody self);
        public static event hook_FixedUpdate FixedUpdate;

        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);
        public static event hook_RecalculateStats RecalculateStats;

        public delegate void orig_OnBuffFinalStackLost(global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef);
        public delegate void hook_OnBuffFinalStackLost(orig_OnBuffFinalStackLost orig, global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef);
        public static event hook_OnBuffFinalStackLost OnBuffFinalStackLost;

        public delegate void orig_OnClientBuffsChanged(global::RoR2.CharacterBody self);
        public delegate void hook_OnClientBuffsChanged(orig_OnClientBuffsChanged orig, global::RoR2.CharacterBody self);
        public static event hook_OnClientBuffsChanged OnClientBuffsChanged;

        /// <summary>
        /// Only the orig delegate is declared for this method, with no hook delegate or event,
        /// while MMHOOK generates all three for each hooked method.
        /// </summary>
        public delegate void orig_OnInventoryChanged(global::RoR2.CharacterBody self);

        internal static void CallFixedUpdate(orig_FixedUpdate orig, global::RoR2.CharacterBody self)
        {
            Chain(orig, FixedUpdate, (next, hook) => body => hook(next, body))(self);
        }

        internal static void CallRecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self)
        {
            Chain(orig, RecalculateStats, (next, hook) => body => hook(next, body))(self);
        }

        internal static void CallOnBuffFinalStackLost(orig_OnBuffFinalStackLost orig, global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef)
        {
            Chain(orig, OnBuffFinalStackLost, (next, hook) => (body, buff) => hook(next, body, buff))(self, buffDef);
        }

        internal static void CallOnClientBuffsChanged(orig_OnClientBuffsChanged orig, global::RoR2.CharacterBody self)
        {
            Chain(orig, OnClientBuffsChanged, (next, hook) => body => hook(next, body))(self);
        }

        private static TOrig Chain<TOrig, THook>(TOrig orig, THook hooks, Func<TOrig, THook, TOrig> wrap) where THook : Delegate
        {
            if (hooks != null)
            {
                foreach (THook hook in hooks.GetInvocationList())
                {
                    orig = wrap(orig, hook);
                }
            }
            return orig;
        }
    }

    /// <summary>
    /// This class holds only orig delegates, so no CharacterMaster method can be hooked through it,
    /// unlike MMHOOK's events for each method.
    /// </summary>
    public static class CharacterMaster
    {
        public delegate void orig_OnBodyStart(global::RoR2.CharacterMaster self, global::RoR2.CharacterBody body);
        public delegate global::RoR2.CharacterBody orig_SpawnBody(global::RoR2.CharacterMaster self, global::UnityEngine.Vector3 position, global::UnityEngine.Quaternion rotation);
    }
}
