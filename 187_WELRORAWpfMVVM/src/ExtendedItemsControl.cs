/*
 * ItemsControl that publishes its rendered size as two dependency properties, ItemControlHeight
 * and ItemControlWidth, both defaulting to 0. These values are refreshed from ActualHeight and
 * ActualWidth on SizeChanged and after every layout pass. On Loaded,
 * DependencyPropertiesUtility.DependencyPropertyUpdater pulls each property's bound source value
 * into it, and keeps it updated from INotifyPropertyChanged sources.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Wpf.MVVM
{

    public class ExtendedItemsControl : ItemsControl
    {
        public static readonly DependencyProperty ItemControlHeightProperty
            = DependencyProperty.Register(
                  "ItemControlHeight",
                  typeof(double),
                  typeof(ExtendedItemsControl),
                  new PropertyMetadata((double)0));

        public static readonly DependencyProperty ItemControlWidthProperty
            = DependencyProperty.Register(
                  "ItemControlWidth",
                  typeof(double),
                  typeof(ExtendedItemsControl),
                  new PropertyMetadata((double)0));

        public double ItemControlHeight
        {
            get { return (double)GetValue(ItemControlHeightProperty); }
            set
            {
                // The comparison is exact, so any difference, for example 100.0 against 100.5, is
                // written, while an unchanged value is skipped.
                var currentValue = (double)GetValue(ItemControlHeightProperty);
                if (currentValue != value)
                {
                    SetValue(ItemControlHeightProperty, value);
                }
            }
        }

        public double ItemControlWidth
        {
            get { return (double)GetValue(ItemControlWidthProperty); }
            set
            {
                var currentValue = (double)GetValue(ItemControlWidthProperty);
                if (currentValue != value)
                {
                    SetValue(ItemControlWidthProperty, value);
                }
            }
        }

        public ExtendedItemsControl()
        {
            this.SizeChanged += (s, e) =>
            {
                ItemControlHeight = this.ActualHeight;
                ItemControlWidth = this.ActualWidth;
            };

            this.Loaded += (s, e) =>
            {
                // Runs on Loaded, after bindings have resolved their source; without a binding on
                // the property the call does nothing.
                DependencyPropertiesUtility.DependencyPropertyUpdater(this, ItemControlWidthProperty);
                DependencyPropertiesUtility.DependencyPropertyUpdater(this, ItemControlHeightProperty);
            };

            this.LayoutUpdated += (s, e) =>
            {
                // LayoutUpdated fires for layout passes anywhere in the tree, not only this
                // control's, so the change checks in the setters filter out most of these calls.
                ItemControlHeight = this.ActualHeight;
                ItemControlWidth = this.ActualWidth;
            };
        }
    }
}
