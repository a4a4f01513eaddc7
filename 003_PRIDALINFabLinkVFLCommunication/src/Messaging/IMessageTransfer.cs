using System;
using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
	/// <summary>
	/// Interface for both messages to hold data for transfer as unidirectional
	/// message or as reply for a request message.
	/// </summary>
	[ComVisible(false)]
	public interface IMessageTransfer
	{
		#region properties

		/// <summary>
		/// Gets the data identifier.
		/// </summary>
		/// <value>The identifier.</value>
		UInt32 Id { get; }

		/// <summary>
		/// Gets the error.
		/// </summary>
		/// <value>The error.</value>
		Exception Error { get; }

		/// <summary>
		/// Gets a value indicating whether transfer has error.
		/// </summary>
		/// <value><c>true</c> if transfer has error; otherwise, <c>false</c>.</value>
		Boolean HasError { get; }

		#endregion //properties
	}
}
