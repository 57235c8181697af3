/*
 * Bootstrap adds the desktop registrations and then the provisioning registrations to the shared
 * root component container, so components from both sets can be resolved from that container
 * afterwards.
 */
using PELMEDEX.Components;
using PELMEDEX.SIPSoftStation.Desktop.Properties;
using PELMEDEX.SIPSoftStation.Provision;
using PELMEDEX.Windows.Forms;

namespace PELMEDEX.SIPSoftStation.Desktop
{
    public static class Bootstrapper
    {
        public static void Bootstrap()
        {
            ComponentContainerLocator.RootComponentContainer.AddRegistrations(new DesktopComponentRegistrations());
            ComponentContainerLocator.RootComponentContainer.AddRegistrations(new ProvisionComponentRegistrations());
        }
    }
}
