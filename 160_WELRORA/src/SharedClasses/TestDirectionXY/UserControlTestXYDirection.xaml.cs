/*
 * Writes the chosen radio button into the TestXYDirection held as data context; each of the four
 * Checked handlers sets the axis flag and the direction sign together. The context is cached
 * whenever it changes, and while it is not a TestXYDirection the handlers do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses.TestDirectionXY
{
    /// <summary>
    /// Interaction logic for UserControlTestXYDirection.xaml
    /// </summary>
    public partial class UserControlTestXYDirection : UserControl
    {
        TestXYDirection _direction;

        public UserControlTestXYDirection()
        {
            InitializeComponent();

            DataContextChanged += (s, e) =>
            {
                // Cast with as, so any other data context leaves the field null.
                _direction = DataContext as TestXYDirection;
            };
        }

        /// <summary>
        /// Each handler sets both flags, so no part of the previous choice is left behind.
        /// </summary>
        private void radioXPlus_Checked(object sender, RoutedEventArgs e)
        {
            if (_direction != null)
            {
                _direction.UseXAxis = true;
                _direction.UsePositiveDirection = true;
            }
        }

        private void radioYPlus_Checked(object sender, RoutedEventArgs e)
        {
            if (_direction != null)
            {
                _direction.UseXAxis = false;
                _direction.UsePositiveDirection = true;
            }            
        }

        private void radioXMin_Checked(object sender, RoutedEventArgs e)
        {
            if (_direction != null)
            {
                _direction.UseXAxis = true;
                _direction.UsePositiveDirection = false;
            }
        }

        private void radioYMin_Checked(object sender, RoutedEventArgs e)
        {
            if (_direction != null)
            {
                _direction.UseXAxis = false;
                _direction.UsePositiveDirection = false;
            }
        }
    }
}
