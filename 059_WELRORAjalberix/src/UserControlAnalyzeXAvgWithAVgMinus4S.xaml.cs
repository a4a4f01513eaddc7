/*
 * Builds a WPF view of a list of V3xSample items: a summary of the samples' statistics, up to four
 * user-table texts and two charts drawn with DynamicDataDisplay. The constructor sets the limit
 * legends, and Display then fills the text fields and adds line graphs to the two plotters. The
 * first chart plots each sample's average and minimum against its Number, with a dashed line at
 * the spec limit. The second chart plots average minus four standard deviations, with a dashed
 * line at the fail limit. SampleMarker draws the square, optionally tool-tipped point markers used
 * by every graph.
 */
using System;
using System.Collections.Generic;
using WELRORA.Lib;
using WELRORA.Statistics;
using Microsoft.Research.DynamicDataDisplay;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using System.Threading;

namespace WELRORA.jalberix {
	/// <summary>
	/// Interaction logic for UserControlAnalyzeXAvgWithAVgMinus4S.xaml
	/// </summary>
	public partial class UserControlAnalyzeXAvgWithAVgMinus4S {
		public UserControlAnalyzeXAvgWithAVgMinus4S(List<V3xSample> samples) {
			InitializeComponent();

			// The legend strings are static, so once a German UI culture has changed them, later
			// instances keep the German texts.
			if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "de") {
				legendLowerSpecLimit = "UEG";
				legendLowerFailLimit = "USG";
			}
			tbLFLTitle.Text = legendLowerFailLimit;
			tbLSLTitle.Text = legendLowerSpecLimit;
			Display(samples);
		}
		static string legendLowerSpecLimit = "LSL";
		static string legendLowerFailLimit = "LFL";


