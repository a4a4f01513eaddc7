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
    internal class ApplyLoadToShearSensor : IApplyLoadParameters
    {
        /// <summary>
        /// Units are metres and metres per second. The defaults are 2 mm at 0.2 mm/s.
        /// </summary>
        public double TestDistance { get; set; }
        public double TestSpeed { get; set; }

        public ApplyLoadToShearSensor()
        {
            TestDistance = 2e-3;
            TestSpeed = 2e-4;
        }

        /// <summary>
        /// Shear loads along X, while the pull sensor loads along Z.
        /// </summary>
        public LinearAxis TestAxis = LinearAxis.X;

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,"Applying load to a shear sensor: moving {0} [µm] in {1}-direction", 1e6*TestDistance, TestAxis);
        }

        /// <summary>
        /// Execut the test corresponding to this set of parameters
        /// on the parameter _sensor.
        /// </summary>
        /// <param name="tester"></param>
        public void ExecuteLoad(ILinearMoveApi tester)
        {
            // Shear loads in the positive direction, the opposite sign to the pull sensor.
            // ExecuteUnLoad must mirror it.
            tester.LinearAxisMoveRelative(TestAxis, TestDistance, TestSpeed);
            Utils.ReportProgress("Waiting for stabilization ...");
            // Blocks the calling thread for 0.5 s to let the reading settle.
            Thread.Sleep(TimeSpan.FromSeconds(0.5));
        }

        /// <summary>
        /// Execut the test corresponding to this set of parameters
        /// on the parameter _sensor.
        /// </summary>
        /// <param name="tester"></param>
        public void ExecuteUnLoad(ILinearMoveApi tester)
        {
            // Returns by the same distance so the axis ends where it started.
            tester.LinearAxisMoveRelative(TestAxis, -TestDistance, TestSpeed);
            Utils.ReportProgress("Waiting for stabilization ...");
            Thread.Sleep(TimeSpan.FromSeconds(0.5));
        }

        public UIElement GetUIElementApplyLoadParameters()
        {
            UserControlApplyLoadParameters userControlApplyLoadParameters = new UserControlApplyLoadParameters();
            userControlApplyLoadParameters.DataContext = this;

            return userControlApplyLoadParameters;
        }
    }
}
