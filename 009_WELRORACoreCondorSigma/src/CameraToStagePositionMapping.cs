/*
 * Holds one camera's assignment to a stage position, together with flags for how that camera
 * behaves there: whether its image moves with the P axis, whether it can be focused by moving Z,
 * and whether it serves computer vision. Instances are loaded and saved as XML through ReadXml and
 * WriteXml. When a stored entry carries none of the flags, ReadXml fills them with defaults
 * derived from the stage position. Most setters raise PropertyChanged only on a real change, and
 * they also announce dependent read-only properties so bound editors stay current. Static helpers
 * search a collection of mappings by stage position, camera object or serial number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.NuGet.CameraService.Common;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using Utils = WELRORA.UtilsManaged.Utils;
using static WELRORA.UtilsManaged.Utils;

namespace WELRORA.CoreCondorSigma
{
	/// <summary>
	/// Equality and hashing use the stage position, the serial number and the three flags. Camera
	/// and Magnification play no part, so two mappings with the same serial but different live
	/// camera objects compare equal.
	/// </summary>
	public class CameraToStagePositionMapping : IXmlSerializable, IEquatable<CameraToStagePositionMapping>, INotifyPropertyChanged, IStagePositionWithCamera
	{
		#region private methods
		/// <summary>
		/// Default for IsFocusableByVaryingTheZPosition: false for None, Overview and
		/// PAxisToolAndWaferRotatedCameraOffset, and true for every other position.
		/// </summary>
		private static bool SuggestedStagePositionToIsFocusableByVaryingTheZPosition(StagePosition stagePosition)
		{
			switch (stagePosition)
			{
			case StagePosition.None:
			case StagePosition.Overview:
			case StagePosition.PAxisToolAndWaferRotatedCameraOffset:
				return false;
			default:
				return true;
			}
		}

		/// <summary>
		/// Default for UsedForComputerVision: false only for None and Overview. So
		/// PAxisToolAndWaferRotatedCameraOffset gets true here, while the Z-focus default above
		/// gives false.
		/// </summary>
		private static bool SuggestedUsedForComputerVision(StagePosition stagePosition)
		{
			switch (stagePosition)
			{
			case StagePosition.None:
			case StagePosition.Overview:
				return false;
			default:
				return true;
			}
		}
		#endregion
		#region public variables

		public String CameraSerialNumber { get; set; }

		/// <summary>
		/// Assigning a new position only stores it. No change notification is raised here, and the
		/// flags keep their values until SuggestPropertiesFromStagePosition is called.
		/// </summary>
		public StagePosition StagePosition
		{
			get
			{
				return _stagePosition;
			}
			set
			{
				if (_stagePosition != value)
				{
					_stagePosition = value;
				}
			}
		}
		#endregion
		#region ctor

		#endregion
		/// <summary>
		/// Set by ReadXml as soon as any of the three flag elements is read; it decides whether
		/// ReadXml replaces the flags with position-based defaults at the end of the element.
		/// Nothing resets it, so it stays set on an instance that has read flags once.
		/// </summary>
		private bool propertiesHaveBeenReadFromDisk;

		#region factory methods
		/// <summary>
		/// Reads the specified reader.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <returns>new instance of the CameraToStagePositionMapping class</returns>
		public static CameraToStagePositionMapping FromXml(XmlReader reader)
		{
			var newObj=new CameraToStagePositionMapping();
			newObj.ReadXml(reader);
			return newObj;
		}

		/// <summary>
		/// Returns null for a null input, and otherwise a new list, possibly empty, with one pair
		/// per mapping whose UsedForComputerVision is set, in input order. A pair's Camera is
		/// whatever live camera object is attached, which may be null.
		/// </summary>
		public static IEnumerable<CameraStagePositionPair> GetAllCamerasUsedForComputerVision(IEnumerable<CameraToStagePositionMapping> cameraToStagePositionMappings)
		{
			if (cameraToStagePositionMappings == null)
				return null;
			var cameraStagePositionPairs = new List<CameraStagePositionPair>();
			foreach (var cameraToStagePositionMapping in cameraToStagePositionMappings)
			{
				if (cameraToStagePositionMapping.UsedForComputerVision)
				{
					cameraStagePositionPairs.Add(
						new CameraStagePositionPair
						{
							Camera = cameraToStagePositionMapping.Camera,
							stagePosition = cameraToStagePositionMapping.StagePosition
						});
				}
			}
			return cameraStagePositionPairs;
		}
		#endregion

		public string ErrorMessage
		{
			get
			{
				return _errorMessage;
			}
			set
			{
				if (_errorMessage != value)
				{
					_errorMessage = value;
					OnPropertyChanged("ErrorMessage");
				}
			}
		}

		/// <summary>
		/// Returns the value of IsFocusableByVaryingTheZPosition.
		/// </summary>
		public bool ImageMovesWithZAxis
		{//Keep this 'deprecated' property, for old settings files
			// Read-only alias with no field of its own; its change notifications come from the
			// IsFocusableByVaryingTheZPosition setter.
			get
			{
				return IsFocusableByVaryingTheZPosition;
			}
		}
		private string _errorMessage = "";
		/// <summary>
		/// Gets or sets a value indicating whether [image moves with p axis].
		/// </summary>
		/// <value>
		/// <c>true</c> if [image moves with p axis]; otherwise, <c>false</c>.
		/// </value>
		public bool ImageMovesWithPAxis
		{
			get { return _imageMovesWithPAxis; }
			set
			{
				if (_imageMovesWithPAxis != value)
				{
					_imageMovesWithPAxis = value;
					OnPropertyChanged("ImageMovesWithPAxis");                    
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is focusable by varying the z position].
		/// </summary>
		/// <value>
		/// <c>true</c> if [is focusable by varying the z position]; otherwise, <c>false</c>.
		/// </value>
		public bool IsFocusableByVaryingTheZPosition
		{
			get { return _isFocusableByVaryingTheZPosition; }
			set
			{
				if (_isFocusableByVaryingTheZPosition != value)
				{
					_isFocusableByVaryingTheZPosition = value;
					OnPropertyChanged("IsFocusableByVaryingTheZPosition");
					// Raised as well because ImageMovesWithZAxis reads this same value.
					OnPropertyChanged("ImageMovesWithZAxis");
				}
			}
		}

		/// <summary>
		/// Starts at 1.0. ReadXml does not read it and WriteXml does not write it, so it is not
		/// kept across a save and load.
		/// </summary>
		private double _magnification = 1.0;
		public double Magnification
		{
			get { return _magnification; }
			set
			{
				if (_magnification != value)
				{
					_magnification = value;
					OnPropertyChanged("Magnification");
				}
			}
		}

		/// <summary>
		/// Indicates whether crosshair and cross hair target are displayed in the chosen camera position
		/// </summary>
		/// <returns>
		/// true if crosshair and cross hair target are displayed, else false
		/// </returns>
		public bool ShowToolOverlay
		{
			get
			{
				// False when no camera is attached; otherwise whatever the camera reports. The
				// Camera setter announces this property because it is derived from Camera.
				return Camera?.GetAllowShowToolOverlay()??false;
			}
		}

		public bool FixedFieldOfView
		{
			get
			{
				return Camera?.HasFixedFieldOfView() ?? false;
			}
		}

		public bool UsedForComputerVision
		{
			get { return _usedForComputerVision; }
			set
			{
				if (_usedForComputerVision != value)
				{
					_usedForComputerVision = value;
					OnPropertyChanged("UsedForComputerVision");
				}
			}
		}
		/// <summary>
		/// Sets the properties to the values suggested by the stage position.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1#")]
		internal void SuggestPropertiesFromStagePosition()
		{
			// Overwrites both flags from the current StagePosition. For example, Overview gives
			// false and false, while PAxisToolAndWaferRotatedCameraOffset gives
			// UsedForComputerVision true and IsFocusableByVaryingTheZPosition false.
			// ImageMovesWithPAxis is left unchanged.
			UsedForComputerVision = SuggestedUsedForComputerVision(StagePosition);
			IsFocusableByVaryingTheZPosition = SuggestedStagePositionToIsFocusableByVaryingTheZPosition(StagePosition);
		}

		/// <summary>
		/// Updates the stage position.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1#")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
		internal void UpdateStagePosition()
		{
			// Nothing is pushed to the camera manager without a serial number, because the call is
			// keyed by it.
			if(String.IsNullOrEmpty(CameraSerialNumber))
				//probably first instance, is xml-File omits the value
				return;

			// The position is passed as its integer enum value, so the manager receives the
			// numeric code rather than the name.
			WELRORA.CameraService.BackwardsCompatibility.CameraExtensions.CameraManager.SetCameraPosition(CameraSerialNumber, (int)StagePosition);
		}
		public static bool HasRotatedToolToCameraOffset(StagePosition stagePosition)
		{
			// True only for the two rotated-offset positions; every other position, including
			// None, gives false.
			if ((stagePosition == StagePosition.PAxisToolAndWaferRotatedCameraOffset) || (stagePosition == StagePosition.PAxisWaferRotatedToolToCameraOffset))
			{
				return true;
			}
			return false;
		}

		public ICameraServiceUi Camera
		{
			get
			{
				return _camera;
			}
			set
			{
				if (this._camera != value)
				{
					_camera = value;
					OnPropertyChanged("Camera");
					// ShowToolOverlay and FixedFieldOfView are computed from Camera, so their
					// bindings are told to re-read too.
					OnPropertyChanged("ShowToolOverlay");
					OnPropertyChanged("FixedFieldOfView");
				}
			}
		}
		/// <summary>
		/// Compares field by field and stops at the first difference; a null argument is unequal.
		/// Serial numbers compare by string value, so two null serials match.
		/// </summary>
		public bool Equals(CameraToStagePositionMapping other)
		{
			if (Object.ReferenceEquals(other, null))
				return false;

			if (this.StagePosition != other.StagePosition)
				return false;

			if (this.CameraSerialNumber != other.CameraSerialNumber)
				return false;

			if (this.ImageMovesWithPAxis != other.ImageMovesWithPAxis)
				return false;

			if (this.IsFocusableByVaryingTheZPosition != other.IsFocusableByVaryingTheZPosition)
				return false;

			if (this.UsedForComputerVision != other.UsedForComputerVision)
				return false;

			return true;
		}

		public override bool Equals(Object other)
		{
			// Any object that is not a mapping, including null, is unequal; otherwise this defers
			// to the typed overload.
			if (!(other is CameraToStagePositionMapping))
				return false;

			return Equals((CameraToStagePositionMapping)other);
		}


		public override int GetHashCode()
		{
			// Combines with XOR the same five values that Equals compares, so equal mappings
			// always hash alike, and a null serial contributes nothing. The booleans hash to 1 or
			// 0, so ImageMovesWithPAxis true with UsedForComputerVision true hashes the same as
			// both false.
			int hashCode = this.StagePosition.GetHashCode();
			if (this.CameraSerialNumber != null)
				hashCode = hashCode ^ this.CameraSerialNumber.GetHashCode();
			hashCode = hashCode ^ this.ImageMovesWithPAxis.GetHashCode();
			hashCode = hashCode ^ this.IsFocusableByVaryingTheZPosition.GetHashCode();
			hashCode = hashCode ^ this.UsedForComputerVision.GetHashCode();
			return hashCode;
		}
		#region IXmlSerializable Members

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "For now a switch is chosen here with all properties. Might need to be changed when the number of camera properties is not limited anymore.")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
		public void ReadXml(XmlReader reader)
		{
			// Reads the children of the current mapping element one node at a time until the first
			// end tag, which is taken as the mapping's own closing tag. It then consumes that tag
			// and returns, leaving the reader just after the mapping.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// Self-closing elements are skipped, so they leave the current value
						// unchanged.
						if (!reader.IsEmptyElement)
						{
							switch (reader.Name)
							{
								case "CameraSerialNumber":
									CameraSerialNumber = reader.ReadString();
									break;
								case "CameraPosition":
								// CameraPosition is the older element name and is read the same
								// way.
								case "StagePosition" ://	new and more intuitive way. Keep old one for backwardscompatibility
									var enumAsString=reader.ReadString();
									try
									{
										// Enum.Parse accepts a defined name or a numeric string;
										// an unknown name throws ArgumentException, which is
										// handled below.
										StagePosition = (StagePosition)Enum.Parse(typeof(StagePosition), enumAsString);
									}
									catch(ArgumentException e)
									{
										// The legacy values Left and Right map to the P-axis wafer
										// positions. Any other unknown value is reported through
										// HandleException, and the position keeps its previous
										// value.
										if(enumAsString=="Left")
											this.StagePosition=StagePosition.PAxisWaferLeft;
										else if(enumAsString=="Right")
											this.StagePosition=StagePosition.PAxisWaferRight;
										else
											Utils.HandleException(e, false);
									}
									break;
								case "ImageMovesWithPAxis":
									// bool.Parse accepts True or False in any letter case and
									// throws FormatException for anything else; that exception is
									// not caught here.
									ImageMovesWithPAxis = bool.Parse(reader.ReadString());
									propertiesHaveBeenReadFromDisk = true;
									break;
								case "IsFocusableByVaryingTheZPosition":
									IsFocusableByVaryingTheZPosition = bool.Parse(reader.ReadString());
									propertiesHaveBeenReadFromDisk = true;
									break;
								case "HasTableMap":
								// HasTableMap is an older element name for the same flag.
								case "UsedForComputerVision":
									UsedForComputerVision = bool.Parse(reader.ReadString());
									propertiesHaveBeenReadFromDisk = true;
									break;
								default:
									// Any other element name goes to the shared handler for
									// unexpected elements.
									XmlUtils.HandleUnhandledElement(reader, reader.Name, GetType(), false, true);
									break;
							}
						}
						break;
					case XmlNodeType.EndElement:
						reader.ReadEndElement();
						// Defaults come from the stage position only when the stored entry had no
						// flag elements at all. If even one was present, the others keep their
						// prior values, which are false on a new instance.
						if (!propertiesHaveBeenReadFromDisk)
							SuggestPropertiesFromStagePosition();
						return;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Schemas will not be generated, always returns null.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Writes the camera to stage position mapping.
		/// </summary>
		/// <param name="writer">The writer.</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
		public void WriteXml(XmlWriter writer)
		{
			// The serial element is omitted when null, and ReadXml then leaves the serial null.
			// Flags are written with bool.ToString as True or False, which bool.Parse reads back.
			// The element order does not matter to ReadXml.
			if (CameraSerialNumber != null)
				writer.WriteElementString("CameraSerialNumber", CameraSerialNumber.ToString());
			writer.WriteElementString("StagePosition", StagePosition.ToString());
			writer.WriteElementString("ImageMovesWithPAxis", ImageMovesWithPAxis.ToString());
			writer.WriteElementString("IsFocusableByVaryingTheZPosition", IsFocusableByVaryingTheZPosition.ToString());
			writer.WriteElementString("UsedForComputerVision", UsedForComputerVision.ToString());
		}
		#endregion

		/// <summary>
		/// Builds a new editor control for this mapping on every access.
		/// </summary>
		internal UIElement UiElementEditProperies { get { return new UserControlCameraToStagePositionMappingProperties(this); } }

		/// <summary>
		/// Matches by serial number and, as a side effect, attaches the given camera to the first
		/// matching mapping before returning true.
		/// </summary>
		internal static bool ContainedInCameraToStagePositionMappings(IEnumerable<CameraToStagePositionMapping> cameraToStagePositionMappings, ICameraServiceUi camera)
		{
			if (cameraToStagePositionMappings != null)
				foreach (var c in cameraToStagePositionMappings)
				{
					if (c.CameraSerialNumber == camera.GetSerialNumber())
					{
						c.Camera = camera;
						return true;
					}
				}
			return false;
		}

		/// <summary>
		/// Returns the first mapping at the given position, or null when there is none or the
		/// collection is null. A later mapping at the same position is never returned.
		/// </summary>
		internal static CameraToStagePositionMapping GetByStagePosition(IEnumerable<CameraToStagePositionMapping> cameraToStagePositionMappings, StagePosition stagePosition)
		{
			if (cameraToStagePositionMappings != null)
				foreach (var c in cameraToStagePositionMappings)
				{
					if (c.StagePosition == stagePosition)
					{
						return c;
					}
				}
			return null;
		}
		
		/// <summary>
		/// Matches by reference to the attached camera object, not by serial number. A mapping with
		/// no camera attached is found only when camera is null as well.
		/// </summary>
		internal static CameraToStagePositionMapping GetByCamera(IEnumerable<CameraToStagePositionMapping> cameraToStagePositionMappings, ICameraServiceUi camera)
		{
			if (cameraToStagePositionMappings != null)
				foreach (var c in cameraToStagePositionMappings)
				{
					if (c.Camera == camera)
					{
						return c;
					}
				}
			return null;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
		internal static string CameraSerialNumberFromStagePosition(IEnumerable<CameraToStagePositionMapping> cameraToStagePositionMappings, StagePosition stagePosition)
		{
			// Unlike the lookups above, this throws NoCameraAssignedException both for a null
			// collection and when no mapping has the position; the first match wins.
			if (cameraToStagePositionMappings == null)
				throw new NoCameraAssignedException("No cameras available");

			foreach (CameraToStagePositionMapping camToStagePos in cameraToStagePositionMappings)
			{
				if (camToStagePos.StagePosition == stagePosition)
				{
					return camToStagePos.CameraSerialNumber;
				}
			}

			throw new NoCameraAssignedException(
				String.Format(System.Globalization.CultureInfo.CurrentCulture,
				"No camera assigned to {0}-position",
				stagePosition));
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0#")]
		internal static bool CameraFocusableWithWithZAxis(IEnumerable<CameraToStagePositionMapping> cameraToStagePositionMappings, ICameraServiceUi camera)
		{
			// Looks up by serial number, logs it, and returns the flag of the first matching
			// mapping. Throws NoCameraAssignedException when no mapping carries that serial.
			string serialNumber = camera.GetSerialNumber();
			Utils45.LogFunctionCall("serialNumber: '" + serialNumber + "'");
			foreach (CameraToStagePositionMapping camToStagePos in cameraToStagePositionMappings)
			{
				if (camToStagePos.CameraSerialNumber == serialNumber)
				{
					return camToStagePos.IsFocusableByVaryingTheZPosition;
				}
			}
			throw new NoCameraAssignedException("Camera with S/N '" + serialNumber + "' has not yet been assigned to a stage position");
		}

		#region INotifyPropertyChanged Members

		/// <summary>
		/// The explicit names passed by the setters take the place of CallerMemberName. Handlers
		/// run synchronously on the calling thread.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] String name = "")
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		[SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		private bool _imageMovesWithPAxis;
		private bool _isFocusableByVaryingTheZPosition;
		private bool _usedForComputerVision;

		private StagePosition _stagePosition;
		private ICameraServiceUi _camera;

		public override string ToString()
		{
			// Pads the position name to 14 characters, left-aligned, then adds a colon and the
			// serial number. For example, Overview is followed by six spaces.
			return String.Format("{0,-14}: {1}", this.StagePosition.ToString(), this.CameraSerialNumber);
		}
	}
}
