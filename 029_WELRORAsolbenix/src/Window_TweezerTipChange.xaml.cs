/*
 * Dialog for choosing, editing, adding and deleting tweezer tips that are stored as files in one
 * directory. The constructor loads every tip from that directory into a container whose list backs
 * the list view, then preselects the tip whose order code matches the one passed in. The edit, add
 * and delete handlers act on that shared container and on the files in the directory. A caller
 * reads CurrentTweezerTip after ShowDialog returns true; the add button and context menu appear
 * only in service mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Diagnostics;
using System.ServiceModel;
using WELRORA.Interfaces;
using WELRORA.UtilsManaged;
using WELRORA.CommunicationsManaged;
using System.Collections;

namespace WELRORA.solbenix
{
    /// <summary>
    /// Interaction logic for Window_TweezerTipChange.xaml
    /// </summary>
    public partial class Window_TweezerTipChange : Window
    {
        /// <summary>
        /// Set only by the select-and-quit handler, so it stays null when the window is closed any
        /// other way.
        /// </summary>
        public TweezerTip CurrentTweezerTip;
        TweezerTipContainer tweezerTipContainer;
        string TweezerTipCatalogURL;
        string tweezerTipDirectory;
        bool service;

        public Window_TweezerTipChange(Window owner, string orderCodeCurrentTweezerTip, string directory, bool service, string URL)
        {
            InitializeComponent();
            Utils.CopyWindowStyle(this, owner);

            System.Diagnostics.Trace.WriteLine(
                string.Format(
                    "Window_TweezerTipChange expecting tweezertip configuration files in '{0}'", directory));

            tweezerTipDirectory = directory;
            this.service = service;
            TweezerTipCatalogURL = URL;
            
            tweezerTipContainer = TweezerTipContainer.LoadFromFiles(directory);
            listViewTweezerTips.ItemsSource = tweezerTipContainer.tweezerTips;

            // Only the first tip with a matching order code is selected; if none matches, nothing
            // is selected.
            foreach (TweezerTip tt in tweezerTipContainer.tweezerTips)
            {
                if (tt.OrderCode == orderCodeCurrentTweezerTip)
                {
                    listViewTweezerTips.SelectedItem = tt;
                    break;
                }
            }

            // Adding, editing and deleting are reachable only through these controls, so outside
            // service mode the list is read-only.
            UIElement[] controlsForService = { btnAddTip, cmContextMenu };
            foreach (UIElement control in controlsForService)
            {
                control.Visibility = service ? Visibility.Visible : Visibility.Collapsed;
            }

        }

        #region EventHandlers
        private void btnShowOnlineTipCatalog_Click(object sender, RoutedEventArgs e)
        {
            string message = "The software will try to open your internetbrowser.\nIf you don't have a internet connection you can view our Tweezertip Catalog on:\nhttp://www.tip-catalog.example/?group=TOT\nPlease press Ok to go online or press Cancel.";
            string caption = "Connect to the internet";
            MessageBoxButton button = MessageBoxButton.OKCancel;
            MessageBoxImage icon = MessageBoxImage.Warning ;
            MessageBoxResult result = MessageBox.Show(message, caption, button, icon);
            // The browser opens only after OK; the address used is the URL passed to the
            // constructor.
            if (result == MessageBoxResult.OK)
            {
                Process.Start(TweezerTipCatalogURL);
            }
        }

        private void MenuItemTweezerTip_EditClick(object sender, RoutedEventArgs e)
        {
            IList selectedList = listViewTweezerTips.SelectedItems;
            // Only the first selected tip is edited, even when several are selected.
            if (selectedList.Count > 0)
            {
                TweezerTip currentTweezerTip = selectedList[0] as TweezerTip;
                Window window = new Window_TweezerTipProperties(this, currentTweezerTip,service);
                window.ShowDialog();
                // The tip is written back whatever the properties dialog returns, because that
                // dialog edits the same object directly.
                currentTweezerTip.Save(tweezerTipDirectory);
            }
        }

        private void MenuItemTweezerTip_DeleteClick(object sender, RoutedEventArgs e)
        {
            IList selectedList = listViewTweezerTips.SelectedItems;
            // The loop ends only because removing a tip from the container also drops it from
            // SelectedItems, so selectedList[0] is a new tip on each pass.
            while (selectedList.Count > 0)
            {
                TweezerTip tw = selectedList[0] as TweezerTip;
                tweezerTipContainer.tweezerTips.Remove(tw);

                try
                {
                    File.Delete(tw.PathName);
                }
                catch (Exception delFileError)
                {
                    System.Diagnostics.Trace.WriteLine(Utils.DescribeException(delFileError));
                }
            }
        }

        private void btnAddTip_Click(object sender, RoutedEventArgs e)
        {
            TweezerTip newTip = new TweezerTip();
            Window window = new Window_TweezerTipProperties(this, newTip,service);
            window.ShowDialog();

            // The new tip is saved and listed even if the properties dialog was closed without
            // entering anything.
            newTip.Save(tweezerTipDirectory);
            tweezerTipContainer.tweezerTips.Add(newTip);
        }


        private void MenuItemTweezerTip_SelectAndQuit_Click(object sender, RoutedEventArgs e)
        {
            IList selectedList = listViewTweezerTips.SelectedItems;
            if (selectedList.Count > 0)
            {
                CurrentTweezerTip = (TweezerTip)selectedList[0];
                // Setting DialogResult needs the window to have been opened with ShowDialog, and
                // it is how the caller learns a tip was chosen.
                this.DialogResult = true;
                Close();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult or CurrentTweezerTip, so the caller sees no
            // selection.
            Close();
        }
        #endregion
    }
}
