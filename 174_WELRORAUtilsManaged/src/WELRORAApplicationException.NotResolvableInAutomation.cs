namespace WELRORA.UtilsManaged
{
    public partial class WELRORAApplicationException
    {
        /// <summary>
        /// An error the operator cannot resolve from the automation error dialog (for example a
        /// tool that must be changed): a running automation passes it on instead of offering a retry.
        /// </summary>
        public bool NotResolvableInAutomation { get; set; }
    }
}
