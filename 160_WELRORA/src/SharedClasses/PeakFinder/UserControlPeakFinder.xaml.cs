/*
 * Shows a peak finder's settings next to the force unit label.
 */
using System.Windows;
using System.Windows.Controls;

using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses.PeakFinder
{
    /// <summary>
    /// Interactie logica voor UserControlPeakFinder.xaml
    /// </summary>
    public partial class UserControlPeakFinder : UserControl
    {
        public UserControlPeakFinder()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the plain constructor, then sets the force unit label and binds the given peak
        /// finder as data context; the plain constructor leaves both unset.
        /// </summary>
        public UserControlPeakFinder(GraphPeakFinder peakFinder) : this()
        {
            txUnit.Text = UtilsManaged.UnitForcePreset.UnitInBrackets;

            this.DataContext = peakFinder;
        }


    }



}
