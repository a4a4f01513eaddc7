/*
 * Shows a probe method for editing. The method is the data context and the rights evaluator is
 * kept on the base control. The test XY direction and touchdown settings fill their placeholders
 * only when set, and the pictogram is shown once the control has loaded.
 */
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Methods
{
    /// <summary>
    /// Editor of a probe method.
    /// </summary>
    public partial class UserControlMethodProbe : UserControlBaseMethod
    {
        public UserControlMethodProbe()
        {
            InitializeComponent();
        }

        public UserControlMethodProbe(MethodProbe method, IUserRightsEvaluator userRightsEvaluator, ITesterSupportForEditingMethods testerSupportForEditingMethods) : this()
        {
            DataContext = method;
            UserRightsEvaluator = userRightsEvaluator;
            if (method.TestXYDirection != null)
                placeHolderTestXYDirection.Content = method.TestXYDirection.GetUIElementTestXYDirection();
            if (method.TouchdownParameters != null)
                placeHolderTouchdownParameters.Content = method.TouchdownParameters.GetUiElementTouchdownParameters();
            Loaded += (s, e) => imageMethodType.Source = method.PictogramForLightBackground;
        }
    }
}
