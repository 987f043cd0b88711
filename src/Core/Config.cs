/*
 * Keeps named sets of string settings loaded from a plain text file and writes them back. The
 * constructor reads words split on tabs, newlines, semicolons and spaces, skipping '#' comments: a
 * word in brackets starts a set, and otherwise three words give a name, a separator and a value,
 * with '_' standing for an empty value. Every stored Setting is hooked to InvokeConfigChangeEvent,
 * which marks the map dirty and raises ConfigChangeEvent, so Get, both Set overloads and changes
 * that raise a returned setting's ChangedEvent all feed Save.
 */
using Velletra.Base.Serialization;
using Velletra.Base.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Velletra.Base.Core
{
    public class Config
    {
        // dirt simple config file support

        // NAME VALUE

        public Dictionary<string, Dictionary<string, Setting<string>>> configMap = new Dictionary<string, Dictionary<string, Setting<string>>>();

        public delegate void ConfigChangeDelegate(string set, string key);
        public event ConfigChangeDelegate ConfigChangeEvent;
        public string fullpathFn;
        /// <summary>
        /// Set by every change event and cleared by Save, so a second Save with no change in
        /// between writes nothing.
        /// </summary>
        bool dirty = false;

        public void InvokeConfigChangeEvent(string set, string key)
        {
            dirty = true;
            ConfigChangeEvent?.Invoke(set, key);
        }

        public Config(string configPath)
        {
            // A missing file or a null or blank path leaves the map empty instead of failing; Save
            // writes to a missing file's path, but throws on a null or blank one once a value changed.
            fullpathFn = configPath;
            if (string.IsNullOrWhiteSpace(configPath))
                return;

            if (!File.Exists(configPath))
                return;

            SimpleFormatReader reader = new SimpleFormatReader();
            reader.Delimiters = new char[] { '\t', '\r', '\n', ';', ' ' };
            reader.CommentChar = '#';
            reader.OpenFile(configPath);

            string set = "default";

            while (!reader.IsEOF)
            {
                string nName = reader.ReadWord();
                if (nName == null || reader.IsEOF)
                    break;
                // set?
                if (nName.StartsWith("["))
                {
                    // Drops the first and last characters, so "[video]" becomes set "video" for
                    // the entries after it.
                    set = nName.Substring(1, nName.Length - 2);
                    continue;
                }

                // The middle word is discarded whatever it is, so an entry without a separator
                // word would take its value as the separator.
                reader.ReadWord(); // '='
                string value = reader.ReadWord();
                if (value == "_")
                    value = "";

                if (!configMap.ContainsKey(set))
                    configMap.Add(set, new Dictionary<string, Setting<string>>());

                // A key repeated in the file keeps one setting holding the later value.
                if (configMap[set].ContainsKey(nName))
                {
                    configMap[set][nName].Value = value;
                }
                else
                {
                    Setting<string> s = new Setting<string>(value);

                    // Copies for the closure: set is declared outside the loop, so capturing it
                    // directly would report every key under the last set read.
                    string curset = set;
                    string curkey = nName;

                    s.ChangedEvent += (v, o) => InvokeConfigChangeEvent(curset, curkey);
                    configMap[set].Add(nName, s);
                }
            }

        }
        public void Save()
        {
            // Writes only after a change event. A key added by Get counts once its value changes.
            if (!dirty)
                return;
            dirty = false;

            // Overwrites the whole file in ASCII, in the dictionaries' enumeration order; a null
            // or empty value is written as "_" so the reader turns it back into an empty string.
            StreamWriter m = new StreamWriter(fullpathFn, false, Encoding.ASCII);
            m.WriteLine("# Simple Configuration File");
            m.WriteLine();
            foreach (var set in configMap)
            {
                m.WriteLine("[" + set.Key + "]");
                foreach (var o in set.Value)
                    m.WriteLine("\t" + o.Key + " = " + (string.IsNullOrEmpty((string)o.Value) ? "_" : (string)o.Value));
                m.WriteLine();
            }

            m.Close();
        }

        /// <summary>
        /// Creates the set and key on first use with defaultValue, then returns the stored setting
        /// itself, so callers see later changes; adding a key this way raises no change event.
        /// </summary>
        public ISetting<string> Get(string set, string data, string defaultValue)
        {
            if (!configMap.ContainsKey(set))
                configMap.Add(set, new Dictionary<string, Setting<string>>());
            if (!configMap[set].ContainsKey(data))
                configMap[set].Add(data, NewSetting(set, data, defaultValue));

            return configMap[set][data];
        }

        /// <summary>
        /// A setting for a key not read from the file, reporting its changes like those that were.
        /// </summary>
        Setting<string> NewSetting(string set, string key, string value)
        {
            var s = new Setting<string>(value);
            s.ChangedEvent += (v, o) => InvokeConfigChangeEvent(set, key);
            return s;
        }

        public void Set(string set, string data, string value)
        {
            if (!configMap.ContainsKey(set))
                configMap.Add(set, new Dictionary<string, Setting<string>>());
            if (!configMap[set].ContainsKey(data))
                configMap[set].Add(data, NewSetting(set, data, value));
            else
                configMap[set][data].Value = value;

            // Raised even when the value is unchanged, so any Set call makes the next Save write.
            InvokeConfigChangeEvent(set, data);
        }

        public void Set(string set, string data, System.ValueType value)
        {
            if (!configMap.ContainsKey(set))
                configMap.Add(set, new Dictionary<string, Setting<string>>());
            if (!configMap[set].ContainsKey(data))
                configMap[set].Add(data, NewSetting(set, data, value.ToString()));
            else
                configMap[set][data].Value = value.ToString();
            InvokeConfigChangeEvent(set, data);
        }
    }
}
