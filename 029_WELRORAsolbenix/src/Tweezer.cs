/*
 * Drives a motorised tweezer through the commands inherited from BasicTweezer. It converts between
 * tip units (metres, metres per second, newtons) and motor units (pulses, pulses per second, AD
 * counts) using the tip properties read from the device's flash and the TweezerAssembly motor
 * constants. Init connects, loads the tip properties through GetProperties, which pushes gains and
 * the end position to the motor and recomputes MaxNutDisplacement, and then waits for position
 * calibration. Open and close requests take the selected OpenCloseParameters, convert distance and
 * speed, build a stepped frequency profile with CreateProfile, send it, and then start the move.
 * Trigger picks the next motion from the current state and uses statePriorStop to resume a move it
 * interrupted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using WELRORA.Interfaces;
using WELRORA.CommunicationsManaged;
using System.IO;
using WELRORA.UtilsManaged;
using System.Runtime.InteropServices;

namespace WELRORA.solbenix
{

    [ComVisible(true)]

    public sealed class Tweezer : BasicTweezer
    {
        /// <summary>
        /// Smallest step length in pulses. CalcDisplacement never returns less than this, and
        /// CreateProfile falls back to a single step when the move is shorter than this times the
        /// full step count.
        /// </summary>
        const int minDisplacement = 2;

        /// <summary>
        /// Motor constants (maximum frequency, startup and shutdown frequency tables and times,
        /// metres per pulse). The constructor sets them, and every pulse-to-metre conversion and
        /// every profile uses them.
        /// </summary>
        TweezerAssembly tweezerAssemblyProperties;

        private enum EnLastCommandOverCom
        {
            None,
            Open,
            Close
        }

        /// <summary>
        /// Raised only from CalibrateForce, through OnProgressChanged, to report each offset it
        /// tries.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        private bool _fullyOperational;

        /// <summary>
        /// Init sets this to true only when tip properties were read. The setter raises a
        /// notification only when the value actually changes.
        /// </summary>
        public Boolean FullyOperational
        {
            get { return _fullyOperational; }
            set
            {
                if (_fullyOperational != value)
                {
                    _fullyOperational = value;
                    OnPropertyChanged("FullyOperational");
                }
            }
        }

        /// <summary>
        /// Null until GetProperties or ApplyTweezerProperties runs. While it is null, the Max*
        /// properties, the unit conversions and the open and close paths throw
        /// NoTweezerTipPropertiesException.
        /// </summary>
        private TweezerProperties tweezerProperties;

        private ApplicationConfig _applicationConfig;

        /// <summary>
        /// Current configuration of this application
        /// </summary>
        public ApplicationConfig applicationConfig
        {
            // Read from configFile on first access and cached after that. The
            // currentOpenCloseParameters setter and DeleteCurrentOpenCloseParamatersFile write
            // changes back to the same file.
            get
            {
                if (_applicationConfig == null)
                {
                    // Load it now
                    _applicationConfig = ApplicationConfig.LoadFromFile(configFile);
                }
                return _applicationConfig;
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<OpenCloseParameters> _openCloseParametersContainer;

        /// <summary>
        /// Container of all known opening and closing parameters
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<WELRORA.solbenix.OpenCloseParameters> openCloseParametersContainer
        {
            // Filled on first read. Index 0 is the default built by GetOptimalOpenCloseParameters,
            // which reads MaxTipDisplacement, MaxTipSpeed and MaxForce, so the first read must
            // come after tip properties are loaded. Entries loaded from files follow the default
            // in directory order. SaveOpenCloseParameters clears the field so that the next read
            // rebuilds the collection from disk.
            get
            {
                if (_openCloseParametersContainer == null)
                {
                    _openCloseParametersContainer = new System.Collections.ObjectModel.ObservableCollection<OpenCloseParameters>();

                    // Add the default value
                    _openCloseParametersContainer.Add(GetOptimalOpenCloseParameters());

                    // Load property set from ini-files
                    try
                    {
                        // If listing the directory raises an IOException (a missing directory, for
                        // example), it is traced and the collection keeps only the default entry.
                        // Errors in individual files are handled inside
                        // LoadOpenCloseParametersFromFiles.
                        var files = LoadOpenCloseParametersFromFiles(openCloseParametersDirectory);
                        if (null != files)
                        {
                            foreach (OpenCloseParameters a in files)
                            {
                                _openCloseParametersContainer.Add(a);
                            }
                        }
                    }
                    catch (System.IO.IOException e)
                    {
                        Trace.WriteLine(Utils.DescribeException(e));
                    }
                }
                return _openCloseParametersContainer;
            }
        }

        /// <summary>
        /// Loads one OpenCloseParameters for every *.xml file in the directory. A file whose load
        /// raises an IOException is traced and skipped, so the returned list can be shorter than
        /// the file list.
        /// </summary>
        private static System.Collections.Generic.List<OpenCloseParameters> LoadOpenCloseParametersFromFiles(String directory)
        {
            Trace.WriteLine(String.Format("LoadOpenCloseParametersFromFiles, expecting parameters in '{0}'", directory));
            var files = System.IO.Directory.GetFiles(directory, "*.xml");
            if (files != null)
            {
                var container = new System.Collections.Generic.List<OpenCloseParameters>();
                foreach (String file in files)
                {
                    Trace.WriteLine(String.Format("XmlRead('{0}')", file));
                    try
                    {
                        container.Add(OpenCloseParameters.LoadFromFile(file));
                    }
                    catch (System.IO.IOException e)
                    {
                        Trace.WriteLine(Utils.DescribeException(e));
                    }
                }
                return container;
            }
            return null;
        }

        private OpenCloseParameters _currentOpenCloseParameters;

        /// <summary>
        /// Set of open and close parameters, retrieved from the file that is stored in _applicationConfig.OpenCloseParametersFile.
        /// If the file name equals null, the first entry of openCloseParametersContainer will be chosen, which is the optimal one
        /// </summary>
        public OpenCloseParameters currentOpenCloseParameters
        {
            // Resolves the selection lazily. It takes the first container entry whose PathName
            // equals the configured file, and otherwise falls back to index 0, the default. The
            // choice is then cached until the setter replaces it.
            get
            {
                if (_currentOpenCloseParameters == null)
                {
                    var pathName = applicationConfig.OpenCloseParametersFile;
                    foreach (OpenCloseParameters l in openCloseParametersContainer)
                    {
                        if (l.PathName == pathName)
                        {
                            _currentOpenCloseParameters = l;
                            break;
                        }
                    }
                    if (null == _currentOpenCloseParameters)
                    {
                        _currentOpenCloseParameters = openCloseParametersContainer[0];
                    }
                }
                return _currentOpenCloseParameters;
            }

            // The value must not be null, because its PathName is read. The path is written to the
            // configuration and saved to disk at once, so the selection survives a restart.
            set
            {
                _currentOpenCloseParameters = value;
                applicationConfig.OpenCloseParametersFile = value.PathName;
                applicationConfig.Save(configFile);
            }
        }

        private double _currentForce;

        public Double CurrentForce
        {
            get { return _currentForce; }
            set
            {
                if (_currentForce != value)
                {
                    _currentForce = value;
                    OnPropertyChanged("CurrentForce");
                }
            }
        }

        /// <summary>
        /// MaxForce, MaxTipDisplacement and MaxLightBrightness pass tip-property values straight
        /// through and throw while no properties are loaded.
        /// </summary>
        public double MaxForce
        {
            get
            {
                if (tweezerProperties == null)
                {
                    throw new NoTweezerTipPropertiesException();
                }
                return tweezerProperties.MaxForce;
            }
        }

        public double MaxTipDisplacement
        {
            get
            {
                if (tweezerProperties == null)
                {
                    throw new NoTweezerTipPropertiesException();
                }
                return tweezerProperties.MaxOpenDistanceCurrentTip;
            }
        }

        /// <summary>
        /// Converts the motor's top pulse rate into a tip speed. Example: MaxFreq 4000 pulses/s at
        /// 1e-7 m per pulse gives a nut speed of 4e-4 m/s; with a 4 mm maximum opening over a 1 mm
        /// nut travel the ratio is 4, giving a tip speed of 1.6e-3 m/s.
        /// </summary>
        public double MaxTipSpeed
        {
            get
            {
                if (tweezerProperties == null)
                {
                    throw new NoTweezerTipPropertiesException();
                }
                // The max speed of the motor (in m/s)
                double maxNutSpeed = tweezerAssemblyProperties.MaxFreq * tweezerAssemblyProperties.GetNutDisplacementInMeterPerPulse(tweezerProperties.GearboxReductionFactor);
                // The conversion that expresses how much the tip moves for a given movement of the nut
                double conversion = tweezerProperties.MaxOpenDistanceCurrentTip / MaxNutDisplacement;
                // The max speed of the tip
                double maxTipSpeed = maxNutSpeed * conversion;
                // Done
                return maxTipSpeed;
            }
        }

        public double MaxLightBrightness
        {
            get
            {
                if (tweezerProperties == null)
                {
                    throw new NoTweezerTipPropertiesException();
                }
                return tweezerProperties.MaxLight;
            }
        }

        private double _currentNutDisplacement;

        /// <summary>
        /// Nut position in metres, with 0 at home. The setter also raises CurrentTipDisplacement
        /// because that value is derived from this one.
        /// </summary>
        public double CurrentNutDisplacement
        {
            get { return _currentNutDisplacement; }
            set
            {
                if (_currentNutDisplacement != value)
                {
                    _currentNutDisplacement = value;
                    OnPropertyChanged("CurrentNutDisplacement");
                    OnPropertyChanged("CurrentTipDisplacement");
                }
            }
        }

        public Double CurrentTipDisplacement
        {
            // A nut position past MaxNutDisplacement maps to a negative opening, which is reported
            // as 0. This getter throws under the same conditions as
            // NutDisplacementToTipDisplacement.
            get { return (NutDisplacementToTipDisplacement(CurrentNutDisplacement) < 0) ? 0 : NutDisplacementToTipDisplacement(CurrentNutDisplacement); }
        }

        public double _maxNutDisplacement;

        /// <summary>
        /// Nut position in metres at which the tip is fully closed. ApplyTweezerProperties sets it
        /// from MaxNutDisplacementInPulses, and WaitTillPositionsCalibrated sets it from the
        /// position the device reports after calibrating.
        /// </summary>
        public double MaxNutDisplacement
        {
            get { return _maxNutDisplacement; }
            set
            {
                if (_maxNutDisplacement != value)
                {
                    _maxNutDisplacement = value;
                    OnPropertyChanged("CurrentTipDisplacement");
                    OnPropertyChanged("MaxNutDisplacement");
                }
            }
        }

        private double _currentLightBrightness;

        /// <summary>
        /// Brightness in application units. Init scales the raw lamp reading by
        /// 0.09775171065493646, and ChangeLight divides by the same factor before writing the lamp.
        /// </summary>
        public double CurrentLightBrightness
        {
            get { return _currentLightBrightness; }
            set
            {
                if (_currentLightBrightness != value)
                {
                    _currentLightBrightness = value;
                    OnPropertyChanged("CurrentLightBrightness");
                }
            }
        }

        private String configFile;

        private String openCloseParametersDirectory;

        private String tweezertipDirectory;

        /// <summary>
        /// Remembers which motion Trigger interrupted, so that the next Trigger while Stopped can
        /// resume it. It is reset to Unknown once used.
        /// </summary>
        TweezerState statePriorStop = TweezerState.Unknown;

        /// <summary>
        /// Only stores paths and motor constants. No device communication happens until Init or
        /// InitCommunication.
        /// </summary>
        public Tweezer(String configFile, String openCloseParametersDirectory, String tweezertipDirectory)
            : base()
        {
            this.configFile = configFile;
            this.openCloseParametersDirectory = openCloseParametersDirectory;
            this.tweezertipDirectory = tweezertipDirectory;

            this.tweezerAssemblyProperties = TweezerAssembly.tweezerAssemblyWithPennyMotorTypeUnknown();
        }

        /// <summary>
        /// Renames the selected parameters after the file, records the path, and drops the cached
        /// container so that the next read reloads the directory, now including this file. It then
        /// writes the file.
        /// </summary>
        public void SaveOpenCloseParameters(string file)
        {
            if (null != currentOpenCloseParameters)
            {
                currentOpenCloseParameters.Name = System.IO.Path.GetFileNameWithoutExtension(file);
                currentOpenCloseParameters.PathName = file;
                _openCloseParametersContainer = null;
                currentOpenCloseParameters.Save(file);
            }
        }

        /// <summary>
        /// Deletes the backing file when there is one, removes the entry from the container, and
        /// clears the configured path so that the next lazy selection falls back to the default.
        /// </summary>
        public void DeleteCurrentOpenCloseParamatersFile()
        {
            if (currentOpenCloseParameters.PathName != null)
            {
                System.IO.File.Delete(currentOpenCloseParameters.PathName);
            }
            openCloseParametersContainer.Remove(currentOpenCloseParameters);
            applicationConfig.OpenCloseParametersFile = null;
            applicationConfig.Save(configFile);
        }

        /// <summary>
        /// Built from the current tip limits: open to the full tip distance and close to 0, both at
        /// maximum tip speed, with maximum force on close.
        /// </summary>
        private OpenCloseParameters GetOptimalOpenCloseParameters()
        {
            return new OpenCloseParameters
            {
                Name = "Default",
                OpenParameters = new OpenParameters
                {
                    Distance = MaxTipDisplacement,
                    Speed = MaxTipSpeed
                },
                CloseParameters = new CloseParameters
                {
                    Distance = 0,
                    Speed = MaxTipSpeed,
                    Force = MaxForce
                }
            };
        }

        /// <summary>
        /// Gains are scaled by 1000 and truncated, so a gain of 0.0125 is sent as 12. The end
        /// position in pulses goes to the motor and is also converted to metres. Because it reads
        /// currentOpenCloseParameters, the final clip can trigger the lazy loading of the
        /// configuration and the parameter files.
        /// </summary>
        public void ApplyTweezerProperties(TweezerProperties tweezerProperties)
        {
            Trace.WriteLine(String.Format("ApplyTweezerProperties({0})", tweezerProperties.ToString()));

            this.tweezerProperties = tweezerProperties;

            // Write to motor
            this.SetForcePgain((int)(tweezerProperties.ForcePGain * 1000));
            this.SetForceIgain((int)(tweezerProperties.ForceIGain * 1000));
            this.SetForceDgain((int)(tweezerProperties.ForceDGain * 1000));
            this.SetForceOffset(tweezerProperties.ForceOffset);
            this.SetEndPosition(tweezerProperties.MaxNutDisplacementInPulses);

            // Example: 10000 pulses at 1e-7 m per pulse gives 1e-3 m, which the next trace shows
            // as 1000 µm.
            this.MaxNutDisplacement = (double)tweezerProperties.MaxNutDisplacementInPulses * tweezerAssemblyProperties.GetNutDisplacementInMeterPerPulse(tweezerProperties.GearboxReductionFactor);// meters
            Trace.WriteLine(String.Format("MaxNutDisplacement = {0:F0} [µm]", 1e6 * MaxNutDisplacement));

            // The maximum values depend on tweezerProperties and MaxNutDisplacement, which were
            // just replaced, so bound views are told to re-read them.
            OnPropertyChanged("MaxForce");
            OnPropertyChanged("MaxTipDisplacement");
            OnPropertyChanged("MaxTipSpeed");
            OnPropertyChanged("MaxLightBrightness");

            // Apply max values on values for open/close parameters container
            if (null != currentOpenCloseParameters)
            {
                currentOpenCloseParameters.Clip(MaxForce, MaxTipDisplacement, MaxTipSpeed);
            }
        }

        /// <summary>
        /// Polls the device status every 100 ms until the motor reports Idle. There is no deadline,
        /// so a motor that never becomes idle blocks the caller.
        /// </summary>
        private void WaitTillIdle()
        {
            Trace.WriteLine("WaitTillIdle");
            MotorState state;
            do
            {
                System.Threading.Thread.Sleep(100);
                Boolean initialized, extraForceApplied;
                Int32 nutDisplacement, force, forceOffset;
                ReadDeviceStatus(out initialized, out extraForceApplied, out state, out nutDisplacement, out force, out forceOffset);
            }
            while (MotorState.Idle != state);
            Trace.WriteLine("Idle");
        }

        /// <summary>
        /// Polls every 100 ms until the device reports calibrated, throwing
        /// TimeoutInitializeException once the deadline passes. When it succeeds, the nut position
        /// reported at that moment becomes the new maximum, both in pulses and in metres.
        /// </summary>
        private void WaitTillPositionsCalibrated()
        {
            Trace.WriteLine("WaitTillPositionsCalibrated");
            var partialTimeout = TimeSpan.FromSeconds(55); // Tweezer-firmware probably has 60 sec as calibration timeout, so lets see to it that we retrieve a better error message than simply 'firmware timeout'
            var timeout = DateTime.Now + partialTimeout;
            Boolean calibrated;
            Int32 nutDisplacement;
            do
            {
                System.Threading.Thread.Sleep(100);
                Int32 force, forceOffset;
                MotorState state;
                Boolean extraForceApplied;
                ReadDeviceStatus(out calibrated, out extraForceApplied, out state, out nutDisplacement, out force, out forceOffset);
                if ((!calibrated) && (DateTime.Now > timeout))
                {
                    throw new TimeoutInitializeException();
                }
            }
            while (!calibrated);
            // The flag from the same status read that ended the loop, so it is true here.
            Initialized = calibrated;
            if (tweezerProperties != null)
            {
                MaxNutDisplacement = (double)nutDisplacement * tweezerAssemblyProperties.GetNutDisplacementInMeterPerPulse(tweezerProperties.GearboxReductionFactor); // meters
                tweezerProperties.MaxNutDisplacementInPulses = nutDisplacement;
                Trace.WriteLine(String.Format("MaxNutDisplacementInPulses = {0}", tweezerProperties.MaxNutDisplacementInPulses));
           }
            Trace.WriteLine("Calibrated");
        }

        /// <summary>
        /// Runs in this order: connect, mark the position Unknown, read the lamp, load tip
        /// properties, wait for calibration. Invalid flash data is tolerated and leaves tip
        /// properties null, in which case the method still returns true but FullyOperational stays
        /// false. It returns false when there is no connection or a UsbCommunicationException
        /// occurs. A calibration timeout is not caught here.
        /// </summary>
        public bool Init()
        {
            try
            {
                Connect();
                if (connected)
                {
                    SetPositioningState(TweezerState.Unknown);
                    CurrentLightBrightness = 0.09775171065493646 * ReadLamp();
                    try
                    {
                        GetProperties();
                    }
                    catch (InvalidDataStructureException e)
                    {
                        Trace.WriteLine(Utils.DescribeExpectedException(e));
                    }
                    WaitTillPositionsCalibrated();
                    if (tweezerProperties != null)
                    {
                        FullyOperational = true;
                    }
                    return true;
                }
            }
            catch (UsbCommunicationException e)
            {
                Trace.WriteLine(Utils.DescribeExpectedException(e));
            }
            return false;
        }

        /// <summary>
        /// Retrieve the tweezer tip properties from flash memory and apply them
        /// </summary>
        public TweezerProperties GetProperties()
        {
            // Reads exactly the marshalled size of TweezerProperties_1. Store writes the same
            // structure through RawSerialize, so both sides depend on that layout.
            byte[] bytes = Retrieve(Marshal.SizeOf(typeof(TweezerProperties_1)));
            tweezerProperties = TweezerProperties.FromBytes(bytes);
            Trace.WriteLine("tweezerProperties = " + tweezerProperties.ToString());
            ApplyTweezerProperties(tweezerProperties);
            return tweezerProperties;
        }

        /// <summary>
        /// Linear mapping where nut 0 (home) is fully open and nut MaxNutDisplacement is closed:
        /// tip = (MaxNut − nut) × MaxOpen / MaxNut. Example: MaxNut 1 mm, MaxOpen 4 mm, nut 0.25 mm
        /// gives 0.75 × 4 = 3 mm. It throws until a nonzero maximum has been set.
        /// </summary>
        public Double NutDisplacementToTipDisplacement(Double nutDisplacement)
        {
            if (tweezerProperties == null)
            {
                throw new NoTweezerTipPropertiesException();
            }
            if (this.MaxNutDisplacement == 0)
            {
                throw new DivideByNullException("MaxNutDisplacement = 0 (please calibrate position!)");
            }
            Double openDistance = this.MaxNutDisplacement - nutDisplacement;
            Double conversion = this.tweezerProperties.MaxOpenDistanceCurrentTip / this.MaxNutDisplacement;
            Double retval = openDistance * conversion;
            return retval;
        }

        /// <summary>
        /// Calculation that is inversed to NutDisplacementToTipDisplacement
        /// </summary>
        public Double TipDisplacementToNutDisplacement(Double tipDisplacement)
        {
            if (tweezerProperties == null)
            {
                throw new NoTweezerTipPropertiesException();
            }
            if (this.MaxNutDisplacement == 0)
            {
                throw new DivideByNullException("MaxNutDisplacement = 0 (please calibrate position!)");
            }
            // The relation between displacement of the nut and the tip is approximately linear
            Double conversion = this.tweezerProperties.MaxOpenDistanceCurrentTip / this.MaxNutDisplacement;
            Double displacementFromMaxNutDisplacement = tipDisplacement / conversion;
            Double retval = this.MaxNutDisplacement - displacementFromMaxNutDisplacement;
            Debug.Indent();
            Debug.Unindent();

            return retval;
        }

        /// <summary>
        /// A tip distance above the maximum opening produces a negative nut position, which is
        /// clamped to 0 pulses (home, fully open). The result is truncated toward zero.
        /// </summary>
        private int TipDistanceToNutDistanceInPulses(double tipDistance)
        {
            if (tweezerProperties == null)
            {
                throw new NoTweezerTipPropertiesException();
            }
            double nutDisplacement = TipDisplacementToNutDisplacement(tipDistance);
            var nutDistanceInPulses = Math.Max(0.0, nutDisplacement / tweezerAssemblyProperties.GetNutDisplacementInMeterPerPulse(tweezerProperties.GearboxReductionFactor));
            return (int)nutDistanceInPulses;
        }

        /// <summary>
        /// Example: 2 mm/s at a tip-to-nut ratio of 4 gives 0.5 mm/s at the nut; at 1e-7 m per
        /// pulse that is 5000 pulses/s, which is cut to MaxFreq if MaxFreq is lower. The int cast
        /// truncates the value.
        /// </summary>
        private int TipSpeedToNutSpeedInPulsesPerSec(double tipSpeed)  // meters/sec to pulses/sec
        {
            if (tweezerProperties == null)
            {
                throw new NoTweezerTipPropertiesException();
            }
            // Calculate conversion from m/s to pulse/s:
            double conversion = tweezerProperties.MaxOpenDistanceCurrentTip / MaxNutDisplacement;
            double tipSpeedInPulsesPerSec = tipSpeed / conversion;
            int nutSpeedInPulsesPerSec = (int)(tipSpeedInPulsesPerSec / tweezerAssemblyProperties.GetNutDisplacementInMeterPerPulse(tweezerProperties.GearboxReductionFactor));
            if (nutSpeedInPulsesPerSec > tweezerAssemblyProperties.MaxFreq)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("had to clip NutSpeed from {0} to {1} pulses/sec", nutSpeedInPulsesPerSec, tweezerAssemblyProperties.MaxFreq));
                nutSpeedInPulsesPerSec = tweezerAssemblyProperties.MaxFreq;
            }
            return nutSpeedInPulsesPerSec;
        }

        /// <summary>
        /// Testing routine to verify that tip displacement ~~ NutDisplacementToTipDisplacement(TipDisplacementToNutDisplacement(tipDisplacement))
        /// </summary>
        [Conditional("Debug")]
        private void testDisplacementConversionRoutines()
        {
            foreach (double orgNutDispl in new double[] { 0, MaxNutDisplacement / 4, MaxNutDisplacement / 2, 3 * MaxNutDisplacement / 4, MaxNutDisplacement })
            {
                double secondaryTipDispl = TipDisplacementToNutDisplacement(orgNutDispl);
                double calcNutDispl = NutDisplacementToTipDisplacement(secondaryTipDispl);
                Trace.WriteLine(String.Format("org nut displ = {0}, secondary nut displ = {1}", orgNutDispl, calcNutDispl));
            }
        }

        /// <summary>
        /// Refreshes only the Initialized flag. The other status outputs are read and then
        /// discarded.
        /// </summary>
        private void ReadDeviceStatus()
        {
            Boolean initialized, extraForceApplied;
            MotorState motorState;
            Int32 nutDisplacement, force, forceOffset;
            ReadDeviceStatus(out initialized, out extraForceApplied, out motorState, out nutDisplacement, out force, out forceOffset);
            Initialized = initialized;
        }

        /// <summary>
        /// Polls the device when connected and otherwise marks the state Disconnected. Force is
        /// converted with NewtonPerAdCount and position with metres per pulse, and these
        /// conversions run only when tip properties exist. Reading the position can also revise
        /// PositioningState through the ReadCurrentPosition override.
        /// </summary>
        public void UpdateStatus()
        {
            if (connected)
            {
                ReadDeviceStatus();

                Int32 force = ReadForce();

                if (tweezerProperties != null)
                {
                    // Calculate force in Newton
                    CurrentForce = force * tweezerProperties.NewtonPerAdCount;

                    Int32 nutDisplacement = ReadCurrentPosition();

                    CurrentNutDisplacement = nutDisplacement * tweezerAssemblyProperties.GetNutDisplacementInMeterPerPulse(tweezerProperties.GearboxReductionFactor);

                    // A position more than 200 pulses past the stored end position, after
                    // initialization, is reported as a firmware fault instead of being displayed.
                    if ((Initialized) && (nutDisplacement - tweezerProperties.MaxNutDisplacementInPulses > 200))
                    {
                        throw new TweezerFirmwareProblem(String.Format("Tweezer firmware version {0}, CurrentNutDisplacement (= {1} pulses) > MaxNutDisplacement (= {2} pulses)", UsbCommunicator.VersionToString(version), nutDisplacement, tweezerProperties.MaxNutDisplacementInPulses));
                    }

                }

            }
            else
            {
                SetPositioningState(TweezerState.Disconnected);
            }
        }


        /// <summary>
        /// After each position read in the Unknown or Stopped state, the state is re-derived from
        /// the position and the end position. GetState and the open and close paths rely on this
        /// side effect.
        /// </summary>
        protected override int ReadCurrentPosition()
        {
            int retval = base.ReadCurrentPosition();
            if ((PositioningState == TweezerState.Unknown) || (PositioningState == TweezerState.Stopped))
            {
                if (tweezerProperties != null)
                {
                    // Reconsider the state
                    SetPositioningState(DetermineBestStateWhenUnknownOrStopped(PositioningState, retval, this.tweezerProperties.MaxNutDisplacementInPulses));
                }
            }
            return retval;
        }

        private void OnProgressChanged(ProgressChangedEventArgs ea)
        {
            if (this.ProgressChanged != null)
            {
                ProgressChanged(this, ea);
            }
        }

        /// <summary>
        /// Homes the tweezer, then raises the force offset from 0 one step at a time, waiting for a
        /// stable reading each time, until the force becomes positive. It then steps back by one.
        /// Example: if the force first turns positive at offset 7, the result is 6. If it is
        /// already positive at 0, the result stays 0. Progress is reported as 100 × offset / 255
        /// using integer division, so offset 51 reports 20.
        /// </summary>
        public int CalibrateForce()
        {
            GotoHome();
            int forceOffset = 0;
            SetForceOffset(forceOffset);
            int force = WaitForceStabilized();
            OnProgressChanged(new ProgressChangedEventArgs(100 * forceOffset / 255, String.Format("force = {0}, offset = {1}", force, forceOffset)));
            while (force <= 0)
            {
                forceOffset += 1;
                if (forceOffset > 255)
                {
                    // The offset is not allowed past 255, so a force that never turns positive
                    // ends here instead of looping forever.
                    throw new ForceOffsetExceedsMaximumvalueException();
                }
                OnProgressChanged(new ProgressChangedEventArgs(100 * forceOffset / 255, String.Format("force = {0}, offset = {1}", force, forceOffset)));
                SetForceOffset(forceOffset);
                force = WaitForceStabilized();
            }
            if (forceOffset > 0)
            {
                forceOffset -= 1;
                SetForceOffset(forceOffset); // One step back to find a trade-off for negative and positive forces
                force = WaitForceStabilized();
            }
            Trace.WriteLine(String.Format("forceOffset = {0}", forceOffset));
            OnProgressChanged(new ProgressChangedEventArgs(0, String.Format("Calibration finished (force = {0}, offset = {1})", force, forceOffset)));

            if (tweezerProperties != null)
            {
                // Kept only in memory here. Store is what writes the properties to flash.
                tweezerProperties.ForceOffset = forceOffset;
            }

            return forceOffset;
        }

        /// <summary>
        /// The base starts calibration, WaitTillPositionsCalibrated blocks until it finishes and
        /// adopts the new end position, and the selected parameters are then clipped to the updated
        /// limits.
        /// </summary>
        public override void CalibratePositions()
        {
            base.CalibratePositions();

            WaitTillPositionsCalibrated();

            // Apply max values on values for open/close parameters container
            if (null != currentOpenCloseParameters)
            {
                currentOpenCloseParameters.Clip(MaxForce, MaxTipDisplacement, MaxTipSpeed);
            }
        }

        public string GetOrderCodeCurrentTweezerTip()
        {
            if (null == tweezerProperties)
            {
                throw new NoTweezerTipPropertiesException();
            }
            return tweezerProperties.OrderCodeCurrentTip;
        }

        /// <summary>
        /// Sets the tip's order code and maximum opening, then writes them to flash through Store,
        /// which also reapplies them so the derived maxima change.
        /// </summary>
        public void SaveCurrentTweezerTipProperties(string orderCode, double maxDistance)
        {
            if (null == tweezerProperties)
            {
                throw new NoTweezerTipPropertiesException();
            }
            this.tweezerProperties.OrderCodeCurrentTip = orderCode;
            tweezerProperties.MaxOpenDistanceCurrentTip = maxDistance;
            Store(tweezerProperties);
        }

        /// <summary>
        /// Store current tweezer tip properties in flash memory
        /// </summary>
        /// <param name="props"></param>
        public void Store(TweezerProperties props)
        {
            // Write to tweezer hardware this information
            var tweezerProperties_1 = props.GetTweezerProperties_1();
            // The byte layout must match what GetProperties reads back as TweezerProperties_1.
            byte[] bytes = Utils.RawSerialize(tweezerProperties_1);
            // Resolves to the inherited byte[] overload, not to this method.
            this.Store(bytes);
            // Apply in the application
            ApplyTweezerProperties(props);
        }

        /// <summary>
        /// Samples the force every 200 ms and returns as soon as two consecutive readings are
        /// exactly equal. It throws TimeoutWaitForceStabilizedException after two minutes without
        /// such a pair.
        /// </summary>
        private Int32 WaitForceStabilized()
        {
            Int32 prevForce = ReadForce();
            DateTime timeout = DateTime.Now + TimeSpan.FromMinutes(2);
            do
            {
                System.Threading.Thread.Sleep(200);
                Int32 force = prevForce;
                prevForce = ReadForce();
                if (prevForce == force)
                {
                    return prevForce;
                }
            } while (DateTime.Now < timeout);
            throw new TimeoutWaitForceStabilizedException();
        }

        /// <summary>
        /// Blocks until the motor is idle, then sets the position to 0, because home is pulse 0
        /// (fully open).
        /// </summary>
        public void GotoHome()
        {
            HomeTweezer();
            WaitTillIdle();
            CurrentNutDisplacement = 0.0;
        }

        /// <summary>
        /// Initiate or stop movement of the tweezer trayectory fiber
        /// </summary>
        public void Trigger()
        {
            Trace.WriteLine("Trigger");
            TweezerState state = GetState();
            Trace.WriteLine(String.Format("state = {0}", state));
            switch (state)
            {
                case TweezerState.Unknown:
                    statePriorStop = TweezerState.Stopped;
                    OpenAsync();
                    break;
                case TweezerState.Opening:
                    statePriorStop = state;
                    StopTweezer();
                    break;
                case TweezerState.Closing:
                    statePriorStop = state;
                    StopTweezer();
                    break;
                case TweezerState.Opened:
                    CloseAsync();
                    break;
                case TweezerState.Closed:
                    OpenAsync();
                    break;
                case TweezerState.Stopped:
                    Trace.WriteLine(String.Format("statePriorStop = {0}", statePriorStop));
                    switch (statePriorStop)
                    {
                        case TweezerState.Unknown:
                            OpenAsync();
                            break;
                        case TweezerState.Opening:
                            OpenAsync();
                            break;
                        case TweezerState.Closing:
                            CloseAsync();
                            break;
                        case TweezerState.Opened:
                            CloseAsync();
                            break;
                        case TweezerState.Closed:
                            OpenAsync();
                            break;
                        case TweezerState.Stopped:
                            OpenAsync();
                            break;
                        case TweezerState.Calibrating:
                            CalibratePositions();
                            break;
                        case TweezerState.Homing:
                            HomeTweezer();
                            break;
                    }
                    // Cleared after use, so a stop that Trigger did not issue resumes by opening.
                    statePriorStop = TweezerState.Unknown;
                    break;
                case TweezerState.Calibrating:
                    statePriorStop = state;
                    StopTweezer();
                    break;
                case TweezerState.Homing:
                    statePriorStop = state;
                    StopTweezer();
                    break;
            }
        }

        /// <summary>
        /// Silently ignored when no tip properties are loaded or the value is above MaxLight.
        /// Otherwise the value is converted back to the raw lamp scale used in Init and truncated.
        /// </summary>
        public void ChangeLight(double value)
        {
            if ((tweezerProperties != null) && (value <= tweezerProperties.MaxLight))
            {
                CurrentLightBrightness = value;
                int applyVal = (int)(value / 0.09775171065493646);
                base.ChangeLight(applyVal);
            }
        }

        public TweezerState GetInternalState()
        {
            return PositioningState;
        }

        /// <summary>
        /// Runs Init only when no communicator exists yet. An ApplicationException is traced and
        /// Init's return value is not checked.
        /// </summary>
        public void InitCommunication()
        {
            try
            {
                if (null == this.usbCommunicator)
                {
                    Init();
                }
            }
            catch (ApplicationException e)
            {
                Trace.WriteLine(Utils.DescribeException(e));
            }
        }

        public TweezerState GetState()
        {
            // When unknown or stopped, determine a better state, since tweezer firmware cannot be trusted regarding MOTOR_AT_END_POSITION and MOTOR_AT_HOME_POSITION
            if ((PositioningState == TweezerState.Unknown) || (PositioningState == TweezerState.Stopped))
            {
                ReadCurrentPosition();
            }
            return PositioningState;
        }

        public void OpenAsync()
        {
            Trace.WriteLine("OpenAsync()");
            // Reads the selected parameters, which loads the configuration and parameter files if
            // they are not loaded yet.
            this.Open(currentOpenCloseParameters.OpenParameters);
        }

        public void OpenTilExplicitlyStopped()
        {
            Trace.WriteLine("OpenTilExplicitlyStopped()");
            this.OpenTweezer(OpenRunningMode.OpenTilExplicitlyStopped);
        }

        private void Open(OpenParameters openParameters)
        {
            if (openParameters.Distance == 0)
            {
                return; // Do nothing whatsoever
            }
            // The tip distance becomes a target pulse position, where a lower pulse count means a
            // wider opening.
            OpenWithAutomaticProfile(TipDistanceToNutDistanceInPulses(openParameters.Distance), TipSpeedToNutSpeedInPulsesPerSec(openParameters.Speed));
        }

        /// <summary>
        /// Opening moves toward lower pulse counts, so the move is sent only when the current
        /// position is above the target. A target at or beyond the current opening is only traced.
        /// The profile covers the distance between the two positions.
        /// </summary>
        private void OpenWithAutomaticProfile(Int32 targetDistance, Int32 speed)  // Targetdistance and speed are in pulses and pulses/sec respectively
        {
            Trace.WriteLine(String.Format("OpenWithAutomaticProfile(distance = {0} [pulses], speed = {1} [pulses/sec])", targetDistance, speed));
            Trace.WriteLine(String.Format("PositioningState = {0}", PositioningState));

            int curPosition = ReadCurrentPosition();
            Trace.WriteLine(String.Format("from = {0} [pulses] to {1} [pulses] = {2} [pulses]", curPosition, targetDistance, Math.Abs(curPosition - targetDistance)));
            if (curPosition > targetDistance)
            {
                Profile retval = CreateProfile(tweezerAssemblyProperties, targetDistance, curPosition, speed);
                SendProfile(retval, EnProfile.Automatic);
                OpenTweezer(OpenRunningMode.Automatic);
            }
            else
            {
                Trace.WriteLine("Not opening, current distance exceeds new distance");
            }
        }

        public void CloseAsync()
        {
            Trace.WriteLine("CloseAsync()");
            this.Close(currentOpenCloseParameters.CloseParameters);
        }

        public void CloseTilExplicitlyStopped()
        {
            Trace.WriteLine("CloseTilExplicitlyStopped()");
            if (tweezerProperties == null)
            {
                throw new NoTweezerTipPropertiesException();
            }
            // Requires tip properties even though the force sent is a fixed constant.
            this.CloseTweezer(CloseRunningMode.CloseTilExplicitlyStopped, 1023); // Maximum force
        }

        private void Close(CloseParameters closeParameters)
        {
            if (tweezerProperties == null)
            {
                throw new NoTweezerTipPropertiesException();
            }

            // Newtons to AD counts, truncated. Example: 0.5 N at 0.001 N per count gives 500.
            Int32 force = (Int32)(closeParameters.Force / tweezerProperties.NewtonPerAdCount);

            // In force-holding mode the close ignores the parameters' distance and speed.
            if (closeParameters.MaintainForce)
            {
                CloseTweezer(CloseRunningMode.CloseWhileMaintainingForce, force);
            }
            else
            {
                CloseWithAutomaticProfile((Int32)force, TipDistanceToNutDistanceInPulses(closeParameters.Distance), TipSpeedToNutSpeedInPulsesPerSec(closeParameters.Speed));
            }
        }

        /// <summary>
        /// Closing moves toward higher pulse counts, so the move is sent only when the current
        /// position is below the target. The force read here is only traced.
        /// </summary>
        private void CloseWithAutomaticProfile(Int32 forceInAdCounts, Int32 targetDistance, Int32 speed) // Targetdistance and speed are in pulses and pulses/sec respectively
        {
            Trace.WriteLine(String.Format("CloseWithAutomaticProfile(forceInAdCounts = {0} [AD Counts], distance = {1} [pulses], speed = {2} [pulses/sec])", forceInAdCounts, targetDistance, speed));
            Trace.WriteLine(String.Format("PositioningState = {0}", PositioningState));
            int curPosition = ReadCurrentPosition();
            Trace.WriteLine(String.Format("from {0} [pulses] to {1} [pulses] = {2} [pulses]", curPosition, targetDistance, Math.Abs(curPosition - targetDistance)));
            if (curPosition < targetDistance)
            {
                int curForce = ReadForce();
                Trace.WriteLine(String.Format("currentForce = {0} [AD Counts]", curForce));
                Profile prof = CreateProfile(tweezerAssemblyProperties, targetDistance, curPosition, speed);
                SendProfile(prof, EnProfile.Automatic);
                CloseTweezer(CloseRunningMode.Automatic, forceInAdCounts);
            }
            else
            {
                Trace.WriteLine("Not closing, new distance exceeds current distance");
            }
        }

        public void SetLogFile(string logFile)
        {
            Trace.WriteLine(String.Format("SetLogFile('{0}')", logFile));
            // Null or empty paths are ignored. The log directory is created first because the
            // switch to the new file needs it to exist.
            if (!string.IsNullOrEmpty(logFile))
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logFile));
                    Utils.InitLoggingSwitchLogfile(logFile, false);
                }
                catch (System.IO.IOException e)
                {
                    Trace.WriteLine(Utils.DescribeException(e));
                }
            }
        }

        public void FlushLogFile()
        {
            Trace.WriteLine("FlushLogFile");
            Trace.Flush();
        }

        /// <summary>
        /// Repeatedly scales every startup, running and shutdown frequency by 0.8 and recomputes
        /// the three segment lengths, until their sum no longer exceeds the move length passed as
        /// the first count. Example: startup frequencies 1000 and 2000 become 800 and 1600.
        /// Convert.ToInt16 rounds each product and throws OverflowException for values above 32767.
        /// </summary>
        private static void ShortenProfile(TweezerAssembly motorProperties,
            int totDisplacementInPulses, int displacementNeededForProfile,
            int targetSpeedInHz, ref int[] startupFreqs, ref int[] shutdownFreqs, ref int runningFreq, ref int startupDisplacementInPulses,
            ref int runningDisplacementInPulses, ref int shutdownDisplacementInPulses)
        {
            while (totDisplacementInPulses < displacementNeededForProfile)
            {
                for (int i = 0; i < startupFreqs.Length; i++)
                {
                    startupFreqs[i] = Convert.ToInt16(startupFreqs[i] * 0.8);
                }
                runningFreq = Convert.ToInt16(runningFreq * 0.8);
                for (int i = 0; i < shutdownFreqs.Length; i++)
                {
                    shutdownFreqs[i] = Convert.ToInt16(shutdownFreqs[i] * 0.8);
                }
                startupDisplacementInPulses = CalcTotDisplacement(startupFreqs, motorProperties.StartupTime, targetSpeedInHz);
                runningDisplacementInPulses = (int)(runningFreq * motorProperties.MinRunningTime);
                shutdownDisplacementInPulses = CalcTotDisplacement(shutdownFreqs, motorProperties.ShutdownTime, targetSpeedInHz);
                displacementNeededForProfile = startupDisplacementInPulses + runningDisplacementInPulses + shutdownDisplacementInPulses;
            }
        }


        /// <summary>
        /// Builds the step list the motor runs for one move: startup ramp, running step, shutdown
        /// ramp. A speed of 0 means MaxFreq, and any speed is capped at MaxFreq.
        /// </summary>
        private static Profile CreateProfile(TweezerAssembly motorProperties, int position, int curPosition, int targetSpeedInHz)
        {
            if (targetSpeedInHz == 0)
            {
                targetSpeedInHz = motorProperties.MaxFreq;
            }
            targetSpeedInHz = Math.Min(targetSpeedInHz, motorProperties.MaxFreq);
            int[] startupFreqs = Utils.DeepCopy(motorProperties.StartupFreqs);
            int[] shutdownFreqs = Utils.DeepCopy(motorProperties.ShutdownFreqs);
            int runningFreq = targetSpeedInHz;
            int displacementNeededForProfile = Math.Abs(position - curPosition);
            var minimalProfile = startupFreqs.Length + 1 + shutdownFreqs.Length;
            Profile retval = new Profile() { Number = 1, Name = "auto created", Steps = new List<ProfileStep>() };
            // Short moves become a single step at the first startup frequency. Example: with 3
            // startup and 3 shutdown frequencies the threshold is 2 × 7 = 14 pulses, so a 10-pulse
            // move is one 10-pulse step.
            if (displacementNeededForProfile < minDisplacement * minimalProfile)
            {
                retval.Steps.Add(new ProfileStep() { TimerCounts = CalcTimerCounts(startupFreqs[0]), Displacement = displacementNeededForProfile });
            }
            else
            {
                int startupDisplacementInPulses = CalcTotDisplacement(startupFreqs, motorProperties.StartupTime, targetSpeedInHz);
                int runningDisplacementInPulses = (int)(runningFreq * motorProperties.MinRunningTime);
                int shutdownDisplacementInPulses = CalcTotDisplacement(shutdownFreqs, motorProperties.ShutdownTime, targetSpeedInHz);
                int totDisplacementInPulses = startupDisplacementInPulses + runningDisplacementInPulses + shutdownDisplacementInPulses;
                // The arguments are the move length and the profile total. When the full ramps
                // plus minimum running time would overshoot the move, all frequencies are lowered
                // until they fit.
                if (displacementNeededForProfile < totDisplacementInPulses)
                {
                    ShortenProfile(motorProperties, displacementNeededForProfile, totDisplacementInPulses, targetSpeedInHz, ref startupFreqs, ref shutdownFreqs, ref runningFreq, ref startupDisplacementInPulses, ref runningDisplacementInPulses, ref shutdownDisplacementInPulses);
                }

                // Only ramp frequencies below the target speed are emitted, which matches the
                // steps CalcTotDisplacement counted.
                for (int i = 0; i < startupFreqs.Length; i++)
                {
                    if (startupFreqs[i] < targetSpeedInHz) // skip steps with higher frequency than target frequency
                    {
                        retval.Steps.Add(new ProfileStep() { TimerCounts = CalcTimerCounts(startupFreqs[i]), Displacement = CalcDisplacement(startupFreqs[i], motorProperties.StartupTime, startupFreqs.Length) });
                    }
                }
                // The running step takes whatever distance the ramps leave, so the steps add up to
                // the move length. The minimum running time only affects whether the profile is
                // shortened.
                retval.Steps.Add(new ProfileStep() { TimerCounts = CalcTimerCounts(runningFreq), Displacement = displacementNeededForProfile - startupDisplacementInPulses - shutdownDisplacementInPulses });
                for (int i = 0; i < shutdownFreqs.Length; i++)
                {
                    if (shutdownFreqs[i] < targetSpeedInHz) // first step can be skipped, as this is already covered by the running speed
                    {
                        retval.Steps.Add(new ProfileStep() { TimerCounts = CalcTimerCounts(shutdownFreqs[i]), Displacement = CalcDisplacement(shutdownFreqs[i], motorProperties.ShutdownTime, shutdownFreqs.Length) });
                    }
                }
            }
            // When the profile has fewer than the full startup + 1 + shutdown steps, one zero step
            // (0 timer counts, 0 pulses) is appended, whatever the number of missing steps.
            if (retval.Steps.Count < startupFreqs.Length + 1 + shutdownFreqs.Length)
            {
                retval.Steps.Add(new ProfileStep() { TimerCounts = 0, Displacement = 0 });
            }
            return retval;
        }

        /// <summary>
        /// Each ramp step lasts totTime / nrOfSteps, rounded to milliseconds. Example: 0.1 s over 4
        /// steps is 0.025 s, so 1000 Hz gives 25 pulses, while 50 Hz gives 1.25, which rounds to 1
        /// and is raised to 2.
        /// </summary>
        private static int CalcDisplacement(int freq, double totTime, int nrOfSteps)
        {
            double stepTime = Math.Round(totTime / nrOfSteps * 1000) / 1000; // round to 3 decimals rounded value
            int displacement = (int)Math.Round(freq * stepTime);
            if (displacement < minDisplacement)
            {
                displacement = minDisplacement;
            }
            return displacement;
        }

        /// <summary>
        /// A frequency of 0 yields 0, as in the padding step, and frequencies below 23 are computed
        /// as 23. Example: 1000 Hz gives 96000000 / 64000 = 1500, minus 17, which is 1483.
        /// </summary>
        private static int CalcTimerCounts(int freq)
        {
            if (freq == 0)
            {
                return 0;
            }
            if (freq < 23)
            {
                freq = 23;
            }
            int res = 96000000 / (64 * freq) - 17;
            return res;
        }

        /// <summary>
        /// Sums CalcDisplacement over the frequencies below maxFreq. Each one uses the full list
        /// length as the step count, so skipped frequencies still shorten the step time of the ones
        /// that remain. Example: [500, 1000, 3000] with a target of 2000 and 0.3 s gives 50 + 100 =
        /// 150 pulses.
        /// </summary>
        private static int CalcTotDisplacement(int[] list, double totTime, int maxFreq)
        {
            int total = 0;
            foreach (int freq in list)
            {
                if (freq < maxFreq)
                {
                    total += CalcDisplacement(freq, totTime, list.Length);
                }
            }
            return total;
        }
    }
}
