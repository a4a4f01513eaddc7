/*
 * Declares the internal service that opens the alignment and setup windows. Each call receives the
 * tester, the camera stage positions, the user rights evaluator and a container builder supplied
 * by the caller.
 */
using System.Collections.Generic;
using System.Windows;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using WELRORA.TableMapSetupWizard.ViewModels;
using WELRORA.Wpf.MVVM;

namespace WELRORA.TableMapSetupWizard.Services
{
    internal interface ITableMapSetupService
    {
        /// <summary>
        /// Unlike the setup window and the UI-level alignment entry, this alignment call takes no
        /// machine parameters.
        /// </summary>
        void GetViewWindowTableMapAlignment(ITester tester, IList<IStagePositionWithCamera> stagePositionsWithCamera, IUserRightsEvaluator userRightsEvaluator, GenericContainerBuilder tableMapSetupContainer);
        void GetViewWindowTableMapSetup(ITester tester, IMachineParameters machineParameters, IList<IStagePositionWithCamera> stagePositionsWithCamera, IUserRightsEvaluator userRightsEvaluator, GenericContainerBuilder tableMapSetupContainer);
    }
}
