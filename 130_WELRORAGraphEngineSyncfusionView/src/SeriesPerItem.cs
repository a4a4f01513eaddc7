using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using Syncfusion.UI.Xaml.Charts;

namespace WELRORA.GraphEngineSyncfusion.Views
{
   /// <summary>
   /// Gives a chart one series per item of ItemsSource (a measurement's curve, a result code's
   /// bars): each is made from Template with its item as DataContext. The chart's series are made
   /// again on every change of the collection, so the chart holds no other series.
   /// </summary>
   public static class SeriesPerItem
   {
      public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.RegisterAttached(
         "ItemsSource", typeof(IEnumerable), typeof(SeriesPerItem), new PropertyMetadata(null, OnChanged));

      public static readonly DependencyProperty TemplateProperty = DependencyProperty.RegisterAttached(
         "Template", typeof(DataTemplate), typeof(SeriesPerItem), new PropertyMetadata(null, OnChanged));

      /// <summary>
      /// The chart's handler of collection changes, held by the chart so that the weak
      /// subscription lives as long as the chart.
      /// </summary>
      private static readonly DependencyProperty HandlerProperty = DependencyProperty.RegisterAttached(
         "Handler", typeof(EventHandler<NotifyCollectionChangedEventArgs>), typeof(SeriesPerItem));

      public static IEnumerable GetItemsSource(DependencyObject chart) => (IEnumerable)chart.GetValue(ItemsSourceProperty);

      public static void SetItemsSource(DependencyObject chart, IEnumerable value) => chart.SetValue(ItemsSourceProperty, value);

      public static DataTemplate GetTemplate(DependencyObject chart) => (DataTemplate)chart.GetValue(TemplateProperty);

      public static void SetTemplate(DependencyObject chart, DataTemplate value) => chart.SetValue(TemplateProperty, value);

      private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         var chart = (SfChart)d;
         if (e.Property == ItemsSourceProperty)
         {
            var handler = (EventHandler<NotifyCollectionChangedEventArgs>)chart.GetValue(HandlerProperty);
            if (handler == null)
            {
               handler = (s, a) => Fill(chart);
               chart.SetValue(HandlerProperty, handler);
            }
            if (e.OldValue is INotifyCollectionChanged oldItems)
            {
               CollectionChangedEventManager.RemoveHandler(oldItems, handler);
            }
            if (e.NewValue is INotifyCollectionChanged newItems)
            {
               CollectionChangedEventManager.AddHandler(newItems, handler);
            }
         }
         Fill(chart);
      }

      private static void Fill(SfChart chart)
      {
         chart.Series.Clear();
         IEnumerable items = GetItemsSource(chart);
         DataTemplate template = GetTemplate(chart);
         if (items == null || template == null)
         {
            return;
         }
         foreach (object item in items)
         {
            if (template.LoadContent() is ChartSeries series)
            {
               series.DataContext = item;
               chart.Series.Add(series);
            }
         }
      }
   }
}
