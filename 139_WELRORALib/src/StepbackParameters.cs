/*
 * Holds the stepback velocity settings, either along Z alone or along Z and Y, as two serializable
 * classes with the same shape. Each class can create its own editing window: GetWindowEdit wraps a
 * matching user control, whose DataContext is the parameter object itself, in a generic OK/Cancel
 * container and returns it unshown, leaving the caller to display it and act on the result.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    [Serializable()]
    public class StepbackParametersZ
    {
        public double velocityZ { get; set; }

        public override String ToString()
        {
            return Utils.AnyClassToString(this);
        }
        /// <summary>
        /// The control's bindings resolve against this instance, so the editor works on the
        /// parameter object itself.
        /// </summary>
        private UserControlStepbackParametersZ GetUserControlEdit()
        {
            return new UserControlStepbackParametersZ()
            {
                DataContext = this
            };
        }
        public Window GetWindowEdit(Window owner)
        {
            WindowGenericUserControlContainerWithOkCancel windowEditParameters = new WindowGenericUserControlContainerWithOkCancel(owner, MessageBoxButton.OKCancel)
            {
                Title = "Stepback Parameters"
            };
            windowEditParameters.AddUserControl(this.GetUserControlEdit());
            return windowEditParameters;
        }
    }
    [Serializable()]
    public class StepbackParametersZY
    {
        public double velocityZ { get; set; }

        public double velocityY { get; set; }

        public override String ToString()
        {
            return Utils.AnyClassToString(this);
        }
        private UserControlStepbackParametersZY GetUserControlEdit()
        {
            return new UserControlStepbackParametersZY()
            {
                DataContext = this
            };
        }
        /// <summary>
        /// Uses the same title as the Z-only editor; only the embedded control differs between the
        /// two windows.
        /// </summary>
        public Window GetWindowEdit(Window owner)
        {
            WindowGenericUserControlContainerWithOkCancel windowEditParameters = new WindowGenericUserControlContainerWithOkCancel(owner, MessageBoxButton.OKCancel)
            {
                Title = "Stepback Parameters"
            };
            windowEditParameters.AddUserControl(this.GetUserControlEdit());
            return windowEditParameters;
        }
    }
}
