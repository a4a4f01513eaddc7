/*
 * View model for a candle trend graph. It gives property names for the category, minimum,
 * quartiles, maximum, average and median fields. It also supplies labels, a value format, the
 * value axis range and control-limit values.
 */
using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    public interface ICandleTrendGraphViewModel : IBaseStatisticsViewModel
    {
        /// <summary>
        /// These strings hold property names, not values, so the chart can bind its series to
        /// fields of the data items.
        /// </summary>
        string CategoryProperty { get; }

        string MaxProperty { get; }
        string FirstQuartileProperty { get; }
        string ThirdQuartileProperty { get; }       
        string MinProperty { get; }
        string AvgProperty { get; }
        string MedianProperty { get; }
        string CategoryLabel { get; }
        string ValueLabel { get; }
        string CandleLabel { get; }
        string AvgLabel { get; }
        string RangeLabel { get; }
        string MedianLabel { get; }        
        string ValueFormat { get; }
        double ValueMinimum { get; }
        double ValueMaximum { get; }
        /// <summary>
        /// Switches the control-limit display; ValueLCL, ValueUCLToLCL, ValueAGL and ValueAGLWidth
        /// give the numbers it draws.
        /// </summary>
        Visibility ShowControlLimits { get; }
        double ValueLCL { get; }
        double ValueUCLToLCL { get; }
        double ValueAGL { get; }
        double ValueAGLWidth { get; }
    }
}
