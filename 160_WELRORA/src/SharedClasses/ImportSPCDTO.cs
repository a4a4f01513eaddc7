using System.Collections.Generic;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// A form to import: the objects read from the import (form, fields, items), the form among
    /// them, and the stored form of the same name (null when there is none).
    /// </summary>
    public class ImportSPCDTO
    {
        public List<object> ImportObjects { get; set; }
        public ISPCForms Form { get; set; }
        public ISPCForms DbForm { get; set; }
    }
}
