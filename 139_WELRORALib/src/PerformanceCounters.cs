/*
 * Registers and opens Windows performance counters in a single-instance category to count
 * application starts and digital IO interface errors. instantiateThem must be called first: it
 * creates the category with all fifteen counters if the category is absent, then opens four
 * writable counters, logs their raw values to Trace and increments the start count. The
 * communication and positioning counter names are constants for use elsewhere; this class creates
 * those counters but does not open them. If the category still does not exist afterwards, for
 * example because creation lacked the rights, the four counters stay null.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using WELRORA.UtilsManaged;
using System.Runtime.InteropServices;
namespace WELRORA.Lib
{
    [ComVisible(false)]
    public static class PerformanceCounters
    {
        /// <summary>
        /// The same name is used both to create the category and to look it up.
        /// </summary>
        public const string categoryName = "WELRORA";

        /// <summary>
        /// These counters are created in makethem but not opened here, so other code must open them
        /// by these names in categoryName.
        /// </summary>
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

        /// <summary>
        /// Incremented once per call to instantiateThem.
        /// </summary>
        private static PerformanceCounter Started;
        /// <summary>
        /// These fields remain null until instantiateThem finds the category, so users must check
        /// for null.
        /// </summary>
        public static PerformanceCounter DigitalIOInterfaceTimeoutErrors;
        public static PerformanceCounter DigitalIOInterfaceChecksumErrors;
        public static PerformanceCounter DigitalIOInterfaceVoltageErrors;

        public static void instantiateThem()
        {
            makethem();
            // Checked again because makethem handles its own failures and returns without
            // signalling them.
            if (PerformanceCounterCategory.Exists(categoryName))
            {
                // The readOnly argument is false so the counters can be incremented, and each name
                // must match a CounterCreationData name in makethem exactly.
                Started = new PerformanceCounter(categoryName, "# started", false);
                DigitalIOInterfaceTimeoutErrors = new PerformanceCounter(categoryName, "# timeout errors", false);
                DigitalIOInterfaceChecksumErrors = new PerformanceCounter(categoryName, "# checksum errors", false);
                DigitalIOInterfaceVoltageErrors = new PerformanceCounter(categoryName, "# voltage errors", false);
                // The summary is logged before the increment, so a stored start count of 5 is
                // logged as 5 and then becomes 6.
                DisplaySummary();
                Started.Increment();
            }
        }

        public static void DisplaySummary()
        {
            if (PerformanceCounterCategory.Exists(categoryName))
            {
                // Entries are null if this runs before instantiateThem, and the null check skips
                // them.
                PerformanceCounter[] myarray = new PerformanceCounter[] { Started,
                    DigitalIOInterfaceTimeoutErrors, DigitalIOInterfaceChecksumErrors, DigitalIOInterfaceVoltageErrors};
                foreach (PerformanceCounter pc in myarray)
                {
                    if (pc != null)
                    {
                        try
                        {
                            // Writes each counter name left-aligned in 20 characters, followed by
                            // its raw value.
                            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0,-20} {1}", pc.CounterName, pc.RawValue));
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    }
                }
            }
        }

        private static void makethem()
        {
            try
            {
                // An existing category is never recreated, so counters added to this list later
                // are absent from a category created earlier.
                if (!PerformanceCounterCategory.Exists(categoryName))
                {
                    CounterCreationDataCollection counterCreationDataCollection = new CounterCreationDataCollection();
                    counterCreationDataCollection.Add(new CounterCreationData("# started",
                        "Total number of times application has started", PerformanceCounterType.NumberOfItems32));
                    counterCreationDataCollection.Add(new CounterCreationData("# timeout errors",
                        "Total number timeout errors for communication with Condor over digital IO port", PerformanceCounterType.NumberOfItems32));
                    counterCreationDataCollection.Add(new CounterCreationData("# checksum errors",
                        "Total number checksum errors for communication with Condor over digital IO port", PerformanceCounterType.NumberOfItems32));
                    counterCreationDataCollection.Add(new CounterCreationData("# voltage errors",
                        "Total number voltage errors reported by gateway", PerformanceCounterType.NumberOfItems32));
                    counterCreationDataCollection.Add(new CounterCreationData(counterNameCommunicationProblemsGateway,
                        "", PerformanceCounterType.NumberOfItems32));
                    counterCreationDataCollection.Add(new CounterCreationData(counterNameCommunicationProblemsADControllerBoard,
                        "", PerformanceCounterType.NumberOfItems32));
                    counterCreationDataCollection.Add(new CounterCreationData(counterNameCommunicationProblemsDualStageXY,
                        "", PerformanceCounterType.NumberOfItems32));
                    counterCreationDataCollection.Add(new CounterCreationData(counterNameCommunicationProblemsDualStageZP,
                        "", PerformanceCounterType.NumberOfItems32));
                    counterCreationDataCollection.Add(new CounterCreationData(counterNameCommunicationProblemsDualStageT,
                        "", PerformanceCounterType.NumberOfItems32));
                    counterCreationDataCollection.Add(new CounterCreationData(counterNameCommunicationProblemsHead,
                        "", PerformanceCounterType.NumberOfItems32));
                    counterCreationDataCollection.Add(new CounterCreationData(counterNameCommunicationProblemsJoystick,
                        "", PerformanceCounterType.NumberOfItems32));
                    counterCreationDataCollection.Add(new CounterCreationData(counterNameCommunicationProblemsImu,
                        "", PerformanceCounterType.NumberOfItems32));

                    counterCreationDataCollection.Add(new CounterCreationData(counterNameTimeoutPositioningProblemDualStageXY,
                        "", PerformanceCounterType.NumberOfItems32));
                    counterCreationDataCollection.Add(new CounterCreationData(counterNameTimeoutPositioningProblemDualStageZP,
                        "", PerformanceCounterType.NumberOfItems32));
                    counterCreationDataCollection.Add(new CounterCreationData(counterNameTimeoutPositioningProblemDualStageT,
                        "", PerformanceCounterType.NumberOfItems32));

                    // SingleInstance means the counters are opened without an instance name, as
                    // instantiateThem does.
                    PerformanceCounterCategory.Create(categoryName, "category for WELRORA", PerformanceCounterCategoryType.SingleInstance, counterCreationDataCollection);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
