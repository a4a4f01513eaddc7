/*
 * Hosts the shared shear parameter editor inside the scratch layout, binds the method as
 * `DataContext`, and fills in the pictogram and speed unit text once loaded.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.Methods {
    /// <summary>
    /// Interaction logic for UserControlMethodShearWithScratch.xaml
    /// </summary>
    public partial class UserControlMethodShearWithScratch : UserControl {

        public UserControlMethodShearWithScratch() {
            InitializeComponent();

        }

        public UserControlMethodShearWithScratch(MethodShear method, UIElement shearUI, IUserRightsEvaluator userRightsEvaluator) : this() {
            contShearTestParameters.Content = shearUI;
            DataContext = method;

            // Filled on `Loaded`, so the current unit presets are read when the control is shown.
            Loaded += (s, e) => {
                imageMethodType.Source = method.PictogramForLightBackground;
                tbTestSpeedUnit.Text = UnitLengthPreset.Unit + "/" + UnitTimePreset.Unit;
            };
        }
    }
}
