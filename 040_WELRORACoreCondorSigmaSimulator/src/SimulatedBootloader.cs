/*
 * Simulates a bootloader that answers byte commands through an IDataSender. Parse reads the
 * command group at index 1. It then either replies with a type-name event or unwraps a programming
 * message and passes it to HandleMicrochipBootloaderCommand. A boot-info reply goes through
 * SendBootInfo, SendBootloaderCommand, WrapDspProtocolHeaderAndSendData and SendData before
 * reaching dataSender.WriteFile, while the type event goes straight to SendData.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using WELRORA.Bootloader;
using WELRORA.MeasurementUnitInterface;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigmaSimulator
{
	public class SimulatedBootloader : ICommandParser
	{
		private IDataSender dataSender;

		public SimulatedBootloader(IDataSender dataSender)
		{
			this.dataSender = dataSender;
		}

		public bool Parse(byte[] data)
		{
			// Index 0 is passed over, so data needs at least two bytes here, or three for a
			// programming command, else indexing throws.
			int i = 1;
			commandGroupBootLoader command = (commandGroupBootLoader)data[i++];
			switch (command)
			{
				case commandGroupBootLoader.Pic32BootloaderProgramming:
					{
						// The byte at index 2 is consumed so that unwrapping starts at index 3.
						var subCommand = data[i++];
						var message = Pic32Bootloader.Unwrap_SOH_and_EOT_bytes(data, i, out _);
						HandleMicrochipBootloaderCommand(message);
						break;
					}
				case commandGroupBootLoader.RetrieveType:
					HandleCommandMURetrieveType();
					break;
				// Unknown groups are only traced and reported as unhandled by returning false.
				default:
					Trace.WriteLine($"{MethodBase.GetCurrentMethod().Name}({command}): N.Y.I.");
					return false;
			}
			return true;
		}

		private void HandleCommandMURetrieveType()
		{
			Trace.WriteLine(Utils.GetFunctionCallDescription(this, MethodBase.GetCurrentMethod().Name));
			this.SendMUEventType("WELRORA.CondorSigmaMeasurementUnits.MUBootloader");
		}

		private void HandleMicrochipBootloaderCommand(byte[] data)
		{
			int i = 0;
			commandGroupBootLoader command = (commandGroupBootLoader)data[i++];
			Trace.WriteLine(string.Format("{0}({1})", MethodBase.GetCurrentMethod().Name, command));

			switch (command)
			{
				// Only READ_BOOT_INFO gets an answer, version 1.0; every other command is traced
				// and dropped.
				case commandGroupBootLoader.READ_BOOT_INFO:
					SendBootInfo(1, 0);
					break;

				default:
					break;
			}
		}

		private void SendMUEventType(string fullTypeName)
		{
			List<byte> mudbList = new List<byte> { (byte)commandGroups.BootLoader, (byte)eventGroupMU.Type };
			mudbList.AddRange(TesterBitConverter.GetBytes(fullTypeName)); // serialized strongly typed class starting name space and full type.

			SendData(mudbList);
		}

		private void SendBootInfo(int major, int minor)
		{
			List<byte> mudbList = new List<byte>();

			byte command = (byte)commandGroupBootLoader.READ_BOOT_INFO;
			mudbList.Add(command);
			// The casts keep only the low 8 bits, so a value of 256 would be sent as 0.
			mudbList.Add((byte)major);
			mudbList.Add((byte)minor);
			SendBootloaderCommand(mudbList.ToArray());
		}

		protected void SendData(List<byte> data)
		{
			dataSender.WriteFile(data.ToArray());
		}

		private void SendBootloaderCommand(byte[] data)
		{
			List<byte> mudbList = new List<byte>();
			mudbList.AddRange(data);

			// The CRC covers the raw payload before wrapping and is appended low byte first, so
			// 0x1234 goes out as 0x34, 0x12.
			ushort crc = UtilsCRCMicrochipBootloader.CalculateCrc(mudbList.ToArray());
			mudbList.Add((byte)(crc));
			mudbList.Add((byte)(crc >> 8));
			mudbList = Pic32Bootloader.WrapWith_SOH_and_EOT_bytes(mudbList); //Transform to 2-byte messages with a Start- / End-of-Transmission byte

			WrapDspProtocolHeaderAndSendData(mudbList);
		}

		private void WrapDspProtocolHeaderAndSendData(List<byte> data)
		{
			List<byte> mudbList = new List<byte>();

			mudbList.Add(200);
			mudbList.Add((byte)commandGroupBootLoader.Pic32BootloaderProgramming);

			// Add data
			mudbList.AddRange(data);

			SendData(mudbList);
		}
	}
}
