using System;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
	/// <summary>
	/// A parameter (CPNAME) of a remote command, with the item format its value (CPVAL) has.
	/// </summary>
	public class RemoteCommandParameter
	{
		public String Name { get; set; }

		/// <summary>
		/// Item type descriptor of the value (e.g. "A", "U4"); null when not given.
		/// </summary>
		public String Format { get; set; }

		public RemoteCommandParameter(String name)
		{
			Name = name;
		}
	}
}
