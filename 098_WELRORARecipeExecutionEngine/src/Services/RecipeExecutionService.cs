/*
 * Carries out remote-host commands on the recipe chosen earlier: it sends method parameters to the
 * host, loads and runs the recipe in the run window, exports it, reports its result, and pauses,
 * resumes or stops it. ExchangeRemoteOnline, ExecuteSelectedRecipe and ExportSelectedRecipe run on
 * a background task and hold the shared SyncObjectRemoteControl lock for their whole body, so they
 * never overlap with recipe selection. Work that touches the UI is marshalled to the dispatcher.
 * Pause, resume, stop and the result query check the model's current automation name instead of
 * the selected recipe and call the run service directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.AutomationRunOrEditService.ServiceUI;
using WELRORA.CondorSigma;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.RecipeExecutionEngine.Helpers;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using System.Windows.Input;
using System.Threading.Tasks;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using System.IO;
using WELRORA.RecipeExecutionEngine.ViewModels;
using ApplicationErrors = WELRORA.CondorSigma.ApplicationErrors;

namespace WELRORA.RecipeExecutionEngine.Services
{
public class RecipeExecutionService : IRecipeExecutionService
    {
        #region Private Fields
        private IAutomationDataServiceUI _automationDataService;
        private IAutomationRunOrEditServiceUI _automationRunOrEditService;
        private IAutomationModelServices _automationModelServices;
        private IRemoteHost _remoteHost;
        private IMapVariableNameToFieldNameServiceUI _mapVariableNameToFieldNameServiceUI;
        private IWindowWithRemoteControlIndication _indicatorWindow;
		#endregion
		#region Initialization & re-initialization

		public void Initialize(IAutomationDataServiceUI automationDataServiceUI, IAutomationRunOrEditServiceUI automationRunOrEditServiceUI, IAutomationModelServices automationModelServices, IRemoteHost remoteHost,
            IMapVariableNameToFieldNameServiceUI mappingService, IWindowWithRemoteControlIndication indicatorWindow)
        {
            _automationDataService = automationDataServiceUI;
            _automationRunOrEditService = automationRunOrEditServiceUI;
            _automationModelServices = automationModelServices;
            _remoteHost = remoteHost;
            _mapVariableNameToFieldNameServiceUI = mappingService;
            _indicatorWindow = indicatorWindow;
        }
        #endregion

        #region Constant Fields

        /// <summary>
        /// Delay in milliseconds between showing the run window and starting the run.
        /// </summary>
        private const int ConstantWaitTimeBeforeRunningAutomation = 1000;

        #endregion
        #region Remote control functionality

        /// <summary>
        /// A null remoteOnline is stored as well, which is how IndicateAutomationUnderRemoteControl
        /// resets the parameter.
        /// </summary>
        public async Task ExchangeRemoteOnline(IRemoteOnline remoteOnline)
        {
            await TaskServices.RunTask($"{nameof(RecipeExecutionService)}.{nameof(ExchangeRemoteOnline)}", () =>
            {
                lock (RecipeServiceSingleton.Instance.SyncObjectRemoteControl)
                {
                    MACR_Automations automation = RecipeServiceSingleton.Instance.AutomationRecipeToBeStartedByRemoteHost;

                    // Save the remote online parameter in the model.
                    _automationModelServices.RemoteHostParameters = new RemoteHostParameters() { RemoteOnline = remoteOnline };

                    // Distribute method export to remote host
                    if (_remoteHost != null && automation != null)
                    {
                        // Method parameters are sent only when both a remote host and a selected
                        // recipe exist; null entries in the list are skipped.
                        var methods = _automationDataService.GetAllMethodsForAutomation(automation);

                        if (methods != null)
                        {
                            // Send each method export to the remote host
                            foreach (IMethodExport item in methods)
                            {
                                if (item != null)
                                {
                                    _remoteHost.ReportMethodParameters(item);
                                }
                            }
                        }
                    }
				}
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The whole load-and-run sequence runs under the shared lock, so selection and export wait
        /// until the run has finished.
        /// </summary>
        public async Task<bool> ExecuteSelectedRecipe(IRemoteOnline remoteOnline, IDictionary<string, string> optionalStartParameters)
        {
            await TaskServices.RunTask($"{nameof(RecipeExecutionService)}.{nameof(ExecuteSelectedRecipe)}", () =>
            {
                lock (RecipeServiceSingleton.Instance.SyncObjectRemoteControl)
                {
                    Utils45.LogFunctionCall($"{nameof(optionalStartParameters)}: {Utils.ToString(optionalStartParameters)}", nameof(ExecuteSelectedRecipe));

                    MACR_Automations automation = RecipeServiceSingleton.Instance.AutomationRecipeToBeStartedByRemoteHost;
                    if (automation == null)
                    {
                        throw new RemotelyExecutableRecipeException("No valid recipe has been selected", ApplicationErrors.NoRecipeSelected);
                    }

					// The online-remote check runs only when a remoteOnline object is given; a
					// null argument starts the recipe without it.
					if (remoteOnline != null && !TesterOnLineRemoteHelper.IsTesterOnlineRemote(_automationModelServices))
                    {
                        throw new RemotelyExecutableRecipeException("Cannot start execution of recipe, tester is not OnlineRemote", ApplicationErrors.TesterNotOnlineRemote);
                    }

                    TaskServices.PerformInvokeDispatcherAction(() =>
                    {
                        Mouse.OverrideCursor = Cursors.Wait;

                        // The automation open in the editor is saved before the model is switched
                        // to the selected recipe.
                        _automationRunOrEditService.SaveCurrentAutomation();
                    }, $"{nameof(RecipeExecutionService)}.{nameof(ExecuteSelectedRecipe)} Saving automation");

                    // Load automation
                    var tester = _automationModelServices.GetTester();

                    int automationNumber = automation.MACR_AutomationNr;
                    string automationName = automation.MACR_AutomationName;
                    // The model is pointed at the selected recipe before its program is loaded
                    // into the run service.
                    _automationModelServices.SetAutomation(automationName, automationNumber,
                        tester);

                    TaskServices.PerformInvokeDispatcherAction(() =>
                    {
                        _automationRunOrEditService.LoadAutomationProgram(automationName,
                            automationNumber, automation.MACR_Automation,
                            tester, _mapVariableNameToFieldNameServiceUI, optionalStartParameters);
                    }, $"{nameof(RecipeExecutionService)}.{nameof(ExecuteSelectedRecipe)} Load automation program");

                    // Execute automation
                    TaskServices.PerformInvokeDispatcherAction(() =>
                        {
                            _automationRunOrEditService.ShowRunAutomationWindow(_indicatorWindow.GetMainWindow());

                        }, $"{nameof(RecipeExecutionService)}.{nameof(ExecuteSelectedRecipe)} Show run window");

                    // Wait a until the automation window is visible
                    Task.Delay(ConstantWaitTimeBeforeRunningAutomation).GetAwaiter().GetResult();

                    TaskServices.PerformInvokeDispatcherAction(() =>
                    {
                        Mouse.OverrideCursor = null;
                    }, nameof(ExecuteSelectedRecipe));

                    // Blocks the background thread, still holding the lock, until the automation
                    // run completes.
                    _automationRunOrEditService.RunCurrentAutomationAsync().GetAwaiter().GetResult();
                }
			}).ConfigureAwait(false);

            // The run window is cleared after the lock is released, through the dispatcher queue.
            await TaskServices.PerformQueueInvokeDispatcherAction(() =>
            {
                _automationRunOrEditService.ClearRunWindow();
            }, $"{nameof(RecipeExecutionService)}.{nameof(ExecuteSelectedRecipe)} Clear run window");
            
            return true;
        }
		public async Task<string> ExportSelectedRecipe()
		{
            // Filled inside the background task and returned after that task has been awaited.
            string returnString = null;
			await TaskServices.RunTask($"{nameof(RecipeExecutionService)}.{nameof(ExportSelectedRecipe)}", () =>
			{
				lock (RecipeServiceSingleton.Instance.SyncObjectRemoteControl)
				{
                    if (RecipeServiceSingleton.Instance.AutomationRecipeToBeStartedByRemoteHost == null)
                    {
                        throw new RemotelyExecutableRecipeException("No valid recipe has been selected", ApplicationErrors.NoRecipeSelected);
                    }

                    // The lookup uses the model's current automation name, not the recipe stored
                    // in the singleton; the singleton check above only ensures that some recipe is
                    // selected.
                    List<WELRORA.SPCDatabase.MACR_Automations> automations = _automationDataService.GetAllAutomationsWithAutomationName(_automationModelServices.GetAutomationName());

                    if (automations == null)
                    {
                        throw new RemotelyExecutableRecipeException("No valid recipe has been selected", ApplicationErrors.NoRecipeSelected);
                    }

                    // Only the first automation with that name is exported.
                    MACR_Automations selectedAutomation = automations.FirstOrDefault();

                    // Exports to a fresh temporary path with no info text and the old-format flag
                    // set to true, and returns the string ExportAutomation gives back.
                    returnString = _automationDataService.ExportAutomation(Path.GetTempFileName(), selectedAutomation,
						AutomationModel.Entries.Automation.ImportExportPreparer, string.Empty, true);
				}
			}).ConfigureAwait(false);
            return returnString;
		}

		public string GetRecipeExecutionResult()
		{
            // Statistics are read only while the model holds an automation name.
            if (_automationModelServices.GetAutomationName() != null)
            {
                Tuple<bool, int, int> result = _automationRunOrEditService.GetRunStatisticsFromCurrentAutomation();
                bool pass = result.Item1;
                int nrTestsDone = result.Item2;
                int nrFailedTests = result.Item3;

                // Pass/fail is not part of the text; for example, 2 failed out of 10 tests gives
                // "Failures: 2/10".
                string executionResult = $"Failures: {nrFailedTests}/{nrTestsDone}";
                return executionResult;

            }
            else
            {
                return "Result contents unknown";
            }
		}

		public void PauseSelectedRecipe(IRemoteOnline remoteOnline)
		{
			// Pause, resume and stop all require the model to hold an automation name, and apply
			// the online-remote check only when remoteOnline is not null.
			if (_automationModelServices.GetAutomationName() == null)
			{
				throw new RemotelyExecutableRecipeException("No valid recipe has been selected", ApplicationErrors.NoRecipeSelected);
			}

			if (remoteOnline != null && !TesterOnLineRemoteHelper.IsTesterOnlineRemote(_automationModelServices))
			{
				throw new RemotelyExecutableRecipeException("Cannot pause selected recipe, tester is not OnlineRemote", ApplicationErrors.TesterNotOnlineRemote);
			}

			_automationRunOrEditService.PauseCurrentAutomation();
		}

		public void ResumeSelectedRecipe(IRemoteOnline remoteOnline)
		{
			if (_automationModelServices.GetAutomationName() == null)
			{
				throw new RemotelyExecutableRecipeException("No valid recipe has been selected", ApplicationErrors.NoRecipeSelected);
			}

			if (remoteOnline != null && !TesterOnLineRemoteHelper.IsTesterOnlineRemote(_automationModelServices))
			{
				throw new RemotelyExecutableRecipeException("Cannot resume selected recipe, tester is not OnlineRemote", ApplicationErrors.TesterNotOnlineRemote);
			}

            ITester tester = _automationModelServices.GetTester();
            // A tester without a light curtain is resumed directly; one with a curtain is resumed
            // only while IsSafe returns true.
            if (tester.LightCurtain != null)
            {
                if (tester.LightCurtain.IsSafe())
                {
                    _automationRunOrEditService.ResumeCurrentAutomation();
                }
				else
				{
					// Reported with ApplicationErrors.Unknown (0), not a failure code.
					throw new RemotelyExecutableRecipeException("Cannot resume selected recipe, light curtain is not safe", ApplicationErrors.Unknown);
				}
			}
			else
            {
                _automationRunOrEditService.ResumeCurrentAutomation();
			}

		}

		public async Task<bool> StopSelectedRecipe(IRemoteOnline remoteOnline, string message)
		{
			// Stays false if stopping throws; the two checks before the try throw instead of
			// returning false.
			bool result = false;
			if (_automationModelServices.GetAutomationName() == null)
			{
				throw new RemotelyExecutableRecipeException("No valid recipe has been selected", ApplicationErrors.NoRecipeSelected);
			}

			if (remoteOnline != null && !TesterOnLineRemoteHelper.IsTesterOnlineRemote(_automationModelServices))
			{
				throw new RemotelyExecutableRecipeException("Cannot stop selected recipe, tester is not OnlineRemote", ApplicationErrors.TesterNotOnlineRemote);
			}

			try
			{
				// Blocks until the stop completes, so the method has finished stopping before its
				// task is returned.
				_automationRunOrEditService.StopCurrentAutomationAsync(message).GetAwaiter().GetResult();
				result = true;
			}
			catch (Exception e)
			{
				Utils.HandleException(e);
			}
			// Wraps the result that has already been computed; nothing here is actually awaited.
			return await Task.FromResult(result).ConfigureAwait(false);
        }

        public void IndicateAutomationUnderRemoteControl(bool underRemoteControl)
        {
            // When remote control ends, the current automation is cleared and the remote-online
            // parameter reset, which also sends method parameters again if a recipe is still
            // selected.
            if (!underRemoteControl)
            {
                // Set remote online parameter to null.
                _automationRunOrEditService.ClearCurrentAutomation();
                // Blocks the caller until the background exchange, including its lock, has
                // completed.
                ExchangeRemoteOnline(null).GetAwaiter().GetResult();
            }
        }
    #endregion
}
}
