/*
 * One sample of a force measurement: time, position, force and the raw reading.
 */
using System;
using System.Xml.Serialization;

namespace WELRORA.Lib
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ForceResults
    {
        public double Time { get; set; }

        public double Position { get; set; }

        public double Force { get; set; }

        public int RawData { get; set; }
    }
}
