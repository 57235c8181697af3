/*
 * Gives the file paths of the station's trusted certificate, private key and own certificate. All
 * three are in one folder under the user's local application data. Nothing here checks that the
 * files exist.
 */
using System;
using System.IO;

namespace PELMEDEX.SIPSoftStation.Provision
{
    /// <summary>Where the station's certificate files for TLS and SRTP are kept.</summary>
    public class Certificates
    {
        /// <summary>
        /// Built once, when the class is first used; Instance always returns this object.
        /// </summary>
        private static readonly Certificates _Instance = new Certificates(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PELMEDEX", "SIPSoftStation", "Certificates"));

        private Certificates(string folder)
        {
            TrustedCertificatePath = Path.Combine(folder, "trusted.pem");
            PrivateKeyPath = Path.Combine(folder, "station.key");
            CertificatePath = Path.Combine(folder, "station.pem");
        }

        public static Certificates Instance()
        {
            return _Instance;
        }

        public string TrustedCertificatePath { get; private set; }
        public string PrivateKeyPath { get; private set; }
        public string CertificatePath { get; private set; }
    }
}
