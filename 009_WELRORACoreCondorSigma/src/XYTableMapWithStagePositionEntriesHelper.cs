/*
 * Reads and writes a dictionary that maps stage positions to XY-table maps, stored in XML under a
 * root element named XYTableMapWithStagePositionEntries. WriteXMLFile writes that root element and
 * lets the dictionary serialize its own content inside it. FromFile builds a helper, scans the
 * file for an element with the same name, and returns the dictionary read from it. The result is
 * null when the file has no non-empty element of that name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using Utils = WELRORA.UtilsManaged.Utils;
using Utils45 = WELRORA.UtilsManaged45.Utils45;

namespace WELRORA.CoreCondorSigma
{
    public class XYTableMapWithStagePositionEntriesHelper
    {
        /// <summary>
        /// Set only by ReadXml when it finds the expected element. Otherwise it remains null.
        /// </summary>
        internal SerializableDictionary<StagePosition, XYTableMapValues> XYTableMapWithStagePositionEntries;

        public static SerializableDictionary<StagePosition, XYTableMapValues> FromFile(string path)
        {
            var xyTableMapWithStagePositionEntriesHelper = new XYTableMapWithStagePositionEntriesHelper();
            xyTableMapWithStagePositionEntriesHelper.ReadXMLFile(path);
            return xyTableMapWithStagePositionEntriesHelper.XYTableMapWithStagePositionEntries;
        }

        public static void WriteXMLFile(string path, SerializableDictionary<StagePosition, XYTableMapValues> xyTableMapWithStagePositionEntries)
        {
            Trace.WriteLine($"{typeof(XYTableMapWithStagePositionEntriesHelper)}.{Utils45.GetNameOfCallingFunction()}('{path}')");

            // Utils.MyXmlWriterSettings controls the output format. Disposing the writer at the
            // end of the using block flushes it to the file.
            using (var writer = XmlWriter.Create(path, Utils.MyXmlWriterSettings))
            {
                writer.WriteStartElement("XYTableMapWithStagePositionEntries");
                xyTableMapWithStagePositionEntries.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reports only the file name as progress, then reads the document from its start.
        /// </summary>
        void ReadXMLFile(string path)
        {
            Trace.WriteLine($"{this.GetType().Name}.{Utils45.GetNameOfCallingFunction()}('{path}')");

            Utils.ReportProgress($"Reading '{Path.GetFileName(path)}' ...");
            using (var reader = XmlReader.Create(path))
            {
                this.ReadXml(reader);
            }
        }

        /// <summary>
        /// Moves forward node by node. A non-empty element with the expected name gets a new
        /// dictionary that reads its own content from the reader. Other elements are passed over,
        /// although their children are still visited. The first end element the loop meets ends the
        /// scan.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                try
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (!reader.IsEmptyElement)
                            {
                                if (String.CompareOrdinal(reader.Name, "XYTableMapWithStagePositionEntries") == 0)
                                {
                                    this.XYTableMapWithStagePositionEntries = new SerializableDictionary<StagePosition, XYTableMapValues>();
                                    this.XYTableMapWithStagePositionEntries.ReadXml(reader);
                                }
                            }
                            break;

                        case XmlNodeType.EndElement:
                            return;
                    }
                }
                catch (ArgumentException ex)
                {
                    Utils.HandleException(ex);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }
    }
}
