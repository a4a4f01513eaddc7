/*
 * Wraps a Camera and writes timestamped trace lines, marked "<" for received and ">" for sent
 * messages, each tagged with a per-instance prefix.
 */
using System.Diagnostics;
using uEye;
using WELRORA.UtilsManaged;

namespace WELRORA.xuEye
{
	
	public class DecoratedCamera : Camera
	{
		
		public DecoratedCamera(Camera original)
		{
			this.original = original;
			// A static counter numbers the instances, so the first gets "Ids1." and the second
			// "Ids2.".
			this.prefix = string.Format("Ids{0}.", DecoratedCamera.index += 1);
		}

		
		public DecoratedCamera(Camera original, out string name) : this(original)
		{
			// Drops the trailing dot, e.g. "Ids1".
			name = this.prefix.Substring(0, this.prefix.Length - 1);
		}

		private void LogReceive(string msg)
		{
			Trace.WriteLine(Utils.Timestamp + " < " + this.prefix + msg);
		}

		private void LogSend(string msg)
		{
			Trace.WriteLine(Utils.Timestamp + " > " + this.prefix + msg);
		}

		
		private Camera original;
		
		private static int index;
		
		internal string prefix = "Ids.";
	}
}
