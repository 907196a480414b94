// Stand-in for the BepInEx mod loader (Core and Unity.IL2CPP): plug-in metadata, a config file
// that really writes and reads its .cfg, log sources that print, and the IL2CPP plug-in base.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public static class Paths
    {
        /// <summary>The folder that holds the plug-ins' config files.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Only three levels exist here. BepInEx's LogLevel is a flags enum that also has None, Fatal,
    /// Message, Debug and All.
    /// </summary>
    public enum LogLevel { Error, Warning, Info }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }

        /// <summary>Every line written, for whoever reads the log (the console, a test).</summary>
        public static event Action<string> LineWritten;

        /// <summary>
        /// This stub prints straight to the console and raises LineWritten. BepInEx instead hands
        /// each entry to its registered log listeners.
        /// </summary>
        public void Log(LogLevel level, object data)
        {
            var line = $"[{level}: {SourceName}] {data}";
            Console.WriteLine(line);
            LineWritten?.Invoke(line);
        }

        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition
    {
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changed) { ChangedSetting = changed; }
        public ConfigEntryBase ChangedSetting { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, string description)
        {
            ConfigFile = file;
            Definition = definition;
            Description = description;
        }
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public string Description { get; }
        public abstract object BoxedValue { get; set; }
        public abstract Type SettingType { get; }

        internal string GetSerializedValue() => Convert.ToString(BoxedValue, CultureInfo.InvariantCulture);

        internal void SetSerializedValue(string text)
        {
            // A value that fails to convert is dropped silently here, and enums don't convert
            // through Convert.ChangeType at all. BepInEx parses through its TomlTypeConverter,
            // which reads enums, and it logs a warning for a value it can't parse.
            try { BoxedValue = Convert.ChangeType(text, SettingType, CultureInfo.InvariantCulture); }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;
        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, string description)
            : base(file, definition, description) { value = defaultValue; }

        public override Type SettingType => typeof(T);

        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    /// <summary>A .cfg file of [Section] headers and Key = value lines.</summary>
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> entries = new();
        private readonly Dictionary<(string, string), string> orphans = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var existing = entries.FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key);
            if (existing != null) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, description);
            entries.Add(entry);
            if (orphans.Remove((section, key), out var text))
            {
                bool save = SaveOnConfigSet;
                SaveOnConfigSet = false;
                entry.SetSerializedValue(text);
                SaveOnConfigSet = save;
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>Reads the file again; each bound setting whose value changed raises SettingChanged.</summary>
        public void Reload()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line[1..^1]; continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                string key = line[..eq].Trim(), text = line[(eq + 1)..].Trim();
                var entry = entries.FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key);
                if (entry != null) entry.SetSerializedValue(text);
                else orphans[(section, key)] = text;
            }
        }

        public void Save()
        {
            var dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            using var w = new StreamWriter(ConfigFilePath);
            var all = entries.Select(e => (e.Definition.Section, e.Definition.Key, Text: e.GetSerializedValue(), e.Description))
                .Concat(orphans.Select(o => (o.Key.Item1, o.Key.Item2, Text: o.Value, Description: (string)null)));
            foreach (var group in all.GroupBy(e => e.Item1).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                w.WriteLine($"[{group.Key}]");
                w.WriteLine();
                foreach (var (_, key, text, description) in group)
                {
                    // Only the description is written above each key. BepInEx also writes the
                    // setting type and the default value as comment lines.
                    if (description != null) w.WriteLine("## " + description.Replace("\n", "\n## "));
                    w.WriteLine($"{key} = {text}");
                    w.WriteLine();
                }
            }
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
            if (SaveOnConfigSet) Save();
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        private static UnityEngine.GameObject manager;

        protected BasePlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Log = Logging.Logger.CreateLogSource(meta?.Name ?? GetType().Name);
            Config = new Configuration.ConfigFile(Path.Combine(Paths.ConfigPath, (meta?.GUID ?? GetType().Name) + ".cfg"), false);
        }

        public Logging.ManualLogSource Log { get; }
        public Configuration.ConfigFile Config { get; }

        public abstract void Load();

        /// <summary>Adds a behaviour of the plug-in's to the loader's own game object.</summary>
        public T AddComponent<T>() where T : UnityEngine.Component
        {
            manager ??= new UnityEngine.GameObject("BepInEx_Manager");
            Il2CppInterop.Runtime.Injection.ClassInjector.RegisterTypeInIl2Cpp(typeof(T));
            return manager.AddComponent<T>();
        }
    }
}
