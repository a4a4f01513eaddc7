using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Control of the apply load to sensor test using the either the Sigma interface or 
    /// the tester interface directly.
    /// </summary>
    internal class ApplyLoadToPullSensor : IApplyLoadParameters
    {
        /// <summary>
        /// Units are metres and metres per second, as shown by the 1e6 factor in ToString. The
        /// defaults are 2 mm at 0.2 mm/s, a 10 s move.
        /// </summary>
        public double TestDistance { get; set; }
        public double TestSpeed { get; set; }

        public ApplyLoadToPullSensor()
        {
            TestDistance = 2e-3;
            TestSpeed = 2e-4;
        }

        /// <summary>
        /// Public field, not a property, so it is not a binding source for change notification.
        /// </summary>
        public LinearAxis TestAxis = LinearAxis.Z;

        public override string ToString()
        {
            // Formats with InvariantCulture so the decimal point does not depend on the machine
            // locale. The default 2e-3 m prints as 2000 µm.
            return string.Format(CultureInfo.InvariantCulture,"Applying load to a pull sensor: moving {0} [µm] in {1}-direction", 1e6*TestDistance, TestAxis);
        }

        /// <summary>
        /// Execut the test corresponding to this set of parameters
        /// on the parameter _sensor.
        /// </summary>
        /// <param name="tester"></param>
        public void ExecuteLoad(ILinearMoveApi tester)
        {
            // A pull load moves in the negative Z direction. ExecuteUnLoad moves back by the same
            // distance, so the two calls must stay paired.
            tester.LinearAxisMoveRelative(TestAxis, -TestDistance, TestSpeed);
            Utils.ReportProgress("Waiting for stabilization ...");
            // Blocks the calling thread for 2 s while the force settles. It must not run on the UI
            // thread.
            Thread.Sleep(TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// Execut the test corresponding to this set of parameters
        /// on the parameter _sensor.
        /// </summary>
        /// <param name="tester"></param>
        public void ExecuteUnLoad(ILinearMoveApi tester)
        {
            // Reverses ExecuteLoad. Settling here is only 0.5 s, shorter than after loading.
            tester.LinearAxisMoveRelative(TestAxis, TestDistance, TestSpeed);
            Utils.ReportProgress("Waiting for stabilization ...");
            Thread.Sleep(TimeSpan.FromSeconds(0.5));
        }

        public UIElement GetUIElementApplyLoadParameters()
        {
            UserControlApplyLoadParameters userControlApplyLoadParameters = new UserControlApplyLoadParameters();
            // The empty parameter view binds to this instance. Each call creates a new control.
            userControlApplyLoadParameters.DataContext = this;

            return userControlApplyLoadParameters;
        }
    }
}
