/*
 * Saves and loads a list of SPC data export definitions in an XML file inside a given folder,
 * wrapped in an ExportDefinitions root element. On saving, each export writes itself through
 * IXmlSerializable. On loading, each element whose name matches the runtime type name of a
 * supplied prototype export produces a new instance from that prototype's GetSampleExport, and
 * that instance reads its own XML. Reading stops at a named end tag, so the same routine can parse
 * a list embedded in a larger document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using System.IO;

namespace WELRORA.CondorSigma
{

    public class SPCDataExportList
    {
        private const string exportFileName = "dbSPCExportDefinitions.xml";
        private const string exportDefinitions = "ExportDefinitions";

        /// <summary>
        /// This method loads the SPCDataExport definitions from file.
        /// </summary>        
        public static BindingList<ISPCDataExport> LoadExportSettings(
            string exportPath, 
            IList<ISPCDataExport> availableExportTypes,
            Dictionary<string, Object> datadictionary)
        {
            string fileName = Path.Combine(exportPath, exportFileName);
            BindingList<ISPCDataExport> retVal = null; 
            // A missing file gives null rather than an empty list, so callers can tell "no file"
            // apart from a file that has no definitions.
            if (File.Exists(fileName))
            {    
                Utils.ReportProgress(string.Format("Loading export definitions from '{0}'", fileName));

                using (XmlReader reader = XmlReader.Create(fileName))
                {
                    // The root tag is passed as the end element, so reading finishes at the
                    // closing ExportDefinitions tag.
                    retVal = ReadSPCDataExportListFromXML(reader, exportDefinitions, availableExportTypes, datadictionary);
                }
            }
            else
            {
                retVal = null;
            }
            return retVal;
        }

        /// <summary>
        /// This method saves the export settings as defined by the user to a file.
        /// </summary>        
        public static void SaveExportSettings(string exportPath, BindingList<ISPCDataExport> availableExports)
        {
            string fileName = Path.Combine(exportPath, exportFileName);
            Utils.ReportProgress(string.Format("Save SPC Export definitions: {0}.", fileName));
            // XmlWriter.Create with a file name overwrites any existing file at that path.
            using (XmlWriter writer = XmlWriter.Create(fileName, Utils.MyXmlWriterSettings))
            {
                writer.WriteStartElement(exportDefinitions);
                WriteSPCDataExportListToXML(availableExports, writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads everything in between the given XML end tag into objects and returns a list of read objects.
        /// </summary>        
        public static BindingList<ISPCDataExport> ReadSPCDataExportListFromXML(XmlReader reader, string endelement, IList<ISPCDataExport> exportTypes, Dictionary<string, Object> datadictionary)
        {
            if (reader == null)
            {
                return null;
            } 

            var retVal = new BindingList<ISPCDataExport>();
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Matching uses the short class name, so a prototype's concrete type name
                        // must equal the element name its WriteXml produces. An element matching
                        // no prototype is skipped, and the loop goes on to its child elements.
                        foreach (ISPCDataExport export in exportTypes)
                        {
                            if (reader.Name == export.GetType().Name)
                            {
                                // The prototype itself is never filled; it only supplies a new
                                // object, which then reads its own content from the reader.
                                var newexport = export.GetSampleExport(datadictionary) as ISPCDataExport;
                                ((IXmlSerializable)newexport).ReadXml(reader);
                                if (newexport != null)
                                {
                                    retVal.Add(newexport);
                                }
                            }
                        }
                        break;

                    case XmlNodeType.EndElement:
                        // Returns the list on the end tag, even if it is empty.
                        if (reader.Name == endelement)
                        {
                            return retVal;
                        }
                        break;
                }
            }
            // If the input ends before the end tag, the result is null and any exports already
            // read are dropped.
            return null;
        }

        /// <summary>
        /// Writes every export definition of the list to the XML writer.
        /// </summary>        
        public static void WriteSPCDataExportListToXML(BindingList<ISPCDataExport> exportdefitionslist, XmlWriter writer)
        {
            // A null list writes nothing, which leaves an empty root element when called from
            // SaveExportSettings.
            if (exportdefitionslist == null)
            {
                return;
            }
            // Each entry must implement IXmlSerializable, or the cast below throws
            // InvalidCastException.
            foreach(ISPCDataExport ISPCDataExportObject in exportdefitionslist) 
            {
                ((IXmlSerializable)ISPCDataExportObject).WriteXml(writer);
            }
        }
    }    
}
