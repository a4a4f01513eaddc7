/*
 * Editor control for the loop height method. It binds the method as the data context and embeds
 * the auto-hook and loop height sub-editors when those parameter objects exist.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;

namespace WELRORA.Methods
{
	/// <summary>
	/// Interaction logic for UserControlloopheightMethod.xaml
	/// </summary>
	public partial class UserControlLoopheightMethod : UserControlBaseMethod
    {
		public UserControlLoopheightMethod()
		{
			InitializeComponent();
		}

        public UserControlLoopheightMethod(MethodLoopheight method, SigmaInterfaces.IUserRightsEvaluator userRightsEvaluator, ITesterSupportForEditingMethods testerSupportForEditingMethods) : this()
        {
			// Checks the wire-detect force before the UI binds to it.
			method?.LoopheightParameters?.VerifyAndSetWireDetectForce();
            DataContext = method;
            UserRightsEvaluator = userRightsEvaluator;

            Loaded += (s, e) =>
            {
                // The pictogram is set once the control has loaded.
                imageMethodType.Source = method.PictogramForLightBackground;
            };

            // Each sub-editor is added only when its parameter object exists.
            var autohookParameters = method.AutoHookParameters;
			if (autohookParameters != null)
			{
				var autoHookUserControl = autohookParameters.GetAutoHookUserControlMethod(false);
				grpAutoHook.Children.Add(autoHookUserControl);
			}

			var loopheightParameters = method.LoopheightParameters;
			if (loopheightParameters != null)
			{
				groupLoopheight.Content = loopheightParameters.GetUiElementLoopheight();
			}
        }
    }
}
