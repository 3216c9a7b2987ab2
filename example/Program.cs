/*
 * Reads up to four arguments (body name, tentacle count, seconds, skin index), starts the plugin
 * and prints every registered item, then spawns one body with that skin and tentacle count. After
 * listing the model's child objects and finding the belly component, it steps the body, and the
 * belly if there is one, at the fixed timestep. It prints growth stacks, move speed and belly
 * scale once per simulated second.
 */
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SuspiciousTentacle.Example
{
    // The host's part: BepInEx adds the plugin, Unity starts it, the game runs as server and steps the survivor.
    public static class Program
    {
        public static void Main(string[] args)
        {
            string bodyName = args.Length > 0 ? args[0] : "CommandoBody";
            int tentacles = args.Length > 1 ? int.Parse(args[1]) : 1;
            int seconds = args.Length > 2 ? int.Parse(args[2]) : 70;
            uint skin = args.Length > 3 ? uint.Parse(args[3]) : 0;

            SuspiciousTentacle plugin = new GameObject("BepInEx_Manager").AddComponent<SuspiciousTentacle>();
            // AddComponent only sends Awake, so Start is called by hand before the registered
            // items are listed.
            plugin.Start();
            NetworkServer.active = true;
            for (int i = 0; i < ItemCatalog.itemCount; i++)
            {
                ItemDef itemDef = ItemCatalog.GetItemDef((ItemIndex)i);
                Console.WriteLine("Item registered: " + Language.GetString(itemDef.nameToken) + " (" + itemDef.tier + ")");
            }

            CharacterMaster master = new GameObject(bodyName + "Master").AddComponent<CharacterMaster>();
            master.bodyName = bodyName;
            CharacterBody body = master.SpawnBody(Vector3.zero, Quaternion.identity);
            body.skinIndex = skin;
            // Looks the item up by its ItemDef name, the same key ItemAPI.Add checks for
            // duplicates, and gives tentacles stacks of it.
            master.inventory.GiveItem(ItemCatalog.FindItemIndex("SUSPICIOUSTENTACLE_NAME"), tentacles);

            Transform model = body.modelLocator.modelTransform;
            for (int i = 0; i < model.childCount; i++)
            {
                Console.WriteLine("Display on " + model.name + ": " + model.GetChild(i).name + " scale " + model.GetChild(i).localScale);
            }
            BellyBehavior belly = model.GetComponentInChildren<BellyBehavior>();
            MeshRenderer bellyMesh = belly ? belly.GetComponentInChildren<MeshRenderer>() : null;
            if (belly)
            {
                Console.WriteLine("Belly colour " + bellyMesh.material.color + ", shown " + bellyMesh.enabled);
            }

            BuffIndex growth = BuffCatalog.FindBuffIndex("SuspiciousTentacle: Egg Growth Timer");
            // With fixedDeltaTime at 0.02 this is 50, so the default 70 seconds runs 3500 steps.
            int stepsPerSecond = (int)Math.Round(1f / Time.fixedDeltaTime);
            // Makes each LateUpdate advance by the same time as one fixed step.
            Time.deltaTime = Time.fixedDeltaTime;
            for (int step = 1; step <= seconds * stepsPerSecond; step++)
            {
                body.FixedUpdate();
                if (belly)
                {
                    belly.LateUpdate();
                }
                if (step % stepsPerSecond == 0)
                {
                    Console.WriteLine("t=" + step / stepsPerSecond + "s growth stacks " + body.GetBuffCount(growth) + ", move speed " + body.moveSpeed.ToString("F3") + (belly ? ", belly scale " + bellyMesh.transform.localScale : ""));
                }
            }
        }
    }
}
