/*
 * One head-table entry: a position byte and a 16-bit id, printed through Utils.AnyClassToString.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SensorInfoSummaryForHeadTable
    {
        public byte Position { get; set; }
        public UInt16 Id { get; set; }

        public override string ToString()
        {
            return Utils.AnyClassToString(this);
        }
    }
}
