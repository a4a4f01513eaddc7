/*
 * Implements IGraphEngine by building Syncfusion-based WPF chart controls and windows, each given
 * the caller's view model as DataContext so the XAML bindings draw their data from it. Besides
 * these factories, it offers chart helpers that take the chart or zoom behavior as a plain object
 * and act only when it is the expected Syncfusion type, otherwise doing nothing or returning
 * defaults. The measurement graph factory also subscribes to the view model's collection so that a
 * shared settings singleton tracks whether overlaying graphs is possible.
 */
using System.Windows;
using WELRORA.GraphEngineSyncfusion.Views;
using WELRORA.GraphEngineSyncfusion.ViewModels;
using WELRORA.SigmaInterfaces;
using Syncfusion.UI.Xaml.Charts;
using System;
using System.Windows.Input;

namespace WELRORA.GraphEngineSyncfusion
{
   public class SyncFusionGraphEngine : IGraphEngine
   {
      public UIElement ViewRealTimeGraphElement(IViewModelRealTimeGraph vm)
      {
         return new ViewRealTimeGraphElement() { DataContext = vm };
      }

      public Window ViewRealTimeGraph(IViewModelRealTimeGraph vm)
      {
         return new ViewRealTimeGraph() { DataContext = vm };

      }

      /// <summary>
      /// Before building the view, hooks the graph collection so that with zero or one graph the
      /// overlay checkbox is hidden and overlay is switched off, while two or more graphs show the
      /// checkbox but leave the overlay choice unchanged. The handler runs only on later collection
      /// changes, not for the current count, and each call adds another subscription.
      /// </summary>
      public UIElement ViewFTGraphAndFDGraph(IMeasurementGraphViewModel vm)
      {
         var graphcollection = vm.GraphDataCollection;
         if (graphcollection != null)
         {
            graphcollection.CollectionChanged += (s, e) =>
            {
               if (graphcollection.Count <= 1)
               {
                  ViewModelForceGraphSettingsSingleton.Instance.ShowOverlayCheckBox = false;
                  ViewModelForceGraphSettingsSingleton.Instance.Overlay = false;
               }
               else
               {
                  ViewModelForceGraphSettingsSingleton.Instance.ShowOverlayCheckBox = true;
               }
            };
         }

         return new ViewMeasurementGraphs() { DataContext = vm };

      }

      public UIElement ViewHistogram(IHistogramViewModel vm)
      {
         return new ViewHistogram() { DataContext = vm };
      }
      public UIElement ViewGradingHistogram(IViewModelGradingHistogram vm)
      {
         return new ViewGradingHistogram() { DataContext = vm };
      }

      public UIElement ViewParetogram(IParetogramViewModel vm)
      {
         return new ViewParetogram() { DataContext = vm };
      }

      public UIElement ViewTrendLineGraph(ITrendLineGraphViewModel vm)
      {
         return new ViewTrendLineGraph() { DataContext = vm };
      }

      public UIElement ViewCandleTrendGraph(ICandleTrendGraphViewModel vm)
      {
         return new ViewCandleTrendGraph() { DataContext = vm };
      }
      
      public UIElement ViewCombinedTrendGraph(ICombinedTrendGraph vm)
      {
         return new ViewCombinedTrends() { DataContext = vm };
      }

      public Window ViewFTGraph(IMeasurementGraphViewModel vm)
      {
         return new ViewFTGraph() { DataContext = vm };
      }
      public UIElement ViewFTGraphElement(IMeasurementGraphViewModel vm)
      {
         return new ViewFTGraphUIElement() { DataContext = vm };
      }
      public Window ViewFDGraph(IMeasurementGraphViewModel vm)
      {
         return new ViewFDGraph() { DataContext = vm };
      }

      public void ResetZoomForChart(object resetobject)
      {
         if (resetobject is ChartZoomPanBehavior zoom)
         {
            zoom.Reset();
         }
      }
      public void SaveChart(object chart, string filepath)
      {
         // A null or empty path saves nothing.
         if (string.IsNullOrEmpty(filepath)) { return; }

         if (chart is SfChart sf)
         {
            sf.Save(filepath);
         }
      }

      public Point GetPositionFromChart(object chart, MouseButtonEventArgs m)
      {
         if (chart is SfChart sf)
         {
            return m.GetPosition(sf);
         }
         // Anything other than an SfChart yields the default point (0,0).
         return default;
      }

      /// <summary>
      /// Clears earlier strip lines on both axes, converts the two pixel points into axis values,
      /// then marks the selected rectangle with one strip per axis. Ordering by min and max keeps
      /// widths non-negative, so x values 8 and 3 give Start 3 and Width 5. For a non-SfChart
      /// argument all four outputs stay zero.
      /// </summary>
      public void GetValuesForMouseAreaFromStartToEnd(object chart, Point start, Point end, out double x1val, out double y1val, out double x2val, out double y2val)
      {
         x1val = 0.0; y1val = 0.0; x2val = 0.0; y2val = 0.0;
         if (chart is SfChart sf)
         {
            sf.PrimaryAxis.StripLines.Clear();
            sf.SecondaryAxis.StripLines.Clear();

            x1val = sf.PointToValue(sf.PrimaryAxis, start);
            y1val = sf.PointToValue(sf.SecondaryAxis, start);
            x2val = sf.PointToValue(sf.PrimaryAxis, end);
            y2val = sf.PointToValue(sf.SecondaryAxis, end);

            var x1 = x1val < x2val ? x1val : x2val;
            var x2 = x1val < x2val ? x2val : x1val;
            var y1 = y1val < y2val ? y1val : y2val;
            var y2 = y1val < y2val ? y2val : y1val;

            sf.PrimaryAxis.StripLines.Add(new ChartStripLine() { Start = x1, Width = x2 - x1 });
            sf.SecondaryAxis.StripLines.Add(new ChartStripLine() { Start = y1, Width = y2 - y1 });
         }
      }
   }

}
