/*
 * Pairs one measurement unit with its list of methods; the list starts empty rather than null.
 */
using System.Collections.Generic;

namespace WELRORA.Lib
{
    public class MUAndMethods
    {
        public IBaseMeasurementUnit BaseMu { get; set; }
        public List<BaseMethod> Methods { get; set; }
        public MUAndMethods()
        {
            Methods = new List<BaseMethod>();
        }
    } 
}
