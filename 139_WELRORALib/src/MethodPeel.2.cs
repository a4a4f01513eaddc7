using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// Adds no members of its own. All settings come from BaseMethod.
    /// </summary>
    [ComVisible(false)]
    public class MethodPeel : BaseMethod
    {
        /// <summary>
        /// Default constructor required for XML serialization
        /// </summary>
        public MethodPeel() : this(null) { }

        /// <summary>
        /// The parameterless constructor forwards null here.
        /// </summary>
        public MethodPeel(string name) : base(name) { }

    }

}
