/*
 * Defines a setup step that runs a head-rotation calibration behind a modal wait window and then
 * processes the sensor positions. It counts as done once the unit has at least five reference
 * segments.
 */
using System;
using System.Windows;
using WELRORA.BaseClasses;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.MeasurementUnitInterface;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public class SetupMuCalibration : BaseMeasurementUnitSetUp.BaseAssemblySetupMu, IProductionTask
    {

        public SetupMuCalibration(MU mu, ISensorController sensorController, ITester tester) : base(mu, sensorController, tester)
        {
            Description = "Calibration run";
            ExecuteAutomatically = true;
        }

        public override void Initialize()
        {
            var referenceSegments = mu.ReferenceSegments;

            // A null list or fewer than five segments means not done: 4 segments gives false,
            // while 5 or more gives true.
            if (referenceSegments == null || referenceSegments.Count < 5)
            {
                IsDone = false;
            }
            else
            {
                IsDone = true;
            }

        }


        public override void Execute(Window parentWindow)
        {
            Utils45.LogFunctionCall(this);

            // The wait window is a WPF window, and Execute can be called from the background task
            // of the automatic-actions button, so the work is passed through
            // WpfControlExtensions.Invoke.
            WpfControlExtensions.Invoke(new Action(() =>
           {
               try
               {
                   new WindowModalPleaseWait(Window.GetWindow(parentWindow)).doAction(() =>
                   {
                       try
                       {
                           // Position processing follows the calibration run; the inner catch logs
                           // a failure of either call and keeps it inside the wait window.
                           mu.SendCommandMUHeadRotationStartCalibrationRunSync();

                           mu.ProcessSensorPosition();
                       }
                       catch (Exception ex)
                       {
                           Utils.HandleException(ex, false);
                       }
                   });
               }
               catch (Exception ex)
               {
                   // Covers failures in creating or showing the wait window itself.
                   Utils.HandleException(ex, false);
               }
           }));




            // Re-checks the reference segments to update IsDone.
            Initialize();

        }
    }
}
