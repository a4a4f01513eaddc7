/*
 * Pairs one measurement unit with a list of methods, and the list starts out empty.
 */
using System.Collections.Generic;

namespace WELRORA.Lib
{
    public class MUAndMethods
    {
        public MUAndMethods()
        {
            Methods = new List<BaseMethod>();
        }
        public IBaseMeasurementUnit BaseMu { get; set; }
        public List<BaseMethod> Methods { get; set; }
    }
}
