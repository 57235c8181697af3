/*
 * Names the folder used for the provisioning cache. The folder is ProvisionCache under the given
 * folder, which by default is a subfolder of the user's local application data. Nothing is created
 * here.
 */
using System;
using System.IO;

namespace PELMEDEX.SIPSoftStation.Provision.Persistance
{
    public class LocalConfiguration : ILocalConfiguration
    {
        public LocalConfiguration()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PELMEDEX", "SIPSoftStation"))
        {
        }

        public LocalConfiguration(string folder)
        {
            CacheFolder = Path.Combine(folder, "ProvisionCache");
        }

        public string CacheFolder { get; private set; }
    }
}
