/*
 * WPF property panel for a wafer loader. It binds to the loader as its DataContext and fills a
 * combo box from Utils.GetPossibleIPAddresses, restricted to the InterNetwork (IPv4) address
 * family.
 */
using System.Net.Sockets;
using System.Windows.Controls;

using Microsoft.Win32;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Rorze.WaferLoader
{
  public partial class UserControlWaferLoaderProperties : UserControl
  {
    #region backgroundfields

    private WaferLoader waferLoader;

    #endregion

    #region ConfigurationProperties

    public bool IsDebug
    {
      get
      {
        // Returns the constant false whatever the state.
        return false;
      }
    }

    #endregion

    public UserControlWaferLoaderProperties()
    {
      InitializeComponent();
    }
    /// <summary>
    /// Chaining to this() ensures the combo box exists before its ItemsSource is set.
    /// </summary>
    public UserControlWaferLoaderProperties(WaferLoader waferLoader)
      : this()
    {
      this.waferLoader = waferLoader;
      DataContext = waferLoader;

      // initialize local IP addresses combobox
      cbPossibleIPAddresses.ItemsSource = Utils.GetPossibleIPAddresses(AddressFamily.InterNetwork);
    }

    private void btnSelectRecipe_Click(object sender, System.Windows.RoutedEventArgs e)
    {

    }

    private void btnExchangeMetaData_Click(object sender, System.Windows.RoutedEventArgs e)
    {

    }

    private void btnExecuteRecipe_Click(object sender, System.Windows.RoutedEventArgs e)
    {

    }
  }
}
