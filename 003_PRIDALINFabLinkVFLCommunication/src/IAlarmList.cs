using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
	/// Interface to collection of Alarms
	/// </summary>	
	[ComVisible(true)]
    [Guid("8E70DD74-3F06-4092-AC93-CA18B34D582F")]
    public interface IAlarmList
	{
		#region Methods
		/// <summary>
		/// Add an alarm to the list
		/// </summary>
		/// <param name = "obj">Instance of alarm</param>		
		void Add(Alarm obj);
		#endregion		
		#region Properties
		/// <summary>
		/// Count of alarms in the list
		/// </summary>
		int Count
		{
			// Number of alarms; valid indexes for the indexer run from 0 to Count minus 1.
			get;
		}		
		/// <summary>
		/// Indexer of the alarm collection
		/// </summary>
		/// <param name="index">Zero based index of an alarm</param>
		/// <returns>Alarm instance or if the index is invalid null</returns>
		Alarm this[int index]
		{
			// Per the contract, an out-of-range index yields null instead of throwing.
			get;
		}		
		#endregion
	}
}
