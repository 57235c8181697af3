// Stand-ins for two of the maker's namespaces that the program imports but takes no type from.
namespace PELMEDEX.Internal
{
    internal static class NamespaceMarker
    {
    }
}

namespace PELMEDEX.Windows.Interop
{
    internal static class NamespaceMarker
    {
    }
}
