/*
 * Locates an Xceed DataGridControl in a WPF visual tree and stores test screen layout settings as
 * XML files in the application base directory. FindDataGridControl looks for the grid named
 * "xcdgMeasurementData" with a depth-first walk of the visual tree. LoadFormsLayout and
 * SaveFormsLayout build the same file name from the method number, form number and GRR flag, so a
 * later load with equal arguments reads back what a save wrote. Both pass exceptions to
 * Utils.HandleException instead of throwing. A successful save ends with an information message
 * box whose text depends on the GRR flag.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;
using Xceed.Wpf.DataGrid;

namespace WELRORA.SPCModel.Services
{
    public static class DataGridServices
    {
        public static DataGridControl FindDataGridControl(UserControl userControl)
        {
            return FindDataGridControlWithName(userControl, "xcdgMeasurementData");
        }

        /// <summary>
        /// Searches depth-first, visiting children in index order, and returns the first
        /// DataGridControl whose Name equals childName; returns null when parent is null or nothing
        /// matches.
        /// </summary>
        public static DataGridControl FindDataGridControlWithName(DependencyObject parent, string childName)
        {
            if (parent == null)
            {
                return null;
            }

            DataGridControl grid = null;

            Int32 numberTemp = VisualTreeHelper.GetChildrenCount(parent);
            for (Int32 iChild = 0; iChild < numberTemp; iChild++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, iChild);
                DataGridControl frameworkElement = child as DataGridControl;
                if (frameworkElement != null && frameworkElement.Name == childName)
                {
                    return frameworkElement;
                }

                // A DataGridControl with a different name is not descended into, so a grid nested
                // inside another grid is never found.
                if (!(child is DataGridControl))
                {
                    grid = FindDataGridControlWithName(child, childName);

                    // The search stops at the first match inside a subtree, and later siblings are
                    // not visited.
                    if (grid != null)
                    {
                        break;
                    }
                }
            }

            return grid;
        }

        /// <summary>
        /// The out value starts as a fresh default instance, so a missing file leaves the caller
        /// with default settings.
        /// </summary>
        public static void LoadFormsLayout(int methodNr, int formNr, bool grrMode, out TestScreenLayoutSettings testScreenLayoutSettings)
        {
            testScreenLayoutSettings = new TestScreenLayoutSettings();
            try
            {
                IApplicationDirectories directories = SPCModel.GetApplicationDirectories();
                // Example: methodNr 3, formNr 1 and grrMode true give
                // "TestScreenLayoutSettings_Method(3)_Form(1)_GRR(True).xml"; this pattern must
                // stay identical to the one in SaveFormsLayout.
                string filenameid = string.Format("TestScreenLayoutSettings_Method({0})_Form({1})_GRR({2}).xml", methodNr, formNr, grrMode);
                var path = Path.Combine(directories.BaseDir, filenameid);

                if (File.Exists(path))
                {
                    using (FileStream stream = new FileStream(path, FileMode.Open))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(TestScreenLayoutSettings));
                        testScreenLayoutSettings = serializer.Deserialize(stream) as TestScreenLayoutSettings;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions go to the shared handler and are not rethrown; if deserialization
                // throws, the default settings assigned above are kept.
                Utils.HandleException(ex, false);
            }
        }

        public static void SaveFormsLayout(int methodNr, int formNr, bool grrMode, TestScreenLayoutSettings testScreenLayoutSettings)
        {
            try
            {
                IApplicationDirectories directories = SPCModel.GetApplicationDirectories();
                string filenameid = string.Format("TestScreenLayoutSettings_Method({0})_Form({1})_GRR({2}).xml", methodNr, formNr, grrMode);

                var path = Path.Combine(directories.BaseDir, filenameid);

                // The existing file is removed first because FileMode.CreateNew below throws when
                // the file already exists.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                XmlSerializer serializer = new XmlSerializer(typeof(TestScreenLayoutSettings));
                using (FileStream stream = new FileStream(path, FileMode.CreateNew))
                {
                    serializer.Serialize(stream, testScreenLayoutSettings);
                }
                // The confirmation appears only after serialization has succeeded, and the GRR
                // variant names the file that was written.
                if (grrMode)
                {
                    ShowGRRSettingsSavedMessageBox(filenameid);
                }
                else
                {
                    ShowSettingsSavedMessageBox();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a delete or write error, skips the confirmation message.
                Utils.HandleException(ex, false);
            }
        }

        private static void ShowSettingsSavedMessageBox()
        {
            Utils.MessageBoxImpl.MessageBoxShow(UtilsParentWindowTracking.GetCurrentParent(),
                                                            Resources.Settings_for_the_test_screen_datagrid_and_SPC_are_saved_in_the_database_etc, 
                                                            MessageBoxButton.OK, 
                                                            MessageBoxImage.Information, 
                                                            MessageBoxResult.OK, 
                                                            false);
        }

        private static void ShowGRRSettingsSavedMessageBox(string filename)
        {
            Utils.MessageBoxImpl.MessageBoxShow(UtilsParentWindowTracking.GetCurrentParent(),
                                                string.Format(Resources.F1_Settings_for_the_GRR_screens_datagrid_are_saved_in, filename),
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information,
                                                MessageBoxResult.OK,
                                                false);
        }
    }
}
