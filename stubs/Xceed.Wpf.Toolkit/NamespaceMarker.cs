// Stand-in for Xceed's "Extended WPF Toolkit" (assembly Xceed.Wpf.Toolkit), which no registry here serves.
// The code base imports its namespace (117 UserControlTestScreen.MeasurementSaving.cs) but calls nothing in it; a namespace
// exists in an assembly only through a type, hence this empty marker.
namespace Xceed.Wpf.Toolkit
{
    internal static class NamespaceMarker
    {
    }
}
