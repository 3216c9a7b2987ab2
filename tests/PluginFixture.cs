/*
 * Gives every test class in the Plugin collection the one shared plugin. It also offers two
 * helpers: Spawn builds a master and its body and hands them tentacles, and Step runs a body's
 * FixedUpdate a given number of times.
 */
using System.IO;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace SuspiciousTentacle.Tests
{
    // Starts the plugin once, as BepInEx does, after writing its settings file: short growth, lunar eggs on.
    public class PluginFixture
    {
        public static readonly string ConfigPath = Path.Combine("BepInEx", "config", "com.SyraRio.SuspiciousTentacle.cfg");

        public PluginFixture()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            // The file is written before Start so that the plugin reads these values; StartTests
            // expects the growth time of 3 from here.
            File.WriteAllText(ConfigPath, "[Config]\nEnable Lunar Eggs = true\nEgg Growth Time = 3\n");
            Plugin = new GameObject("BepInEx_Manager").AddComponent<SuspiciousTentacle>();
            Plugin.Start();
            // Tests that switch the server flag off turn it back on before they end.
            NetworkServer.active = true;
        }

        public SuspiciousTentacle Plugin { get; }

        public static CharacterBody Spawn(string bodyName, int tentacles, uint skin = 0)
        {
            CharacterMaster master = new GameObject(bodyName + "Master").AddComponent<CharacterMaster>();
            master.bodyName = bodyName;
            CharacterBody body = master.SpawnBody(Vector3.zero, Quaternion.identity);
            // The skin is set before the tentacles are given, since giving them fires
            // OnInventoryChanged, which builds the displays.
            body.skinIndex = skin;
            master.inventory.GiveItem(ItemCatalog.FindItemIndex("SUSPICIOUSTENTACLE_NAME"), tentacles);
            return body;
        }

        public static void Step(CharacterBody body, int steps)
        {
            for (int i = 0; i < steps; i++)
            {
                body.FixedUpdate();
            }
        }
    }

    /// <summary>
    /// Ties the Plugin collection name to one PluginFixture shared by all its classes, which also
    /// keeps those classes from running in parallel.
    /// </summary>
    [CollectionDefinition("Plugin")]
    public class PluginCollection : ICollectionFixture<PluginFixture>
    {
    }
}
