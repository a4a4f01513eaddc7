namespace PRIDALIN.FabLink.VFLCommunication
{
	using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// List for SemiValues (to use list as parameter in WSDI)
    /// </summary>
    [ComVisible(true)]
    [Guid("1D8C65C8-9D45-4690-A5FE-58A9F2DDBC43")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ISemiValueList))]
    public class SemiValueList: List<SemiValue>, ISemiValueList
    {
        /// <summary>
        /// Exposes the collection as a List of type T
        /// </summary>
        [ComVisible(false)]
        [System.Obsolete]
        public List<SemiValue> List { get { return this; } }

        #region ISemiValueList Member

        /// <summary>
        /// Get count of items in list
        /// </summary>
        int ISemiValueList.Count { get { return Count; } }

        /// <summary>
        /// Get item by index
        /// </summary>
        SemiValue ISemiValueList.this[int index] { get { return base[index]; } }

        /// <summary>
        /// adds a SemiValue to the list and returns true on success. 
        /// Intended to be used by client code (e.g. Java) that have problems instantiating a IList&lt;SemiValue&gt;
        /// </summary>
        /// <param name="semiitem">the SemiValue to add</param>
        /// <returns><c>true</c> if added</returns>
        [System.Obsolete]
        public bool AddItem(SemiValue semiitem)
        {
            // Always returns true because List<T>.Add never rejects an item; the bool exists only
            // so COM clients get a result to check.
            Add(semiitem);
            // Duplicates and null entries are accepted, since the list adds no uniqueness or null
            // check of its own.
            return true;
        }

        /// <summary>
        /// Add a item at the end of list
        /// </summary>
        /// <param name="semiitem">Value to add</param>
        void ISemiValueList.Add(SemiValue semiitem) { Add(semiitem); }
        #endregion //ISemiValueList Member
   }
}
