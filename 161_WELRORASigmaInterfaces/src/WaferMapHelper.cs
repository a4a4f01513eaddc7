using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace WELRORA.SigmaInterfaces
{
    public static class WaferMapHelper
    {
        /// <summary>
        /// Reads the file with a new instance of the first format in the list that takes it.
        /// Returns null when every format refuses the file (FileFormatException); any other error
        /// while reading is passed on.
        /// </summary>
        public static IWaferMapFormat WaferMapFromFile(IEnumerable<IWaferMapFormat> waferMapFormats, string path)
        {
            foreach (var format in waferMapFormats)
            {
                var waferMap = (IWaferMapFormat)Activator.CreateInstance(format.GetType());
                try
                {
                    waferMap.ReadFromFile(path);
                    return waferMap;
                }
                catch (FileFormatException ex)
                {
                    Trace.WriteLine(ex.Message);
                }
            }
            return null;
        }
    }
}
