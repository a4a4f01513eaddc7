using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.MeasurementUnitInterface;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using PipeTransmissionMode = System.IO.Pipes.PipeTransmissionMode;

namespace WELRORA.CoreCondorSigmaSimulator
{
	public partial class SimulatePhysicalTester : SimpleINotifyPropertyChangedImplementation, ISimulator, IXmlSerializable, IDataSender
	{
		/// <summary>
		/// Only the parts that exist are written, so a reader must accept any of these elements
		/// being absent. Each axis and the measurement unit is written with its type, so the
		/// concrete class can be rebuilt when read back.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteElementString(nameof(HeadAttached), HeadAttached.ToString());

			if (simulatedAxes != null)
			{
				writer.WriteStartElement("Axes");
				foreach (var axis in simulatedAxes)
				{
					XmlUtils.XmlWriteWithTypeInfo(writer, "Axis", axis);
				}
				writer.WriteEndElement();
			}

			if (SimulatedMeasurementUnit != null)
			{
				XmlUtils.XmlWriteWithTypeInfo(writer, "MeasurementUnit", SimulatedMeasurementUnit);
			}


			if (ApplicationUnderTest != null)
			{
				writer.WriteStartElement(nameof(ApplicationUnderTest));
				ApplicationUnderTest.WriteXml(writer);
				writer.WriteEndElement();
			}
		}



		public void WriteFile(byte[] bytes)
		{
			try
			{
				// Up to protocol 2 the message goes out unchanged. From 3 on, a big-endian 16-bit
				// length follows the first two bytes. Example: a 10-byte message goes out as bytes
				// 0 and 1, then 0x00 0x0A, then bytes 2 to 9. The length counts the original bytes
				// only. Only its low 16 bits are sent.
				if (ProtocolVersion <= 2)
				{
					streamToSigmaApplication.Write(bytes, 0, bytes.Length);
				}
				else
				{
					// Fewer than two bytes throws inside this try and reaches the generic handler
					// below.
					int i = 0;

					// from protocol version 3 and upwards, the simulator should also send the length
					// so that the host (CheckSigma application under test) can handle variable length messages.
					List<byte> mudbList = new List<byte> { bytes[i++], bytes[i++], (byte)(bytes.Length >> 8), (byte)(bytes.Length) };
					for (; i < bytes.Length; i++)
					{
						mudbList.Add(bytes[i]);
					}
					streamToSigmaApplication.Write(mudbList.ToArray(), 0, mudbList.Count);
				}
			}
			catch (InvalidOperationException)
			{
				// A closed or broken pipe marks the application offline instead of propagating.
				SigmaApplicationOnline = false;
			}
			catch (IOException)
			{
				SigmaApplicationOnline = false;
			}
			catch (Exception e)
			{
				Utils.HandleException(e);
			}
		}
		/// <summary>
		/// UpgradeSettings defaults to True. Upgrade pulls in the user settings of a previous
		/// version, then the flag is cleared and saved so this happens only once.
		/// </summary>
		private static void UpgradeUserSettings()
		{
			var settings = Settings.Default;
			if (settings.UpgradeSettings)
			{
				settings.Upgrade();
				settings.UpgradeSettings = false;
				settings.Save();
			}

			// Log settings to the trace file
			Trace.WriteLine("App.config (" + settings.GetType().FullName + "):");
			Trace.WriteLine(GetAppConfig());
		}
		private static string GetAppConfig()
		{
			var defaultSettings = Settings.Default;
			// Names are left-aligned and padded to 40 characters so the logged values line up.
			const int columnWidth = 40;

			var retval = new System.Text.StringBuilder();
			retval.AppendLine($"{"ContinuouslySendForceMeasurementsEvents",-columnWidth}: {defaultSettings.ContinuouslySendForceMeasurementsEvents}");
			retval.AppendLine($"{"versionOfMotorDriverConfigurationFile",-columnWidth}: {defaultSettings.versionOfMotorDriverConfigurationFile}");
			retval.AppendLine($"{"SoftwareVersionMajor",-columnWidth}: {defaultSettings.SoftwareVersionMajor}");
			retval.AppendLine($"{"SoftwareVersionMinor",-columnWidth}: {defaultSettings.SoftwareVersionMinor}");
			retval.AppendLine($"{"RmuSoftwareVersionMajor",-columnWidth}: {defaultSettings.RmuSoftwareVersionMajor}");
			retval.AppendLine($"{"RmuSoftwareVersionMinor",-columnWidth}: {defaultSettings.RmuSoftwareVersionMinor}");
			retval.AppendLine($"{"RmuProtocolVersionMajor",-columnWidth}: {defaultSettings.RmuProtocolVersionMajor}");
			retval.AppendLine($"{"RmuProtocolVersionMinor",-columnWidth}: {defaultSettings.RmuProtocolVersionMinor}");

			return retval.ToString();
		}
	}

	internal static class IPosDriverHelper
	{
		/// <summary>
		/// Returns the firmware version of the IPos driver for the given axis
		/// </summary>
		public static string GetDriverFirmwareVersion(MotionAxes motionAxis)
		{
			// All three linear axes report the same firmware string. Any other axis throws.
			switch (motionAxis)
			{
				case MotionAxes.X:
					return "508E";
				case MotionAxes.Y:
					return "508E";
				case MotionAxes.Z:
					return "508E";
				default:
					throw new SimulatorException($"Axis {motionAxis} has no IPos driver associated with it");
			}
		}

		/// <summary>
		/// Returns the version number of the configuration file for the given motor.
		/// This number is always a combination of the axis name, followed by a 3 digit number.
		/// Example: X001 or X003. The only thing we can do is simulate the version number of the file that is currently present.
		/// </summary>
		public static string GetConfigurationFileVersion(MotionAxes motionAxis)
		{
			int version = Settings.Default.versionOfMotorDriverConfigurationFile; //A number from 1 ... 999 inclusive
			switch (motionAxis)
			{
				case MotionAxes.X:
				case MotionAxes.Y:
				case MotionAxes.Z:
					//Always 3 digits, so use leading zero's if necessary
					return String.Format("{0}{1:D3}", motionAxis.ToString(), version);
				default:
					throw new SimulatorException($"{motionAxis}-axis has no IPos driver associated with it");
			}
		}
	}

	public static class LocalXmlUtils
	{
		/// <summary>
		/// The stored type name must resolve through Type.GetType. The object must implement
		/// IXmlSerializable or the cast throws. The result is null when the type is not a T.
		/// </summary>
		public static T Read<T>(XmlReader reader) where T : class
		{
			string fullTypeName = XmlUtils.ReadTypeName(reader);
			Type t = Type.GetType(fullTypeName);
			if (t == null)
			{
				throw new GetTypeException($"Cannot create '{fullTypeName}' from '{System.Reflection.Assembly.GetAssembly(typeof(LocalXmlUtils)).FullName}'");
			}
			object obj = Utils.ConstructObject(t);
			((IXmlSerializable)obj).ReadXml(reader);
			return obj as T;
		}
	}

	internal class Position
	{
		public double xPos;
		public MoveDirection xPosMoveDirection;
		public double yPos;
		public MoveDirection yPosMoveDirection;
		public double zPos;
		public MoveDirection zPosMoveDirection;

		/// <summary>
		/// Positions start at 0 and every axis starts as Stopped.
		/// </summary>
		public Position()
		{
			xPosMoveDirection = MoveDirection.Stopped;
			yPosMoveDirection = MoveDirection.Stopped;
			zPosMoveDirection = MoveDirection.Stopped;
		}
	}
}
