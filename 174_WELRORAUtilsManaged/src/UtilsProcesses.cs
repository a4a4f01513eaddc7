/*
 * Finds other running processes with the same process name as the current one, either to report
 * that one exists or to close it. Matching is by name only, and comparing Ids excludes the current
 * process.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace WELRORA.UtilsManaged {
    public static class UtilsProcesses {
        public static bool IsAnotherInstanceOfThisApplicationRunning() {
            Process thisProcess = Process.GetCurrentProcess();
            Process[] processesByName = Process.GetProcessesByName(thisProcess.ProcessName);
            foreach (Process targetProcess in processesByName) {
                if (targetProcess.Id != thisProcess.Id) {
                    // Returns at the first process with a different Id, without checking the rest.
                    return true;
                }
            }
            return false;
        }

        public static void KillOtherInstances() {
            try {
                Process thisProcess = Process.GetCurrentProcess();

                Process[] processesByName = Process.GetProcessesByName(thisProcess.ProcessName);
                foreach (Process targetProcess in processesByName) {
                    if (targetProcess.Id != thisProcess.Id) {
                        Trace.WriteLine(string.Format("About to call CloseWindow on '{0}' with Id {1}", targetProcess.ProcessName, targetProcess.Id));
                        // CloseMainWindow returning true only means a close message was sent to
                        // the main window; the process is not waited on. Close then releases the
                        // Process object, not the process itself.
                        if (targetProcess.CloseMainWindow()) {
                            targetProcess.Close();
                        }
                        else {
                            Trace.WriteLine(string.Format("About to kill '{0}' with Id {1}", targetProcess.ProcessName, targetProcess.Id));
                            // This path runs when there is no main window to close or the message
                            // could not be sent. Kill is followed by a wait of up to 1000 ms for
                            // the exit.
                            targetProcess.Kill();
                            const double WaitTimeInSeconds = 1;
                            if (targetProcess.WaitForExit((int)(1000 * WaitTimeInSeconds))) {
                                Trace.WriteLine("Process killed");
                            }
                            else {
                                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Process had not been killed within {0} [s]", WaitTimeInSeconds));
                            }
                        }
                        // Only the first other instance is handled, even if several exist.
                        break;
                    }
                }
            }
            catch (Exception ex) {
                // Any failure, for example a process that exits mid-loop, is passed to
                // Utils.HandleException instead of propagating out of this method.
                Utils.HandleException(ex, false);
            }
        }
    }
}
