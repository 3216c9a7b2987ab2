// Stand-in for the BepInEx loader: plugin attributes and a working settings file at BepInEx/config/<GUID>.cfg under the game's folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID;
        public string Name;
        public string Version;

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1
        }

        public string DependencyGUID;
        public DependencyFlags Flags;

        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected Configuration.ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            // This path is relative to the working directory, while BepInEx roots it at its own
            // absolute config folder.
            Config = new Configuration.ConfigFile(Path.Combine("BepInEx", "config", guid + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value only changes the property here, unlike BepInEx, where setting it raises
        /// SettingChanged and can save the file.
        /// </summary>
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> written = new Dictionary<string, string>();
        private readonly List<string[]> bound = new List<string[]>();

        public ConfigFile(string path)
        {
            this.path = path;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text.Substring(1, text.Length - 2);
                }
                else if (!text.StartsWith("#") && equals > 0)
                {
                    written[section + "\n" + text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            if (written.TryGetValue(section + "\n" + key, out string text))
            {
                // A value that fails to convert makes Convert.ChangeType throw here, whereas
                // BepInEx logs a warning and keeps the default.
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            bound.Add(new[] { section, key, description, Format(defaultValue), Format(entry.Value) });
            Save();
            return entry;
        }

        private static string Format(object value)
        {
            return value is bool ? value.ToString().ToLowerInvariant() : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            List<string> lines = new List<string>();
            foreach (IGrouping<string, string[]> section in bound.GroupBy(entry => entry[0]))
            {
                lines.Add("[" + section.Key + "]");
                foreach (string[] entry in section)
                {
                    lines.Add("");
                    lines.Add("## " + entry[2]);
                    lines.Add("# Default value: " + entry[3]);
                    lines.Add(entry[1] + " = " + entry[4]);
                }
                lines.Add("");
            }
            File.WriteAllLines(path, lines);
        }
    }
}
