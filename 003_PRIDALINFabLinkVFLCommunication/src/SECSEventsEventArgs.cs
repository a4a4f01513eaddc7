namespace PRIDALIN.FabLink.VFLCommunication
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Represents a received secs event from device.
	/// </summary>
	public class SECSEventsEventArgs : EventArgs
	{
		/// <summary>
		/// Ctor of class.
		/// </summary>
		/// <param name="eventNames">Collection of names</param>
		public SECSEventsEventArgs(List<string> eventNames)
		{
			// The list is kept by reference, so handlers share it with the caller.
			CENAMEs = eventNames;
		}

		/// <summary>
		/// Gets a list of received events
		/// </summary>
        public List<string> CENAMEs { get; private set; }
	}
}
