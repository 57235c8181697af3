using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PELMEDEX.SIPSoftStation.Internal.Configuration
{
    /// <summary>
    /// Lists the language packs installed under a registry key (its value and subkey names are the
    /// culture names), in the machine's hive or else the user's.
    /// </summary>
    public class InstalledLanguagesComboBox : ComboBox
    {
        public CultureInfo SelectedCulture
        {
            get { return SelectedItem as CultureInfo; }
        }

        /// <summary>Selects language when it is installed; is disabled when no language is.</summary>
        public void Fill(string registryPath, string language)
        {
            Items.Clear();
            DisplayMember = "NativeName";
            using (var key = Registry.LocalMachine.OpenSubKey(registryPath) ?? Registry.CurrentUser.OpenSubKey(registryPath))
            {
                var names = key == null ? new string[0] : key.GetValueNames().Concat(key.GetSubKeyNames());
                foreach (var name in names.Where(n => !string.IsNullOrEmpty(n)).Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    try
                    {
                        Items.Add(CultureInfo.GetCultureInfo(name));
                    }
                    catch (CultureNotFoundException)
                    {
                        TraceTopics.Application.Warning("Ignoring language pack '{}', it is not a culture.", name);
                    }
                }
            }
            Enabled = Items.Count > 0;
            // Nothing is selected when the language is not among them, so committing keeps it.
            SelectedItem = Items.Cast<CultureInfo>().FirstOrDefault(c => string.Equals(c.Name, language, StringComparison.OrdinalIgnoreCase));
        }
    }
}
