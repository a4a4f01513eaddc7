/*
 * Shows a shear method for editing. The full constructor makes the method the DataContext and
 * hides the header when the view is embedded in another method's editor. It fills the placeholders
 * with sub-editors that the method's parameter objects build, and sets the pictogram and unit
 * labels once the control is loaded.
 */
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.Methods
{
    /// <summary>
    /// Editor of a shear method; without the header it is shown inside the editor of a method
    /// built on the shear (scratch test).
    /// </summary>
    public partial class MethodShearView : UserControlBaseMethod
    {
        public MethodShearView()
        {
            InitializeComponent();
        }

        public MethodShearView(MethodShear method, IUserRightsEvaluator userRightsEvaluator, ITesterSupportForEditingMethods testerSupportForEditingMethods, bool showHeader) : this()
        {
            UserRightsEvaluator = userRightsEvaluator;
            DataContext = method;
            // Collapsed rather than Hidden, so an embedded editor takes no space for the missing
            // header.
            panelHeader.Visibility = showHeader ? Visibility.Visible : Visibility.Collapsed;

            // Each sub-editor is created only when its parameter object is not null; otherwise its
            // placeholder stays empty.
            if (method.TouchdownParameters != null)
                placeHolderTouchdownParameters.Content = method.TouchdownParameters.GetUiElementTouchdownParameters();
            if (method.EndOfTestDetection != null)
                placeHolderEndOfTestDetection.Content = method.EndOfTestDetection.GetUIElementEndOfTestDetection();
            if (method.ReturnToStartPositionParameters != null)
                groupReturnToStartPosition.Content = method.ReturnToStartPositionParameters.GetUIElementReturntoStartParameters();

            // The speed label joins the length and time presets, so mm and s give mm/s.
            Loaded += (s, e) =>
            {
                imageMethodType.Source = method.PictogramForLightBackground;
                tbShearHeightUnit.Text = UnitLengthPreset.Unit;
                tbTestDistanceUnit.Text = UnitLengthPreset.Unit;
                tbTestSpeedUnit.Text = UnitLengthPreset.Unit + "/" + UnitTimePreset.Unit;
            };
        }
    }
}
