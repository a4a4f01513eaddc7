using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using WELRORA.UtilsManaged;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.Lib
{
	/// <summary>
	/// Interaction logic for WindowForceGraph.xaml
	/// </summary>
	[System.Runtime.InteropServices.ComVisible( false )]	
	public partial class WindowForceGraph : Window
	{		
		/// <summary>
		/// initializes a new instance of the <see cref="WindowForceGraph"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="measurement">The measurement.</param>
		public WindowForceGraph( Window owner, MeasurementForce measurement )
		{
			InitializeComponent();
			if ( owner != null )
            {
				Utils.CopyWindowStyle( this, owner );
            }

			// The chart is built once here; later changes to the measurement are not reflected.
			graphContainer.Child = GetChart( measurement );
		}

		private UserControlLineChart GetChart( MeasurementForce measurement )
		{
			var chart = new UserControlLineChart();
			chart.AxisLabelX = "Time [s]";
			chart.AxisLabelY = "Force [N]";
			chart.Title = "Force - Time";
			chart.OptimalGridlineSpacingY = 50;

			// A null measurement gives an empty chart and keeps the plain "Force Graph" title.
			if ( measurement != null )
			{
				Title += string.Format(" SampleNr = {0}, MeasurementNr = {1}", measurement.SampleNr, measurement.MeasurementNr);
				chart.Data = GetDataForForceTime(measurement.ForceResults);
			}
			return chart;
		}

		/// <summary>
		/// Converts force data to UI graph data
		/// </summary>
		/// <param name="forceData">force data</param>
		/// <returns>graph data</returns>
		public static ChartData[] GetDataForForceTime( ICollection<ForceResults> forceData )
		{
			var forceValueType = new ChartValueType
			{
				Label = "force",
				Color = Colors.OrangeRed
			};

			var forcePoints = new List<Point>();
			foreach ( var f in forceData )
			{
				forcePoints.Add( new Point( f.Time, f.Force ) );
			}

			ChartData[] data =
			{
				new LineChartData( forceValueType, forcePoints )
			};

			return data;

		}
	}
}
