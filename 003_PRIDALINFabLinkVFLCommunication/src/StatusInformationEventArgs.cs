namespace PRIDALIN.FabLink.VFLCommunication
{
    using System;
    using System.Xml.Serialization;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Custom Status-EventArgs-Class
    /// </summary>
    [ComVisible(true)]
    [Guid("38BE86B5-F3C3-44EA-8691-5CA113DED35B")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IStatusInformationEventArgs))]
    public class StatusInformationEventArgs : EventArgs, IStatusInformationEventArgs
    {
        /// <summary>
        /// Ctor of class. Calls default Ctor of base class
        /// </summary>
        public StatusInformationEventArgs() : 
            base() 
        {
            // Info is never null after the default constructor.
            this.Info = new StatusInformation();
        }

        /// <summary>
        /// Ctor of class. Calls default Ctor of base and initializes member variables
        /// </summary>
        /// <param name="info">Current status information</param>
        public StatusInformationEventArgs(StatusInformation info) :
            base() 
        {
            // Stored by reference with no null check.
            this.Info = info;
        }

        /// <summary>
        /// Get updated status information.
        /// </summary>	
        [XmlIgnore]
        public StatusInformation Info { get;  private set; }
    }
}
