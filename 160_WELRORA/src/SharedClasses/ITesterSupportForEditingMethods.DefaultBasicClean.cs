using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    public partial interface ITesterSupportForEditingMethods
    {
        /// <summary>
        /// The basic tool cleaning the tester does by default (its air valve duration), the
        /// starting point when a method switches basic cleaning on.
        /// </summary>
        BasicCleanParameters GetDefaultBasicCleanParameters();
    }
}
