/*
 * Keeps one file per configuration URL in the cache folder. The file name is derived from a hash
 * of the URL. Get and Put read and write the text of the file. Last is held in memory only and is
 * never written to disk.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PELMEDEX.SIPSoftStation.Internal;

namespace PELMEDEX.SIPSoftStation.Provision.Persistance
{
    /// <summary>Keeps each URL's configuration in a file of the local configuration's cache folder.</summary>
    public class ProvisionDataCache : IProvisionDataCache
    {
        private readonly ILocalConfiguration _localConfiguration;

        public ProvisionDataCache()
            : this(new LocalConfiguration())
        {
        }

        public ProvisionDataCache(ILocalConfiguration localConfiguration)
        {
            _localConfiguration = localConfiguration;
        }

        public IProvisionConfig Last { get; set; }

        /// <summary>
        /// Returns null when nothing has been cached for this URL.
        /// </summary>
        public string Get(string url)
        {
            var file = FileFor(url);
            return File.Exists(file) ? File.ReadAllText(file, Encoding.UTF8) : null;
        }

        public void Put(string url, string configuration)
        {
            // The folder is created if needed. Any failure is traced and swallowed, so a failed
            // write only means no cached copy.
            try
            {
                Directory.CreateDirectory(_localConfiguration.CacheFolder);
                File.WriteAllText(FileFor(url), configuration, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                TraceTopics.Provision.Exception(ex, "Unable to keep the configuration of {}.", url);
            }
        }

        private string FileFor(string url)
        {
            using (var sha = SHA1.Create())
            {
                // A null URL hashes as an empty one and shares its file. URLs that differ only in
                // case get different files.
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(url ?? string.Empty));
                // The name is the SHA-1 digest as 40 uppercase hex digits, followed by ".xml".
                return Path.Combine(_localConfiguration.CacheFolder, BitConverter.ToString(hash).Replace("-", string.Empty) + ".xml");
            }
        }
    }
}
