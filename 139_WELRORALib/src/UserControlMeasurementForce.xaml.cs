/*
 * Control that displays one force measurement by making it the data context for its XAML bindings.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.Lib;

namespace WELRORA.Lib
{
     public partial class UserControlMeasurementForce : UserControl
     {
          // Methods
          public UserControlMeasurementForce(MeasurementForce measurement, Window ownerWindow)
          {
               InitializeComponent();
               DataContext = measurement;
          }
     }
}
