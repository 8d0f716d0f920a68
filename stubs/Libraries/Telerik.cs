// Stand-in for Telerik's Silverlight controls: the app names these namespaces only in using directives,
// and a namespace reaches another assembly only through a type.
namespace Telerik.Windows.Controls.Navigation
{
    internal static class NamespaceMarker
    {
    }
}

namespace Telerik.Windows.Controls.Ribbon
{
    internal static class NamespaceMarker
    {
    }
}
