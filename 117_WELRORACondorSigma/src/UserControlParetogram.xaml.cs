/*
 * Shows a Pareto-style column chart of per-category statistics and lets the user save it, or pass
 * it to the report viewer for editing or printing. The data constructor makes the three series
 * column charts and leaves the rest to the Loaded event. There, every series in the plot area is
 * bound to the same statistics collection and one custom axis label is written per category. Chart
 * changes are batched between BeginInit and EndInit, and EndInit sits in finally so the chart
 * leaves init mode even when setup throws.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Chart;
using WELRORA.SPCDatabase;
using WELRORA.Statistics;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.ReportGeneratorUtilsStimulsoft;
using GeneralStatisticsWithCategory = WELRORA.StatisticsSpcAware.GeneralStatisticsWithCategory;

namespace WELRORA.CondorSigma
{
    public partial class UserControlParetogram : UserControl
    {

        #region Attributes
        private ObservableCollection<RCGR_ResultcodeGroups> groups = new ObservableCollection<RCGR_ResultcodeGroups>();
        #endregion

        #region Constructor
        /// <summary>
        /// Only builds the XAML tree; the data constructor chains to it.
        /// </summary>
        public UserControlParetogram()
        {
            InitializeComponent();
        }

        public UserControlParetogram(ObservableCollection<GeneralStatisticsWithCategory> stats, TestResultType type, string header)
            : this()
        {
            totalSeries.Type = ChartTypes.Column;
            failedSeries.Type = ChartTypes.Column;
            disabledSeries.Type = ChartTypes.Column;

            // Loaded can fire again when the control is re-added to the visual tree, so this setup
            // reruns; FillLabels clears the old labels first, so they do not pile up.
            Loaded += delegate(object s, RoutedEventArgs e)
            {
                try
                {
                    ButtonEdit.Visibility = UtilsReports.IsReportEditorAllowed(App.MachineParameters.CurrentUser);
                    paretoGram.BeginInit();
                    axisSeries.Header = header;
                    SetParetogram(stats);
                    FillLabels(stats);    
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
                finally
                {
                    paretoGram.EndInit();
                }
                
            };   
        }
        #endregion

        #region Methods
        private void SetParetogram(ObservableCollection<GeneralStatisticsWithCategory> stats)
        {
            foreach (ChartSeries series in plotArea.Series)
            {
                series.BindingPathX = "Category";
                series.DataSource = stats;
            }
        }

        /// <summary>
        /// Each label sits at its item's index. With three categories the labels sit at 0, 1 and 2,
        /// and the range of -1 to 3 leaves one empty slot beside each outer column.
        /// </summary>
        private void FillLabels(ObservableCollection<GeneralStatisticsWithCategory> stats)
        {
            axisSeries.CustomLabels.Clear();
            foreach (GeneralStatisticsWithCategory stat in stats)
            {
                ChartAxisLabel label = new ChartAxisLabel();
                label.Content = stat.Category.ToString();
                // IndexOf returns the first equal item, so a repeated entry would share the
                // position of its first occurrence.
                label.Position = stats.IndexOf(stat);
                axisSeries.CustomLabels.Add(label);
            }
            axisSeries.IsAutoSetRange = false;
            axisSeries.Range = new DoubleRange(-1, axisSeries.CustomLabels.Count);
        }
        #endregion

        #region Events
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonSave_Click");
            try
            {
                UtilsSyncfusion.SaveGraph(paretoGram, null);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonEdit_Click");
            try
            {
                // The report viewer opens only when SaveGraphForReport returns true; edit passes
                // true and print passes false as the last argument of GraphReport.Show.
                if (UtilsSyncfusion.SaveGraphForReport(paretoGram))
                {
                    GraphReport.Show(Window.GetWindow(this), App.MachineParameters, WELRORA.CondorSigma.Resources.Paretogram, true);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonPrint_Click");
            try
            {
                if (UtilsSyncfusion.SaveGraphForReport(paretoGram))
                {
                    GraphReport.Show(Window.GetWindow(this), App.MachineParameters, WELRORA.CondorSigma.Resources.Paretogram, false);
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
