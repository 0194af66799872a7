// Plain stand-in for BepInEx 5, the mod loader that hosts the plug-in in the game.
// Only what LobbySort uses: the plug-in attribute, the plug-in base class, its settings file and its log.
using System;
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
        private readonly string path;

        public ConfigFile(string path)
        {
            this.path = path;
        }

        // Gives the value the file holds under [section] as "key = value", else the default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (!File.Exists(path))
                return entry;

            string currentSection = null;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                int equals = line.IndexOf('=');
                if (currentSection != section || equals < 0 || line.Substring(0, equals).Trim() != key)
                    continue;

                string value = line.Substring(equals + 1).Trim();
                entry.Value = typeof(T).IsEnum
                    ? (T)Enum.Parse(typeof(T), value, true)
                    : (T)Convert.ChangeType(value, typeof(T));
            }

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
