// Stand-in for Xceed's licence holder (Xceed.Wpf.DataGrid.Licenser) of the "DataGrid for WPF": the program
// sets its key at start-up (117 App.OnStartup); the stand-in keeps the key and checks nothing.
namespace Xceed.Wpf.DataGrid
{
    public static class Licenser
    {
        public static string LicenseKey { get; set; }
    }
}
