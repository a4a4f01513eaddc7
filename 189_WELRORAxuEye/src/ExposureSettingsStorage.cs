/*
 * Holds bindable exposure view settings: two light switches, an image choice index, a fit flag and
 * a raw camera-settings blob, filled from XML through IXmlSerializable. Each property setter
 * raises PropertyChanged only when the value actually changes, so loading identical values raises
 * nothing. ReadXml matches child elements by name, parses their text and decodes CameraSettings
 * from Base64.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged45;

namespace WELRORA.xuEye
{
	public class ExposureSettingsStorage : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
	{
		
		public bool DomeLightOn
		{
			get
			{
				return this._domeLightOn;
			}
			set
			{
				if (this._domeLightOn != value)
				{
					this._domeLightOn = value;
					base.OnPropertyChanged("DomeLightOn");
				}
			}
		}

		
		public bool CoaxialLightOn
		{
			get
			{
				return this._coaxialLightOn;
			}
			set
			{
				if (this._coaxialLightOn != value)
				{
					this._coaxialLightOn = value;
					base.OnPropertyChanged("CoaxialLightOn");
				}
			}
		}

		
		public int ImageChoiceIndex
		{
			get
			{
				return this._imageChoiceIndex;
			}
			set
			{
				if (this._imageChoiceIndex != value)
				{
					this._imageChoiceIndex = value;
					base.OnPropertyChanged("ImageChoiceIndex");
				}
			}
		}

		
		public bool FitImage
		{
			get
			{
				return this._fitImage;
			}
			set
			{
				if (this._fitImage != value)
				{
					this._fitImage = value;
					base.OnPropertyChanged("FitImage");
				}
			}
		}

		
		/// <summary>
		/// Raw bytes, carried as Base64 text in the XML; setting this property raises no change
		/// notification.
		/// </summary>
		public byte[] CameraSettings { get; set; }

		
		public ExposureSettingsStorage()
		{
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Unknown elements are skipped by the next Read. Values are read with ReadString, which
		/// stops on the value's own end tag, so the next Read still meets the enclosing end tag.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			// An empty element yields an empty string from ReadString, so bool.Parse and int.Parse
			// throw FormatException for it, while CameraSettings becomes an empty array.
			while (reader.Read())
			{
				XmlNodeType nodeType = reader.NodeType;
				if (nodeType != XmlNodeType.Element)
				{
					if (nodeType == XmlNodeType.EndElement)
					{
						reader.ReadEndElement();
						return;
					}
				}
				else
				{
					string name = reader.Name;
					if (!(name == "DomeLightOn"))
					{
						if (!(name == "CoaxialLightOn"))
						{
							if (!(name == "FitImage"))
							{
								if (!(name == "ImageChoiceIndex"))
								{
									if (name == "CameraSettings")
									{
										this.CameraSettings = Convert.FromBase64String(reader.ReadString());
									}
								}
								else
								{
									// int.Parse uses the current culture here, unlike the
									// invariant-culture parsing in CameraPerUserStorage.
									this.ImageChoiceIndex = int.Parse(reader.ReadString());
								}
							}
							else
							{
								// bool.Parse accepts "True" or "False" in any letter case, with
								// surrounding whitespace.
								this.FitImage = bool.Parse(reader.ReadString());
							}
						}
						else
						{
							this.CoaxialLightOn = bool.Parse(reader.ReadString());
						}
					}
					else
					{
						this.DomeLightOn = bool.Parse(reader.ReadString());
					}
				}
			}
		}

		public void WriteXml(XmlWriter writer)
		{
		}

		private bool _domeLightOn;

		private bool _coaxialLightOn;

		private int _imageChoiceIndex;

		private bool _fitImage;
	}
}
