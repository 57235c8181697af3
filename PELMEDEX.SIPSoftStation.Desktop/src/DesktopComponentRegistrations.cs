/*
 * Registers the factories for this project's services with the component container. Most are
 * InstancePerResolve and give a new object on every resolve; AudioSettingsProvider and
 * ProvisionDataCache are SharedInstance, so every consumer gets the same object. The factories
 * resolve their own dependencies when they are called.
 */
using PELMEDEX.Components;
using PELMEDEX.SIPSoftStation.Internal;
using PELMEDEX.SIPSoftStation.Provision;
using PELMEDEX.SIPSoftStation.Provision.Persistance;
using PELMEDEX.Windows.WindowsApiCodePack.Shell.Taskbar;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    /// <summary>
    /// Provides component registrations for this project.
    /// </summary>
    public class DesktopComponentRegistrations : ComponentRegistrationsProvider
    {
        protected override void AddRegistrations()
        {
            Register(c => new InteropDHCPDiscoveryService()).As<IDiscoveryService>().InstancePerResolve();

            // Uses lazy resolution for IPinRemover, so a PinRemover is built only when the client
            // first needs it, while its other five dependencies are resolved right away.
            Register(r => new SIPSoftstationClient(
                             r.Resolve<IDiscoveryService>(),
                             r.ResolveLazy<IPinRemover>(),
                             r.Resolve<IRegistryKeyService>(),
                             r.Resolve<IProvisionClient>(),
                             r.Resolve<IUpdateFileProvider>(),
                             r.Resolve<ISoftPhoneDataProvider>())
                         ).AsSelf().InstancePerResolve();

            Register(r => new AudioDeviceProvider()).As<IAudioDeviceProvider>().InstancePerResolve();
            // Each AudioConfiguration gets a new device provider but the single shared settings
            // provider.
            Register(r => new AudioConfiguration(
                             r.Resolve<IAudioDeviceProvider>(), 
                             r.Resolve<IAudioSettingsProvider>())).AsSelf().InstancePerResolve();
            Register(r => new AudioSettingsProvider()).As<IAudioSettingsProvider>().SharedInstance();
            
            Register(r => new LocalConfiguration()).As<ILocalConfiguration>().InstancePerResolve();

            Register(r => new PinRemover()).As<IPinRemover>().InstancePerResolve();
            Register(r => new RegistryKeyService()).As<IRegistryKeyService>().InstancePerResolve();
            Register(r => new ProvisionDataCache()).As<IProvisionDataCache>().SharedInstance();
        }
    }
}
