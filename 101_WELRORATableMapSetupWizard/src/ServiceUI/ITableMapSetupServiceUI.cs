/*
 * Declares the UI entry points that open the table map alignment and setup screens, and exposes a
 * settable container builder alongside them.
 */
using System.Collections.Generic;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;


namespace WELRORA.TableMapSetupWizard.ServiceUI
{
    public interface ITableMapSetupServiceUI
    {
        GenericContainerBuilder _tableMapSetupContainer { get; set; }
        /// <summary>
        /// Both screens take the same tester, machine parameters, camera stage positions and user
        /// rights evaluator.
        /// </summary>
        void ShowTableMapAlignmentScreen(ITester tester, IMachineParameters machineParameters, IList<IStagePositionWithCamera> stagePositionsWithCamera, IUserRightsEvaluator userRightsEvaluator);

        void ShowTableMapSetupScreen(ITester tester, IMachineParameters machineParameters, IList<IStagePositionWithCamera> stagePositionsWithCamera, IUserRightsEvaluator userRightsEvaluator);
    }
}
