/*
 * Lets a user pick a sensor type, then a force range, then a serial number for a SensorEntry,
 * writing each choice straight into the entry. The three option lists are rebuilt on every read
 * from the tester's measurement unit, and each one narrows the next: the type filters force
 * ranges, and type plus range filter serial numbers. Setters announce the dependent lists and then
 * call the verify helpers, which move a stale dependent value to one that is still offered. The
 * constructor seeds an entry with no stored serial from the currently active sensor assembly
 * before the first verification.
 */
using AutomationModel.Entries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    public class ViewModelSensorEntry : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Source of the measurement unit; every option list and SensorName fall back to empty or
        /// null while it is null.
        /// </summary>
        private ITester Tester { get; set; }

        private SensorEntry SensorEntry { get; set; }
    
        /// <summary>
        /// Each read builds a fresh list holding at most the two interface types, each once, in the
        /// order first met; a sensor implementing both adds both.
        /// </summary>
        public List<Type> AvailableSensorTypes
        {
            get
            {
                List<Type> sensorTypes = new List<Type>();
                if(Tester?.MeasurementUnit is { } mu)
                {
                    foreach (var assembly in mu.SensorAssemblies)
                    {
                        ISensor sensor = assembly.Sensor;
                        if (sensor is IPullSensor)
                        {
                            if (!sensorTypes.Exists(s => s == typeof(IPullSensor)))
                            {
                                sensorTypes.Add(typeof(IPullSensor));
                            }
                        }
                        if (sensor is IShearSensor)
                        {
                            if (!sensorTypes.Exists(s => s == typeof(IShearSensor)))
                            {
                                sensorTypes.Add(typeof(IShearSensor));
                            }
                        }
                    }
                }
                return sensorTypes;
            }
        }

        public Type SelectedSensorType
        {
            get { return SensorEntry.SensorType; }
            set
            {
                if (SensorEntry.SensorType != value)
                {
                    SensorEntry.SensorType = value;

                    OnPropertyChanged(nameof(SelectedSensorType));
                    OnPropertyChanged(nameof(AvailableForceRanges));
                    OnPropertyChanged(nameof(AvailableSerialNumbers));

                    OnPropertyChanged(nameof(SelectedForceRange));
                    OnPropertyChanged(nameof(PreferredSerialNr));

                    // The force range is verified first because the serial list depends on it; if
                    // that changes the range, its setter already re-verifies the serial, and the
                    // next call covers an unchanged range.
                    VerifyForceRange();
                    VerifySerialNumber();
                }
            }
        }

        public double SelectedForceRange
        {
            get { return SensorEntry.ForceRange; }
            set
            {
                if (SensorEntry.ForceRange != value)
                {
                    SensorEntry.ForceRange = value;

                    OnPropertyChanged(nameof(SelectedForceRange));
                    OnPropertyChanged(nameof(AvailableSerialNumbers));
                    OnPropertyChanged(nameof(PreferredSerialNr));

                    // A new range can drop the stored serial from AvailableSerialNumbers, so it is
                    // re-checked here.
                    VerifySerialNumber();
                }
            }
        }

        public string PreferredSerialNr
        {
            get { return SensorEntry.PreferredSensorSerialNumber; }
            set
            {
                if (SensorEntry.PreferredSensorSerialNumber != value)
                {
                    SensorEntry.PreferredSensorSerialNumber = value;
                    OnPropertyChanged(nameof(PreferredSerialNr));
                    // SensorName is looked up by serial number, so it is announced whenever the
                    // serial changes.
                    OnPropertyChanged(nameof(SensorName));
                }
            }
        }

        public string SensorName
        {
            get
            {
                // Returns the name of the first valid assembly whose serial matches the entry's
                // preferred serial, or null when none matches.
                if(Tester?.MeasurementUnit is { } mu)
                {
                    foreach (var sensor in mu.SensorAssemblies)
                    {
                        if (sensor != null && sensor.IsValid() && sensor.GetSensorSerialNumber() == SensorEntry.PreferredSensorSerialNumber)
                        {
                            return sensor.Sensor.Name;
                        }
                    }
                }
                return null;
            }
        }

        public string ForceUnit
        {
            get { return UnitForcePreset.UnitInBrackets; }
        }

        public List<double> AvailableForceRanges
        {
            get
            {
                List<double> forceRanges = new List<double>();

                if (Tester?.MeasurementUnit is { } mu)
                {
                    foreach (var assembly in mu.SensorAssemblies)
                    {
                        if (assembly != null)
                        {
                            List<double> allAssemblyForceRanges = assembly.GetAllForceRanges();
                            if (assembly.IsValid() && assembly.GetSensorType() == SelectedSensorType)
                            {
                                ISensor sensor = assembly.Sensor;
                                // Only the first suitable range of each assembly is taken; when
                                // none qualifies, Find returns 0.0 and that value is listed.
                                // Example: ranges [10, 50] where only 50 suits gives 50.
                                double forcerange = allAssemblyForceRanges.Find(f => sensor.IsSuitableForForceRange(f));
                                if (!forceRanges.Exists(f => f == forcerange))
                                {
                                    forceRanges.Add(forcerange);
                                }
                            }
                        }
                    }
                }
                // Duplicates are skipped above, and sorting puts the smallest range first, which
                // VerifyForceRange uses as its fallback; assemblies yielding 50, 10, 50 give [10,
                // 50].
                forceRanges.Sort();
                return forceRanges;
            }
        }

        public List<string> AvailableSerialNumbers
        {
            get
            {
                List<string> serialNumbers = new List<string>();

                if(Tester?.MeasurementUnit is { } mu)
                {
                    foreach (var assembly in mu.SensorAssemblies)
                    {
                        // Serials come in assembly order and are not deduplicated; an assembly
                        // qualifies only if it is valid, of exactly the selected type and suitable
                        // for the selected range.
                        if (assembly.IsValid() && assembly.GetSensorType() == SelectedSensorType && assembly.Sensor.IsSuitableForForceRange(SelectedForceRange))
                        {
                            serialNumbers.Add(assembly.GetSensorSerialNumber());
                        }
                    }
                }

                return serialNumbers;
            }
        }

        public ViewModelSensorEntry(SensorEntry entry)
        {
            if (entry == null) return;

            SensorEntry = entry;

            Tester = entry.GetTester();
            if (Tester == null) return;

            ISensorAssembly assembly = Tester.CurrentlyActiveSensorAssembly;
            // Seeding runs only when no serial is stored, so a saved choice is kept; the type is
            // stored both as its assembly-qualified name and as the Type itself.
            if (assembly != null && entry.PreferredSensorSerialNumber == null)
            {
                Type sensorType = assembly.GetSensorType();
                SensorEntry.SensorTypeString = sensorType.AssemblyQualifiedName;
                SensorEntry.SensorType = sensorType;
                SensorEntry.PreferredSensorSerialNumber = assembly.GetSensorSerialNumber();
                SensorEntry.ForceRange = assembly.GetForceRange();                
            }

            // The value equals what is already stored, so the setter's equality check skips its
            // body, and the verify calls below are made explicitly.
            SelectedSensorType = SensorEntry.SensorType;
            VerifyForceRange();
            VerifySerialNumber();
        }

        private void VerifyForceRange()
        {
            // Keeps a positive stored range that is still offered; otherwise takes the smallest
            // offered range, or 0 when none is offered. Example: stored 20 with offered [10, 50]
            // becomes 10.
            if (SensorEntry.ForceRange > 0 && AvailableForceRanges.Exists(f => f == SensorEntry.ForceRange))
            {
                SelectedForceRange = SensorEntry.ForceRange;
            }
            else
            {
                SelectedForceRange = AvailableForceRanges.FirstOrDefault();
            }
        }

        private void VerifySerialNumber()
        {
            // Keeps the stored serial if it is still offered; otherwise takes the first listed
            // serial, or null when the list is empty. Assigning through the setter also refreshes
            // SensorName.
            if (SensorEntry.PreferredSensorSerialNumber != null && AvailableSerialNumbers.Exists(s => s == SensorEntry.PreferredSensorSerialNumber))
            {
                PreferredSerialNr = SensorEntry.PreferredSensorSerialNumber;
            }
            else
            {
                PreferredSerialNr = AvailableSerialNumbers.FirstOrDefault();
            }
        }
    }
}
