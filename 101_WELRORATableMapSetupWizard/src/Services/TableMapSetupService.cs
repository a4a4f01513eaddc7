/*
 * Shows the two table map dialogs modally. Each method resolves its view model from the given
 * container, initializes it and binds it to a new window. It then turns off the tester's XY table
 * map while the dialog is open and restores the previous state in a finally block. The wizard view
 * model is disposed once the dialog has returned and the state is restored.
 */
using System.Windows;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using WELRORA.TableMapSetupWizard.ViewModels;
using WELRORA.TableMapSetupWizard.Views;
using WELRORA.Wpf.MVVM;
using System.Collections.Generic;

namespace WELRORA.TableMapSetupWizard.Services
{
    public class TableMapSetupService : ITableMapSetupService
    {
        public void GetViewWindowTableMapAlignment(ITester tester, IList<IStagePositionWithCamera> stagePositionsWithCamera, IUserRightsEvaluator userRightsEvaluator, GenericContainerBuilder tableMapSetupContainer)
        {
            if (tester != null && stagePositionsWithCamera != null && tableMapSetupContainer != null)
            {
                // Captured before anything changes, so the finally block restores the user's prior
                // setting instead of forcing it on.
                var xyTableStatus = tester.XYTableMapEnabled;
                var viewModelTableMapAlignment = tableMapSetupContainer.Resolve<ViewModelTableMapAlignment>();
                viewModelTableMapAlignment.Initialize(tester, stagePositionsWithCamera, userRightsEvaluator);
                ViewWindowTableMapAlignment viewWindowTableMapAlignment = new ViewWindowTableMapAlignment ()
                {
                    DataContext = viewModelTableMapAlignment
                };

                var tableMapWizardService = tableMapSetupContainer.Resolve<ITableMapWizardService>();
                try
                {

                    // The disable call sits inside try, so the restore in finally still runs if
                    // disabling or showing the dialog throws.
                    tableMapWizardService.EnableXYTableMap(false, tester);

                    UtilsParentWindowTracking.WrapAroundShowDialogWindow(viewWindowTableMapAlignment);
                }
                finally
                {
                    // Restores the captured state, for example true again if the table map was
                    // enabled when the screen opened.
                    tableMapWizardService.EnableXYTableMap(xyTableStatus, tester);
                }
            }
        }

        public void GetViewWindowTableMapSetup(ITester tester, IMachineParameters machineParameters, IList<IStagePositionWithCamera> stagePositionsWithCamera, IUserRightsEvaluator userRightsEvaluator, GenericContainerBuilder tableMapSetupContainer)
        {
            if (tester != null && machineParameters != null && stagePositionsWithCamera != null && tableMapSetupContainer != null)
            {
                var xyTableStatus = tester.XYTableMapEnabled;
                var tableMapWizardService = tableMapSetupContainer.Resolve<ITableMapWizardService>();
                // The using block disposes the view model only after the finally block has
                // restored the table map state.
                using (ViewModelTableMapWizard viewModelTableMapWizard = tableMapSetupContainer.Resolve<ViewModelTableMapWizard>())
                {
                    viewModelTableMapWizard.Initialize(tableMapWizardService, tester, stagePositionsWithCamera, userRightsEvaluator);
                    viewModelTableMapWizard.XYTableMapDirectory = machineParameters.XYTableMapDataDir;
                    // machineParameters must also implement IApplicationDirectories. Otherwise the
                    // as-cast yields null and reading ReportDir throws before the window exists or
                    // the table map is touched.
                    viewModelTableMapWizard.ReportDirectory = (machineParameters as IApplicationDirectories).ReportDir;
                    ViewWindowTableMapWizard m_viewWindowTableMapWizard = new ViewWindowTableMapWizard ()
                    {
                        DataContext = viewModelTableMapWizard
                    };

                    try
                    {
                        // The table map stays disabled for the whole wizard session, until the
                        // dialog call returns.
                        tableMapWizardService.EnableXYTableMap(false, tester);

                        UtilsParentWindowTracking.WrapAroundShowDialogWindow(m_viewWindowTableMapWizard);
                    }
                    finally
                    {
                        tableMapWizardService.EnableXYTableMap(xyTableStatus, tester);
                    }
                }
            }
        }
    }
}
