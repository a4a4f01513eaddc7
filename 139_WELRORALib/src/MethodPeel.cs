/*
 * A method type that adds nothing to BaseMethod beyond its constructors.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
	public class MethodPeel : BaseMethod
	{
		// Methods
		public MethodPeel():this(null) {}
		public MethodPeel(string name) : base(name) {}
	}
}
