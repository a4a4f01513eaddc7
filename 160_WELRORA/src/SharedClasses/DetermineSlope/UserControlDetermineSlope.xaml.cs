/*
 * Shows the force preset's unit in the control's unit label, read once when the control is built.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.SharedClasses.DetermineSlope
{
    /// <summary>
    /// Interactie logica voor UserControlDetermineSlope.xaml
    /// </summary>
    public partial class UserControlDetermineSlope : UserControl
    {
        public UserControlDetermineSlope()
        {
            InitializeComponent();
            txtUnit.Text = UtilsManaged.UnitForcePreset.Unit;
        }
    }
}
