namespace PRIDALIN.FabLink.VFLCommunication
{
	using System.Runtime.Serialization;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Connection Modes
	/// </summary>
	[ComVisible(true)]
	[Guid("9328ADD8-5A77-48D5-9C47-67DD36FC8810")]
	[DataContract]
	public enum ConnectionMode
	{
		#region Values

		/// <summary>
		/// ConnectionMode has not been set
		/// </summary>
		[EnumMember]
        Unspecified = 0,      
		
		/// <summary>
		/// Active and Passive are both EnumMember values, so both values cross the data contract.
		/// </summary>
		[EnumMember]
        Active = 1,
		[EnumMember]
        Passive = 2
		#endregion
	}
}
