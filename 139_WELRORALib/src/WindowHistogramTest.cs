/*
 * Test window that builds 20 evenly spaced values, finds their range, and fills two bar charts
 * from the same data. One chart uses StatUtils.GetHistogramData and the other uses
 * GetHistogramDataCondor, so the two binnings can be compared side by side. Each bar's label is
 * the point's X value with three decimals.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using WELRORA.Statistics;
using WELRORA.Wpf.ControlLibrary;
using System.Globalization;
using System;

namespace WELRORA.Lib
{
    /// <summary>
    /// Interaction logic for WindowHistogramTest.xaml
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class WindowHistogramTest : Window
    {
        public WindowHistogramTest()
        {
            InitializeComponent();

            uint nrPoints = 20;
            double min = Double.MaxValue;
            double max = Double.MinValue;

            double[] testData = GetEquallyDistributedTestData(nrPoints);
            foreach (double doubleValue in testData)
            {
                double pointValue = (double) doubleValue;
                if (min > pointValue)
                    min = pointValue;

                if (max < pointValue)
                    max = pointValue;
            }

            // 1 + floor(sqrt(20)) = 1 + 4 = 5 classes over the range 3 to 22.
            FillHistograms(min, max, testData, 1 + (uint)Math.Sqrt(nrPoints));
            
        }

        private double[] GetEquallyDistributedTestData(uint n)
        {
            int beginValue = 3;
            // First use List, later convert to double
            List<double> testData = new List<double>();

            // Gives n consecutive integers starting at 3, so n = 20 yields 3 to 22 and each class
            // gets an equal share.
            for (int i = 0; i < n; i++)
                testData.Add((double)(beginValue + i));

            return testData.ToArray();
        }

        // Copied from statspage
        private void FillHistograms(double from, double to, double[] data, uint nrOfClasses)
        {
            // Each Point holds a class position in X and its count in Y. The bars take Y, and the
            // labels take X.
            Point[] histogramData = StatUtils.GetHistogramData(from, to, data, nrOfClasses);
            ChartValueType type = new ChartValueType() { Label = "", Color = Colors.Green };
            List<ChartData> barChartData = new List<ChartData>();

            string[] xlabels = new string[histogramData.Length];
            for (uint i = 0; i < histogramData.Length; i++)
            {
                barChartData.Add(new BarChartData(type, histogramData[i].Y));
                xlabels[i] = histogramData[i].X.ToString("F3", CultureInfo.InvariantCulture);
            }

            histogram.Data = barChartData.ToArray();
            histogram.xlabels = xlabels;

            Point[] histogramDataCondor = StatUtils.GetHistogramDataCondor(from, to, data, nrOfClasses);
            ChartValueType type2 = new ChartValueType() { Label = "", Color = Colors.Green };
            List<ChartData> data2 = new List<ChartData>();

            string[] xlabels2 = new string[histogramDataCondor.Length];
            for (uint i = 0; i < histogramDataCondor.Length; i++)
            {
                data2.Add(new BarChartData(type2, histogramDataCondor[i].Y));
                xlabels2[i] = histogramDataCondor[i].X.ToString("F3", CultureInfo.InvariantCulture);
            }

            histogramCondor.Data = data2.ToArray();
            histogramCondor.xlabels = xlabels2;
        }
    }
}
