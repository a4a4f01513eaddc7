/*
 * Task that updates the Sigma motor drives, counting as done when CoreCondorSigma reports that
 * none of them must be updated.
 */
using System;

namespace WELRORA.CoreCondorSigma
{
    using System.Windows;
    using static WELRORA.UtilsManaged.Utils;
    using WELRORA.UtilsManaged45;

    public class SetupSigmaMotorDrives : BaseAssemblySetupSigma, WELRORA.BaseClasses.IProductionTask
    {

        public SetupSigmaMotorDrives(CoreCondorSigma coreCondorSigma) : base(coreCondorSigma)
        {
            Description = "Update configuration of motor drives";
            ExecuteAutomatically = true;
        }

        public override void Initialize()
        {
            // IsDone is the negation of the device check, so any drive that still needs an update
            // keeps the task open.
            IsDone = !coreCondorSigma.AnyOfTheMotorDrivesMustBeUpdated(true);
        }

        public override void Execute(Window parentWindow)
        {
            Utils45.LogFunctionCall(this, "Execute");
            try
            {
                coreCondorSigma.UpdateAllMotordrives();
                // Reached only when UpdateAllMotordrives did not throw; after a failure IsDone
                // keeps its previous value.
                Initialize();
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception);
            }
        }
    }
}
