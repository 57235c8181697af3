using PELMEDEX.Components;
using PELMEDEX.SIPSoftStation.Provision.Persistance;

namespace PELMEDEX.SIPSoftStation.Provision
{
    /// <summary>The provisioning services: one HTTP client and one data provider for the program.</summary>
    public class ProvisionComponentRegistrations : ComponentRegistrationsProvider
    {
        protected override void AddRegistrations()
        {
            Register(r => new ProvisionClient()).As<IProvisionClient>().AsSelf().SharedInstance();
            Register(r => new SoftPhoneDataProvider(r.Resolve<ProvisionClient>(), r.Resolve<IProvisionDataCache>()))
                .As<ISoftPhoneDataProvider>().SharedInstance();
            Register(r => new UpdateFileProvider(r.Resolve<ProvisionClient>())).As<IUpdateFileProvider>().InstancePerResolve();
            // The configuration last fetched, or an empty one before any fetch.
            Register(r => r.Resolve<IProvisionDataCache>().Last ?? new ProvisionConfig(null, null)).As<IProvisionConfig>().InstancePerResolve();
        }
    }
}
