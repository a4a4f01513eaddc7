// Stand-in for the XAML namespace mapping of Syncfusion.Chart.Wpf: the xmlns
// http://schemas.syncfusion.com/wpf names the chart namespace Syncfusion.Windows.Chart.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Chart")]
