/*
 * WPF control for manual operation of a wafer loader. It takes the loader and a user-rights
 * evaluator through its second constructor and makes the loader the binding source. Both objects
 * are exposed as properties that raise change notifications. The unload button logs the operator
 * action and then asks the loader to get ready to unload, with any exception handed to the shared
 * handler.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Rorze.WaferLoader
{
  public partial class UserControlWaferLoaderManualMode : UserControl, INotifyPropertyChanged
  {
    #region backgroundfields

    IUserRightsEvaluator _userRightsEvaluator;
    WaferLoader _waferLoader;

    #endregion

    #region accessors

    public IUserRightsEvaluator UserRightsEvaluator
    {
      get { return _userRightsEvaluator; }
      private set
      {
        // PropertyChanged is raised only when the reference changes, so assigning the same
        // evaluator again sends no notification.
        if (this._userRightsEvaluator != value)
        {
          this._userRightsEvaluator = value;
          this.OnPropertyChanged("UserRightsEvaluator");
        }
      }
    }
    public WaferLoader WaferLoader
    {
      get { return _waferLoader; }
      private set
      {
        if (this._waferLoader != value)
        {
          this._waferLoader = value;
          this.OnPropertyChanged("WaferLoader");
        }
      }
    }

    #endregion

    public UserControlWaferLoaderManualMode()
    {
      InitializeComponent();
    }
    /// <summary>
    /// Chains to the parameterless constructor first, so InitializeComponent builds the XAML tree
    /// before the properties are assigned.
    /// </summary>
    public UserControlWaferLoaderManualMode(WaferLoader waferLoader, IUserRightsEvaluator userRightsEvaluator)
      : this()
    {
      this.WaferLoader = waferLoader;
      this.UserRightsEvaluator = userRightsEvaluator;

      // The loader itself, not this control, is the DataContext, so XAML bindings resolve against
      // loader members.
      DataContext = waferLoader;
    }

    #region INotifyPropertyChanged Member

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
    {
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }
    #endregion

    private void btnUnload_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      // The log entry is written before the call, so the click is recorded even when the unload
      // request fails.
      Utils45.OperatorLogSend(this, "btnUnload_Click");

      try
      {
        this.WaferLoader.GetReadyToUnload(true, false);
      }
      catch (Exception ex)
      {
        // Catching here keeps a failing unload request from propagating out of the click handler.
        Utils.HandleException(ex, false);
      }
    }
  }
}
