using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
	/// Interface to Alarm
	/// </summary>
	[ComVisible(true)]
    [Guid("54CD4F94-29CD-46F2-8888-A769ADC486D2")]	
    public interface IAlarm
    {
        #region Properties
        /// <summary>
        /// Name of Alarm
        /// </summary>		
        string Name
        {
            get;
            set;
        }
        /// <summary>
        /// Set state of Alarm
        /// </summary>
        bool Set
        {
            get;
            set;
        }

        /// <summary>
        /// Id of Alarm
        /// </summary>
        uint Id
        {
            // Numeric identifier of the alarm; uint, so it is never negative.
            get;
            set;
        }

        /// <summary>
        /// Text of the alarm, with no separate documentation beyond its name.
        /// </summary>
        string Text
        {
            get;
            set;
        }

        #endregion

    }
}
