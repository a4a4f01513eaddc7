/*
 * WPF code-behind for editing a list of Klarf bin code properties: entries can be added, inserted,
 * deleted, loaded from XML and saved to XML. BinCodesProperties is an ObservableCollection, so
 * edits made through the buttons raise collection-change notifications, while replacing the whole
 * collection raises PropertyChanged. Open and Save As remember the last used file in application
 * settings and start their dialogs there while that file still exists. Each handler logs the
 * operator action and reports failures through Utils.HandleException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using WELRORA.Wpf.ControlLibrary;
using WELRORA.WaferMapImportKlarf.Properties;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.WaferMapImportKlarf
  {
  /// <summary>
  /// Interaction logic for UserControlBinCodeDisplay.xaml
  /// </summary>
  public partial class UserControlBinCodeDisplay : UserControl, INotifyPropertyChanged
    {
    private ObservableCollection<KlarfBinCodeProperties> _binCodesProperties;
    public ObservableCollection<KlarfBinCodeProperties> BinCodesProperties
      {
      get { return _binCodesProperties; }
      set
        {
        if (_binCodesProperties != value)
          {
          _binCodesProperties = value;
          OnPropertyChanged();
          }
        }
      }

    public UserControlBinCodeDisplay()
      {
      InitializeComponent();
      }

    /// <summary>
    /// Copies the given list into a new collection, so adding or removing entries here leaves the
    /// caller's list as it was; the items themselves are shared. With null, BinCodesProperties
    /// stays null. Save As then returns early, while the other buttons fail inside their try blocks
    /// and are reported.
    /// </summary>
    public UserControlBinCodeDisplay(List<KlarfBinCodeProperties> binCodesProperties)
      : this()
      {
      if (binCodesProperties != null) //just a safety measure
        BinCodesProperties = new ObservableCollection<KlarfBinCodeProperties>(binCodesProperties);
      }


    #region INotifyPropertyChanged Members

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so the BinCodesProperties setter
    /// raises its own name without a literal.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName]string name = "")
      {
      if (PropertyChanged != null)
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
      }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    #endregion INotifyPropertyChanged Members


    /// <summary>
    /// The row's button carries its entry as DataContext, and Remove drops that entry from the
    /// collection.
    /// </summary>
    private void btnDeleteEntry_Click(object sender, RoutedEventArgs e)
      {
      Utils45.OperatorLogSend(this, "btnDeleteEntry_Click");
      try
        {
        var b = sender as Button;
        var klarfBinCodeProperties = b.DataContext as KlarfBinCodeProperties;

        BinCodesProperties.Remove(klarfBinCodeProperties);
        }
      catch (Exception ex)
        {
        Utils.HandleException(ex, false);
        }
      }

    /// <summary>
    /// Inserts before the selected row, or at the top when nothing is selected. With row 2
    /// selected, the new entry becomes row 2 and the old one moves to row 3.
    /// </summary>
    private void btnInsertEntry_Click(object sender, RoutedEventArgs e)
      {
      Utils45.OperatorLogSend(this, "btnInsertEntry_Click");
      try
        {
        var index = (lvBincodesProperties.SelectedIndex == -1) ? 0 :
          lvBincodesProperties.SelectedIndex;
        
        BinCodesProperties.Insert(index, new KlarfBinCodeProperties());
        }
      catch (Exception ex)
        {
        Utils.HandleException(ex, false);
        }
      }

    private void btnAddEntry_Click(object sender, RoutedEventArgs e)
      {
      Utils45.OperatorLogSend(this, "btnAddEntry_Click");
      try
        {
        BinCodesProperties.Add(new KlarfBinCodeProperties());
        }
      catch (Exception ex)
        {
        Utils.HandleException(ex, false);
        }
      }

    private void btnFileOpen_Click(object sender, RoutedEventArgs e)
      {
      Utils45.OperatorLogSend(this, "btnFileOpen_Click");
      try
        {
        var openFileDialog = new Microsoft.Win32.OpenFileDialog();
        // Seeds the dialog only when the remembered file still exists.
        if ((!string.IsNullOrEmpty(Settings.Default.LastPathBinCodesProperties)) //can be null     
          && File.Exists(Settings.Default.LastPathBinCodesProperties))     //if file was moved/renamed since last open
          {//then two file names, etc to be set, just for purpose of openFileDialog.ShowDialog
          openFileDialog.InitialDirectory = Path.GetDirectoryName(Settings.Default.LastPathBinCodesProperties);
          openFileDialog.FileName = Settings.Default.LastPathBinCodesProperties;
          }

        if (openFileDialog.ShowDialog().GetValueOrDefault())
          {
          var path = openFileDialog.FileName;
          Trace.WriteLine(string.Format("Reading '{0}'", path));
          using (var xr = XmlReader.Create(path))
            {
            // Reads into a separate list first, so a file that fails to parse leaves the current
            // entries untouched. The collection is then cleared and refilled in place, keeping the
            // same instance.
            var binCodeProperties = new List<KlarfBinCodeProperties>();
            KlarfBinCodeProperties.ReadXml(binCodeProperties, xr);
            BinCodesProperties.Clear();
            foreach (var f in binCodeProperties)
              {
              BinCodesProperties.Add(f);
              }
            }
          Trace.WriteLine(string.Format("'{0}' read", path));

          // The path is remembered only after a successful read, and settings are saved at once so
          // it is kept for the next start.
          Settings.Default.LastPathBinCodesProperties = path;
          Settings.Default.Save();
          }
        }
      catch (Exception ex)
        {
        Utils.HandleException(ex, false);
        }
      }

    private void btnFileSaveAs_Click(object sender, RoutedEventArgs e)
      {
      Utils45.OperatorLogSend(this, "btnFileSaveAs_Click");

      // With no collection there is nothing to write, and the dialog is not shown.
      if (BinCodesProperties == null)
        return;

      try
        {
        var ofd = new Microsoft.Win32.SaveFileDialog();
        // Default file name, replaced below by the last used path when that file still exists.
        ofd.FileName = "BinCodesProperties.Klarf.xml";

        if ((!string.IsNullOrEmpty(Settings.Default.LastPathBinCodesProperties)) //can be null
          && File.Exists(Settings.Default.LastPathBinCodesProperties)) //if file was moved/renamed since last open
          {//then two file names, etc to be set, just for purpose of openFileDialog.ShowDialog
          ofd.InitialDirectory = Path.GetDirectoryName(Settings.Default.LastPathBinCodesProperties);
          ofd.FileName = Settings.Default.LastPathBinCodesProperties;
          }

        if (ofd.ShowDialog().GetValueOrDefault())
          {
          var path = ofd.FileName;
          Trace.WriteLine(string.Format("Writing '{0}'", path));
          // Writes with the shared Utils.MyXmlWriterSettings. Disposing the writer at the end of
          // the using block completes the file before the path is remembered.
          using (var xw = XmlWriter.Create(path, Utils.MyXmlWriterSettings))
            {
            KlarfBinCodeProperties.WriteXml(BinCodesProperties, xw);
            }
          Trace.WriteLine(string.Format("'{0}' written", path));

          Settings.Default.LastPathBinCodesProperties = path;
          Settings.Default.Save();
          }
        }
      catch (Exception ex)
        {
        Utils.HandleException(ex, false);
        }
      }
    }
  }
