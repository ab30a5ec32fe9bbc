// Stand-in for BepInEx 5, the plug-in loader: the plug-in base class and attribute, the config file,
// the list of loaded plug-ins and the log. Config files are read and written for real; the host in
// Host/ does the loading.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// Version is taken but dropped here, and there is no Version property, unlike BepInEx,
        /// which parses it into one.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
        public string GUID { get; }
        public string Name { get; }
    }

    public static class Paths
    {
        /// <summary>Where config files live: BepInEx/config under the working folder.</summary>
        public static string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
            Logger = new ManualLogSource(info.Name);
        }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    /// <summary>
    /// Holds no data in this stub, unlike BepInEx, where it carries the plug-in's metadata and
    /// instance; only the GUID keys of PluginInfos mean anything here.
    /// </summary>
    public sealed class PluginInfo { }

    public static class Chainloader
    {
        /// <summary>The loaded plug-ins by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        /// <summary>Where every source writes, as BepInEx's console does.</summary>
        public static TextWriter Output = Console.Out;
        private readonly string _name;
        public ManualLogSource(string sourceName) => _name = sourceName;
        /// <summary>
        /// Writes straight to Output instead of through BepInEx's log listeners, and only the info
        /// level exists.
        /// </summary>
        public void LogInfo(object? data) => Output.WriteLine($"[Info : {_name}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string _path;
        // Raw values by section and key. Values that nothing binds are kept, so saving loses none.
        private readonly Dictionary<string, Dictionary<string, string>> _values = new();
        private readonly Dictionary<string, string> _descriptions = new();
        private readonly Dictionary<string, object> _entries = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            _path = configPath;
            var section = "";
            if (File.Exists(configPath))
                foreach (var line in File.ReadAllLines(configPath).Select(line => line.Trim()))
                {
                    var equals = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (!line.StartsWith("#") && equals > 0)
                        Set(section, line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
                }
            if (saveOnInit) Save();
        }

        /// <summary>The saved value when the file has one, else the default; the file is saved. Binding
        /// the same key again returns the same entry.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (_entries.TryGetValue(section + "\n" + key, out var bound)) return (ConfigEntry<T>)bound;
            _descriptions[section + "\n" + key] = description;
            var value = _values.TryGetValue(section, out var keys) && keys.TryGetValue(key, out var raw)
                ? (T)Parse(typeof(T), raw) : defaultValue;
            var entry = new ConfigEntry<T>(this, section, key, value);
            _entries[section + "\n" + key] = entry;
            Set(section, key, Write(value));
            Save();
            return entry;
        }

        internal void Set(string section, string key, string raw)
        {
            if (!_values.TryGetValue(section, out var keys)) _values[section] = keys = new Dictionary<string, string>();
            keys[key] = raw;
        }

        internal void Save()
        {
            var lines = new List<string>();
            foreach (var section in _values)
            {
                lines.Add("[" + section.Key + "]");
                foreach (var entry in section.Value)
                {
                    // Each description is written as one '#' line, and the file gets no header and
                    // no type or default-value lines, unlike the files BepInEx writes.
                    if (_descriptions.TryGetValue(section.Key + "\n" + entry.Key, out var description)) lines.Add("# " + description);
                    lines.Add(entry.Key + " = " + entry.Value);
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, lines);
        }

        private static object Parse(Type type, string raw)
            => type == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(raw)
                : type.IsEnum ? Enum.Parse(type, raw, true) : Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);

        internal static string Write(object? value)
            => value is KeyboardShortcut shortcut ? shortcut.Serialize() : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T>
    {
        private readonly ConfigFile _file;
        private readonly string _section, _key;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T value)
        {
            _file = file;
            _section = section;
            _key = key;
            _value = value;
        }

        /// <summary>Setting a new value saves the file and raises SettingChanged.</summary>
        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                _file.Set(_section, _key, ConfigFile.Write(value));
                _file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler? SettingChanged;
    }

    /// <summary>A main key and the modifiers held with it, saved as "Main + Modifier + ...".</summary>
    public readonly struct KeyboardShortcut
    {
        private readonly KeyCode[] _keys;
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) => _keys = new[] { mainKey }.Concat(modifiers).ToArray();
        public KeyCode MainKey => _keys?[0] ?? KeyCode.None;
        public IEnumerable<KeyCode> Modifiers => _keys?.Skip(1) ?? Enumerable.Empty<KeyCode>();
        public string Serialize() => string.Join(" + ", _keys ?? new[] { KeyCode.None });
        /// <summary>
        /// Text that does not parse throws here, unlike BepInEx, which logs the failure and returns
        /// an empty shortcut.
        /// </summary>
        public static KeyboardShortcut Deserialize(string text)
        {
            var keys = text.Split('+').Select(key => (KeyCode)Enum.Parse(typeof(KeyCode), key.Trim(), true)).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }
}
