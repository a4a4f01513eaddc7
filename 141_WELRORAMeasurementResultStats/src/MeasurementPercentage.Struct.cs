/*
 * Pairs a result code with an optional percentage and turns them into a display label;
 * CategoryName and ToString both return that label.
 */
using System;

using WELRORA.SharedClasses;

namespace WELRORA.MeasurementResultStats
{
    public struct MeasurementPercentage
    {
        public byte? Percentage { get; set; }        

        public ISPCResultcode RCOD_Code { get; set; }

        public string CategoryName
        {
            get { return ToString(); }
        }

        public override string ToString()
        {
            string retStr = "";

            if (RCOD_Code != null)
            {
                retStr = RCOD_Code.CodeName;
                // For example, a code named "A" with UsePercentage true and Percentage 5 gives "A
                // 5"; a null Percentage gives "A " with a trailing space.
                if (RCOD_Code.UsePercentage)
                    retStr += " " + Percentage;
            }

            return retStr;

        }

        public bool Equals(MeasurementPercentage comperc)
        {
            // Two values with no code on this side never compare equal. Two null percentages count
            // as a match.
            if (RCOD_Code == null || !RCOD_Code.Equals(comperc.RCOD_Code) || (int?)Percentage != (int?)comperc.Percentage)
                return false;

            return true;
        }
    }
}
