// Stand-in for namespaces of Xceed's "DataGrid for WPF" that the code base imports (using directives) but
// calls nothing from. A namespace exists in an assembly only through a type, hence these empty markers.
namespace Xceed.Wpf.DataGrid.Converters
{
    internal static class NamespaceMarker
    {
    }
}

namespace Xceed.Wpf.DataGrid.Export
{
    internal static class NamespaceMarker
    {
    }
}

namespace Xceed.Wpf.DataGrid.Print
{
    internal static class NamespaceMarker
    {
    }
}
