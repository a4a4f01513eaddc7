/*
 * WPF view for a simulator instance; the simulator becomes its DataContext, so bindings in the
 * XAML read the simulator's properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CoreTweezerSimulator
{
    /// <summary>
    /// Interaction logic for UserControlSimulatedTweezer.xaml
    /// </summary>
    public partial class UserControlSimulatedTweezer : UserControl
    {
        public UserControlSimulatedTweezer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so the XAML is loaded before the DataContext is set.
        /// </summary>
        public UserControlSimulatedTweezer(SimulatedTweezer simulatedTweeezer) : this()
        {
            this.simulatedTweeezer = simulatedTweeezer;
            DataContext = simulatedTweeezer;
        }

        private SimulatedTweezer simulatedTweeezer;
    }
}
