// Stand-in for BepInEx, the plugin loader: only the members that src/ and the example call. A
// plugin's settings live in BepInEx/config/<GUID>.cfg under the folder the host runs in; its log
// is printed to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _name;

        public ManualLogSource(string name) { _name = name; }

        public void LogInfo(object data) { Log("Info", data); }
        public void LogWarning(object data) { Log("Warning", data); }
        public void LogError(object data) { Log("Error", data); }

        private void Log(string level, object data)
        {
            // Prints straight to the console, unlike BepInEx, which hands each message to its log
            // listeners, among them the console and the log file.
            Console.WriteLine("[" + level + ": " + _name + "] " + data);
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueList<T> : AcceptableValueBase
    {
        private readonly T[] _values;

        public AcceptableValueList(params T[] acceptableValues) { _values = acceptableValues; }

        public override string ToDescriptionString()
        {
            return "# Acceptable values: " + string.Join(", ", _values);
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key;
        internal ConfigDescription Description;
        internal abstract object BoxedValue { get; set; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        public event EventHandler SettingChanged;

        /// <summary>A new value raises SettingChanged.</summary>
        public T Value
        {
            get { return _value; }
            set
            {
                if (Equals(_value, value)) return;
                _value = value;
                // Only raises the event. BepInEx's ConfigFile also saves the file when a value
                // changes, by default, but this stub never rewrites a file that was already there.
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override object BoxedValue
        {
            get { return _value; }
            // A value read from the file is converted and kept even when it is not among the
            // entry's acceptable values. BepInEx's entry would replace such a value with the first
            // acceptable one.
            set { _value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture); }
        }
    }

    public class ConfigFile
    {
        private readonly string _path;
        private readonly bool _missing;
        private readonly Dictionary<string, string> _written = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        /// <summary>Reads the values a user wrote in the file, if it is there.</summary>
        public ConfigFile(string path)
        {
            _path = path;
            _missing = !File.Exists(path);
            if (_missing) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && equals > 0)
                    _written[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        /// <summary>A key already bound gives its entry; a missing file is written anew.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            foreach (ConfigEntryBase bound in _entries)
                if (bound.Section == section && bound.Key == key) return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = description };
            string written;
            entry.BoxedValue = _written.TryGetValue(section + "." + key, out written) ? written : (object)defaultValue;
            _entries.Add(entry);
            // Writes the file only when it was missing at load. BepInEx saves on every Bind, by
            // default.
            if (_missing) Save();
            return entry;
        }

        private void Save()
        {
            var text = new StringBuilder();
            string section = null;
            foreach (ConfigEntryBase entry in _entries)
            {
                if (entry.Section != section) text.Append("[" + (section = entry.Section) + "]\n\n");
                // BepInEx also writes "# Setting type" and "# Default value" lines, which this
                // stub leaves out.
                text.Append("## " + entry.Description.Description + "\n");
                if (entry.Description.AcceptableValues != null)
                    text.Append(entry.Description.AcceptableValues.ToDescriptionString() + "\n");
                text.Append(entry.Key + " = " + Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture) + "\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, text.ToString());
        }
    }
}
