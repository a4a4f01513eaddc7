using System;
using System.Diagnostics;
using WELRORA.UtilsManaged;
using System.Globalization;

namespace WELRORA.Lib
{
    // how to enable performance counters:
    // see comments in GTDataManager.cs
    //

    /// <summary>
    /// Store usefull statistics in memory using performance counters
    /// These performance counters can be monitored with perfmon.exe
    /// When the program crashes these performance counters survive the program, unlike counters in settings
    /// Just terminate and restart the program
    /// 
    /// Some configure information:
    /// - each user needs to be added to the performance monitor users group
    /// - create a control panel task or add a user to the account so it loads these counters on startup
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class PerformanceCounters
    {
        /// <summary>
        /// The category name is shared between creation and lookup, so renaming it leaves the old
        /// category orphaned on the machine.
        /// </summary>
        public const string categoryName = "WELRORA";
        
        // performance counter
        private static PerformanceCounter Started;

        // all digital io interface counters
        public const string counterNameCommunicationProblemsGateway = "# communication problems gateway";
        public const string counterNameCommunicationProblemsADControllerBoard = "# communication problems AD controller board";
        public const string counterNameCommunicationProblemsDualStageXY = "# communication problems dualstage for xy-axes";
        public const string counterNameCommunicationProblemsDualStageZP = "# communication problems dualstage for zp-axes";
        public const string counterNameCommunicationProblemsDualStageT = "# communication problems dualstage for t-axis";
        public const string counterNameCommunicationProblemsHead = "# communication problems head";
        public const string counterNameCommunicationProblemsJoystick = "# communication problems joystick";
        public const string counterNameCommunicationProblemsImu = "# communication problems imu";

        public const string counterNameTimeoutPositioningProblemDualStageXY = "# timeout positioning with xy-axes";
        public const string counterNameTimeoutPositioningProblemDualStageZP = "# timeout positioning with zp-axes";
        public const string counterNameTimeoutPositioningProblemDualStageT = "# timeout positioning with t-axis";

        // digital io counters
        public static PerformanceCounter DigitalIOInterfaceTimeoutErrors;
        public static PerformanceCounter DigitalIOInterfaceChecksumErrors;
        public static PerformanceCounter DigitalIOInterfaceVoltageErrors;

        /// <summary>
        /// Create and start the performance counters if they don't already exist
        /// </summary>
        public static void instantiateThem()
        {
            // Creation is attempted first. If it fails, for example for lack of permissions, the
            // Exists check below skips opening the counters, and the counter fields stay null.
            makethem();

            if (PerformanceCounterCategory.Exists(categoryName))
            {
                // number of times this instrument was started
                Started = new PerformanceCounter(categoryName, "# started", false);

                // digital io performance monitoring
                DigitalIOInterfaceTimeoutErrors = new PerformanceCounter(categoryName, "# timeout errors", false);
                DigitalIOInterfaceChecksumErrors = new PerformanceCounter(categoryName, "# checksum errors", false);
                DigitalIOInterfaceVoltageErrors = new PerformanceCounter(categoryName, "# voltage errors", false);

                // just to see that they have been created
                DisplaySummary();

                // increment number of times this instrument was started
                Started.Increment();
            }
        }

        /// <summary>
        /// Show them that they have been created
        /// </summary>
        public static void DisplaySummary()
        {
            if (PerformanceCounterCategory.Exists(categoryName))
            {
                // iterate over all performance counters
                PerformanceCounter[] factCounters = new PerformanceCounter[] { Started, DigitalIOInterfaceTimeoutErrors, DigitalIOInterfaceChecksumErrors, DigitalIOInterfaceVoltageErrors };
                foreach (PerformanceCounter factCounter in factCounters)
                {
                    // A null entry means the counter was never opened; such entries are skipped
                    // rather than allowed to throw.
                    if (factCounter != null) // performance counter was not created correctly
                    {
                        try
                        {
                            // Reading RawValue can throw if the category was deleted or access is
                            // denied. The failure is only traced, so the remaining counters are
                            // still listed.
                            System.Diagnostics.Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0,-20} {1}", factCounter.CounterName, factCounter.RawValue));
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine(Utils.DescribeException(ex));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Create the performance counters, a lot of permissions are required to do so
        /// </summary>
        private static void makethem()
        {
            try
            {
                // When set to true, every start would wipe the stored counts. Keeping it false
                // lets the totals survive restarts and crashes.
                const bool deleteIfPresent = false;

                if ((deleteIfPresent) && (PerformanceCounterCategory.Exists(categoryName)))
                    PerformanceCounterCategory.Delete(categoryName);

                // no need to recreate this one if it already exists
                if (!PerformanceCounterCategory.Exists(categoryName))
                {
                    CounterCreationDataCollection counterCreationData = new CounterCreationDataCollection();

                    // preconfigured
                    counterCreationData.Add(new CounterCreationData("# started", "Total number of times application has started", PerformanceCounterType.NumberOfItems32));

                    // digital io performance counters

                    counterCreationData.Add(new CounterCreationData("# timeout errors", "Total number timeout errors for communication with Condor over digital IO port", PerformanceCounterType.NumberOfItems32));
                    counterCreationData.Add(new CounterCreationData("# checksum errors", "Total number checksum errors for communication with Condor over digital IO port", PerformanceCounterType.NumberOfItems32));
                    counterCreationData.Add(new CounterCreationData("# voltage errors", "Total number voltage errors reported by gateway", PerformanceCounterType.NumberOfItems32));
                    
                    // custom counters
                    counterCreationData.Add(new CounterCreationData(counterNameCommunicationProblemsGateway, "", PerformanceCounterType.NumberOfItems32));
                    counterCreationData.Add(new CounterCreationData(counterNameCommunicationProblemsADControllerBoard, "", PerformanceCounterType.NumberOfItems32));
                    counterCreationData.Add(new CounterCreationData(counterNameCommunicationProblemsDualStageXY, "", PerformanceCounterType.NumberOfItems32));
                    counterCreationData.Add(new CounterCreationData(counterNameCommunicationProblemsDualStageZP, "", PerformanceCounterType.NumberOfItems32));
                    counterCreationData.Add(new CounterCreationData(counterNameCommunicationProblemsDualStageT, "", PerformanceCounterType.NumberOfItems32));
                    counterCreationData.Add(new CounterCreationData(counterNameCommunicationProblemsHead, "", PerformanceCounterType.NumberOfItems32));
                    counterCreationData.Add(new CounterCreationData(counterNameCommunicationProblemsJoystick, "", PerformanceCounterType.NumberOfItems32));
                    counterCreationData.Add(new CounterCreationData(counterNameCommunicationProblemsImu, "", PerformanceCounterType.NumberOfItems32));

                    counterCreationData.Add(new CounterCreationData(counterNameTimeoutPositioningProblemDualStageXY, "", PerformanceCounterType.NumberOfItems32));
                    counterCreationData.Add(new CounterCreationData(counterNameTimeoutPositioningProblemDualStageZP, "", PerformanceCounterType.NumberOfItems32));
                    counterCreationData.Add(new CounterCreationData(counterNameTimeoutPositioningProblemDualStageT, "", PerformanceCounterType.NumberOfItems32));

                    // create the performance counter category
                    PerformanceCounterCategory.Create(categoryName, "category for WELRORA", PerformanceCounterCategoryType.SingleInstance, counterCreationData);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(Utils.DescribeException(ex));
            }
        }      
    }
}
