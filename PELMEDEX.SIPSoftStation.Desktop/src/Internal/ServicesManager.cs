using PELMEDEX.Components;

namespace PELMEDEX.SIPSoftStation.Internal
{
    /// <summary>Resolves the program's services from the root component container.</summary>
    public static class ServicesManager
    {
        public static T Get<T>()
        {
            return ComponentContainerLocator.RootComponentContainer.Resolve<T>();
        }
    }
}
