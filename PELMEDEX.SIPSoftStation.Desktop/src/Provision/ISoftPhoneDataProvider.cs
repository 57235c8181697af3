/*
 * Fetches a station configuration by URL, reports how the last fetch ended, and supplies
 * certificate paths.
 */
namespace PELMEDEX.SIPSoftStation.Provision
{
    public interface ISoftPhoneDataProvider
    {
        IProvisionConfig GetConfig(string url);
        ProvisionClientErrorCodes LastError { get; }
        Certificates GetCertificate();
    }
}
