using System.Collections;
using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Orders measurement results by MRES_Result with null placed first; non-result objects throw
    /// an invalid cast.
    /// </summary>
    public class MRES_MeasurementResultsComparer : IComparer
    {
        int IComparer.Compare(object x, object y)
        {
            MRES_MeasurementResults a = (MRES_MeasurementResults)x;
            MRES_MeasurementResults b = (MRES_MeasurementResults)y;
            if (a == null)
            {
                if (b == null)
                {
                    // a is null and b is null, so they are equal  
                    return 0;
                }
                // a is null and b is not null, so a is less than b
                return -1;
            }
            if (b == null)
            {
                // a is not null and b is null, so a is greater than b
                return 1;
            }
            return a.MRES_Result.CompareTo(b.MRES_Result);
        }
    }

    /// <summary>
    /// Orders view rows by FITM_Value with null placed first.
    /// </summary>
    public class View_FIELD_FITMComparer : IComparer
    {
        int IComparer.Compare(object x, object y)
        {
            View_FIELD_FITM a = (View_FIELD_FITM)x;
            View_FIELD_FITM b = (View_FIELD_FITM)y;
            if (a == null)
            {
                if (b == null)
                {
                    // a is null and b is null, so they are equal  
                    return 0;
                }
                // a is null and b is not null, so a is less than b
                return -1;
            }
            if (b == null)
            {
                // a is not null and b is null, so a is greater than b
                return 1;
            }
            return a.FITM_Value.CompareTo(b.FITM_Value);
        }
    }
}
