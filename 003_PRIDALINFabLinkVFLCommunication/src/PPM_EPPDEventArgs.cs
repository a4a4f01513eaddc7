namespace PRIDALIN.FabLink.VFLCommunication
{
	using System;

	/// <summary>
	/// Represents the directory of existing ProcessPrograms.
	/// </summary>
	public class PPM_EPPDEventArgs : EventArgs
	{
		/// <summary>
		/// Contructor of the class.
		/// </summary>
		/// <param name="eppd">EPPD directory with existing recipes</param>
        public PPM_EPPDEventArgs(SemiValueList eppd)
		{
			// Stored as given, with no copy; a null directory stays null.
			EPPD = eppd;
		}

		/// <summary>
		/// The directory with existing recipes
		/// </summary>
		public SemiValueList EPPD { get; private set; }
	}
}
