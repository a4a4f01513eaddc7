/*
 * Holds the SECS communication configuration and stores it as an XML file: a SECS-I and an HSMS
 * parameter set, the connection type, a device id and two startup flags. Save writes a root
 * element that carries the four scalar values as attributes, then a Secs1 child and an Hsms child
 * whose contents the parameter objects write themselves. Load reads the same shape back and
 * accepts the two children in either order. The path-taking overloads record their path in Path,
 * which the parameterless Save and Load then reuse.
 */
using Alraro.Hosting.Interface;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Communication.Hsms;
using Alraro.Talranix.SecsLib.Communication.Secs1;
using System;
using System.Text;
using System.Xml;

namespace Alraro.Talranix.SecsLib.Communication
{
		[Serializable]
		public class CommunicationSettings : IGemEqCommunication, IHostedInterface
		{
				public Secs1ProtocolParameters Secs1Param
				{
						set; get;
				}

				public HsmsProtocolParameters HsmsParam
				{
						set; get;
				}

				public SecsCommType CommType
				{
						set; get;
				}

				public int DeviceID
				{
						get;
						set;
				}

				public bool StartupEnabled
				{
						get;
						set;
				}

				public bool DisableEqInitConnect
				{
						get;
						set;
				}

				public string Path
				{
						set;
						get;
				}
		
				/// <summary>
				/// These defaults stay in effect when no file is loaded or an attribute is absent:
				/// device 10, SECS-I, startup enabled, equipment-initiated connect allowed.
				/// </summary>
				public CommunicationSettings ()
				{
						Secs1Param = new Secs1ProtocolParameters ();
						HsmsParam = new HsmsProtocolParameters ();
						DeviceID = 10;
						CommType = SecsCommType.Secs1;
						StartupEnabled = true;
						DisableEqInitConnect = false;
				}

				public void Save ()
				{            
						Save (Path);
				}

				public void Save (string path)
				{
						Path = path;

						// WriteStartDocument is never called, so the file has no XML declaration
						// and the root element is its first node.
						XmlTextWriter writer = new XmlTextWriter (path, Encoding.UTF8);
						writer.Formatting = Formatting.Indented;
						writer.WriteStartElement ("SecsCommunicationSettings");
						writer.WriteAttributeString ("DeviceID", DeviceID.ToString ());
						writer.WriteAttributeString ("Type", CommType.ToString ());
						writer.WriteAttributeString ("StartupEnabled", StartupEnabled.ToString ());
						writer.WriteAttributeString ("DisableEqInitConnect", DisableEqInitConnect.ToString ());
						writer.WriteStartElement ("Secs1");
						Secs1Param.WriteXml (writer);
						writer.WriteEndElement ();
						writer.WriteStartElement ("Hsms");
						HsmsParam.WriteXml (writer);
						writer.WriteEndElement ();
						writer.WriteEndElement ();
						writer.Close ();
				}

				public void SaveCommConfig ()
				{
						Save (Common.Properties.Settings.Default.CommConfig);
				}

				public void Load ()
				{
						Load (Path);
				}

				public void Load (string path)
				{
						// Any exception, such as a missing file or an unparsable attribute, ends
						// loading silently, and values assigned before it keep their new state.
						try {
								Path = path;
								XmlTextReader xmlReader = new XmlTextReader (path);
								xmlReader.XmlResolver = null;
								xmlReader.WhitespaceHandling = WhitespaceHandling.None;
								// Save writes no declaration, so this first Read lands on the root
								// element, and the attributes below are read from it.
								xmlReader.Read ();
								{
										string deviceId = xmlReader.GetAttribute ("DeviceID");

										if (deviceId != null)
										{
												DeviceID = int.Parse (deviceId);
										}
								}

								{
										string commType = xmlReader.GetAttribute ("Type");

										if (commType != null)
										{
												// Parsing ignores case, so the enum name written by
												// Save, such as "Secs1", matches in any letter case.
												CommType = (SecsCommType)Enum.Parse (typeof (SecsCommType), commType, true);
										}
								}

								{
										string startupEnabled = xmlReader.GetAttribute ("StartupEnabled");
										
										if (startupEnabled != null)
										{
												StartupEnabled = bool.Parse (startupEnabled);
										}
								}

								{
										string disableEqInitConn = xmlReader.GetAttribute ("DisableEqInitConnect");

										if (disableEqInitConn != null)
										{
												DisableEqInitConnect = bool.Parse (disableEqInitConn);
										}
								}

								// Whitespace is skipped, so this Read moves straight to the first
								// child element, Secs1 or Hsms.
								xmlReader.Read ();

								if (xmlReader.Name == "Secs1")
								{
										Secs1Param.ReadXml (xmlReader);
								}
								else if (xmlReader.Name == "Hsms")
								{
										HsmsParam.ReadXml (xmlReader);
								}

								// Each ReadXml leaves the reader on its element's end tag, or on
								// the element itself when it is empty, so one more Read reaches
								// the second child.
								xmlReader.Read ();

								if (xmlReader.Name == "Secs1")
								{
										Secs1Param.ReadXml (xmlReader);
								}
								else if (xmlReader.Name == "Hsms")
								{
										HsmsParam.ReadXml (xmlReader);
								}
				
								xmlReader.Close ();
						} catch {
						
						}
				}
    #region IGemEqCommunication Members

    public CommunicationSettings GetCommunicationSettings()
    {
        return this;
    }

    /// <summary>
    /// The parameter objects are assigned by reference, so afterwards both instances share the same
    /// Secs1Param object; Path is not copied.
    /// </summary>
    public void SetCommunicationSettings(CommunicationSettings settings)
    {
        Secs1Param = settings.Secs1Param;
        HsmsParam = settings.HsmsParam;
        CommType = settings.CommType;
        DeviceID = settings.DeviceID;
        DisableEqInitConnect = settings.DisableEqInitConnect;
        StartupEnabled = settings.StartupEnabled;
    }

    public void SaveCommConfigToFile()
    {
        Save();
    }

    #endregion
		}
}
