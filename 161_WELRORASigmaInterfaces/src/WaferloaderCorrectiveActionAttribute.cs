/*
 * Attribute that attaches a corrective action to a field, as on the WaferLoaderErrorCodes
 * constants. AttributeUsage limits it to fields, and the class is sealed.
 */
using System;

namespace WELRORA.SigmaInterfaces
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class WaferloaderCorrectiveActionAttribute : Attribute
    {
        public EnumWaferloaderCorrectiveAction CorrectiveAction { get; set; }

        public WaferloaderCorrectiveActionAttribute(EnumWaferloaderCorrectiveAction CorrectiveAction)
        {
            this.CorrectiveAction = CorrectiveAction;
        }
    }

}
