using System.Windows.Controls;

namespace WELRORA.KlarfExport
{
  /// <summary>
  /// Interaction logic for UserControlKlarfExport.xaml
  /// </summary>
  public partial class UserControlKlarfExport : UserControl
  {
    public UserControlKlarfExport()
    {
      // Without this call, none of the markup-defined layout is created.
      InitializeComponent();
    }
  }
}
