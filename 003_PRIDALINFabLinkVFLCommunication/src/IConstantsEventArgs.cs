namespace PRIDALIN.FabLink.VFLCommunication
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Specifies the events arguments for a constants event
    /// </summary>
	[ComVisible(true)]
    [Guid("3F398DB4-300E-46A6-B15F-506F91AE8334")]
    public interface IConstantsEventArgs
    {
        #region Properties

        /// <summary>
        /// Gets the constants which correspond to the constants event from the equipment
        /// </summary>       
        EquipmentConstantList ECs
        {
            // The constants carried by the event, exposed as a list type that COM clients can
            // index.
            get;
        }

        #endregion
    }
}
