// Stand-in for BepInEx.Configuration: a .cfg file really kept on disk, for running Rain Cycler without the game.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, ConfigEntryBase> entries = new Dictionary<string, ConfigEntryBase>();
        private readonly List<ConfigEntryBase> order = new List<ConfigEntryBase>();
        // values read from the file whose setting is not bound yet
        private readonly Dictionary<string, string> orphans = new Dictionary<string, string>();
        private readonly BepInPlugin owner;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = configPath;
            owner = ownerMetadata;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntryBase this[string section, string key]
        {
            get { return entries[Id(section, key)]; }
        }

        private static string Id(string section, string key) { return section + "\u0000" + key; }

        /// <summary>
        /// This stub does not check section or key, unlike BepInEx, which throws an
        /// ArgumentException for names holding characters such as '=', brackets or line breaks.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue(Id(section, key), out ConfigEntryBase existing)) return (ConfigEntry<T>)existing;
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (orphans.TryGetValue(Id(section, key), out string saved))
            {
                orphans.Remove(Id(section, key));
                entry.SetSerializedValue(saved);
            }
            entries[Id(section, key)] = entry;
            order.Add(entry);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            entries.TryGetValue(Id(section, key), out ConfigEntryBase found);
            entry = found as ConfigEntry<T>;
            return entry != null;
        }

        public void Reload()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int equals = line.IndexOf('=');
                if (equals < 0) continue;
                string key = line.Substring(0, equals).Trim();
                string value = line.Substring(equals + 1).Trim();
                if (entries.TryGetValue(Id(section, key), out ConfigEntryBase entry)) entry.SetSerializedValue(value);
                else orphans[Id(section, key)] = value;
            }
        }

        public void Save()
        {
            StringBuilder text = new StringBuilder();
            if (owner != null)
            {
                text.AppendLine("## Settings file was created by plugin " + owner.Name + " v" + owner.Version);
                text.AppendLine("## Plugin GUID: " + owner.GUID);
            }
            List<string> sections = new List<string>();
            foreach (ConfigEntryBase entry in order) if (!sections.Contains(entry.Section)) sections.Add(entry.Section);
            sections.Sort(StringComparer.Ordinal);
            foreach (string section in sections)
            {
                text.AppendLine().AppendLine("[" + section + "]");
                foreach (ConfigEntryBase entry in order)
                {
                    if (entry.Section != section) continue;
                    text.AppendLine().AppendLine("## " + entry.Description);
                    text.AppendLine("# Setting type: " + entry.SettingType.Name);
                    text.AppendLine("# Default value: " + ConfigEntryBase.Serialize(entry.DefaultValue, entry.SettingType));
                    text.AppendLine(entry.Key + " = " + entry.GetSerializedValue());
                }
            }
            foreach (KeyValuePair<string, string> orphan in orphans)
            {
                string[] parts = orphan.Key.Split('\u0000');
                text.AppendLine().AppendLine("[" + parts[0] + "]").AppendLine(parts[1] + " = " + orphan.Value);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        internal void OnSettingChanged()
        {
            if (SaveOnConfigSet) Save();
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, string section, string key, Type settingType, object defaultValue, string description)
        {
            ConfigFile = file;
            Section = section;
            Key = key;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public string Description { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() { return Serialize(BoxedValue, SettingType); }

        public void SetSerializedValue(string value)
        {
            try { BoxedValue = Deserialize(value, SettingType); }
            catch (Exception) { Console.WriteLine("[Warning:  BepInEx] Config value of setting \"" + Section + "." + Key + "\" could not be parsed and will be ignored: " + value); }
        }

        internal static string Serialize(object value, Type type)
        {
            if (value is bool flag) return flag ? "true" : "false";
            if (value is IFormattable formattable) return formattable.ToString(null, CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static object Deserialize(string value, Type type)
        {
            if (type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value, true);
            // This stub accepts any type with a TypeDescriptor converter, unlike BepInEx, whose
            // Bind throws an ArgumentException for a type its TOML converter does not support.
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
            : base(file, section, key, typeof(T), defaultValue, description)
        {
            value = defaultValue;
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get { return value; }
            set
            {
                // This stub sets the value as given, unlike BepInEx, which first clamps it to the
                // acceptable values in the entry's description before comparing.
                if (Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged();
            }
        }

        public override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }
    }
}
