using System.ComponentModel;

namespace Alraro.Talranix.SecsLib.ObjectServices  
{
    /// <summary>
    /// Object through Object Services.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IOssObject
    {
        /// <summary>
        /// Object ID.
        /// </summary>
        string ObjId { get; }

        /// <summary>
        /// Object type.
        /// </summary>
        string ObjType { get; }
    }
}
