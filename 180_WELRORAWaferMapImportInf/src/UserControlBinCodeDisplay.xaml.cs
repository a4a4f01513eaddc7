/*
 * Code-behind for an editor of bin-code color entries. It holds an ObservableCollection of
 * InfBinCodeProperties and a list of named colors from MediaColorHelper. Button handlers add an
 * entry, insert one at the row selected in lvBincodesProperties, or delete one. Other handlers
 * replace the whole collection from an XML file or save it to one, through the static ReadXml and
 * WriteXml of InfBinCodeProperties. Each handler first logs the operator action and sends
 * exceptions to Utils.HandleException; the last file path used is kept in application settings and
 * presets both file dialogs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Runtime.CompilerServices;
using System.Xml;

using Microsoft.Win32;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Collections.ObjectModel;

namespace WELRORA.WaferMapImportInf
{
	/// <summary>
	/// Interaction logic for UserControlBinCodeDisplay.xaml
	/// </summary>
	public partial class UserControlBinCodeDisplay : UserControl, INotifyPropertyChanged
	{

		#region private members
		private ObservableCollection<InfBinCodeProperties> _binCodesProperties;
		private List<MediaColorHelper> _mediaColorHelpers;
		#endregion

		#region notification interface
		/// <summary>
		/// CallerMemberName fills in the calling property's name, so setters call this without
		/// arguments.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string name = "") { if (this.PropertyChanged != null)PropertyChanged(this, new PropertyChangedEventArgs(name)); }
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Public Properties
		public ObservableCollection<InfBinCodeProperties> BinCodesProperties
		{
            get { return _binCodesProperties; }
            // Notifies only when a different collection instance is assigned; adds and removes
            // inside it are reported by the ObservableCollection itself.
            set { if (_binCodesProperties != value) { _binCodesProperties = value; OnPropertyChanged(); } }
		}

        public List<MediaColorHelper> MediaColorHelpers
        {
            get { return _mediaColorHelpers; }
            set { if (_mediaColorHelpers != value) { _mediaColorHelpers = value; OnPropertyChanged(); } }
        }
        #endregion

        #region public constructor
        public UserControlBinCodeDisplay()
		{
            InitializeComponent();
        }

        /// <summary>
        /// Copies the given list into a new collection, so edits here leave the caller's list
        /// unchanged. With null the collection stays null. The add, insert, delete and open
        /// handlers then throw inside their try blocks, and the exception goes to HandleException,
        /// while save returns early.
        /// </summary>
        public UserControlBinCodeDisplay(List<InfBinCodeProperties> binCodesProperties)
            : this()
        {
            if (binCodesProperties != null)     this.BinCodesProperties = new ObservableCollection<InfBinCodeProperties>(binCodesProperties);

            this.MediaColorHelpers = MediaColorHelper.GetAllUnixX11NamedColorValues();
        }
        #endregion

        #region EventHandler
        private void btnDeleteEntry_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // The clicked button's DataContext is the entry of its row. If it is not an
                // InfBinCodeProperties, Remove receives null and removes nothing.
                InfBinCodeProperties bCP = ((Button)sender).DataContext as InfBinCodeProperties;
                this.BinCodesProperties.Remove(bCP);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnInsertEntry_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // With no selection (-1) the new entry goes to the top; otherwise it takes the
                // selected row's index. Selected index 2 puts the new entry at 2 and moves the
                // selected one to 3.
                int insertPosition = this.lvBincodesProperties.SelectedIndex == -1 ? 0 : this.lvBincodesProperties.SelectedIndex;
                this.BinCodesProperties.Insert(insertPosition, new InfBinCodeProperties());
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void btnAddEntry_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                this.BinCodesProperties.Add(new InfBinCodeProperties());
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void btnFileOpen_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                // Only a remembered path whose file still exists presets the dialog's folder and
                // file name.
                if (!String.IsNullOrEmpty(Properties.Settings.Default.LastPathBinCodesProperties) && File.Exists(Properties.Settings.Default.LastPathBinCodesProperties))
                {
                    openFileDialog.InitialDirectory = Path.GetDirectoryName(Properties.Settings.Default.LastPathBinCodesProperties);
                    openFileDialog.FileName = Properties.Settings.Default.LastPathBinCodesProperties;
                }

                if (openFileDialog.ShowDialog() == true)
                {
                    string path = openFileDialog.FileName;
                    Trace.WriteLine(String.Format("Reading '{0}'", path));

                    using (XmlReader reader = XmlReader.Create(path))
                    {
                        List<InfBinCodeProperties> binCodesProperties = new List<InfBinCodeProperties>();
                        // The file is parsed into a separate list first, so an exception while
                        // reading leaves the displayed entries untouched.
                        InfBinCodeProperties.ReadXml(binCodesProperties, reader);

                        // Clears and refills the existing instance instead of assigning a new one,
                        // so anything holding BinCodesProperties keeps seeing the same collection.
                        this.BinCodesProperties.Clear();
                        foreach (var e2 in binCodesProperties)
                        {
                            this.BinCodesProperties.Add(e2);
                        }
                    }

                    Trace.WriteLine(String.Format("'{0}' read", path));

                    // Reached only after a successful read, so a failed load does not change the
                    // remembered path.
                    Properties.Settings.Default.LastPathBinCodesProperties = path;
                    Properties.Settings.Default.Save();

                }

            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        private void btnFileSaveAs_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            // Without a collection there is nothing to write.
            if (this.BinCodesProperties == null)
            {
                return;
            }

            try
            {
                // This default name is used unless a remembered file still exists.
                SaveFileDialog saveFileDialog = new SaveFileDialog()
                {
                    FileName = "BinCodesProperties.Inf.xml",
                };
                if (!String.IsNullOrEmpty(Properties.Settings.Default.LastPathBinCodesProperties) && File.Exists(Properties.Settings.Default.LastPathBinCodesProperties))
                {
                    saveFileDialog.InitialDirectory = Path.GetDirectoryName(Properties.Settings.Default.LastPathBinCodesProperties);
                    saveFileDialog.FileName = Properties.Settings.Default.LastPathBinCodesProperties;
                }
                if (saveFileDialog.ShowDialog() == true)
                {
                    string path = saveFileDialog.FileName;
                    Trace.WriteLine(String.Format("Writing '{0}'", path));
                    // Disposing the writer at the end of the block flushes the XML to disk before
                    // the path is stored.
                    using (XmlWriter writer = XmlWriter.Create(path, WELRORA.UtilsManaged.Utils.MyXmlWriterSettings))
                    {
                        InfBinCodeProperties.WriteXml(this.BinCodesProperties, writer);
                    }
                    Trace.WriteLine(String.Format("'{0}' written", path));
                    Properties.Settings.Default.LastPathBinCodesProperties = path;
                    Properties.Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        #endregion

    }

}
