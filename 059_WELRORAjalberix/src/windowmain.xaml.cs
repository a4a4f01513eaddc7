/*
 * Main window where the user picks a force-graph (MGXP_) or sample (SAMP_) XML file and opens
 * result windows for it. The file name prefix chooses the path. MGXP files go straight to a
 * multiple-force-graph window. SAMP files are parsed into m_samples either synchronously, followed
 * by the X-average chart, or, with advanced selection on, on a BackgroundWorker that afterwards
 * enables three user-table filters. The graph buttons narrow m_samples through those filters and
 * build a title from the file name plus the applied criteria. They then hand a display control and
 * a separate printing control to a new WindowCustomerSpecificClosePrint, with options, last
 * folder, filter index and window placement kept in Settings.Default.
 */
namespace WELRORA.jalberix {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using WELRORA.Lib;
    using WELRORA.UtilsManaged;
    using WELRORA.jalberix.Properties;
    using System.ComponentModel;
    using System.Printing;
    using System.Windows.Xps;
    using System.Windows.Controls.Primitives;
    using System.Diagnostics;
    using System.IO;
    using Microsoft.Win32;

    /// <summary>
    /// Interaction logic for WindowMain.xaml
    /// </summary>
    public partial class WindowMain : Window {
        #region Construction
        /// <summary>
        /// The initial UI state is applied in Loaded rather than here; any exception there is only
        /// traced, so the window still appears.
        /// </summary>
        public WindowMain() {
            InitializeComponent();
            Loaded += (s, e) => {
                try {
                    // before the application is used, set ui visibility to an initial state
                    UpdateUISampleSpecificItems(false, false);  // hidden and disabled

                    // before the application is used, remove "Test" menu AND all its items 
                    menu.Items.Remove(menuItem_Test);
                }
                catch(Exception ex) {
                    Trace.WriteLine(Utils.DescribeException(ex));
                    Trace.Flush();
                }
            };
        }
        #endregion


        /// <summary>
        /// Also seeds the dialog's file name on the next open and supplies the folder searched for
        /// fldn.xml and the title of every graph window.
        /// </summary>
        string m_fileSelected; // Full filename including path
        /// <summary>
        /// Null until the first SAMP file is read; written either on the UI thread or by the worker
        /// in bw_DoWorkLoadSampleFiles.
        /// </summary>
        List<V3xSample> m_samples;


        /// <summary>
        /// Update the controls triggered by users' options relative to SAMPLE xml files
        /// </summary>
        /// <param name="show">
        /// if <c>true</c> the advanced selector will be visible;
        /// if <c>false</c> the advanced selector will be hidden
        /// </param>
        /// <param name="enable">if <c>true</c> the advanced selector will be enabled</param>
        private void UpdateUISampleSpecificItems(bool show, bool enable) {
            // Every element in this array gets the same visibility and enabled state.
            UIElement[] ctrls = {
                spOnlyForSampleFiles,
            };

            // User-table captions are read from disk only the first time the panel is shown; the
            // flag is static, so this happens once per process, not once per window or per file.
            if(show && !tableNamesAlreadyUpdated) {
                UpdateTableNames();
                tableNamesAlreadyUpdated = true;
            }

            foreach(UIElement e in ctrls) {
                e.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                e.IsEnabled = enable;
            }
        }


        /// <summary>
        /// after the samples are parsed, fill the selectors 
        /// </summary>
        private void FillSelectionComboBoxes() {
            // One bucket of distinct values per user-table column; each sample's UserTable is
            // indexed 0 to 2, so it needs at least three entries.
            List<string>[] userTables = {
                new List<string>(), new List<string>(), new List<string>()
            };

            foreach(V3xSample s in m_samples) {
                for(int i = 0; i < userTables.Length; ++i) {
                    List<string> lst = userTables[i];
                    // Contains keeps each value once, so column values B, A, B end up as A, B
                    // after the sort below.
                    if(!lst.Contains(s.UserTable[i]))
                        lst.Add(s.UserTable[i]);
                }
            }

            foreach(List<string> lst in userTables)
                lst.Sort();

            // Index 0 preselects the alphabetically first value of each column.
            cbUserTable1.ItemsSource = userTables[0];
            cbUserTable1.SelectedIndex = 0;
            cbUserTable2.ItemsSource = userTables[1];
            cbUserTable2.SelectedIndex = 0;
            cbUserTable3.ItemsSource = userTables[2];
            cbUserTable3.SelectedIndex = 0;
        }


