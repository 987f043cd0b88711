/*
 * Reads and writes a few per-user switches and a data path under one registry key, caching each
 * value in a static field. Each getter queries the registry once and keeps the result, falling
 * back to false or an empty string if the read throws. Each setter writes only when the value
 * differs, swallows write errors, then clears the cache so the next read goes back to the
 * registry. Off Windows NT the key is null, so reads yield false or null and writes do nothing.
 */
using System;
using Microsoft.Win32;

namespace Velletra.Base.Core
{
    public static class SystemSettings
    {
        /// <summary>
        /// Null on any platform other than Win32NT; every helper below checks this first.
        /// </summary>
        static string RegKeySource = Environment.OSVersion.Platform == PlatformID.Win32NT ? @"HKEY_CURRENT_USER\Software\Velletra" : // windows
                                      null; // no registry elsewhere; reads fall back to defaults

        // Cached per setting, reading registry is an expensive operation
        static bool? enableVerboseLoggingCache = null;
        public static bool EnableVerboseLogging
        {
            get
            {
                // A null cache means not read yet; once set, the value stays for the life of the
                // process, since this setting has no setter.
                if (enableVerboseLoggingCache != null)
                    return (bool)enableVerboseLoggingCache;

                try
                {
                    enableVerboseLoggingCache = GetEnableVerboseLogging();
                }
                catch (Exception ex)
                {
                    enableVerboseLoggingCache = false;
                }

                return (bool)enableVerboseLoggingCache;
            }
        }

        static bool GetEnableVerboseLogging()
        {
            if (RegKeySource == null)
                return false;

            // Registry.GetValue returns the default 0 when the value is missing and null when the
            // key is missing; only a DWORD, read as an int, that is non-zero counts as enabled.
            var v = Registry.GetValue(RegKeySource, "EnableVerboseLogging", 0);
            if (v != null && v is int asInt)
            {
                if (asInt != 0)
                    return true;
            }

            return false;
        }

        // Though it defaults to false, expect this to be changable (so we can cache a false value as reading the registry potentially all the time is perf-cliffy-ish)
        static bool? enableTaskLogExport = null;
        public static bool EnableTaskLogExport
        {
            get
            {
                if (enableTaskLogExport != null)
                    return (bool)enableTaskLogExport;

                try
                {
                    enableTaskLogExport = GetEnableTaskLogExport();
                }
                catch (Exception ex)
                {
                    enableTaskLogExport = false;
                }

                return (bool)enableTaskLogExport;
            }
            set
            {
                // Reading EnableTaskLogExport here may itself cause the first registry read, and
                // an unchanged value writes nothing.
                if (value != EnableTaskLogExport)
                {
                    try
                    {
                        SetEnableTaskLogExport(value);
                    }
                    catch { }

                    // The cache is cleared even if the write failed, so the next read reports what
                    // the registry actually holds.
                    enableTaskLogExport = null; // Next read will take the new value
                }
            }
        }

        static bool GetEnableTaskLogExport()
        {
            if (RegKeySource == null)
                return false;

            var v = Registry.GetValue(RegKeySource, "EnableTaskLogExport", 0);
            if (v != null && v is int asInt)
            {
                if (asInt != 0)
                    return true;
            }

            return false;
        }

        static void SetEnableTaskLogExport(bool v)
        {
            if (RegKeySource == null)
                return;

            // An int is stored as a DWORD, which is what the getter's int check expects.
            Registry.SetValue(RegKeySource, "EnableTaskLogExport", v ? 1 : 0);
        }

        // Same as task log
        static bool? enablePropertyLogExport = null;
        public static bool EnablePropertyLogExport
        {
            get
            {
                if (enablePropertyLogExport != null)
                    return (bool)enablePropertyLogExport;

                try
                {
                    enablePropertyLogExport = GetEnablePropertyLogExport();
                }
                catch (Exception ex)
                {
                    enablePropertyLogExport = false;
                }

                return (bool)enablePropertyLogExport;
            }
            set
            {
                if (value != EnablePropertyLogExport)
                {
                    try
                    {
                        SetEnablePropertyLogExport(value);
                    }
                    catch { }

                    enablePropertyLogExport = null; // Next read will take the new value
                }
            }
        }

        static bool GetEnablePropertyLogExport()
        {
            if (RegKeySource == null)
                return false;

            var v = Registry.GetValue(RegKeySource, "EnablePropertyLogExport", 0);
            if (v != null && v is int asInt)
            {
                if (asInt != 0)
                    return true;
            }

            return false;
        }

        static void SetEnablePropertyLogExport(bool v)
        {
            if (RegKeySource == null)
                return;

            Registry.SetValue(RegKeySource, "EnablePropertyLogExport", v ? 1 : 0);
        }

        // Is null or empty if we don't have one
        static bool dataPathOverrideSearched = false;
        /// <summary>
        /// The searched flag tells not read yet apart from read with no override, because a missing
        /// override is cached as null.
        /// </summary>
        static string dataPathOverride = null;
        public static string DataPathOverride
        {
            get
            {
                if (dataPathOverrideSearched)
                    return dataPathOverride;
                try{
                    // The flag is set before the read, so a read that throws is not retried and
                    // the value stays cached as an empty string.
                    dataPathOverrideSearched = true;
                    dataPathOverride = GetDataPathOverride();
                }
                catch(Exception ex)
                {
                    dataPathOverride = "";
                }

                return dataPathOverride;
            }
            set
            {
                if (value != DataPathOverride)
                {
                    try
                    {
                        SetDataPathOverride(value);
                    }
                    catch { }

                    // Both the flag and the value are reset so the next read queries the registry
                    // again, whether or not the write succeeded.
                    dataPathOverrideSearched = false; // Next read will take the new value
                    dataPathOverride = null;
                }
            }
        }

        public static string GetDataPathKey()
        {
            if (RegKeySource == null )
                return null;

            // Returns the key path with the value name appended, or null when there is no
            // registry.
            return RegKeySource + "/DataPathOverride";
        }

        static string GetDataPathOverride()
        {
            if (RegKeySource == null)
                return null;

            var v = Registry.GetValue(RegKeySource, "DataPathOverride", "");
            if(v != null && v is string vs)
            {
                // Blank or whitespace-only strings, and values that are not strings, count as no
                // override and come back as null.
                if (!string.IsNullOrWhiteSpace(vs))
                    return vs;
            }

            return null; // Null value if failed
        }

         static void SetDataPathOverride(string v)
        {
            if (RegKeySource == null)
                return;

            // The registry takes no null value; a blank one reads back as no override.
            Registry.SetValue(RegKeySource, "DataPathOverride", v ?? "");
        }
    }
}
