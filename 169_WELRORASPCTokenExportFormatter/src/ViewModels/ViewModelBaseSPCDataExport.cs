/*
 * Wraps a BaseSPCDataExportBase for binding and offers every ENExportModes value, e.g. for a
 * selection list; the array is built anew on each read.
 */
using System;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SPCTokenExportFormatter.ViewModels
{
    public class ViewModelBaseSPCDataExport
    {
        public ViewModelBaseSPCDataExport(BaseSPCDataExportBase baseSPCDataExportBase)
        {
            this.BaseSPCDataExport = baseSPCDataExportBase;
        }

        public Array AvailableExportModes
        {
            get
            {

                return System.Enum.GetValues(typeof(ENExportModes));
            }
        }

        public BaseSPCDataExportBase BaseSPCDataExport { get; set; }
    }
}
