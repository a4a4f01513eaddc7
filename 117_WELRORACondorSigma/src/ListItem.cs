/*
 * Holds a name, a version and a location as three plain settable strings, with the class kept out
 * of COM.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    [ComVisible(false)]
    internal class ListItem
    {
        public String Name { get; set; }
        public String Version { get; set; }
        public String Location { get; set; }
    }
}
