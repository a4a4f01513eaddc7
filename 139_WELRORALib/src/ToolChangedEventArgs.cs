/*
 * Event data carrying the changed tool, fixed once by the constructor.
 */
using System;

namespace WELRORA.Lib
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ToolChangedEventArgs: EventArgs
	{
		public readonly ITool tool;
		public ToolChangedEventArgs(ITool tool)
		{
			this.tool = tool;
		}
	}
}
