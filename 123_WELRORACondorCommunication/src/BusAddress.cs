namespace WELRORA.CondorCommunication
{
	/// <summary>
	/// Bus a node is connected to
	/// </summary>
	public enum BusAddress : int
	{
		/// <summary>
		/// Values start at 1, so default(BusAddress), which is 0, is not a named bus.
		/// </summary>
		NODE_BUS0 = 1,
		NODE_BUS1 = 2,
		NODE_BUS2 = 3
	}
}
