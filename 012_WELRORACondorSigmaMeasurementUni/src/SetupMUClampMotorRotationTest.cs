/*
 * Defines a manual setup step that counts as done once the unit reports HeadRotationChecked.
 * Executing it queues a modal window holding the motor rotation control and then re-reads the done
 * state.
 */
using System;
using WELRORA.BaseClasses;
using System.Windows;
using WELRORA.UtilsManaged;

using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

using WELRORA.CondorSigmaMeasurementUnits.AssemblySetUp;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public class SetupMUClampMotorRotationTest : BaseMeasurementUnitSetUp.BaseAssemblySetupMu, IProductionTask
    {
        public SetupMUClampMotorRotationTest(MU mu, ISensorController sensorController, ITester tester):base(mu, sensorController, tester)
        {
            Description = "Clamp motor and rotation Test";
            // Being manual, it is skipped by the automatic-actions button and only runs at the
            // operator's request.
            ExecuteAutomatically = false;
        }

        public override void Initialize()
        {
            IsDone = mu.HeadRotationChecked;
        }


        public override void Execute(Window parentWindow)
        {
            WpfControlExtensions.QueueInvoke(new Action(() =>
            {
                try
                {

                    Utils.GetSimpleWindowClose("performs the steps needed to complete ...", new UserControlAssemblySetupMUMotorRotation(mu, sensorController, tester), parentWindow, true).ShowDialog();
                    // Runs after ShowDialog returns, so IsDone reflects whatever the dialog
                    // changed on the unit.
                    Initialize();
                }
                catch(Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }));
        }
    }
}
