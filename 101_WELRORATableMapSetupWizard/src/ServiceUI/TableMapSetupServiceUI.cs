/*
 * Opens the table map alignment and setup screens. The constructor bootstraps and builds one
 * container. Each Show method resolves the setup service from that container and passes the
 * container on, so the service resolves its view models and wizard service from the same
 * registrations. If a required argument is null, the call does nothing.
 */
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using WELRORA.TableMapSetupWizard.Bootstrap;
using WELRORA.TableMapSetupWizard.Services;
using System.Collections.Generic;
using WELRORA.MoveApi;

namespace WELRORA.TableMapSetupWizard.ServiceUI
{
    public class TableMapSetupServiceUI : ITableMapSetupServiceUI

    {
        /// <summary>
        /// Shared by both screens; it is built once in the constructor and reused for every call.
        /// </summary>
        public GenericContainerBuilder _tableMapSetupContainer { get; set; }

        public TableMapSetupServiceUI()
        {
            _tableMapSetupContainer = new TableMapSetupContainer().Bootstrap();
            // build service to create resolvers
            _tableMapSetupContainer.Build();
        }

        public void ShowTableMapAlignmentScreen(ITester tester, IMachineParameters machineParameters, IList<IStagePositionWithCamera> stagePositionsWithCamera, IUserRightsEvaluator userRightsEvaluator)
        {
            // machineParameters is neither checked nor forwarded here, since the alignment screen
            // does not take it.
            if (tester != null && stagePositionsWithCamera != null)
            {
                _tableMapSetupContainer.Resolve<ITableMapSetupService>().GetViewWindowTableMapAlignment(tester, stagePositionsWithCamera, userRightsEvaluator, _tableMapSetupContainer);
            }
        }

        public void ShowTableMapSetupScreen(ITester tester, IMachineParameters machineParameters, IList<IStagePositionWithCamera> stagePositionsWithCamera, IUserRightsEvaluator userRightsEvaluator)
        {
            // userRightsEvaluator is not checked and may reach the service as null.
            if (tester != null && machineParameters != null && stagePositionsWithCamera != null)
            {
                _tableMapSetupContainer.Resolve<ITableMapSetupService>().GetViewWindowTableMapSetup(tester, machineParameters, stagePositionsWithCamera, userRightsEvaluator, _tableMapSetupContainer);
            }
        }
    }
}
