/*
 * Serializable record of one force sample: time, position, force value and the raw integer
 * reading.
 */
using System;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    [Serializable]
    [ComVisible(false)]
    public class ForceResults
    {
        public double Time { get; set; }
        public double Position { get; set; }
        public double Force { get; set; }
        public int RawData { get; set; }
    }
}
