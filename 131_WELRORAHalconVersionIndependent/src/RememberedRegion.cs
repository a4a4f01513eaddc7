/*
 * Plain holder that ties a GUID and a label to a region kept as an object.
 */
using System;
using System.Windows;

namespace WELRORA.Halcon.VersionIndependent
{
    public class RememberedRegion
    {
        public Guid GuID { get; set; }
        public string Label { get; set; }
        public object Region { get; set; }
    }
}
