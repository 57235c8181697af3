/*
 * Reads and writes user settings under one root key of HKEY_CURRENT_USER and under per-station
 * subkeys of it. Station values are read and written in batches through OpenStation. Reads return
 * null for anything that is missing or is not of the requested type. Writes store a null value as
 * an empty string.
 */
using System;
using Microsoft.Win32;

namespace PELMEDEX.SIPSoftStation.Internal
{
    /// <summary>
    /// Keeps the settings under HKCU\Software\Interactive Intelligence\PureCloud Softphone, the key
    /// that LoadStationId opens. A string array is stored as a multi-string; anything else as its
    /// string form, so a bool reads back as "True" or "False".
    /// </summary>
    public class RegistryKeyService : IRegistryKeyService
    {
        public const string ROOT_KEY = @"Software\Interactive Intelligence\PureCloud Softphone";

        /// <summary>
        /// Returns null when the root key or the value is absent, or when the value is not a
        /// string.
        /// </summary>
        public string GetRootValue(string name)
        {
            using (var root = Registry.CurrentUser.OpenSubKey(ROOT_KEY))
                return root == null ? null : root.GetValue(name) as string;
        }

        public void SetRootValue(string name, string value)
        {
            // CreateSubKey opens the key, or creates it if it does not exist yet, so this write
            // never lacks a key.
            using (var root = Registry.CurrentUser.CreateSubKey(ROOT_KEY))
                root.SetValue(name, value ?? string.Empty);
        }

        public T GetStationValue<T>(string station, string name) where T : class
        {
            // Returns the value of the single name asked for, or null.
            return GetStationValues<T>(station, name)[0];
        }

        /// <summary>Answers in the order asked, with null for a missing value.</summary>
        public T[] GetStationValues<T>(string station, params string[] names) where T : class
        {
            // Every slot starts as null, and without a key the loop does not run. A missing
            // station therefore gives an array of nulls as long as names.
            var values = new T[names.Length];
            using (var key = OpenStation(station, false, RegistryKeyCreationMode.OpenIfExists))
            {
                for (int i = 0; key != null && i < names.Length; i++)
                    values[i] = key.GetValue(names[i]) as T;
            }
            return values;
        }

        public void SetStationValue<T>(string station, string name, T value, RegistryKeyCreationMode mode)
        {
            SetStationValues(station, new[] { name }, new[] { value }, mode);
        }

        /// <summary>
        /// Under OpenIfExists an absent station key makes OpenStation return null, and nothing is
        /// written. Names and values are paired by index.
        /// </summary>
        public void SetStationValues<T>(string station, string[] names, T[] values, RegistryKeyCreationMode mode)
        {
            using (var key = OpenStation(station, true, mode))
            {
                for (int i = 0; key != null && i < names.Length; i++)
                {
                    object value = values[i];
                    if (value is string[])
                        key.SetValue(names[i], value, RegistryValueKind.MultiString);
                    else
                        key.SetValue(names[i], value == null ? string.Empty : Convert.ToString(value));
                }
            }
        }

        private static RegistryKey OpenStation(string station, bool writable, RegistryKeyCreationMode mode)
        {
            // A null or empty station never falls back to the root key itself.
            if (string.IsNullOrEmpty(station))
                return null;
            var path = ROOT_KEY + @"\" + station;
            var key = Registry.CurrentUser.OpenSubKey(path, writable);
            if (key == null && mode == RegistryKeyCreationMode.CreateNewIfNotFound)
                key = Registry.CurrentUser.CreateSubKey(path);
            return key;
        }
    }
}
