/*
 * Builds a sample of 20 consecutive numbers and its range in the constructor, then FillHistograms
 * feeds the same data, range and class count to StatUtils.GetHistogramData and
 * GetHistogramDataCondor and turns each result into the bars and x-axis labels of its own chart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

using WELRORA.Statistics;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.Lib
{
	/// <summary>
	/// Interaction logic for WindowHistogramTest.xaml
	/// </summary>
	[System.Runtime.InteropServices.ComVisible( false )]	
	public partial class WindowHistogramTest : Window
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WindowHistogramTest"/> class.
		/// </summary>
		public WindowHistogramTest()
		{
			InitializeComponent();
			uint n = 20;
			// Starting from the opposite extremes lets the first datum set both bounds; for the 20
			// values here, from ends at 3 and to at 22.
			double from = double.MaxValue;
			double to = double.MinValue;
			double[] data = GetEquallyDistributedTestData( n );
			{				
				foreach ( double datum in data )
				{
					double val = (double)datum;
					if ( from > val ) from = val;
					if ( to < val ) to = val;
				}
			}

			// The class count is 1 plus the truncated square root: for n = 20, Math.Sqrt gives
			// about 4.47, the cast makes 4, so there are 5 classes.
			FillHistograms( from, to, data, 1 + (uint)Math.Sqrt( n ) );
		}

		private double[] GetEquallyDistributedTestData( uint n )
		{
			List<double> list = new List<double>();

			int min = 3;
			for ( int i = 0; i < n; i++ )
			{
				// Produces the consecutive integers 3, 4, ... up to 3 + n - 1, one per value.
				list.Add( min + i );
			}
			return list.ToArray();
		}
		
		private void FillHistograms( double from, double to, double[] data, uint nrOfClasses )
		{
			System.Windows.Point[] hData = StatUtils.GetHistogramData( from, to, data, nrOfClasses );

			var barValueType = new ChartValueType
			{
				Label = "",
				Color = Colors.Green
			};

			List<ChartData> body = new List<ChartData>();
			string[] xlabels = new string[hData.Length];
			
			for ( uint i = 0; i < hData.Length; i++ )
			{
				body.Add( new BarChartData( barValueType, hData[i].Y ) );
				// Each point's X becomes a label with three decimals in invariant culture, so 3
				// shows as 3.000 whatever the machine locale; Y sets the bar height.
				xlabels[i] = hData[i].X.ToString( "F3", CultureInfo.InvariantCulture );
			}

			histogram.Data = body.ToArray();
			histogram.xlabels = xlabels;

			{
				System.Windows.Point[] hDataCondor = StatUtils.GetHistogramDataCondor( from, to, data, nrOfClasses );


				var barValueTypeCondor = new ChartValueType
				{
					Label = "",
					Color = Colors.Green
				};
				{
					List<ChartData> bodyCondor = new List<ChartData>();
					{
						string[] xlabelsCondor = new string[hDataCondor.Length];
						{
							for ( uint i = 0; i < hDataCondor.Length; i++ )
							{
								bodyCondor.Add( new BarChartData( barValueTypeCondor, hDataCondor[i].Y ) );
								xlabelsCondor[i] = hDataCondor[i].X.ToString( "F3", CultureInfo.InvariantCulture );
							}

							histogramCondor.Data = bodyCondor.ToArray();
							histogramCondor.xlabels = xlabelsCondor;
						}
					}
				}
			}
        }
	}
}
