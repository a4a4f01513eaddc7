/*
 * Loads the sample's files once, offers three post-measurement analyses and redraws whenever the
 * selection changes or any analysis reports new parameters. Each redraw removes the line graphs
 * added last time and adds one per file that has measurements. The threshold analysis also writes
 * its value to Settings.LastThreshold on every change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using WELRORA.jalberix.Properties;
using WELRORA.UtilsManaged;

namespace WELRORA.jalberix
{
    /// <summary>
    /// The force graphs of all files of the sample the MGXP file belongs to, drawn through the chosen
    /// post-measurement analysis; the force threshold starts at, and is kept as, the last one used.
    /// For printing the analysis choice is hidden.
    /// </summary>
    public partial class UserControlMultipleForceGraphs : UserControl
    {
        /// <summary>
        /// Colours repeat: the ninth drawn file gets blue again (8 % 8 = 0).
        /// </summary>
        private static readonly Color[] graphColors = { Colors.Blue, Colors.Red, Colors.Green, Colors.DarkOrange, Colors.Purple, Colors.Brown, Colors.DarkCyan, Colors.Magenta };

        /// <summary>
        /// Never reloaded; an empty list when no file matches.
        /// </summary>
        private readonly List<MeasurementsFromOneFile> sample;
        /// <summary>
        /// Only these are removed on redraw, so the plotter's other children stay.
        /// </summary>
        private readonly List<LineGraph> graphs = new List<LineGraph>();

        public UserControlMultipleForceGraphs(string filePath, bool print = false)
        {
            InitializeComponent();
            var settings = Settings.Default;
            // Ends in "*.xml" when the file name is long enough to tell the sample, else it is the
            // path itself; the "*" check below picks searching or reading one file.
            string pattern = ForceGraphWorkerCode.SampleSearchPattern(filePath);
            sample = ForceGraphWorkerCode.UpdateSample(pattern, Path.GetFileName(pattern).Contains("*"), settings.cnvGrForceToNewton) ?? new List<MeasurementsFromOneFile>();

            var threshold = new PostMeasurementAnalysisApplyForceThreshold { Description = "Apply force threshold", ForceThreshold = settings.LastThreshold };
            // Subscribed before the redraw handlers, so with an ordinary event the stored
            // threshold is updated before drawing.
            threshold.ParametersChanged += (s, e) => settings.LastThreshold = threshold.ForceThreshold;
            var analyses = new List<IPostMeasurementAnalysis>
            {
                new PostMeasurementAnalysisNone { Description = "None" },
                threshold,
                new PostMeasurementAnalysisMultiplePeelTestsSolar { Description = "Multiple peel tests" },
            };
            foreach (var analysis in analyses)
            {
                // A change in any analysis redraws, but Display uses only the selected one.
                analysis.ParametersChanged += (s, e) => Display();
            }
            cmbAnalysis.ItemsSource = analyses;
            // Set after ItemsSource; this selection raises SelectionChanged, which shows the
            // parameters and draws the first time.
            cmbAnalysis.SelectedItem = threshold;
            if (print)
            {
                panelAnalysis.Visibility = Visibility.Collapsed;
            }
        }

        private void cmbAnalysis_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                placeHolderAnalysisParameters.Content = (cmbAnalysis.SelectedItem as IPostMeasurementAnalysis)?.GetUIElement();
                Display();
            }
            catch (Exception ex)
            {
                // Errors from building the parameter UI or drawing are handled here instead of
                // escaping the event.
                Utils.HandleException(ex);
            }
        }

        private void Display()
        {
            foreach (var graph in graphs)
            {
                plotter.Children.Remove(graph);
            }
            graphs.Clear();
            // With nothing selected the plot stays empty once the old graphs are gone.
            if (!(cmbAnalysis.SelectedItem is IPostMeasurementAnalysis analysis))
            {
                return;
            }
            int i = 0;
            // Skipped files use no colour, since i grows only for drawn graphs.
            foreach (var measurements in sample.Where(m => m.Measurements != null))
            {
                var dataSource = new EnumerableDataSource<Point>(analysis.GetPoints(measurements));
                dataSource.SetXMapping(p => p.X);
                dataSource.SetYMapping(p => p.Y);
                graphs.Add(plotter.AddLineGraph(dataSource, graphColors[i++ % graphColors.Length], 1.5, measurements.FileName));
            }
        }
    }
}
