/*
 * Edits a whole SPCTokenFormatter: it builds one UserControlTokenList for each of five token lists
 * (file name, header, data definition, data export and footer) and offers buttons to preview,
 * import and export the format. The formatter is held as DataContext, and every handler reads it
 * from there. A reload therefore sets DataContext first and then rebuilds the five lists through
 * LoadSPCFormatter. The disableFileName flag disables the file name box and, negated, is passed to
 * LoadSPCTokenExport on import.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCTokenExportFormatter.UserControls
{
    /// <summary>
    /// Lógica de interacción para UserControlSPCTokenExport.xaml
    /// </summary>
    public partial class UserControlSPCTokenExport : UserControl
    {
        /// <summary>
        /// Leaves DataContext unset, so preview and export do nothing until a formatter is
        /// assigned, while import creates a new formatter.
        /// </summary>
        public UserControlSPCTokenExport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext is set before the lists are built, so the buttons and the bindings in the
        /// markup see the same formatter.
        /// </summary>
        public UserControlSPCTokenExport(SPCTokenFormatter exportFormatter, bool disableFileName)
            : this()
        {
            _disableFileName = disableFileName;
            cbFileName.IsEnabled = !disableFileName;

            this.DataContext = exportFormatter;

            LoadSPCFormatter(exportFormatter);
        }

        /// <summary>
        /// A null formatter leaves the existing editors in place; otherwise each content host gets
        /// a fresh UserControlTokenList over its list and the formatter, replacing any previous
        /// editor.
        /// </summary>
        private void LoadSPCFormatter(SPCTokenFormatter exportFormatter)
        {
            if(exportFormatter != null)
            {
                coFileName.Content = new UserControlTokenList(exportFormatter.FileName, exportFormatter);

                coHeader.Content = new UserControlTokenList(exportFormatter.Header, exportFormatter);

                coDataDefinition.Content = new UserControlTokenList(exportFormatter.DataDefinition, exportFormatter);
              

                coExport.Content = new UserControlTokenList(exportFormatter.DataExport, exportFormatter);

                coFooter.Content = new UserControlTokenList(exportFormatter.Footer, exportFormatter);
            }
        }

        /// <summary>
        /// Builds every section through the formatter's Get* methods and shows each non-null result
        /// under a bold caption in a modal window 800 wide; a section that comes back null is left
        /// out. Nothing happens when DataContext is not a formatter.
        /// </summary>
        private void ButtonTestFormat_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonTestFormat_Click");

            try
            {
                if (this.DataContext is SPCTokenFormatter lineFormatter)
                {
                    lineFormatter.GetExportFileName(out var exportFileName);
                    lineFormatter.GetExportHeader(out var exportHeader);
                    lineFormatter.GetDataDefinition(out var dataDefinition);
                    lineFormatter.GetDataExport(out var dataExport);
                    lineFormatter.GetFooterExport(out var footer);

                    var sp = new StackPanel()
                    {
                        Margin = new Thickness(10),
                        Width = 800
                    };

                    // The five blocks below differ only in caption and text; an empty but non-null
                    // string still gets its caption.
                    if(exportFileName != null)
                    {
                        TextBlock tb1 = new TextBlock()
                        {
                            Text = "File name",
                            FontWeight = FontWeights.Bold
                        };
                        sp.Children.Add(tb1);

                        TextBlock tb2 = new TextBlock()
                        {
                            TextWrapping = TextWrapping.Wrap,
                            Text = exportFileName
                        };
                        sp.Children.Add(tb2);
                    }

                    if (exportHeader != null)
                    {
                        TextBlock tb1 = new TextBlock()
                        {
                            Text = "File header",
                            FontWeight = FontWeights.Bold
                        };
                        sp.Children.Add(tb1);

                        TextBlock tb2 = new TextBlock()
                        {
                            TextWrapping = TextWrapping.Wrap,
                            Text = exportHeader
                        };
                        sp.Children.Add(tb2);
                    }

                    if (dataDefinition != null)
                    {
                        TextBlock tb1 = new TextBlock()
                        {
                            Text = "Data definition",
                            FontWeight = FontWeights.Bold
                        };
                        sp.Children.Add(tb1);

                        TextBlock tb2 = new TextBlock()
                        {
                            TextWrapping = TextWrapping.Wrap,
                            Text = dataDefinition
                        };
                        sp.Children.Add(tb2);
                    }

                    if (dataExport != null)
                    {
                        TextBlock tb1 = new TextBlock()
                        {
                            Text = "Data export",
                            FontWeight = FontWeights.Bold
                        };
                        sp.Children.Add(tb1);

                        TextBlock tb2 = new TextBlock()
                        {
                            TextWrapping = TextWrapping.Wrap,
                            Text = dataExport
                        };
                        sp.Children.Add(tb2);
                    }
                    
                    if (footer != null)
                    {
                        TextBlock tb1 = new TextBlock()
                        {
                            Text = "Footer",
                            FontWeight = FontWeights.Bold
                        };
                        sp.Children.Add(tb1);

                        TextBlock tb2 = new TextBlock()
                        {
                            TextWrapping = TextWrapping.Wrap,
                            Text = footer
                        };
                        sp.Children.Add(tb2);
                    }

                    // The owner is the window that contains this control, and ShowDialog blocks
                    // until the preview is closed.
                    Window w = Utils.GetSimpleWindowClose("Testing format", sp, Window.GetWindow(this));

                    w.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                // An exception from building any section goes to HandleException, and the preview
                // is not shown.
                ex.HandleException(false);
            }
        }

        /// <summary>
        /// Loads a chosen .spcformat.xml into the current formatter, or into a new one when
        /// DataContext holds none, then rebinds and rebuilds the editors so they show the loaded
        /// lists.
        /// </summary>
        private void ButtonImportFormat_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonImportFormat_Click");

            try
            {
                var file = Utils.GetFilePathDialog("SPC Format files (*.spcformat.xml)|*.spcformat.xml", "*.spcformat.xml", true);
                // A cancelled dialog or a path that does not exist does nothing.
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                {
                    var lineFormatter = this.DataContext as SPCTokenFormatter;
                    if (lineFormatter == null)
                    {
                        lineFormatter = new SPCTokenFormatter();
                    }
                    // A control built with the file name disabled passes false here.
                    lineFormatter.LoadSPCTokenExport(file, !_disableFileName, true);

                    // Reassigning DataContext matters when a new formatter was created above;
                    // LoadSPCFormatter then replaces all five editors.
                    this.DataContext = lineFormatter;
                    LoadSPCFormatter(lineFormatter);
                }
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }

        }

        /// <summary>
        /// Asks for confirmation with No as the default, proposes a file name and saves only when a
        /// path was chosen and DataContext holds a formatter.
        /// </summary>
        private void ButtonExportFormat_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonExportFormat_Click");

            try
            {
                if (Utils.MessageBoxImpl.MessageBoxShow(
                            Window.GetWindow(this),
                            "The export format definition will be stored in a file. Are you sure?",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question,
                            MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // The proposed name embeds the current local time as yyyyMMdd_hhmmss and ends
                    // in .spcformat.xml, which the filter also expects.
                    var file = Utils.GetSaveFilePathDialog("SPCFormat_" + DateTimeOffset.Now.ToString("yyyyMMdd_hhmmss") + ".spcformat.xml", "SPC Format files (*.spcformat.xml)|*.spcformat.xml", "*.spcformat.xml");
                    if(!string.IsNullOrEmpty(file))
                    {
                        if (this.DataContext is SPCTokenFormatter lineFormatter)
                        {
                            lineFormatter.SaveSPCTokenExport(file);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }

        }

        /// <summary>
        /// Set only by the second constructor and false otherwise; import reads it.
        /// </summary>
        bool _disableFileName;
    }
}
