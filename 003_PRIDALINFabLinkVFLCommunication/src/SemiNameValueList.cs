namespace PRIDALIN.FabLink.VFLCommunication
{
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using System.Collections;

    /// <summary>
    /// Name value pair class with support for collections
    /// </summary>
    [DataContract]
    public class SemiNameValueList
    {
        /// <summary>
        /// Ctor of class
        /// </summary>
        public SemiNameValueList()
        {
            // Created here so GetItem can be called on a fresh instance without a null check.
            List = new Hashtable();
        }

        /// <summary>
        /// The list of name value pairs
        /// </summary>
        [DataMember]
        public Hashtable List { get; set; }

        /// <summary>
        /// Gets a semi name value pair by its name from collection
        /// </summary>
        /// <param name="key">Name of pair</param>
        /// <returns>Pair if found. Otherwise null.</returns>
        public SemiNameValuePair GetItem(string key)
        {
            // Throws if key is null, because Hashtable rejects null keys; a missing key returns
            // null rather than throwing.
            return List.ContainsKey(key) ? ((SemiNameValuePair)List[key]) : null;
        }

        /// <summary>
        /// Add pair to collection if its not exits, otherwise no changes.
        /// </summary>
        /// <param name="semiItem"></param>
        /// <returns></returns>
        public bool AddItem(SemiNameValuePair semiItem)
        {
            // check if list have to be instantiated
            if (List == null)
            {
                // The setter is public and a data contract may deserialize a null List, so AddItem
                // recreates it on demand.
                List = new Hashtable();
            }
            // check if item does not exist
            if (!(List.ContainsKey(semiItem.Name)))
            {
                // Keyed by Name, so a second pair with the same name is ignored rather than
                // replacing the first.
                List.Add(semiItem.Name, semiItem); // add item to collection
                return true;
            }

            // False means an entry with this name already exists; the stored pair keeps its old
            // value.
            return false;
        }
    }
}
