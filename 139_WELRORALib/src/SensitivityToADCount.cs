/*
 * Turns a sensitivity value into a pair of ADC counts for touchdown hit detection, and writes
 * touchdown test records to a CSV file. A fixed table of 20 threshold pairs is built on the first
 * request and cached in a static field. The sensitivity is scaled to a table index by rounding,
 * and the entry at that index supplies the hit value and the release difference. Both single-value
 * getters go through GetCorrespondingADCounts, and SaveAsCsv calls it again for each record, so
 * the index, hit and release columns are derived from each record's stored sensitivity.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Utils = WELRORA.UtilsManaged.Utils;

namespace WELRORA.Lib
{
    /// <summary>
    /// One row of the lookup table: the two values the table above names as controlling hit
    /// detection, the hit count and the released difference.
    /// </summary>
    internal class AdcValuesForTouchDown
    {
        public ushort SurfaceHitValue;
        public ushort SurfaceReleasedDiffValue;
    }

    public static class TouchdownSensitivityToADCountHelperClass
    {
        ////                            surfaceHitValue surfaceReleasedDiffValue
        ////SENSITIVITY [idx] mapping   [ctrl] [touch]  [ctrl] [touch]
        ////prev              0         48      72      16      24
        ////interim           1         64      80      16      24
        ////interim           2         80      96      16      32
        ////recent            3         96      112     32      48
        ////no mapping        4         128     160     32      48
        ////no mapping        5         160     208     32      48
        ////interim           6         192     256     64      96
        ////interim           7         256     320     64      96
        ////interim           8         320     384     64      96
        ////interim           9         384     448     128     192
        ////interim           10        512     576     128     192
        ////interim           11        640     704     128     192
        ////factory default  12        768     832     256     384
        ////interim           13        1024    1088    256     384
        ////interim           14        1280    1344    256     384
        ////interim           15        1536    1600    512     768
        ////interim           16        2048    2112    512     768
        ////interim           17        2560    2624    512     768
        ////interim           18        3072    3136    1024    1536
        ////interim           19        4096    4160    1024    1536
        ////                          / \
        ////                           |
        ////               these are the two values that control the behavior of the hit detection

        static AdcValuesForTouchDown[] adcValuesForTouchDown;
        /// <summary>
        /// Builds the 20 entries in ascending order of SurfaceHitValue; the order matters because
        /// the index is computed linearly from the sensitivity, so position 0 holds the lowest hit
        /// count and position 19 the highest. The values match the [ctrl] columns of the table
        /// above: 48-32 evaluates to 16, and entry 12 (768, 256) is the one marked as default.
        /// </summary>
        private static AdcValuesForTouchDown[] getAdcValuesForTouchDown()
        {
            return new AdcValuesForTouchDown[]
            {
                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         =  48, 
                    SurfaceReleasedDiffValue=  48-32 
                },
                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         =  64,
                    SurfaceReleasedDiffValue=  80-64 
                },
                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         =  80,
                    SurfaceReleasedDiffValue=  96-80 
                },

                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         =  96,
                    SurfaceReleasedDiffValue=  32 
                },
                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         = 128, 
                    SurfaceReleasedDiffValue= 160-128 
                },
                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         = 160,
                    SurfaceReleasedDiffValue=  32 
                },

                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         = 192,
                    SurfaceReleasedDiffValue= 256-192 
                },
                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         = 256,
                    SurfaceReleasedDiffValue= 320-256 
                },
                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         = 320,
                    SurfaceReleasedDiffValue= 384-320 
                },

                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         = 384, 
                    SurfaceReleasedDiffValue= 128 
                },
                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         = 512,
                    SurfaceReleasedDiffValue= 128 
                },
                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         = 640,
                    SurfaceReleasedDiffValue= 128 
                },

                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         =  768, 
                    SurfaceReleasedDiffValue=  256 //default
                },
                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         = 1024,
                    SurfaceReleasedDiffValue=  256 
                },
                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         = 1280,
                    SurfaceReleasedDiffValue=  256 
                },

                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         = 1536,
                    SurfaceReleasedDiffValue=  512 
                },
                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         = 2048,
                    SurfaceReleasedDiffValue=  512 
                },
                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         = 2560,
                    SurfaceReleasedDiffValue=  512 
                },

                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         = 3072,
                    SurfaceReleasedDiffValue= 1024 
                },
                new AdcValuesForTouchDown()
                {
                    SurfaceHitValue         = 4096,
                    SurfaceReleasedDiffValue= 1024 
                }
            };
        }

        /// <summary>
        /// Maps sensitivity linearly onto 0..Length-1 and rounds to the nearest index. Math.Round
        /// rounds half to even, so 0.5 gives 0.5 * 19 = 9.5, which becomes 10, not 9. Only
        /// sensitivities from 0 to 1 are sure to land in the table; 1.05 scales to 19.95, rounds to
        /// 20, and the array access in the caller throws IndexOutOfRangeException.
        /// </summary>
        private static int SensitivityToSensitivityIndex( AdcValuesForTouchDown[] adcValuesForTouchDown, double sensitivity )
        {
            int sensitivityIndex = (int)Math.Round( sensitivity * (adcValuesForTouchDown.Length - 1) );
            Trace.WriteLine( string.Format( CultureInfo.InvariantCulture, "SensitivityToSensitivityIndex({0:F3} => sensitivityIndex = {1} of [0 .. {2}])", sensitivity, sensitivityIndex, adcValuesForTouchDown.Length-1 ) );
            return sensitivityIndex;
        }

        /// <summary>
        /// Fills the cache on the first call, then returns the chosen index and the two counts of
        /// that entry, widened from ushort to int. Example: 0.63 * 19 = 11.97, which rounds to
        /// index 12 and gives the counts 768 and 256.
        /// </summary>
        public static void GetCorrespondingADCounts( double sensitivity, out int sensitivityIndex, out int surfaceHitValue, out int surfaceReleasedDiffValue )
        {
            if ( adcValuesForTouchDown == null )
                adcValuesForTouchDown = getAdcValuesForTouchDown();

            sensitivityIndex = SensitivityToSensitivityIndex( adcValuesForTouchDown, sensitivity );
            surfaceHitValue = adcValuesForTouchDown[sensitivityIndex].SurfaceHitValue;
            surfaceReleasedDiffValue = adcValuesForTouchDown[sensitivityIndex].SurfaceReleasedDiffValue;
        }

        /// <summary>
        /// Runs the full lookup and keeps only the hit count; for example, 0.5 returns 512.
        /// </summary>
        public static int GetCorrespondingSurfaceHitValue( double sensitivity )
        {
            int sensitivityIndex;
            int surfaceHitValue;
            int surfaceReleasedDiffValue;
            GetCorrespondingADCounts( sensitivity, out sensitivityIndex, out surfaceHitValue, out surfaceReleasedDiffValue );	
            return surfaceHitValue;
        }

        /// <summary>
        /// Runs the same lookup but keeps only the release difference; for example, 0.5 returns
        /// 128.
        /// </summary>
        public static int GetCorrespondingsurfaceReleasedDiffValue( double sensitivity )
        {
            int sensitivityIndex;
            int surfaceHitValue;
            int surfaceReleasedDiffValue;
            GetCorrespondingADCounts( sensitivity, out sensitivityIndex, out surfaceHitValue, out surfaceReleasedDiffValue );
            return surfaceReleasedDiffValue;
        }
    }
    
    /// <summary>
    /// One touchdown test record; SaveAsCsv writes one CSV row per record. Velocity and position
    /// fields are multiplied by 1e6 on output under headers in µm and µm/s, so they are held in
    /// metres and metres per second.
    /// </summary>
    public class TouchdowntestHelperClass
    {
        /// <summary>
        /// The AD-count columns of the CSV are recomputed from this value, so it must lie in the
        /// range GetCorrespondingADCounts accepts.
        /// </summary>
        public double sensitivity;
        public double velocityMovingToSurface;
        public double velocityMovingFromSurfaceAfterTouchdown;

        /// <summary>
        /// Written unscaled with three decimals under the Ang header, unlike the linear fields,
        /// which are scaled by 1e6.
        /// </summary>
        public double pendlePositionAngular;
        public double pendlePositionLinear;
        public double heightVariation;

        public double touchdownPosition;
        public double surfacePosition;

        /// <summary>
        /// Raw forces are written as plain integers; peakForce and endForce go under the [N] header
        /// with one decimal.
        /// </summary>
        public int peakForceRaw;
        public int endForceRaw;
        public double peakForce;
        public double endForce;

        /// <summary>
        /// Creates a TouchdownDetection subfolder of dir, writes a timestamped UTF-8 CSV there,
        /// then passes the path to Utils.LaunchUrl. The name has one-second resolution and the
        /// writer does not append, so two saves within the same second write the same file and the
        /// second replaces the first.
        /// </summary>
        public static void SaveAsCsv( string dir, List<TouchdowntestHelperClass> stats )
        {
            dir = System.IO.Path.Combine( dir, "TouchdownDetection" );
            System.IO.Directory.CreateDirectory( dir );

            // Local time is formatted with the invariant culture, so the name's digits and
            // separators do not depend on the machine's locale.
            string fileName = "TouchdownDetection_" + DateTime.Now.ToString( "yyyy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture ) + ".csv";
            string path = System.IO.Path.Combine( dir, fileName );
            using ( System.IO.StreamWriter writer = new System.IO.StreamWriter( path, false, Encoding.UTF8 ) )
            {
                // The preamble holds the full path, a blank line and two unit notes, then a group
                // header row and a column header row whose leading empty cell sits above the row
                // number column.
                writer.WriteLine( path );
                writer.WriteLine( "" );
                writer.WriteLine( "All positions in [µm]" );
                writer.WriteLine( "All velocities in [µm/s]" );

                writer.WriteLine(",,,,,velocities,,positions,,,,,forces [raw],,forces [N]");
                writer.WriteLine(",Sensitivity,index,hit,release,to surface,from surface,Ang,Lin,Pendulum Pos Var,Z-Pos Touchdown,Z-Pos Surface,peakForce,endForce,peakForce,endForce,peakForce Chatillion");

                // Each row starts with the record's list position padded to two digits, and every
                // field, the last one included, is followed by a comma.
                for ( int i = 0; i < stats.Count; ++i )
                {
                    TouchdowntestHelperClass s = stats[i];
                    int sensitivityIndex, surfaceHitValue, surfaceReleasedDiffValue;

                    // If a sensitivity rounds past the table, the lookup throws inside the using
                    // block, so the file is closed with only the earlier rows and LaunchUrl is not
                    // reached.
                    TouchdownSensitivityToADCountHelperClass.GetCorrespondingADCounts( s.sensitivity, out sensitivityIndex, out surfaceHitValue, out surfaceReleasedDiffValue );

                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat( CultureInfo.InvariantCulture, "{0:D2},", i );
                    sb.AppendFormat( CultureInfo.InvariantCulture, "{0:F3},", s.sensitivity );
                    sb.AppendFormat( CultureInfo.InvariantCulture, "{0:D3},", sensitivityIndex );
                    sb.AppendFormat( CultureInfo.InvariantCulture, "{0:D3},", surfaceHitValue );
                    sb.AppendFormat( CultureInfo.InvariantCulture, "{0:D3},", surfaceReleasedDiffValue );
                    // Scaling by 1e6 turns metres per second into µm/s; for example, 0.0005 is
                    // written as 500.0.
                    sb.AppendFormat( CultureInfo.InvariantCulture, "{0:F1},", 1e6 * s.velocityMovingToSurface );
                    sb.AppendFormat( CultureInfo.InvariantCulture, "{0:F1},", 1e6 * s.velocityMovingFromSurfaceAfterTouchdown );
                    sb.AppendFormat( CultureInfo.InvariantCulture, "{0:F3},", s.pendlePositionAngular );
                    sb.AppendFormat( CultureInfo.InvariantCulture, "{0:F1},", 1e6 * s.pendlePositionLinear );
                    sb.AppendFormat( CultureInfo.InvariantCulture, "{0:F1},", 1e6 * s.heightVariation );
                    sb.AppendFormat( CultureInfo.InvariantCulture, "{0:F1},", 1e6 * s.touchdownPosition );
                    sb.AppendFormat( CultureInfo.InvariantCulture, "{0:F1},", 1e6 * s.surfacePosition);
                    sb.AppendFormat( CultureInfo.InvariantCulture, "{0},", s.peakForceRaw );
                    sb.AppendFormat( CultureInfo.InvariantCulture, "{0},", s.endForceRaw );
                    sb.AppendFormat( CultureInfo.InvariantCulture, "{0:F1},", s.peakForce );
                    sb.AppendFormat( CultureInfo.InvariantCulture, "{0:F1},", s.endForce );
                    writer.WriteLine( sb.ToString() );
                }
            }

            // Runs only after the using block has flushed and closed the file.
            Utils.LaunchUrl( path, false );
        }
    }
}
