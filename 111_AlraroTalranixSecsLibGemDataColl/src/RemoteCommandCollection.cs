using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Logger;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
	/// <summary>
	/// SEMI E87 - 5.3.2 compliant
	/// Holds a set of remote command configurations.
	/// </summary>
    [XmlRoot("RemoteCommandCollection")]
    public class RemoteCommandCollection : IDictionary<string, RemoteCommand>, IXmlSerializable
    {
		/// <summary>
		/// Keyed by remote command name; Dictionary rejects a null name and a second command with
		/// the same name throws on Add.
		/// </summary>
		private Dictionary<string, RemoteCommand> dict;

        /// <summary>
        /// The internal Dictionary&lt;string,RemoteCommand&gt;
        /// data structure.
        /// </summary>
		internal Dictionary<string, RemoteCommand> Dict {
			get { return dict; }
			set { dict = value; }
		}

		/// <summary>
		/// Creates an empty remote command collection.
		/// </summary>
		public RemoteCommandCollection()
		{
			dict = new Dictionary<string, RemoteCommand>();
		}

		/// <summary>
		/// Adds a remote command configuration to the collection.
		/// </summary>
		/// <param name="rcmd">Object to add.</param>
		public void Add(RemoteCommand rcmd)
		{
			// The key is always taken from the command's own Name, so a later rename of the
			// command does not move its entry.
			this.Add(rcmd.Name, rcmd);
		}

        #region IDictionary<string,RemoteCommand> Members

        /// <summary>
        /// Add a remote command configuration to this collection
        /// </summary>
        /// <param name="key">The remote command name</param>
        /// <param name="value">The remote command configuration</param>
        public void Add(string key, RemoteCommand value)
        {
            // Throws ArgumentException when the name is already present, including while ReadXml
            // loads duplicates.
            dict.Add(key, value);
        }

        /// <summary>
        /// Check if the collection contains the given remote command name.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsKey(string key)
        {
            return dict.ContainsKey(key);
        }

        /// <summary>
        /// The list of remote command names
        /// </summary>
        public ICollection<string> Keys
        {
            get { return dict.Keys; }
        }

        /// <summary>
        /// Remove a remote command configuration from this collection
        /// </summary>
        /// <param name="key">The remote command name</param>
        /// <returns></returns>
        public bool Remove(string key)
        {
            return dict.Remove(key);
        }

        /// <summary>
        /// Try to get a remote command configuration from this
        /// collection.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetValue(string key, out RemoteCommand value)
        {
            return dict.TryGetValue(key, out value);
        }

        /// <summary>
        /// The list of remote command configurations
        /// </summary>
        public ICollection<RemoteCommand> Values
        {
            get { return dict.Values; }
        }

        /// <summary>
        /// Indexer of this collection class
        /// </summary>
        /// <param name="key">The remote command name</param>
        /// <returns></returns>
        public RemoteCommand this[string key]
        {
            get
            {
                return dict[key];
            }
            set
            {
                // Unlike Add, the indexer silently replaces an existing command with the same
                // name.
                dict[key] = value;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<string,RemoteCommand>> Members

        /// <summary>
        /// Add a remote command configuration to this collection
        /// </summary>
        /// <param name="item">The remote command configuration</param>
        public void Add(KeyValuePair<string, RemoteCommand> item)
        {
            this.Add(item.Key, item.Value);
        }

        /// <summary>
        /// Clear this collection remote command configurations
        /// </summary>
        public void Clear()
        {
            dict.Clear();
        }

        /// <summary>
        /// Check if this collection contains a given remote command
        /// configuration
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(KeyValuePair<string, RemoteCommand> item)
        {
            // Reference comparison on RemoteCommand: an equal but separate instance under the same
            // name is not contained.
            return dict.ContainsKey(item.Key) && dict[item.Key] == item.Value;
        }

        /// <summary>
        /// The length of the list os remote command configurations
        /// </summary>
        public int Count
        {
            get { return dict.Count; }
        }

        /// <summary>
        /// Gets a bool flag indicating if this collection 
        /// can be modified.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes a remote command configuration from this collection
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(KeyValuePair<string, RemoteCommand> item)
        {
            // Short-circuits in order: nothing is removed unless the exact pair is present, and
            // ClearParameters runs only after a successful removal, so its result becomes the
            // return value.
            return this.Contains(item) && dict.Remove(item.Key) && item.Value.ClearParameters();
        }

        #endregion

        #region IEnumerable<KeyValuePair<string,RemoteCommand>> Members

        /// <summary>
        /// Gets an enumerator which enumerates over
        /// all elements of this collection
        /// </summary>
        /// <returns></returns>
        public IEnumerator<KeyValuePair<string, RemoteCommand>> GetEnumerator()
        {
            return (IEnumerator<KeyValuePair<string, RemoteCommand>>)dict.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (System.Collections.IEnumerator)dict.GetEnumerator();
        }

        #endregion

        #region ICollection<KeyValuePair<string,RemoteCommand>> Members

        /// <summary>
        /// Copies the remote command configurations into the given array.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(KeyValuePair<string, RemoteCommand>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, RemoteCommand>>)dict).CopyTo(array, arrayIndex);
        }

        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Not implemented!
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
			return null;
		}

        /// <summary>
        /// Reads the xml description of a set of remote 
        /// command configurations from the stream.
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
			// Scans forward node by node until the closing collection element; each remotecommand
			// element found is handed to RemoteCommand.ReadXml.
			if (reader.IsEmptyElement && reader.LocalName.ToLower().Equals("remotecommandcollection"))
			{
				reader.Read();
				return;
			}
			while (reader.Read())
			{
				// An empty collection element has no end tag, so IsEmptyElement stops the loop as
				// well.
				if (reader.LocalName.ToLower().Equals("remotecommandcollection") 
					&& (reader.NodeType == XmlNodeType.EndElement
					|| reader.IsEmptyElement))
				{
					reader.Read();
					break;
				}
				if (reader.LocalName.ToLower().Equals("remotecommand")) 
				{
					// read the remote command
					RemoteCommand
						cmd = new RemoteCommand();
					cmd.ReadXml(reader);
					if (cmd != null)
					{
						// A duplicate command name throws here and aborts the rest of the read.
						this.Add(cmd.Name, cmd);
					}
				}
			}
        }

        /// <summary>
        /// Writes the xml representation of a set of remote
        /// command configurations to the stream.
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            try
            {
                // Commands are written one after another with the standard serializer; a failure is
                // printed to the console and passed on to the caller.
                XmlSerializer valSerializer = new XmlSerializer(typeof(RemoteCommand));
                foreach (RemoteCommand rcmd in Values)
                {
                    valSerializer.Serialize(writer, rcmd);
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(GetType().Name + ": " + e.Message);
                throw;
            }
        }

        #endregion
    }
}
