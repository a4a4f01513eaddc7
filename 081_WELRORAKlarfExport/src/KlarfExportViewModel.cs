/*
 * Backs the Klarf export settings view, created in GetUserControlExportSettings. It exposes the
 * export instance for binding and a browse command.
 */
using MvvmFoundation.Wpf;
using System.Windows.Input;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.KlarfExport
{
  public class KlarfExportViewModel : ObservableObject
  {
    #region CommandProperties

    public ICommand BrowseExportFolderCommand { get; private set; }

    #endregion

    #region Properties

    private KlarfExport _klarfExport;

    /// <summary>
    /// KlarfExport - Public property 
    /// </summary>
    public KlarfExport KlarfExport
    {
      get => _klarfExport;
      set
      {
        if (_klarfExport == value)
          return;

        _klarfExport = value;
        RaisePropertyChanged("KlarfExport");
      }
    }
    #endregion

    #region Member Functions
    /// <summary>
    /// The export is passed read-only by reference and set through the property, which raises its
    /// change notification.
    /// </summary>
    public KlarfExportViewModel(in KlarfExport klarfExport)
    {
      KlarfExport = klarfExport;

      // The command is always executable. Running it calls BrowseExportFolder, which sends an
      // operator log entry.
      BrowseExportFolderCommand = new RelayCommand(BrowseExportFolder, () => true);
    }

    private void BrowseExportFolder()
    {
      Utils45.OperatorLogSend(this);
    }
    #endregion

  }
}
