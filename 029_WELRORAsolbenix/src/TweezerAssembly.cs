/*
 * Holds the drive data of a tweezer assembly: startup, running and shutdown times, a startup
 * frequency ramp, a frequency ceiling, and the step angle and spindle pitch that turn motor pulses
 * into nut travel. A static factory returns one filled-in set. The shutdown ramp is not stored
 * separately but derived from the startup ramp the first time it is read.
 */
using System.Runtime.InteropServices;

namespace WELRORA.solbenix
{
    /// <summary>
    /// Deprecated.
    /// Won't be imported or exported anymore.
    /// </summary>
    [ComVisible(false)]
    class TweezerAssembly
    {
        public double StartupTime;
        public double MinRunningTime;
        public double ShutdownTime;
        public int MaxFreq;  // not to be exceeded...
        public int[] StartupFreqs; // list of startup frequencies
        private double motorAngularRotationPerPulse;
        private double spindlePitch;

        
        /// <summary>
        /// Cache behind ShutdownFreqs; it stays null until the property is first read.
        /// </summary>
        private int[] _shutdownFreqs = null;
        public int[] ShutdownFreqs // list of shutdown frequencies
        {
            get
            {
                // The reversed copy is built once and then kept, so later changes to StartupFreqs
                // are not reflected, and StartupFreqs must be non-null at first read. With the
                // factory's ramp, 127, 700, … 9737 becomes 9737, 8718, … 127.
                if (_shutdownFreqs == null)
                {
                    _shutdownFreqs = new int[StartupFreqs.Length];
                    for (int i = 0; i < _shutdownFreqs.Length; i++)
                    {
                        _shutdownFreqs[i] = StartupFreqs[StartupFreqs.Length - i - 1];
                    }
                }
                return _shutdownFreqs;
            }
        }
        /// <summary>
        /// Worked with the factory's values and the default factor: 7.5 / 360 ≈ 0.020833 motor
        /// revolutions per pulse, divided by 25 ≈ 0.00083333 head revolutions, times the 0.00025 m
        /// pitch ≈ 2.083e-7 m of travel per pulse.
        /// </summary>
        public double GetNutDisplacementInMeterPerPulse(int gearboxReductionFactor)
        {
            double motorRevolutionsPerPulse = this.motorAngularRotationPerPulse / 360.0;

            // A factor of 0 is treated as 25, which also keeps the division below from using a
            // zero divisor.
            if (gearboxReductionFactor == 0)
            {
                gearboxReductionFactor = 25;
            }

            double headRevolutionsPerPulse = motorRevolutionsPerPulse / gearboxReductionFactor;
            double tipDisplacementInMeterPerPulse = headRevolutionsPerPulse * this.spindlePitch;
            return tipDisplacementInMeterPerPulse;
        }


        public static TweezerAssembly tweezerAssemblyWithPennyMotorTypeUnknown()
        {
            // The object initializer can set the private step-angle and pitch fields only because
            // this factory is inside the class itself.
            return new TweezerAssembly
            {
                motorAngularRotationPerPulse = 7.5,
                spindlePitch = 0.25 * 0.001 /* m */
                ,
                StartupTime = 0.025,
                MinRunningTime = 0.025,
                ShutdownTime = 0.025,
                MaxFreq = 10000, // fastest, non-stoppable constant speed
                StartupFreqs = new int[] // startup_etc
                    { 
                        127, 
                        700, 
                        2354, 
                        4518, 
                        6745, 
                        8718, 
                        9737 },
            };
        }
        public TweezerAssembly() { }
    }
}
