/*
 * Keeps a fixed-size rolling buffer of measurements for a live graph. It can also open the graph
 * in a modal window. The first two slots hold Maximum and Minimum. Reset fills the rest with
 * zeros. Once the buffer is full, AddRealTimeMeasurement drops the oldest real value at index 2
 * and appends the new one, so the count stays at the buffer size. A flag allows only one graph
 * window at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using WELRORA.Wpf.MVVM;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma.ViewModels
{
    public class ViewModelRealTimeGraph : SimpleINotifyPropertyChangedImplementation, IViewModelRealTimeGraph
    {
        /// <summary>
        /// Target number of points in GraphData. It must be at least 3, because a full buffer
        /// removes index 2.
        /// </summary>
        private int _graphBufferSize;
        private IGraphEngine _graphEngine;
        /// <summary>
        /// True while the graph dialog is open, so the command ignores repeat invocations.
        /// </summary>
        private bool _shownInWindow;
        private double _minimum;
        private double _maximum;

        public ObservableCollection<double> GraphData { get; } = new ObservableCollection<double>();

        public double Minimum
        {
            get { return _minimum; }
            set
            {
                // Notification fires only on an actual change. The value lands in GraphData slot 1
                // only on the next Reset.
                if (_minimum != value)
                {
                    _minimum = value;
                    OnPropertyChanged(nameof(Minimum));
                }
            }
        }
        public double Maximum
        {
            get { return _maximum; }
            set
            {
                // Notification fires only on an actual change. The value lands in GraphData slot 0
                // only on the next Reset.
                if (_maximum != value)
                {
                    _maximum = value;
                    OnPropertyChanged(nameof(Maximum));
                }
            }
        }

        public ICommand ViewRealTimeGraphinWindowCommand { get; private set; }

        public ViewModelRealTimeGraph(int graphBufferSize, double minimum, double maximum, IGraphEngine graphEngine)
        {
            _graphBufferSize = graphBufferSize;
            _graphEngine = graphEngine;

            ViewRealTimeGraphinWindowCommand = new DelegateCommand(ViewRealTimeGraphinWindow(), $"{nameof(ViewModelRealTimeGraph)}.{nameof(ViewRealTimeGraphinWindow)}", true);

            // Minimum and Maximum are set before Reset, because Reset copies them into the first
            // two slots.
            Minimum = minimum;
            Maximum = maximum;
            Reset();
        }

        private Action<object> ViewRealTimeGraphinWindow()
        {
            return x =>
            {
                if (!_shownInWindow)
                {
                    _shownInWindow = true;

                    // The graph engine builds the window around this view model.
                    Window window = _graphEngine.ViewRealTimeGraph(this);

                    // When the parameter sits inside a window, that window becomes the owner, so
                    // the dialog stays in front of it.
                    if (x is DependencyObject dependencyObject
                        && Window.GetWindow(dependencyObject) is Window originatingWindow)
                    {
                        window.Owner = originatingWindow;
                        _ = window.ShowDialog();
                    }
                    else
                    {
                        // Must be opened from somewhere not a window because X was null or didn't match the
                        // given type; just do our best.
                        UtilsParentWindowTracking.WrapAroundShowDialogWindow(window);
                    }
                    // ShowDialog blocks until the window closes, so the flag clears only then. If
                    // opening or showing throws, the flag stays true and the command stops doing
                    // anything.
                    _shownInWindow = false;
                }
            };
        }

        public void AddRealTimeMeasurement(double adCounts)
        {
            // When the buffer is full, index 2 is dropped so the Maximum and Minimum anchors stay
            // in place. For example, size 5 [max,min,0,0,0] plus 7 gives [max,min,0,0,7].
            if (GraphData.Count == _graphBufferSize)
            {
                // With a buffer size below 3, RemoveAt(2) throws. For example, size 2 starts as
                // [max,min], and the first added value reaches this line and fails.
                GraphData.RemoveAt(2);
                GraphData.Add(adCounts);
            }
            else
            {
                GraphData.Add(adCounts);
            }
        }

        public void Reset()
        {
            // Rebuilds the buffer as [Maximum, Minimum, 0, ...]. For example, size 4 gives
            // [max,min,0,0]. Size 1 holds only Maximum, and size 0 leaves it empty.
            GraphData.Clear();

            for (int i = 0; i < _graphBufferSize; i++)
            {
                if (i == 0)
                {
                    AddRealTimeMeasurement(Maximum);
                }
                else if (i == 1)
                {
                    AddRealTimeMeasurement(Minimum);
                }
                else
                {
                    AddRealTimeMeasurement(0);
                }
            }
        }
    }
}
