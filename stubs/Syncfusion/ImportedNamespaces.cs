// Stand-in for the Syncfusion namespaces the console's views import without using any type from
// them in C# (Syncfusion.SfTreeGrid.WPF, Syncfusion.Tools.WPF). A namespace exists only through a
// type, so each holds one internal marker.
namespace Syncfusion.UI.Xaml.TreeGrid
{
    internal static class NamespaceMarker
    {
    }
}

namespace Syncfusion.Windows.Tools.Controls
{
    internal static class NamespaceMarker
    {
    }
}
