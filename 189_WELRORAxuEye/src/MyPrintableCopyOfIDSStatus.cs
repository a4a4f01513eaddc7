namespace WELRORA.xuEye
{
	/// <summary>
	/// A uEye status for messages: prints its name together with its number, e.g. "NO_SUCCESS (-1)",
	/// so codes the enum has no name for still show.
	/// </summary>
	public struct MyPrintableCopyOfIDSStatus
	{
		private readonly uEye.Defines.Status status;

		public MyPrintableCopyOfIDSStatus(uEye.Defines.Status status)
		{
			this.status = status;
		}

		public static implicit operator MyPrintableCopyOfIDSStatus(uEye.Defines.Status status)
		{
			return new MyPrintableCopyOfIDSStatus(status);
		}

		public override string ToString()
		{
			return $"{status} ({(int)status})";
		}
	}
}
