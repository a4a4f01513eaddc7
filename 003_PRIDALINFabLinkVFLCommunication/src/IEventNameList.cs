using System.Runtime.InteropServices;

namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// Interface to List of event names
    /// </summary>
    [ComVisible(true)]
    [Guid("1473342A-EFF8-4662-B796-C7E001046AA3")]
    public interface IEventNameList
    {
        #region Methods

        /// <summary>
        /// Add an event name to the list
        /// </summary>
        /// <param name = "obj">Instance of an event name</param>
        void Add(string obj);

        #endregion

        #region Properties

        /// <summary>
        /// count of event names in the list
        /// </summary>
        int Count
        {
            // Number of stored names; valid indexes run from 0 to Count minus 1.
            get;
        }

        /// <summary>
        /// Indexer of the event name collection
        /// </summary>
        /// <param name="index">Zero based index of an event name</param>
        /// <returns>event name or if the index is invalid null</returns>
        string this[int index]
        {
            // An invalid index returns null, which cannot be told apart from a stored null name.
            get;
        }

        #endregion
    }
}
