/*
 * A provisioning client that can be started and stopped.
 */
namespace PELMEDEX.SIPSoftStation.Provision
{
    public interface IProvisionClient
    {
        void Start();
        void Stop();
    }
}
