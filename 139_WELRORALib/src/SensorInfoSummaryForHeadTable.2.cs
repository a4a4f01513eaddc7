/*
 * Holds a byte position and a ushort id; its text form comes from Utils.AnyClassToString.
 */
using System.Runtime.InteropServices;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    [ComVisible(false)]
    public class SensorInfoSummaryForHeadTable
    {
        public byte Position { get; set; }
        public ushort Id { get; set; }

        public override string ToString()
        {
            return Utils.AnyClassToString(this);
        }
    }
}
