using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Threading;
using WELRORA.SharedClasses;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;
using AutomationModel;
using AutomationModel.Entries;
using WELRORA.SigmaInterfaces;
using System.Threading;

namespace WELRORA.CondorSigma
{
    public static class ServicesToRunAutomation
    {
        private static readonly IAutomationModelServices _automationModelServices = new WELRORA.CondorSigma.Database.AutomationModelServicesForDatabase();
        private static readonly AutomationModel.Model _model = new Model();

        /// <summary>
        /// fetches IRemoteControlledLeadframeLoadEntries from AutomationModel
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<IRemoteControlledLeadframeLoadEntry> GetRemotelyControlledLeadframeLoadEntries()
        {
            // _model is a readonly field initialised at type load, so this branch is not taken in
            // practice; callers still check for null.
            if (_model == null)
                return null;

            return _model.GetRemotelyControlledLeadframeLoadEntries();
        }
        
        /// <summary>
        /// Creates the (command) JIA settings and set current automation so that it can be run by RunCurrentAutomation.
        /// Separated from RunCurrentAutomation, because Remote command needs to respond, when automation is real.
        /// </summary>
        /// <param name="automation">Automation to be started.</param>
        /// <param name="optionalStartParameters">Dictionary with optional parameters, for example, slots to load. Can be null if there are no parameters.</param>
        /// <param name="tester">Currently selected tester.</param>
        /// <param name="machineParameters">Instance of MachineParameters</param>
        /// <param name="userRightsEvaluator">Instance of UserRightsEvaluator</param>
        /// <param name="startedUnderRemoteControl">True if Automation was started under Remote Control</param>
        public static void PrepareCurrentAutomation(WELRORA.SPCDatabase.MACR_Automations automation, IDictionary<string, string> optionalStartParameters, ITester tester, MachineParameters machineParameters, IUserRightsEvaluator userRightsEvaluator, bool startedUnderRemoteControl)
        {
            if (automation == null)
                return;
            // Only automations not yet converted go through ConvertAutomation; a conversion
            // failure is reported without rethrowing, and setup continues with MACR_Automation
            // possibly still null.
            if (automation.MACR_Automation == null)
            {
                try
                {
                    WELRORA.CondorSigma.Database.ConvertAutomationFromDatabase.ConvertAutomation(automation, Context.GetInstance().TesterRepository, _automationModelServices);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
            // These service settings must be applied before SetCurrentAutomation, which receives
            // the same services instance.
            _automationModelServices.SetAutomation(automation.MACR_AutomationName, automation.MACR_AutomationNr, tester);
            // machineParameters is dereferenced without a check, so it must not be null.
            _automationModelServices.SetWireDetect(machineParameters.WireDetect, machineParameters.HalconDir, machineParameters.PictureDir);
            _automationModelServices.SetBaseControl(userRightsEvaluator);
            _model.SetCurrentAutomation(automation.MACR_Automation, tester, _automationModelServices);
            // The remote-control flag is attached to the automation the model now reports as
            // current, so it follows the SetCurrentAutomation call.
            _model.SetStartedUnderRemoteControl(_model.GetCurrentAutomation(), startedUnderRemoteControl);

            string slotIDs;
            if (optionalStartParameters != null && optionalStartParameters.TryGetValue("SlotNumbers", out slotIDs))
            {
                // Every comma-separated item must parse as an int; an empty string, a trailing
                // comma or a non-numeric slot makes int.Parse throw out of this method, after the
                // automation has already been set as current.
                List<int> loadingListIDs = new List<int>(slotIDs.Split(',').Select(x => int.Parse(x)));
                // Split always yields at least one element, so an empty list cannot actually occur
                // here when parsing succeeds.
                if (!loadingListIDs.IsNullOrEmpty())
                {
                    var listOfSlots = GetRemotelyControlledLeadframeLoadEntries();
                    if (listOfSlots != null)
                    {
                        foreach (var slot in listOfSlots)
                        {
                            // The same slot list is applied to every remotely controlled load
                            // entry, not split among them.
                            slot.SetRemotelyControlledSlotNumbers(loadingListIDs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Volatile because the field is read from callers on other threads, while it is assigned
        /// on the UI thread and after the delay in RunWindow_Closed.
        /// </summary>
        private static volatile Window runWindow = null;


        /// <summary>
        /// True if the Automation window exists.
        /// Used to check if a new Automation can be started.
        /// </summary>
        /// <returns>True if Automation window is active.</returns>
        public static bool RunWindowActive()
        {
            // Stays true until the close delay in RunWindow_Closed has finished, not just until
            // the window closes.
            return (runWindow != null);
        }
        /// <summary>
        /// Check if an Automation is already running for this particular AutomationNr
        /// </summary>
        /// <param name="automationnr">AutomationNr to check</param>
        /// <returns>True if run window is active and _automationModelServices.GetAutomationNr() returns the same as automationnr</returns>
        public static bool RunWindowActiveForAutomationNr(int automationnr)
        {
            // The number comes from the services' last SetAutomation call, so it can still match a
            // previous automation while its window is closing.
            var autonr = _automationModelServices.GetAutomationNr();
            if (autonr.HasValue && autonr.Value == automationnr)
                return RunWindowActive();
            else
                return false;
        }

        /// <summary>
        /// Gets the AutomationRunWindow from the automation model and shows it.
        /// The Automation window needs parameters already set with PrepareCurrentAutomation.
        /// To be used when the Automation window is shown manually, for example makingthe Automation window visible when it has been hidden.
        /// Used together with RunCurrentAutomation when running an Automation automatic.
        /// </summary>
        public static Window ShowRunWindow(Window parentWindow)
        {
            //If the Automation Window already exists and the Automation is being run, try to make it visible again.
            if (runWindow != null)
            {
                //If possible, return the already active window after the if statement.

                if (runWindow.WindowState == WindowState.Minimized)
                {
                    runWindow.WindowState = WindowState.Normal;
                }
            }
            // If there is no Automation window yet, create and show the new window, but return it. 

            else
            {
                // The model may return null, in which case nothing is shown, no handler is
                // attached and null is returned.
                runWindow = _model.GetAutomationRunWindow(parentWindow);
                if (runWindow != null)
                {
                    runWindow.Show();
                    runWindow.Closed += RunWindow_Closed;
                }
            }
            return runWindow;
        }

        /// <summary>
        /// Used to access the UI thread to set the runWindow "null", when it is closed.
        /// Also removes itself as an event handler from this event.
        /// </summary>
        private static async void RunWindow_Closed(object sender, EventArgs e)
        {
            // Unsubscribing first means the same window instance never keeps this static handler
            // attached, so a later window cannot trigger a second clear.
            runWindow.Closed -= RunWindow_Closed;
            await TaskServices.RunTask("ServicesToRunAutomation.RunWindow_Closed", () =>
            {
                Thread.Sleep(250);
            });

            // await TaskServices: wait with setting runWindow null, this can be  
            // needed by other process like DestroyCassetesEvent, to create a new entry in automationmodel
            // without this done, setting a new automationis going to change the cassetted of the old, and that causes exceptions
            runWindow = null; 
        }

        /// <summary>
        /// Creates the window of the actual Automation and a process thread to control the code run of the Automation window in that window.
        /// Call this from the UI thread when the Automation should start, to avoid multiple Automation threads.
        /// Needs parameters already set with PrepareCurrentAutomation.
        /// This method is also called for an Automation to be run again.
        /// Mostly used for automatic starts of Automation, to bring up new windows.
        /// </summary>
        /// <returns>Returns the Automation RunWindow.</returns>
        public static Window RunCurrentAutomation(Window parentWindow)
        {
            Window retWindow = null;
            // The window must be created and shown on the UI thread; the model run starts only
            // after this call returns.
            WpfControlExtensions.Invoke(() =>
            {
                try { retWindow = ShowRunWindow(parentWindow); }
                catch (Exception ex) { Utils.HandleException(ex, false); }
            }
            );
            // Uses the field rather than retWindow: if ShowRunWindow threw, retWindow stays null,
            // but the model is still started with whatever window the field holds, possibly null.
            _model.RunCurrentAutomation(runWindow);
            return retWindow;
        }

        public static void RemotelyCloseRunAutomationWindow(Window runWindow)
        {
            _model.RemotelyCloseCurrentAutomationWindow(runWindow);
        }

        /// <summary>
        /// Called by the RunWindow to set pause for the next call to a pause message.
        /// </summary>
        public static void PauseCurrentAutomation()
        {
            _model.PauseCurrentAutomation();
        }

        /// <summary>
        /// Called by the RunWindow to resume the run.
        /// </summary>
        public static void ResumeCurrentAutomation()
        {
            _model.ResumeCurrentAutomation();
        }

        /// <summary>
        /// Send current automation to service so other ccs clients can query it and
        /// will be able to run it as well
        /// </summary>
        /// <param name="byteLength">Size when it was checked for empty before starting on other thread, to check if we are trying to save an empty object</param>
        /// <param name="automationName">If null or empty the current automation is saved; otherwise nothing is saved when it does not match the current automation name</param>
        public static void SaveCurrentAutomation(int byteLength, string automationName = null)
        {
            // With a name given, a mismatch with the current automation skips the save entirely;
            // when no current automation exists the check passes and saving continues.
            if (!string.IsNullOrEmpty(automationName))
            {
                var automation = _model.GetCurrentAutomation();
                if (automation != null && automation.AutomationName != automationName)
                {
                    return; // no save before run for this automation
                }
            }

            byte[] automationBytes = _model.GetCurrentAutomationByteArray();
            if (automationBytes == null)
                return;

            Trace.WriteLine("Automation byte size to be saved " + automationBytes.Length);
            Trace.WriteLine("Automation byte size before run " + byteLength);
            // Saves only when the current size is more than half the size measured before the run;
            // with byteLength 1000, a 500-byte array is refused and a 501-byte array is saved. A
            // byteLength of 0 or 1 lets any non-empty array through.
            if (automationBytes.Length > byteLength / 2)
            {
                _automationModelServices.SaveAutomation(automationBytes);
            }
            else
            {
                // automationName may be null here when the caller saved the current automation
                // without naming it, so the message can show empty quotes.
                Trace.WriteLine("Automation save error! Automation with '" + automationName + "' is empty and cannot be saved after a run!");
            }
        }

        /// <summary>
        /// Export current running automation
        /// </summary>
        /// <returns>A string with the Saved Automation entry name and the name of the file path the data saved.</returns>
        public static string ExportCurrentAutomation(ITesterRepository repository)
        {
            var automation = _model.GetCurrentAutomation();
            // Throws when no automation is current, because automation is used without a null
            // check.
            var currentAutomationObject = repository.GetAutomationFromName(automation.AutomationName);
            // GetTempFileName creates an empty file to reserve a unique name; the export writes to
            // that path, and the file is removed after the export.
            string fileName = Path.GetTempFileName();
            string savedAutomationName = repository.ExportAutomation(fileName, currentAutomationObject, AutomationModel.Entries.Automation.ImportExportPreparer, "", true);
            File.Delete(fileName); //create temp file, to make sure a file-name is allocated. Then delete the file, just to be sure.
            return savedAutomationName;
        }

        /// <summary>
        /// get last run statistics from automation object using automationModel
        /// </summary>
        /// <param name="automation">automation object</param>
        /// <param name="automationAborted">true if last run was not complete and was aborted prior to clean up the stand</param>
        /// <param name="totalNrOfMeasurements">Total nr of measurements</param>
        /// <param name="totalNrFailedMeasLastRun">total nr of failed measurements</param>
        public static void GetRunStatisticsFromAutomation(WELRORA.SPCDatabase.MACR_Automations automation, ITester tester, out bool automationAborted,
                                                    out int totalNrOfMeasurements, out int totalNrFailedMeasLastRun)
        {
            // A null automation is passed on to the model as a null MACR_Automation rather than
            // rejected here.
            _model.GetRunStatisticsFromAutomation(automation?.MACR_Automation, tester, out automationAborted, out totalNrOfMeasurements, out totalNrFailedMeasLastRun);
        }

        /// <summary>
        /// Creates the (command) JIA settings and set current automation so that it can be run by RunCurrentAutomation.
        /// Separated from RunCurrentAutomation, because Remote command needs to respond, when automation is real.
        /// </summary>
        /// <param name="automation">Automation to be started.</param>
        /// <param name="optionalStartParameters">Dictionary with optional parameters, for example, slots to load. Can be null if there are no parameters.</param>
        /// <param name="tester">Currently selected tester.</param>
        public static void PrepareCurrentAutomationAgain(WELRORA.SPCDatabase.MACR_Automations automation, IDictionary<string, string> optionalStartParameters, ITester tester)
        {
            // Unlike PrepareCurrentAutomation, this repeats no conversion or service setup: it
            // relies on those from the earlier preparation and always marks the run as remotely
            // started. automation must not be null.
            _model.SetCurrentAutomation(automation.MACR_Automation, tester, _automationModelServices);
            _model.SetStartedUnderRemoteControl(_model.GetCurrentAutomation(), true);

            string slotIDs;
            if (optionalStartParameters != null && optionalStartParameters.TryGetValue("SlotNumbers", out slotIDs))
            {
                // Same parsing rules as in PrepareCurrentAutomation: any non-integer item throws.
                List<int> loadingListIDs = new List<int>(slotIDs.Split(',').Select(x => int.Parse(x)));
                if (!loadingListIDs.IsNullOrEmpty())
                {
                    var listOfSlots = GetRemotelyControlledLeadframeLoadEntries();
                    if (listOfSlots != null)
                    {
                        foreach (var slot in listOfSlots)
                        {
                            slot.SetRemotelyControlledSlotNumbers(loadingListIDs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// gets the AutomationModel, to make it accessible for the CCS commands
        /// </summary>
        /// <returns></returns>
        public static Model GetAutomationModel()
        {
            return _model;
        }
    }
}
