/*
 * Keeps three check flags for a tool position and tilt measurement, raising PropertyChanged
 * whenever one actually changes, and stores them in an XML file per serial number. SaveChecks and
 * LoadChecks build the same file path and hand a writer or reader to WriteXml and ReadXml. Loading
 * sets the flags through their properties, so any bound listener sees the restored values.
 */
#region Using directives
using System.ComponentModel;
using System.IO;
using System.Xml;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SIGMAInterfaces;
using WELRORA.SigmaMeasurementUnit;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
#endregion

namespace WELRORA.CondorSigmaMeasurementUnits
{
	public class ToolPositionTilt : MU, INotifyPropertyChanged
	{
		/// <summary>
		/// Folder holding the saved check files; it is created on first save if absent.
		/// </summary>
		readonly string statePath = Utils.BaseDir;

		bool _feelerGauge10umChecked;
		public bool FeelerGauge10umChecked
		{
			get { return _feelerGauge10umChecked; }
			set
			{
				// Notifies only on a real change, so loading values equal to the current ones
				// raises no event.
				if (_feelerGauge10umChecked != value)
				{
					_feelerGauge10umChecked = value;
					OnPropertyChanged("FeelerGauge10umChecked");
				}
			}
		}

		bool _feelerGauge20umChecked;
		public bool FeelerGauge20umChecked
		{
			get { return _feelerGauge20umChecked; }
			set
			{
				if (_feelerGauge20umChecked != value)
				{
					_feelerGauge20umChecked = value;
					OnPropertyChanged("FeelerGauge20umChecked");
				}
			}
		}

		bool _cbTouchDownOccured;
		public bool cbTouchDownOccured
		{
			get { return _cbTouchDownOccured; }
			set
			{
				if (_cbTouchDownOccured != value)
				{
					_cbTouchDownOccured = value;
					OnPropertyChanged("cbTouchDownOccured");
				}
			}
		}

		private string SuggestFileNamePath()
		{
			// For example, SerialNumber 123 gives SaveChecks_123.xml inside statePath.
			return Path.Combine(statePath, string.Format("SaveChecks_{0}.xml", SerialNumber));
		}


		public void SaveChecks()
		{
			string path = SuggestFileNamePath();
// ReSharper disable AssignNullToNotNullAttribute
			if (!Directory.Exists(statePath))
			{
				Directory.CreateDirectory(statePath);
			}
// ReSharper restore AssignNullToNotNullAttribute
			Utils.ReportProgress(string.Format("Save Checks {0}", path));
			using (XmlWriter w = XmlWriter.Create(path, Utils.MyXmlWriterSettings))
			{
				WriteXml(w);
			}
		}

		public void LoadChecks()
		{
			string path = SuggestFileNamePath();
			// With no saved file the flags silently keep their current values.
			if (File.Exists(path))
			{
				Utils.ReportProgress(string.Format("Load Checks {0}.", path));
				using (var r = XmlReader.Create(path))
				{
					ReadXml(r);
				}
			}
		}

		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(GetType().Name);
            // bool.ToString writes "True" or "False", the text bool.Parse accepts when reading
            // back.
            writer.WriteElementString("cbTouchDownOccured", cbTouchDownOccured.ToString());
			writer.WriteElementString("FeelerGauge10umChecked", FeelerGauge10umChecked.ToString());
			writer.WriteElementString("FeelerGauge20umChecked", FeelerGauge20umChecked.ToString());
            writer.WriteEndElement();
		}

		public override void ReadXml(XmlReader reader)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						switch (reader.Name)
						{
                            case "cbTouchDownOccured":
                                // Unknown elements are skipped; text other than a boolean makes
                                // bool.Parse throw a FormatException.
                                cbTouchDownOccured = bool.Parse(reader.ReadString());
                                break;
							case "FeelerGauge10umChecked":
								FeelerGauge10umChecked = bool.Parse(reader.ReadString());
								break;
							case "FeelerGauge20umChecked":
								FeelerGauge20umChecked = bool.Parse(reader.ReadString());
								break;
						}
						break;
					case XmlNodeType.EndElement:
                        // Stops at the closing wrapper element; otherwise reading continues to the
                        // end of the stream.
                        if (reader.Name == "ToolPositionTilt")
                            return;
						break;
				}
			}
		}
	}
}
