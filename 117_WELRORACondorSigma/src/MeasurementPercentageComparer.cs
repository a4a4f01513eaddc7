using System;
using System.Collections;
using WELRORA.SPCDatabase;
namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Pairs a result code with an optional percentage; ToString shows the percentage only when the
    /// code asks for one.
    /// </summary>
    public struct MeasurementPercentage
    {
        public byte? Percentage { get; set; }

        /// <summary>
        /// Getter and setter for result codes.
        /// </summary>
        public RCOD_Resultcodes RCOD_Code { get; set; }

        /// <summary>
        /// This method returns the formatted result of the percentage consisting of a description and if necessary plus the percentage if needed.
        /// </summary>        
        public override string ToString()
        {
            string retVal = "";

            if (RCOD_Code != null)
            {
                retVal = RCOD_Code.RCOD_ResultcodeDescription;

                // Check if percentage is also wanted and present in the result.
                if (RCOD_Code.RCOD_ResultcodePercentage == true)
                {
                    // A null Percentage formats as an empty string, so the result ends in a
                    // trailing space, e.g. "Cracked " instead of "Cracked 12".
                    retVal = retVal + " " + Percentage.ToString();
                }
            }

            // End of method.
            return retVal;
        }

        /// <summary>
        /// This method returns whether or not the percentage is equal to the percentage given as a parameter.
        /// </summary>
        public bool Equals(MeasurementPercentage comperc)
        {
            // A value with no result code is never equal to anything, not even another value with
            // no code.
            if (RCOD_Code == null || !RCOD_Code.Equals(comperc.RCOD_Code))
            {
                return false;
            }

            // Lifted comparison: two null percentages count as equal, and null against 0 does not.
            if (this.Percentage != comperc.Percentage)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Orders MeasurementPercentage values by percentage only; codes that don't show a percentage
    /// sort as 0.
    /// </summary>
    public class MeasurementPercentageComparer : IComparer
    {
        public MeasurementPercentageComparer(){ }

        int IComparer.Compare(object x, object y)
        {
            int result = 0;

            try
            {
                // Unboxing throws for anything that is not a MeasurementPercentage, and a null
                // RCOD_Code throws below; both end in the catch and return 0.
                var xMeasurementPercentage = (MeasurementPercentage)x;
                var yMeasurementPercentage = (MeasurementPercentage)y;

                // Start at 0 so that codes without a percentage sort together with an explicit 0.
                byte? xX = 0;
                byte? yX = 0;

                if (xMeasurementPercentage.RCOD_Code.RCOD_ResultcodePercentage == true)
                {
                    xX = xMeasurementPercentage.Percentage;    
                }

                if (yMeasurementPercentage.RCOD_Code.RCOD_ResultcodePercentage == true)
                {
                    yX = yMeasurementPercentage.Percentage;    
                }
                
                var xInt = (int?)xX;
                var yInt = (int?)yX;

                // If either side is null, both lifted comparisons are false and the result stays
                // 0, so a null percentage ties with everything.
                if (xInt > yInt)
                {
                    result = 1;
                }

                if (xInt < yInt)
                {
                    result = -1;
                }

            }
            catch (Exception er)
            {
                // Errors are reported and the pair is treated as equal, so a sort keeps running
                // instead of stopping.
                WELRORA.UtilsManaged.Utils.HandleException(er);
            }


            // Done.
            return result;
        }
    }
}
