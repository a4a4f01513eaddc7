using System;
using System.Diagnostics;
using System.Globalization;

namespace WELRORA.Lib
{
    /// <summary>
    /// Input argument to WBF.AutoTouchDown():
    /// surfaceHitValue:
    ///   When force at the conditioning tool reaches the value at "surfaceHitValue" above, the TouchDown command 
    ///   in Machine decides, that the surface is hit and finishes.
    /// adcValuesForTouchDown.SurfaceReleasedDiffValue:
    ///   After TouchDown() has decided, that the surface is hit due to force exceeds "surfaceHitValue", it repeatedly
    ///   retracts "approachStep.velocity" relatively towards the surface until a normal condition is reached, which
    ///   means, that the sum of the current surface force and the current force value differ at most 
    ///   adcValuesForTouchDown.SurfaceReleasedDiffValue from each other.
    ///   One normal rational: While moving away from the surface, contact to the surface might not change upon moving away
    ///   at all. The surface force might still reach the forces of the approach direction upon touchdown in retracting
    ///   direction. This means, that adcValuesForTouchDown.SurfaceReleasedDiffValue must not be zero but several ADCounts.
    /// </summary>
    internal class AdcValuesForTouchDown
    {
        /// <summary>
        /// Force threshold in ADC counts at which touchdown treats the surface as hit.
        /// </summary>
        public UInt16 SurfaceHitValue;
        /// <summary>
        /// Allowed ADC difference when retracting; it must stay above zero, as the summary
        /// explains.
        /// </summary>
        public UInt16 SurfaceReleasedDiffValue;
    }

    /// <summary>
    /// Maps a touchdown sensitivity in [0.0 .. 1.0] to a row of the ADC threshold table.
    /// </summary>
    public static class TouchdownSensitivityToADCountHelperClass
    {
        /// <summary>
        /// Filled lazily on first use and then shared by every call; the unsynchronised check means
        /// two threads could each build it, with equal results.
        /// </summary>
        private static AdcValuesForTouchDown[] adcValuesForTouchDown;

        private static AdcValuesForTouchDown[] getAdcValuesForTouchDown()
        {
            // Rows are in ascending order of hit value, and the release difference grows in steps.
            // The index is taken straight from the sensitivity, so the first row is the one used
            // at sensitivity 0.0.
            return new[]
                   {
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 48,
                           SurfaceReleasedDiffValue = 16,
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 64,
                           SurfaceReleasedDiffValue = 16,
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 80,
                           SurfaceReleasedDiffValue = 16,
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 96,
                           SurfaceReleasedDiffValue = 32
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 128,
                           SurfaceReleasedDiffValue = 32
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 160,
                           SurfaceReleasedDiffValue = 32
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 192,
                           SurfaceReleasedDiffValue = 64
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 256,
                           SurfaceReleasedDiffValue = 64
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 320,
                           SurfaceReleasedDiffValue = 64
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 384,
                           SurfaceReleasedDiffValue = 128
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 512,
                           SurfaceReleasedDiffValue = 128
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 640,
                           SurfaceReleasedDiffValue = 128
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 768,
                           SurfaceReleasedDiffValue = 256
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 1024,
                           SurfaceReleasedDiffValue = 256
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 1280,
                           SurfaceReleasedDiffValue = 256
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 1536,
                           SurfaceReleasedDiffValue = 512
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 2048,
                           SurfaceReleasedDiffValue = 512
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 2560,
                           SurfaceReleasedDiffValue = 512
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 3072,
                           SurfaceReleasedDiffValue = 1024
                       },
                       new AdcValuesForTouchDown
                       {
                           SurfaceHitValue = 4096,
                           SurfaceReleasedDiffValue = 1024
                       }
                   };
        }

        /// <summary>
        /// Rounds to the nearest of the 20 rows. Example: 0.15789473684210525 * 19 = 3.0, giving
        /// row 3 (hit 96, diff 32). Values outside [0.0 .. 1.0] give an index outside the table,
        /// and the caller's array access throws.
        /// </summary>
        private static int SensitivityToSensitivityIndex(AdcValuesForTouchDown[] adcValuesForTouchDown, double sensitivity)
        {
            // sensitivity is a number between [0.0 .. 1.0] as going in VB where sensitivity = "1.0" means full sensitivity
            int sensitivityIndex = (int)Math.Round(sensitivity * (adcValuesForTouchDown.Length - 1));
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "SensitivityToSensitivityIndex({0:F3} => sensitivityIndex = {1} of [0 .. {2}])",
                                          sensitivity, sensitivityIndex, adcValuesForTouchDown.Length - 1));
            return sensitivityIndex;
        }

        public static void GetCorrespondingADCounts(double sensitivity, out int sensitivityIndex, out int surfaceHitValue, out int surfaceReleasedDiffValue)
        {
            // this implements a look up table to convert sensitivity in [0.0 .. 1.0] to the values
            // surfaceHitValue ad surfaceReleasedDiffValue needed by 
            // condtest.Touchdown(xyPos, stage[i].velocity, stage[i].maxDistance, surfaceHitValue, surfaceReleasedDiffValue);
            if (adcValuesForTouchDown == null)
            {
                // Built once here, not at type load.
                adcValuesForTouchDown = getAdcValuesForTouchDown();
            }
            sensitivityIndex = SensitivityToSensitivityIndex(adcValuesForTouchDown, sensitivity);
            // Widens the UInt16 table values to int for the out parameters.
            surfaceHitValue = adcValuesForTouchDown[sensitivityIndex].SurfaceHitValue;
            surfaceReleasedDiffValue = adcValuesForTouchDown[sensitivityIndex].SurfaceReleasedDiffValue;
        }

        /// <summary>
        /// Each of these wrappers does a full lookup and drops the other outputs.
        /// </summary>
        public static int GetCorrespondingSurfaceHitValue(double sensitivity)
        {
            int sensitivityIndex;
            int surfaceHitValue;
            int surfaceReleasedDiffValue;
            GetCorrespondingADCounts(sensitivity, out sensitivityIndex, out surfaceHitValue, out surfaceReleasedDiffValue);
            return surfaceHitValue;
        }

        public static int GetCorrespondingsurfaceReleasedDiffValue(double sensitivity)
        {
            int sensitivityIndex;
            int surfaceHitValue;
            int surfaceReleasedDiffValue;
            GetCorrespondingADCounts(sensitivity, out sensitivityIndex, out surfaceHitValue, out surfaceReleasedDiffValue);
            return surfaceReleasedDiffValue;
        }
    }
}
