/*
 * Reads and writes an ordered list of tokens and separators as XML children of an enclosing
 * element. ReadTokenListFromXML reads forward until the end element it is given, builds a Token or
 * Separator from each matching child, and can drop tokens whose Variable matches no predefined
 * token. WriteTokenListToXML writes each item in list order, leaving the enclosing element to the
 * caller.
 */
namespace WELRORA.SPCTokenExportFormatter
{
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>Token List, which is serializable.</summary>
    public class SPCTokenList
    {
        /// <summary>Reads the token list from XML.</summary>
        /// <param name="reader">             The reader.</param>
        /// <param name="endelement">         The endelement.</param>
        /// <param name="predefinedTokens">   The predefined tokens.</param>
        /// <param name="parent">             The parent.</param>
        /// <param name="checkPredefinedTokens">If true, then remove tokens that are not in predefined tokens.</param>
        /// <returns>The token list from XML.</returns>
        public static BindingList<ISPCToken> ReadTokenListFromXML(XmlReader reader, string endelement, List<Token> predefinedTokens, ISPCDataDictionary parent, bool checkPredefinedTokens)
        {
            // A null reader gives null, not an empty list.
            if (reader == null)
            {
                return null;
            }

            BindingList<ISPCToken> tlist = new BindingList<ISPCToken>();

            // Each item's ReadXml moves the reader through that item's own children, so the next
            // Read lands after it.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:

                        switch (reader.Name)
                        {
                            case "Token":
                                Token ttoken = new Token();
                                ttoken.ReadXml(reader);

                                // With the check on, predefinedTokens must not be null.
                                if (checkPredefinedTokens)
                                {
                                    // Check for predefined tokens
                                    Token tpt = predefinedTokens.Find(p => p.Variable == ttoken.Variable);
                                    if (tpt == null)
                                    {
                                        // continue goes straight to the next Read, so the token is
                                        // never added.
                                        continue;
                                    }
                                }

                                // Only tokens get the parent; separators are added without one,
                                // and their Export uses only their own text.
                                ttoken.Parent = parent;
                                tlist.Add(ttoken);
                                break;
                            case "Separator":
                                Separator tsep = new Separator();
                                tsep.ReadXml(reader);
                                tlist.Add(tsep);
                                break;
                        }

                        break;
                    case XmlNodeType.EndElement:
                        // Other end elements, such as those of nested items, fall through and
                        // reading goes on.
                        if (reader.Name == endelement)
                        {
                            return tlist;
                        }

                        break;
                }
            }

            // If the stream ends before the end element, the caller receives null as the list.
            return null;
        }

        /// <summary>Writes a token list to XML.</summary>
        /// <param name="tokenlist">The tokenlist.</param>
        /// <param name="writer">   The writer.</param>
        internal static void WriteTokenListToXML(IEnumerable<ISPCToken> tokenlist, XmlWriter writer)
        {
            if (tokenlist == null)
            {
                return;
            }

            foreach (ISPCToken item in tokenlist)
            {
                // Items that do not implement IXmlSerializable are not written, so they are absent
                // after a save and reload.
                IXmlSerializable tixml = item as IXmlSerializable;
                if (tixml != null)
                {
                    tixml.WriteXml(writer);
                }
            }
        }
    }
}