		void Display(List<V3xSample> samples) {
			// With no samples, the control keeps its empty layout and neither chart is added.
			if (samples == null || samples.Count < 1) {
				return;
			}

			V3xSample firstSample = V3xSample.GetFirstEnabledSample(samples);
			DisplayUserTables(firstSample);
			string graphLabel = V3xSample.BeautifyUnit(firstSample.Unit);
			List<GeneralStatistics> stats = V3xSample.ConvertToGeneralStatistics(samples);
			StatisticsOverStatistics statOverStats = StatisticsOverStatistics.FromStatistics(stats);
			tbUnit.Text = graphLabel;
			// The limit fields come from the sample returned by GetFirstEnabledSample, but the
			// dashed lines use samples[0].
			tbLSL.Text = firstSample.LowerSpecLimit.ToString("F3");
			tbLFL.Text = firstSample.LowerFailLimit.ToString("F3");
			DisplaySummary(statOverStats);
			DisplayAveragesGraph(graphWithAverages, samples, graphLabel, firstSample.LowerSpecLimit, firstSample.LowerFailLimit);
			DisplayAveragesMinus4SigmaGraph(graphWithAvgMinus4Sigma, samples, graphLabel, firstSample.LowerSpecLimit);
		}
		void DisplaySummary(StatisticsOverStatistics statOverStats) {
			const string format = "F2";
			tbMin.Text = statOverStats.Min.ToString(format);
			tbMax.Text = statOverStats.Max.ToString(format);
			tbAvg.Text = statOverStats.Avg.ToString(format);
			// StandardDev is nullable; when it is null the text becomes null and the field shows
			// nothing.
			tbStandardDev.Text = statOverStats.StandardDev?.ToString(format);
			// The range is derived rather than stored: a Max of 12.5 and a Min of 10.0 show 2.50.
			tbRange.Text = (statOverStats.Max - statOverStats.Min).ToString(format);
			tbNMeasurements.Text = statOverStats.nMeasurements.ToString();
		}
		void DisplayUserTables(V3xSample sample) {
			if (sample != null && sample.UserTable != null) {
				TextBlock[] userTables = new TextBlock[] { userTable0, userTable1, userTable2, userTable3 };
				// At most four entries are shown; extra entries are ignored, and a shorter table
				// leaves the remaining blocks unchanged.
				for (int i = 0; i < sample.UserTable.Length && i < userTables.Length; i++) {
					userTables[i].Text = sample.UserTable[i];
				}
			}
		}
		static void DisplayAveragesGraph(ChartPlotter plotter, List<V3xSample> samples, string verticalAxisText, double lowerSpecLimit, double lowerFailLimit) {
			const double lineWidth = 3;
			// dathe id sequence is integer
			var xDataSource = new EnumerableDataSource<V3xSample>(samples);
			xDataSource.SetXMapping(s => s.Number);
			xDataSource.SetYMapping(s => s.Avg);
			// Only the Avg graph maps a tool-tip text, which SampleMarker shows on hover.
			xDataSource.AddMapping(ShapeElementPointMarker.ToolTipTextProperty, s => string.Format("({0}, {1})", s.Number, s.Avg));
			plotter.AddLineGraph(xDataSource, new Pen(new SolidColorBrush(Colors.Red), lineWidth), new SampleMarker(), new PenDescription("Avg"));

			var yDataSource = new EnumerableDataSource<V3xSample>(samples);
			yDataSource.SetXMapping(s => s.Number);
			yDataSource.SetYMapping(s => s.Min);
			plotter.AddLineGraph(yDataSource, new Pen(new SolidColorBrush(Colors.Green), lineWidth), new SampleMarker(), new PenDescription("Min"));

			// A line needs two distinct end points, so it is drawn only for two or more samples.
			// For samples numbered 1 to 20 with a spec limit of 5.0, it runs from (1, 5) to (20,
			// 5).
			if (samples.Count > 1) {
				var pen = new Pen(new SolidColorBrush(Colors.DarkGreen), 2) { DashStyle = DashStyles.Dash };
				AddHorizontalLine(plotter, pen, samples[0].Number, samples[samples.Count - 1].Number, samples[0].LowerSpecLimit, legendLowerSpecLimit);
			}

			VerticalAxisTitle title = new VerticalAxisTitle();
			title.Content = verticalAxisText;
			plotter.Children.Add(title);
		}
		/// <summary>
		/// Builds a two-point data source, so the line carries a marker at each end and appears in
		/// the legend under title.
		/// </summary>
		static void AddHorizontalLine(ChartPlotter plotter, Pen pen, double x1, double x2, double y, string title) {
			Point[] horizontalLine = new[] { new Point() { X = x1, Y = y }, new Point() { X = x2, Y = y } };
			var ds = new EnumerableDataSource<Point>(horizontalLine);
			ds.SetXMapping(p => p.X);
			ds.SetYMapping(p => p.Y);
			plotter.AddLineGraph(ds, pen, new SampleMarker(), new PenDescription(title));
		}
		static void DisplayAveragesMinus4SigmaGraph(ChartPlotter plotter, List<V3xSample> samples, string verticalAxisText, double lowerSpecLimit) {
			// dathe id sequence is integer
			var dataSourceMinus4s = new EnumerableDataSource<V3xSample>(samples);
			dataSourceMinus4s.SetXMapping(s => s.Number);
			// With an Avg of 10 and a StdDev of 0.5, the point plots at 8.0, to be compared
			// against the fail-limit line.
			dataSourceMinus4s.SetYMapping(s => s.Avg - 4 * s.StdDev);
			plotter.AddLineGraph(dataSourceMinus4s, new Pen(new SolidColorBrush(Colors.Blue), 3), new SampleMarker(), new PenDescription("x - 4s"));
			if (samples.Count > 1) {
				var pen = new Pen(new SolidColorBrush(Colors.DarkBlue), 2) { DashStyle = DashStyles.Dash };
				AddHorizontalLine(plotter, pen, samples[0].Number, samples[samples.Count - 1].Number, samples[0].LowerFailLimit, legendLowerFailLimit);
			}
			VerticalAxisTitle title = new VerticalAxisTitle();
			title.Content = verticalAxisText;
			plotter.Children.Add(title);
		}
		static void DisplayHeader(ChartPlotter plotter, string text) {
			Header header = new Header();
			TextBlock tb = new TextBlock();
			tb.FontSize = 24;
			tb.Text = text;
			tb.HorizontalAlignment = HorizontalAlignment.Center;
			header.Content = tb;
			plotter.Children.Add(header);
		}
	}

	public class SampleMarker : ShapeElementPointMarker {
		public override System.Windows.UIElement CreateMarker() {
			// Width and Height are both set to Size straight after creation, so the marker is a
			// Size-by-Size square filled with the graph's Brush.
			var marker = new System.Windows.Controls.Canvas { Width = 10.0, Height = Size };
			marker.Width = Size;
			marker.Height = Size;
			marker.Background = Brush;

			// A tool tip is attached only when the data source mapped a non-empty text.
			if (!String.IsNullOrEmpty(ToolTipText)) {
				var toolTip = new System.Windows.Controls.ToolTip();
				toolTip.Content = ToolTipText;
				marker.ToolTip = toolTip;
			}

			return marker;
		}
		public override void SetPosition(System.Windows.UIElement marker, System.Windows.Point screenPoint) {
			// Offsetting by half of Size centers the marker on the data point: with a Size of 8
			// and a point at (100, 50), the marker's left and top are 96 and 46.
			System.Windows.Controls.Canvas.SetLeft(marker, screenPoint.X - Size / 2.0);
			System.Windows.Controls.Canvas.SetTop(marker, screenPoint.Y - Size / 2.0);
		}
	}
}