        /// <summary>
        /// Show Open File dialog and select file.
        /// </summary>
        private void btnSelectFile_Click(object sender, RoutedEventArgs e) {
            Settings settings = Settings.Default;

            // Configure open file dialog box
            var dlg = new Microsoft.Win32.OpenFileDialog();

            // chcek ofr last opened .xml filename
            dlg.Filter = "Condor v3.x Force Graph Data (MGXP_*.xml)|mgxp_*.xml|Condor v3.x SAMPLE Data (SAMP_*.xml)|samp_*.xml";
            // Falls back to the common application data folder when no directory has been
            // remembered yet.
            if(!string.IsNullOrEmpty(settings.LastDirGraphFiles))
                dlg.InitialDirectory = settings.LastDirGraphFiles;
            else
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // FilterIndex is one-based, so 1 restores the force-graph filter and 2 the sample
            // filter.
            dlg.FilterIndex = settings.LastFilterIndexGraphFiles;
            dlg.FileName = m_fileSelected;

            // Show open file dialog box
            if(dlg.ShowDialog() == true) {
                m_fileSelected = dlg.FileName;

                lblFile.Text = System.IO.Path.GetFileName(m_fileSelected);
                // The remembered directory and filter index feed the next call of this dialog.
                settings.LastDirGraphFiles = Path.GetDirectoryName(m_fileSelected);
                settings.LastFilterIndexGraphFiles = dlg.FilterIndex;

                // Upper-casing makes the prefix test case-insensitive, so samp_1.xml and
                // SAMP_1.xml take the same path; a name matching neither prefix only updates the
                // label and settings.
                var fileName = System.IO.Path.GetFileName(m_fileSelected).ToUpperInvariant();

                if(fileName.StartsWith("SAMP_", StringComparison.Ordinal)) {
                    // On this path GetSamples inside btnShowGraph3_Click still reads the three
                    // filter checkboxes, so any left checked from an earlier file still narrow the
                    // samples.
                    if(settings.AdvancedSelection == false) {
                        // read SAMPLE .xml file synchronously and create a graphic with samples
                        m_samples = V3xSample.FromXML(m_fileSelected);
                        btnShowGraph3_Click(null, null);
                        return;
                    }

                    // when advanced selection, show the sample specific ui and read the file asynchronously
                    UpdateUISampleSpecificItems(true, false);
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
                    bw.DoWork += new DoWorkEventHandler(bw_DoWorkLoadSampleFiles);
                    // The file name travels as the worker argument; the worker stores its result
                    // in m_samples rather than in e.Result.
                    bw.RunWorkerAsync(dlg.FileName);
                }
                else if(fileName.StartsWith("MGXP_", StringComparison.Ordinal)) {
                    // Update ui; i.e.: show and hide some specific stuff for SAMPLE and MGXP files
                    UpdateUISampleSpecificItems(false, false);

                    try {
                        string title = System.IO.Path.GetFileNameWithoutExtension(m_fileSelected);
                        // Two separate controls are built from the same file, one displayed and
                        // one for printing; a failure is traced and no window opens.
                        btnShowGraph(title, new UserControlMultipleForceGraphs(m_fileSelected), new UserControlMultipleForceGraphs(m_fileSelected));
                    }
                    catch(Exception ex) {
                        Trace.WriteLine(Utils.DescribeException(ex));
                    }
                }
            }
        }


        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, here the UI thread, so
        /// controls can be touched and m_samples is complete once no error or cancel is reported.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if(e.Cancelled) {
                Trace.WriteLine("bw_DoWorkLoadSampleFiles was cancelled");
            }
            else if(e.Error != null) {
                Trace.WriteLine(Utils.DescribeException(e.Error));
            }
            else {
                // only enable ui if we have actually read the file
                UpdateUISampleSpecificItems(true, true);
                FillSelectionComboBoxes();
            }
        }


        /// <summary>
        /// Runs on a worker thread and assigns m_samples there; exceptions are traced and rethrown,
        /// so RunWorkerCompleted sees the Error and leaves the UI disabled.
        /// </summary>
        void bw_DoWorkLoadSampleFiles(object sender, DoWorkEventArgs e) {
            try {
                // A non-string argument leaves m_samples unchanged and still completes without
                // error.
                if(e.Argument is string)
                    m_samples = V3xSample.FromXML(e.Argument as string);
            }
            catch(Exception ex) {
                Trace.WriteLine(Utils.DescribeException(ex));
                Trace.Flush();
                throw;
            }
        }


        /// <summary>
        /// Shared by every WindowMain instance and never reset.
        /// </summary>
        static bool tableNamesAlreadyUpdated = false;


        /// <summary>
        /// Reads captions for the three filter checkboxes from fldn.xml beside the selected file; a
        /// missing file, or a null name for a column, keeps the caption from the XAML.
        /// </summary>
        void UpdateTableNames() {
            string dir = System.IO.Path.GetDirectoryName(this.m_fileSelected);
            string filename = System.IO.Path.Combine(dir, "fldn.xml");
            if(File.Exists(filename)) {
                CondorUserTableNames condorUserTableNames = new CondorUserTableNames(filename);
                Trace.WriteLine(condorUserTableNames.ToString());
                string s = condorUserTableNames.GetTableName(0);
                if(s != null) {
                    chUserTable1.Content = s;
                }

                s = condorUserTableNames.GetTableName(1);
                if(s != null) {
                    chUserTable2.Content = s;
                }

                s = condorUserTableNames.GetTableName(2);
                if(s != null) {
                    chUserTable3.Content = s;
                }
            }
        }


        private void MenuItem_FileOpenClick(object sender, RoutedEventArgs e) {
            btnSelectFile_Click(sender, e);
        }


        private void MenuItem_FileOptionsClick(object sender, RoutedEventArgs e) {
            // The dialog is prefilled from the current settings, and nothing is stored unless it
            // returns true.
            OptionsDialog od = new OptionsDialog(this);

            // fill in current preferences
            Settings settings = Settings.Default;
            od.tbBitmapHeight.Text = settings.BitmapSize.Height.ToString();
            od.tbBitmapWidth.Text = settings.BitmapSize.Width.ToString();
            od.tbConversionFactor.Text = settings.cnvGrForceToNewton.ToString();
            od.cbAdvancedSelection.IsChecked = settings.AdvancedSelection;

            if(od.ShowDialog() == true) {
                // process settings
                int bitmapHeight, bitmapWidth;
                // Width and height are stored only when both parse, so one bad field leaves the
                // previous size in place.
                if(Int32.TryParse(od.tbBitmapHeight.Text, out bitmapHeight) && Int32.TryParse(od.tbBitmapWidth.Text, out bitmapWidth)) {
                    settings.BitmapSize = new System.Drawing.Size(bitmapWidth, bitmapHeight);
                }

                double cnv;
                // With the invariant culture a dot is the decimal separator, so 1.5 parses the
                // same on every system locale; an unparsable entry keeps the old factor.
                if(double.TryParse(od.tbConversionFactor.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out cnv)) {
                    settings.cnvGrForceToNewton = cnv;
                }

                // An indeterminate checkbox counts as off.
                settings.AdvancedSelection = od.cbAdvancedSelection.IsChecked.HasValue ? od.cbAdvancedSelection.IsChecked.Value : false;
            }
        }


        private void MenuItem_HelpAboutClick(object sender, RoutedEventArgs e) {
            // The About box is modeless and owned by the main window, so it stays above it.
            System.Windows.Window w = new AboutBox(System.Reflection.Assembly.GetEntryAssembly());
            w.Owner = this;
            w.Show();
        }


        /// <summary>
        /// Exit the application
        /// </summary>
        private void MenuItem_FileExitClick(object sender, RoutedEventArgs e) {
            Application.Current.Shutdown(0);
        }



        private void MenuItem_TestHistogramClick(object sender, RoutedEventArgs e) {

        }


        /// <summary>
        /// Returns the input list itself when the checkbox is off. Otherwise it returns a new list
        /// of the samples whose column userTableIndex equals the combo selection, and appends that
        /// criterion to filterCriteria.
        /// </summary>
        List<V3xSample> ApplyFilter(List<V3xSample> samplesUnfiltered
            , CheckBox ch, ComboBox cb
            , int userTableIndex, ref string filterCriteria
            ) {
            List<V3xSample> ret = new List<V3xSample>();
            if(ch.IsChecked.Value) {
                string selctedValue = cb.SelectedItem as string;

                // With caption Lot and selected value 7 this yields "Lot: 7; ".
                string s = string.Format("{0}: {1}; ", ch.Content as string, selctedValue);

                foreach(V3xSample sample in samplesUnfiltered) {
                    // Plain string equality, so case and spacing must match exactly.
                    if(selctedValue == sample.UserTable[userTableIndex]) {
                        ret.Add(sample);
                    }
                }

                filterCriteria = filterCriteria + s;
                return ret;
            }
            return samplesUnfiltered;
        }


        List<V3xSample> ApplyFilter1(List<V3xSample> samplesUnfiltered, ref string filterCriteria) {
            return ApplyFilter(samplesUnfiltered, chUserTable1, cbUserTable1, 0, ref filterCriteria);
        }

        List<V3xSample> ApplyFilter2(List<V3xSample> samplesUnfiltered, ref string filterCriteria) {
            return ApplyFilter(samplesUnfiltered, chUserTable2, cbUserTable2, 1, ref filterCriteria);
        }

        List<V3xSample> ApplyFilter3(List<V3xSample> samplesUnfiltered, ref string filterCriteria) {
            return ApplyFilter(samplesUnfiltered, chUserTable3, cbUserTable3, 2, ref filterCriteria);
        }


        /// <summary>
        /// depending on the selection retrieves a list of samples by applying the filters if needed,
        /// and it fills in the filterCriteria
        /// </summary>
        /// <returns></returns>
        List<V3xSample> RetrieveFilteredListOfSamples(ref string filterCriteria) {
            // The filters chain, so a sample must match every checked column, and the criteria
            // accumulate in table order.
            List<V3xSample> l1 = ApplyFilter1(m_samples, ref filterCriteria);
            List<V3xSample> l2 = ApplyFilter2(l1, ref filterCriteria);
            List<V3xSample> l3 = ApplyFilter3(l2, ref filterCriteria);
            return l3;
        }


        List<V3xSample> GetSamples(out string title) {
            // Starts empty, so with no checkbox checked the title is the bare file name.
            string filterCriteria = "";
            List<V3xSample> samples = RetrieveFilteredListOfSamples(ref filterCriteria);

            // For SAMP_01.xml with only table 2 checked as Shift: A, the title becomes "SAMP_01
            // (Shift: A; )".
            title = Path.GetFileNameWithoutExtension(m_fileSelected);
            if(!string.IsNullOrEmpty(filterCriteria))
                title = title + " (" + filterCriteria + ")";

            return samples;
        }


        private void btnShowGraph1_Click(object sender, RoutedEventArgs e) {
            Settings settings = Settings.Default;

            try {
                string title;
                List<V3xSample> samples = GetSamples(out title);
                // The display and print controls are separate instances built from the same
                // filtered list and title.
                btnShowGraph(title,
                    new UserControlAnalyzeSamples(samples, title, Path.GetFileName(m_fileSelected), settings.CompanyString, settings.CompanyLogoLocation),
                    new UserControlAnalyzeSamples(samples, title, Path.GetFileName(m_fileSelected), settings.CompanyString, settings.CompanyLogoLocation)
                    );
            }
            catch(Exception ex) {
                Trace.WriteLine(Utils.DescribeException(ex));
            }
        }


        private void btnShowGraph2_Click(object sender, RoutedEventArgs e) {
            try {
                string title;
                ICollection<V3xSample> samples = GetSamples(out title);
                btnShowGraph(title, new UserControlBoxAndWhiskerAnalysis(samples, title), new UserControlBoxAndWhiskerAnalysis(samples, title));
            }
            catch(Exception ex) {
                Trace.WriteLine(Utils.DescribeException(ex));
            }
        }


        private void btnShowGraph3_Click(object sender, RoutedEventArgs e) {
            try {
                string title;
                List<V3xSample> samples = GetSamples(out title);
                // Only this view passes true, capping its width by the last saved placement.
                btnShowGraph(title, new UserControlAnalyzeXAvgWithAVgMinus4S(samples), new UserControlAnalyzeXAvgWithAVgMinus4S(samples), true);
            }
            catch(Exception ex) {
                Trace.WriteLine(Utils.DescribeException(ex));
            }
        }


        void btnShowGraph(string title, UserControl uc, UserControl ucForPrinting) {
            btnShowGraph(title, uc, ucForPrinting, false);
        }


        /// <summary>
        /// Opens the result window modelessly; with limitMaxWidth set it caps the window's width
        /// and saves its placement when it closes.
        /// </summary>
        void btnShowGraph(string title, UserControl uc, UserControl ucForPrinting, bool limitMaxWidth) {
            Settings settings = Settings.Default;

            var w = new WindowCustomerSpecificClosePrint(title, Path.GetFileNameWithoutExtension(m_fileSelected)
                , settings.CompanyString, settings.CompanyLogoLocation);

            if(limitMaxWidth) {
                // The Closing handler below writes this setting, so the width can come from the
                // last closed width-limited window.
                byte[] wps = (byte[])Settings.Default.WindowPlacement;
                if(wps != null) {
                    WINDOWPLACEMENT wp = HelperWINDOWPLACEMENT.BytesToWindowPlacement((byte[])Settings.Default.WindowPlacement);
                    double width = wp.normalPosition.Right - wp.normalPosition.Left;
                    // Left 100 and Right 900 give a MaxWidth of 800; a width of 20 or less falls
                    // back to the primary screen width.
                    if(width > 20) {
                        w.MaxWidth = width;
                    }
                    else {
                        w.MaxWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                    }
                }
                else {
                    w.MaxWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                }

                // Saving the placement on close is what feeds the width limit the next time this
                // path runs.
                w.Closing += (s, e) => {
                    Window win = s as Window;
                    Settings.Default.WindowPlacement = Utils.SerializeWindowPlacement(win);
                };
            }

            // The control pair is added first, then the window takes this window's style and is
            // shown.
            w.AddUserControl(uc, ucForPrinting);
            w.CopyWindowStyle(this);
            w.Show();
        }

    }
}
