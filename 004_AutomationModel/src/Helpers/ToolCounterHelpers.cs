/*
 * Checks and records tool-wear counters for the sensors an automation's sample definitions will
 * use. A private helper maps each sample definition to its sensor port through TesterServices. It
 * then looks up per-sensor counter info by serial number in the machine parameters.
 * VerifyToolCountersBeforeRun turns that info into two message texts, one for sensors that must be
 * changed and one for sensors near their limit. StoreToolCountersIfUsed saves the machine
 * configuration file when any matched sensor has counter warnings enabled.
 */
using AutomationModel.Entries;
using AutomationModel.Services;
using System;
using System.Collections.Generic;
using System.Text;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;

namespace AutomationModel.Helpers
{
    public static class ToolCounterHelpers
    {
        /// <summary>
        /// Returns null when any argument or the machine parameters are missing, or when there are
        /// no sensor assemblies or sample definitions. Otherwise it returns a list, which may be
        /// empty. A sensor used by several sample definitions is added once per definition.
        /// </summary>
        private static List<Tuple<string, ISensorSpecificInfo>> GetSensorSpecificInfoForSampleDefinitions(ITester tester, Automation automation, RunSettings runsettings)
        {
            if (tester == null || automation == null || runsettings == null)
            {
                return null;
            }

            IMachineParameters machinedata = automation?.AutomationModelServices?.GetMachineParameters();
            if (machinedata == null)
            {
                return null;
            }

            ISensorAssembly[] sensorassemblies = tester.MeasurementUnit?.SensorAssemblies;
            List<SampleDefinition> sampledefinitions = automation.SampleDefinitions;
            if (sensorassemblies != null && sensorassemblies.Length != 0 && sampledefinitions != null && sampledefinitions.Count > 0)
            {
                List<Tuple<string, ISensorSpecificInfo>> serialnumbertosensorinfo = new List<Tuple<string, ISensorSpecificInfo>>();
                foreach (SampleDefinition sampledefinition in sampledefinitions)
                {
                    // A definition whose method and force range map to no port is skipped.
                    int? port = AutomationModel.Services.TesterServices.GetSensorPosition(tester, sampledefinition.Method, runsettings, sampledefinition.ForceRange);
                    if (port.HasValue)
                    {
                        int loc = port.GetValueOrDefault();
                        // The port number is used directly as the index into the measurement
                        // unit's sensor assemblies.
                        ISensorAssembly sensorassembly = sensorassemblies[loc];
                        if (sensorassembly != null && sensorassembly.IsValid())
                        {
                            ISensor sensor = sensorassembly.Sensor;
                            // Sensors with no stored counter info are left out, so they are never
                            // checked or reported.
                            ISensorSpecificInfo sensorspecificinfo = machinedata.GetSensorSpecificInfo(sensor.SerialNumber);
                            if (sensorspecificinfo != null)
                            {
                                serialnumbertosensorinfo.Add(new Tuple<string, ISensorSpecificInfo>(sensor.SerialNumber, sensorspecificinfo));
                            }
                        }
                    }
                }

                return serialnumbertosensorinfo;
            }

            return null;
        }

        /// <summary>
        /// Returns null only when the helper returned null. Otherwise Item1 holds one line per
        /// sensor needing a change and Item2 holds one line per sensor near its limit. Either
        /// string is empty when nothing applies.
        /// </summary>
        public static Tuple<string, string> VerifyToolCountersBeforeRun(ITester tester, IndexedAutomation indexedautomation, RunSettings runsettings)
        {
            List<Tuple<string, ISensorSpecificInfo>> serialnumbertosensorinfo = GetSensorSpecificInfoForSampleDefinitions(
                tester,
                indexedautomation.Item as Automation,
                runsettings);

            if (serialnumbertosensorinfo != null)
            {
                // Check if the sensors have reached their allowed number of tests
                StringBuilder sensorsNotAllowed = new StringBuilder();
                // A change is reported from the ToolChangeNeeded flag alone, whatever the warning
                // settings are.
                List<Tuple<string, ISensorSpecificInfo>> sensorschangeneeded = serialnumbertosensorinfo.FindAll(s => s.Item2.ToolChangeNeeded);
                if (sensorschangeneeded != null && sensorschangeneeded.Count > 0)
                {
                    foreach (var sensorchangeneeded in sensorschangeneeded)
                    {
                        sensorsNotAllowed.AppendLine(string.Format("Sensor with serial number '{0}' has reached the allowed number of tests. Allowed are '{1}' tests, performed are '{2}' tests.", sensorchangeneeded.Item1, sensorchangeneeded.Item2.AllowedNrOfTests, sensorchangeneeded.Item2.NrOfTests));
                    }
                }

                StringBuilder sensorsNearLimit = new StringBuilder();
                // The warning triggers at AllowedNrOfTests minus WarningMargin. For example, with
                // 1000 allowed, a margin of 50 and 960 performed, 960 >= 950 triggers it and 40
                // remaining tests are reported. A sensor already past its limit can appear in both
                // lists.
                List<Tuple<string, ISensorSpecificInfo>> sensorswarningneeded = serialnumbertosensorinfo.FindAll(s => s.Item2.ShouldShowToolChangeWarning && s.Item2.NrOfTests >= (s.Item2.AllowedNrOfTests - s.Item2.WarningMargin));
                if (sensorswarningneeded != null && sensorswarningneeded.Count > 0)
                {
                    foreach (var sensorwarningneeded in sensorswarningneeded)
                    {
                        sensorsNearLimit.AppendLine(string.Format("Sensor with serial number '{0}' has reached the warning level for the number of tests. Tests, performed are '{1}' tests. Remaining number of tests before tool change is required are '{2}' tests",
                            sensorwarningneeded.Item1,
                            sensorwarningneeded.Item2.NrOfTests,
                            sensorwarningneeded.Item2.AllowedNrOfTests - sensorwarningneeded.Item2.NrOfTests));
                    }
                }

                string sensorsNotAllowedStr = sensorsNotAllowed.ToString();
                string sensorsNearLimitStr = sensorsNearLimit.ToString();
                return new Tuple<string, string>(sensorsNotAllowedStr, sensorsNearLimitStr);
            }

            return null;
        }

        /// <summary>
        /// Does not change any counter itself. It only persists the machine configuration, and only
        /// when at least one matched sensor has ShouldShowToolChangeWarning set.
        /// </summary>
        public static void StoreToolCountersIfUsed(ITester tester, Automation automation, RunSettings runsettings)
        {
            List<Tuple<string, ISensorSpecificInfo>> serialnumbertosensorinfo = GetSensorSpecificInfoForSampleDefinitions(
                tester,
                automation,
                runsettings);

            if (serialnumbertosensorinfo == null)
            {
                return;
            }

            List<Tuple<string, ISensorSpecificInfo>> sensorswarningneeded = serialnumbertosensorinfo.FindAll(s => s.Item2.ShouldShowToolChangeWarning);

            // Sensors are inside use. Save the program settings
            if (sensorswarningneeded != null && sensorswarningneeded.Count > 0)
            {
                // The machine parameters are fetched again here because the helper returns only
                // the matched list, not the parameters it used.
                IMachineParameters machineparameters = automation?.AutomationModelServices?.GetMachineParameters();
                if (machineparameters == null)
                {
                    return;
                }

                machineparameters.SaveConfigurationFile();
            }
        }
    }
}
