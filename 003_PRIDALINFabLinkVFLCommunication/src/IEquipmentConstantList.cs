using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
	/// Interface to collection of Equipment Constants
	/// </summary>	
	[ComVisible(true)]
    [Guid("7BEF184E-9FB4-47EB-AD3B-2311561532F8")]
    public interface IEquipmentConstantList
	{
		#region Methods
		/// <summary>
		/// Add an equipment constant to the list
		/// </summary>
		/// <param name = "obj">Instance of equipment constant</param>		
		void Add(EquipmentConstant obj);
		#endregion		
		#region Properties
		/// <summary>
		/// Count of equipment constants in the list
		/// </summary>
		int Count
		{
			// Valid indexes run from 0 to Count minus 1.
			get;
		}
		/// <summary>
		/// Indexer of the equipment constant collection
		/// </summary>
		/// <param name="index">Zero based index of an equipment constant</param>
		/// <returns>Equipment constant instance or if the index is invalid null</returns>
		EquipmentConstant this[int index]
		{
			// An invalid index returns null rather than throwing, so callers must check the
			// result.
			get;
		}		
		#endregion
	}
}
