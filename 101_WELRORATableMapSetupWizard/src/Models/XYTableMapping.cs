/*
 * Stores XY table maps, one set of values per stage position, as XML files. XYTableMapping handles
 * the older layout: each dictionary entry is written as an XYTableMapping element holding a
 * StagePosition name and a serialized XYTableMapValues, and on reading each values element is
 * paired with the StagePosition read just before it. XYTableMapWithStagePositionEntriesHelper
 * reads the newer layout, an XYTableMapWithStagePositionEntries element wrapping a
 * SerializableDictionary. When that read finds no entries, it treats the file as the older layout,
 * converts it through XYTableMapping.FromFile and writes it back in the newer layout. The helper
 * also splits a map into one file per stage position and saves or loads corner, table and record
 * settings as JSON, while XYTableMapValues holds columns, rows and offsets with XML, CSV and
 * equality support.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Data;
using System.Xml;
using System.Xml.Serialization;

using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using IXmlSerializable = System.Xml.Serialization.IXmlSerializable;

namespace WELRORA.TableMapSetupWizard.Models
{
    [Serializable()]
    public sealed class XYTableMapping : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
    {
        /// <summary>
        /// A single static serializer for XYTableMapValues, shared by ReadXMLElement and WriteXml
        /// so that reading and writing use the same element layout.
        /// </summary>
        static readonly XmlSerializer xyTableMapValuesSerializer = new XmlSerializer(typeof(XYTableMapValues));

        /// <summary>
        /// The complete map based upon a single stage position
        /// </summary>
        private Dictionary<StagePosition, XYTableMapValues> _xYTableMapWithStagePositionEntries;
        public Dictionary<StagePosition, XYTableMapValues> XYTableMapWithStagePositionEntries
        {
            get { return _xYTableMapWithStagePositionEntries; }
            // Raises a change only when a different dictionary instance is assigned; adding
            // entries to the current dictionary, as ReadXMLElement does, raises nothing.
            internal set
            {
                if (_xYTableMapWithStagePositionEntries != value)
                {
                    _xYTableMapWithStagePositionEntries = value;

                    OnPropertyChanged(nameof(XYTableMapWithStagePositionEntries));
                }
            }
        }

        /// <summary>
        /// Standard constructor
        /// </summary>
        public XYTableMapping()
        {
            // Starts with an empty dictionary so that ReadXml can Add entries directly;
            // XmlSerializer runs this parameterless constructor before it calls ReadXml.
            XYTableMapWithStagePositionEntries = new Dictionary<StagePosition, XYTableMapValues>();
        }

        /// <summary>
        /// Deserializes the whole file through XmlSerializer, which hands control to the
        /// IXmlSerializable.ReadXml below; errors from opening the file or from the serializer
        /// reach the caller.
        /// </summary>
        public static XYTableMapping FromFile(string path)
        {
            Trace.WriteLine(typeof(XYTableMapping).Name + "." + Utils45.GetNameOfCallingFunction() + "('" + path + "')");
            Utils.ReportProgress("Reading '" + Path.GetFileName(path) + "' ...");

            XmlSerializer serializer = new XmlSerializer(typeof(XYTableMapping));
            using (var reader = File.OpenRead(path))
            {
                // This message is reported once the file is open, before the content has actually
                // been deserialized.
                Utils.ReportProgress("'" + Path.GetFileName(path) + "' read");

                return serializer.Deserialize(reader) as XYTableMapping;
            }
        }

        /// <summary>
        /// The IXmlSerializable contract allows null here, because the layout is produced by
        /// WriteXml and ReadXml rather than by a schema.
        /// </summary>
        System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// tempStagePos is passed by ref so that a StagePosition read from one element is still
        /// available when the next XYTableMapValues element arrives. The bool result is not used by
        /// ReadXml.
        /// </summary>
        private bool ReadXMLElement(string elementName, XmlReader reader, ref StagePosition tempStagePos)
        {
            switch (elementName)
            {
                // The per-entry wrapper written by WriteXml; its children are handled as separate
                // elements as the loop reaches them.
                case "XYTableMapping":
                    //ignored, this is the complete object serialized, this one is readded for each StagePosition separately
                    return true;
                case "StagePosition":
                    // Enum.Parse throws ArgumentException for a name that is not a StagePosition
                    // member; ReadXml catches it and carries on with the next node.
                    tempStagePos = (StagePosition)Enum.Parse(typeof(StagePosition), reader.ReadString());
                    return true;
                case "XYTableMapValues":
                    // The shared serializer consumes the whole XYTableMapValues element, including
                    // its end tag.
                    var readXYTableMapValues = xyTableMapValuesSerializer.Deserialize(reader) as XYTableMapValues;
                    // Values without a preceding StagePosition, or with UndefinedStage, are
                    // dropped. Dictionary.Add throws on a duplicate stage position; ReadXml
                    // catches that, so the first entry read for a stage is kept.
                    if ((tempStagePos != StagePosition.UndefinedStage) && (readXYTableMapValues != null))
                    {
                        XYTableMapWithStagePositionEntries.Add(tempStagePos, readXYTableMapValues);
                    }
                    // Reset so that every values element needs its own StagePosition before it.
                    tempStagePos = StagePosition.UndefinedStage;

                    return true;
                default:
                    // Elements with other names go to XmlUtils.HandleUnhandledElement, and false
                    // is returned.
                    XmlUtils.HandleUnhandledElement(reader, elementName, GetType());
                    return false;
            }
        }

        /// <summary>
        /// Reads nodes until an EndElement node is reached, then consumes it with ReadEndElement so
        /// the caller's reader continues after this object. Each exception is passed to
        /// Utils.HandleException and the loop moves on to the next node, so one bad entry does not
        /// stop the rest from loading.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            StagePosition tempStagePos = StagePosition.UndefinedStage;

            while (reader.Read())
            {
                try
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Empty elements carry no text or children; an empty StagePosition
                            // therefore leaves the current stage unchanged.
                            if (reader.IsEmptyElement) continue;
                            var elementName = reader.Name;
                            ReadXMLElement(elementName, reader, ref tempStagePos);
                            break;
                        case XmlNodeType.EndElement:
                            reader.ReadEndElement();
                            return;
                    }
                }
                catch (ArgumentException e)
                {
                    Utils.HandleException(e);
                }
                catch (Exception e)
                {
                    Utils.HandleException(e);
                }
            }
        }

        /// <summary>
        /// XmlSerializer has already written the outer element, so only the per-entry wrappers are
        /// written here. An empty dictionary produces an empty root. Enum.ToString writes the
        /// member name, which Enum.Parse in ReadXMLElement expects.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (var entry in XYTableMapWithStagePositionEntries)
            {
                writer.WriteStartElement("XYTableMapping");

                writer.WriteElementString("StagePosition", entry.Key.ToString());

                xyTableMapValuesSerializer.Serialize(writer, entry.Value);

                writer.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// Static entry points for the newer map layout, plus an instance used internally while reading
    /// a file.
    /// </summary>
    public class XYTableMapWithStagePositionEntriesHelper
    {
        /// <summary>
        /// The complete map based upon a single stage position
        /// </summary>
        internal SerializableDictionary<StagePosition, XYTableMapValues> XYTableMapWithStagePositionEntries;

        /// <summary>
        /// Creates a file for the new style3 table map based upon the data in the old one, for every stage position other than StagePosition.ThreePointSeven
        /// </summary>
        internal static void ConvertTableMap2Style3(string path)
        {
            // A missing file is reported before any reading, so the legacy rename path in
            // ReadXMLFile is not reached.
            if (!File.Exists(path))
            {
                throw new Exception("TableMapDatafile: '" + path + "' not found");
            }

            // FromFile may return null when neither the newer nor the older layout yielded
            // entries.
            var retVal = (Dictionary<StagePosition, XYTableMapValues>)XYTableMapWithStagePositionEntriesHelper.FromFile(path);
            if (retVal == null)
            {
                throw new Exception("TableMapDatafile: '" + path + "' is of a format that cannot be converted");
            }

            XmlSerializer serializer = new XmlSerializer(typeof(XYTableMapValues));

            foreach (var item in retVal)
            {
                StagePosition stagePos = item.Key;
                // ThreePointSeven is skipped, so only the other stage positions get a file of
                // their own.
                if (stagePos != StagePosition.ThreePointSeven)
                {
                    // The file name is built from path, the stage position name and the original
                    // extension. XmlWriter.Create replaces any existing file of that name.
                    using (var writer = XmlWriter.Create(Path.ChangeExtension(path, String.Format("{0}.{1}", stagePos, Path.GetExtension(path))), Utils.MyXmlWriterSettings))
                    {
                        // Need separate one for each StagePosition, don't use file->XYTableMapWithStagePositionEntriesHelper here
                        writer.WriteStartElement("XYTableMapWithStagePositionEntries");

                        var entryV2 = item.Value;
                        // Each per-stage file holds one wrapper element containing a single
                        // serialized XYTableMapValues.
                        serializer.Serialize(writer, entryV2);

                        writer.WriteEndElement();
                    }
                }
            }
        }

        /// <summary>
        /// Reading can rename or rewrite the file at path; see ReadXMLFile.
        /// </summary>
        public static SerializableDictionary<StagePosition, XYTableMapValues> FromFile(string path)
        {
            XYTableMapWithStagePositionEntriesHelper entries = new XYTableMapWithStagePositionEntriesHelper();
            entries.ReadXMLFile(path);
            return entries.XYTableMapWithStagePositionEntries;
        }

        /// <summary>
        /// Writes the wrapper element that ReadXml looks for and leaves its contents to
        /// SerializableDictionary.WriteXml. An existing file at path is replaced.
        /// </summary>
        public static void WriteXMLFile(string path, SerializableDictionary<StagePosition, XYTableMapValues> xyTableMapWithStagePositionEntries)
        {
            Trace.WriteLine(typeof(XYTableMapWithStagePositionEntriesHelper) + "." + Utils45.GetNameOfCallingFunction() + "('" + path + "')");
            using (var writer = XmlWriter.Create(path, Utils.MyXmlWriterSettings))
            {
                writer.WriteStartElement("XYTableMapWithStagePositionEntries");

                xyTableMapWithStagePositionEntries.WriteXml(writer);

                writer.WriteEndElement();
            }
        }

        public static void WriteSettingsToJsonFile(string path, TableMapModel tableMapModel)
        {
            // Returns without writing when the model, its corner positions or its table settings
            // are null. RecordSettings is copied even if it is null.
            if (tableMapModel?.CornerPositions == null || tableMapModel?.TableSettings == null)
            {
                return;
            }

            Trace.WriteLine(typeof(XYTableMapWithStagePositionEntriesHelper) + "." + Utils45.GetNameOfCallingFunction() + "('" + path + "')");

            var tableMapSettings = new TableMapSettings()
            {
                CornerPositions = tableMapModel.CornerPositions,
                TableSettings = tableMapModel.TableSettings,
                RecordSettings = tableMapModel.RecordSettings
            };

            // The serialization service is set up for Newtonsoft JSON before each use;
            // ReadSettingsFromJsonFile uses the same setting, so both directions share one format.
            var serviceUi = new NuGet.SerializationService.ServiceUI.SerializationServiceUi();
            serviceUi.Initialize(NuGet.SerializationService.Helper.SerializationType.NewtonSoftJson);
            serviceUi.Serialize(path, tableMapSettings);
        }

        public static TableMapSettings ReadSettingsFromJsonFile(string path)
        {
            Trace.WriteLine(typeof(XYTableMapWithStagePositionEntriesHelper) + "." + Utils45.GetNameOfCallingFunction() + "('" + path + "')");

            var tableMapSettings = new TableMapSettings();

            var serviceUi = new NuGet.SerializationService.ServiceUI.SerializationServiceUi();
            serviceUi.Initialize(NuGet.SerializationService.Helper.SerializationType.NewtonSoftJson);
            // The instance created above is replaced by whatever Deserialize returns.
            tableMapSettings = serviceUi.Deserialize<TableMapSettings>(path);

            return tableMapSettings;
        }

        /// <summary>
        /// If no entries were read, path is taken as an old XYTableMapping file. It is renamed to
        /// name_original with the same extension, read through XYTableMapping.FromFile and
        /// rewritten at path in the new style, so the next read takes the direct route. When the
        /// _original file already exists, that file is read instead and path is not moved. A moved
        /// file that cannot be converted is moved back.
        /// </summary>
        private void ReadXMLFile(string path)
        {
            Trace.WriteLine(GetType().Name + "." + Utils45.GetNameOfCallingFunction() + "('" + path + "')");
            Utils.ReportProgress("Reading '" + Path.GetFileName(path) + "' ...");

            using (var reader = XmlReader.Create(path))
            {
                ReadXml(reader);
            }

            // Reached when the file has no XYTableMapWithStagePositionEntries element or that
            // element held no entries.
            if ((XYTableMapWithStagePositionEntries == null) || (XYTableMapWithStagePositionEntries.Count == 0))
            {
                // Try to read original file and convert it to the new style (2014-07-11)
                String origDir = Path.GetDirectoryName(path);

                string origFileName = Path.GetFileNameWithoutExtension(path);
                string ext = Path.GetExtension(path);
                // For example, a path of maps\table.xml gives maps\table_original.xml.
                string origFile = Path.Combine(origDir, Path.ChangeExtension(origFileName + "_original", ext));
                bool moved = false;
                // When the _original file already exists, path is left in place and the existing
                // original is used as the source.
                if (!File.Exists(origFile))
                {
                    File.Move(path, origFile);
                    moved = true;
                }

                Dictionary<StagePosition, XYTableMapValues> retVal;
                try
                {
                    // The null-conditional yields null when the serializer returns no
                    // XYTableMapping.
                    retVal = XYTableMapping.FromFile(origFile)?.XYTableMapWithStagePositionEntries;
                }
                catch (Exception) when (moved)
                {
                    // Content of neither style: the file goes back to its own name.
                    File.Move(origFile, path);
                    // When nothing was moved, the exception passes through unchanged and no file
                    // is touched.
                    throw;
                }
                if (retVal != null)
                {
                    XYTableMapWithStagePositionEntries = SerializableDictionary<StagePosition, XYTableMapValues>.ToSerializableDictionary(retVal);

                    // Writes the converted map back at path in the newer layout, so the next read
                    // finds entries directly; the _original file stays as it is.
                    WriteXMLFile(path, XYTableMapWithStagePositionEntries);
                }
                else if (moved)
                {
                    // Conversion gave no map, so the moved file is restored and the caller
                    // receives a null dictionary.
                    File.Move(origFile, path);
                }
            }
        }

        /// <summary>
        /// Only XYTableMapWithStagePositionEntries elements are interpreted; other elements are
        /// passed over. Each such element creates a fresh dictionary, so the last one read wins. If
        /// none is found, the dictionary stays null, which sends ReadXMLFile into the legacy
        /// conversion. The loop returns at the first EndElement node, and exceptions are handled
        /// per node, as in XYTableMapping.ReadXml.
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
                                switch (reader.Name)
                                {
                                    case "XYTableMapWithStagePositionEntries":
                                        XYTableMapWithStagePositionEntries = new SerializableDictionary<StagePosition, XYTableMapValues>();
                                        XYTableMapWithStagePositionEntries.ReadXml(reader);
                                        break;
                                }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
                catch (ArgumentException e)
                {
                    Utils.HandleException(e);
                }
                catch (Exception e)
                {
                    Utils.HandleException(e);
                }
            }
        }
    }

    /// <summary>
    /// The actual items in the table map, depending on stage position
    /// </summary>
    [Serializable()]
    public class XYTableMapValues : SimpleINotifyPropertyChangedImplementation, IEquatable<XYTableMapValues>
    {
        /// <summary>
        /// A private type makes syncObject a distinct lock instance. Code outside WPF that changes
        /// PositionOffsets should lock on syncObject, because bindings lock on it too.
        /// </summary>
        private class LockClass { }
        public readonly object syncObject = new LockClass();

        private int _columns;
        /// <summary>
		/// Number of XY Table map columns 
		/// </summary>
		public int Columns
        {
            get
            {
                return _columns;
            }
            set
            {
                if (_columns != value)
                {
                    _columns = value;
                    OnPropertyChanged(nameof(Columns));
                }
            }
        }

        private int _rows;
        /// <summary>
		/// Number of XY Table map rows
		/// </summary>
		public int Rows
        {
            get
            {
                return _rows;
            }
            set
            {
                if (_rows != value)
                {
                    _rows = value;
                    OnPropertyChanged(nameof(Rows));
                }
            }
        }

        private ObservableCollection<PositionOffset> _positionOffsets;
        /// <summary>
		/// All offset values for all positions in the map
		/// </summary>
		public ObservableCollection<PositionOffset> PositionOffsets
        {
            get
            {
                return _positionOffsets;
            }
            // Replacing the collection raises a change, but the synchronization registered in the
            // constructor applies only to the first collection.
            internal set
            {
                if (_positionOffsets != value)
                {
                    _positionOffsets = value;

                    OnPropertyChanged(nameof(PositionOffsets));
                }
            }
        }

        /// <summary>
        /// Constructor, initialized member to empty
        /// </summary>
        public XYTableMapValues()
        {
            PositionOffsets = new ObservableCollection<PositionOffset>();
            // Registers syncObject with WPF, so bound views lock on it when they access the
            // collection and changes may come from other threads.
            BindingOperations.EnableCollectionSynchronization(PositionOffsets, syncObject);
        }

        /// <summary>
        /// Reads a single values file such as those written by WriteFile or
        /// ConvertTableMap2Style3's serializer output; exceptions from opening or deserializing
        /// reach the caller.
        /// </summary>
        public static XYTableMapValues FromFile(string path)
        {
            Trace.WriteLine(typeof(XYTableMapValues).Name + "." + Utils45.GetNameOfCallingFunction() + "('" + path + "')");

            XmlSerializer serializer = new XmlSerializer(typeof(XYTableMapValues));
            using (var reader = File.OpenRead(path))
            {
                return serializer.Deserialize(reader) as XYTableMapValues;
            }
        }

        public void WriteFile(string path)
        {
            Trace.WriteLine(Utils45.GetNameOfCallingFunction() + "('" + path + "')");

            // File.Create replaces any existing file, and the progress message is reported only
            // after the writer has been closed.
            using (var writer = File.Create(path))
            {
                XmlSerializer serializer = new XmlSerializer(GetType());
                serializer.Serialize(writer, this);
            }

            Utils.ReportProgress("Saved xy table map in '" + path + "'");
        }

        /// <summary>
        /// Write the settings to file
        /// </summary>
        public void WriteFileAsCsv(string path)
        {
            // Overwrites the file (append is false) using UTF-8.
            using (TextWriter w = new StreamWriter(path, false, System.Text.Encoding.UTF8))
            {
                string csv = GetCSV();
                w.WriteLine(csv);
            }
        }

        #region CSVOutput
        /// <summary>
        /// Produces lines such as "Columns, 3" and "Rows, 2", followed by the offsets text from
        /// PositionOffset.PositionOffsets2CSV.
        /// </summary>
        private string GetCSV()
        {
            System.Text.StringBuilder resCSV = new System.Text.StringBuilder();

            resCSV.AppendLine("Columns, " + Columns);
            resCSV.AppendLine("Rows, " + Rows);
            resCSV.AppendLine(PositionOffset.PositionOffsets2CSV(PositionOffsets));

            return resCSV.ToString();
        }
        #endregion CSVOutput

        #region IEquatable<XYTableMapValues>
        /// <summary>
        /// Two maps are equal when columns, rows and the offsets compared by Utils.CompareLists all
        /// match; syncObject is not compared.
        /// </summary>
        public bool Equals(XYTableMapValues other)
        {
            if (other is null)
            {
                return false;
            }
            if (Columns != other.Columns)
            {
                return false;
            }
            if (Rows != other.Rows)
            {
                return false;
            }
            if (Utils.CompareLists(PositionOffsets, other.PositionOffsets) == false)
            {
                return false;
            }

            return true;
        }

        public override bool Equals(object other)
        {
            if (!(other is XYTableMapValues))
            {
                return false;
            }
            return Equals((XYTableMapValues)other);
        }

        /// <summary>
        /// Combines the parts with XOR. For example, Columns 3 and Rows 5 give 3 ^ 5 = 6 before the
        /// offsets collection's own hash code is mixed in.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            hashCode ^= Columns.GetHashCode();
            hashCode ^= Rows.GetHashCode();
            if (PositionOffsets != null)
            {
                hashCode ^= PositionOffsets.GetHashCode();
            }

            return hashCode;
        }
        #endregion IEquatable<XYTableMapValues>

        #region ToStringThings
        /// <summary>
        /// Lists only the sizes, for example "Columns = 3;Rows = 5;"; the offsets are left out.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder retVal = new System.Text.StringBuilder();
            retVal.Append(nameof(Columns) + " = " + Columns + ";");
            retVal.Append(nameof(Rows) + " = " + Rows + ";");
            return retVal.ToString();
        }
        #endregion ToStringThings
    }
}
