/*
 * Lists the six concrete filter types, the same set that BaseDigitalFilter names in its XmlInclude
 * attributes.
 */
using System;
using WELRORA.Interfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.Dsp
{
    public static class UtilsDigitalFilters
    {
        /// <summary>
        /// List aller zur Verfügung stehender DigitalFilters
        /// </summary>
        public static Type[] GetAvailableFilterTypes()
        {
            // Each call builds a new array, so callers may modify it freely.
            return new Type[] {
                typeof(NoFilter),
                typeof(MovingAverageFilter),
                typeof(LowPassFilterFirstOrder),
                typeof(LowPassButterworthFilter), // langsam
                typeof(LowPassButterworthDirectForm2FilterImpl2),
                typeof(LowPassButterworthDirectForm2FiltFilt) // Butterworter IIR-Filter
            };
        }
    }
}
