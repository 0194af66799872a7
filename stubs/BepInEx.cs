// Plain stand-in for BepInEx 5, the mod loader that hosts the plug-in in the game.
// Only what LobbySort uses: the plug-in attribute, the plug-in base class, its settings file and its log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin plugin = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", plugin.GUID + ".cfg"));
            Logger = new ManualLogSource(plugin.Name);
        }

        protected ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        // What the file holds: "key = value" lines by [section] and key.
        private readonly Dictionary<(string, string), string> values = new Dictionary<(string, string), string>();

        public ConfigFile(string path)
        {
            if (!File.Exists(path))
                return;

            string section = null;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (equals >= 0)
                    values[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        // Gives the value the file holds under [section] as "key = value", else the default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // The description is ignored and nothing is written back, whereas BepInEx writes each
            // bound entry, with its description, to the file.
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (values.TryGetValue((section, key), out string value))
                entry.Value = typeof(T).IsEnum
                    ? (T)Enum.Parse(typeof(T), value, true)
                    : (T)Convert.ChangeType(value, typeof(T));

            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string name;

        public ManualLogSource(string name)
        {
            this.name = name;
        }

        public void LogInfo(object data)
        {
            Console.WriteLine($"[Info   :{name}] {data}");
        }
    }
}
