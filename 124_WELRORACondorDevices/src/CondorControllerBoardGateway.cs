using System;
using System.Diagnostics;
using System.Globalization;

using WELRORA.CondorCommunicationShared;
using WELRORA.CondorCommunication;
using WELRORA.UtilsManaged;


namespace WELRORA.CondorDevices
{
   [Serializable]
   public sealed class CondorControllerBoardGateway : CondorControllerBoard, IGateway
   {

      public int BondTesterId = 0;
      public int BondTesterType = 0;


      public override int MinimumVersion100
      {
         get
         {
            return 120;
         }
      }

      // default constructor
      public CondorControllerBoardGateway() : this(BusAddress.GW, 0)
      {

      }


      // real constructor
      public CondorControllerBoardGateway(BusAddress a, byte nodeAddress)
         : this(null, a, nodeAddress, null)
      {

      }

      /// communication should go first
      public CondorControllerBoardGateway(ICommunicateLikeCondorExtended channel, BusAddress a, byte nodeAddress, string type)
         : base(channel, a, nodeAddress, type)
      {


      }

      public enum CommandsGateway : byte
      {
         GWAY_GET = 0x5, ///< Gateway Software Update for ID, Type and Version
         GWAY_SET = 0x6, ///< Gateway Set ID and Type
         GWAY_GPON = 0x7, ///< Gateway Read Power On Off status
         GWAY_SPON = 0x8, ///< Gateway Set Power On Off status (See HOMING command)
					 /// [0x01] - power is ON, HOMING is disabled for ALL AXIS
					 /// [0x00] - power is OFF, HOMING is ALLOWED for ALL AXIS
         CTRL_TYPE = 0xE0, ///< Motion Controller Type (NOT USED)
		   CTRL_VERS = 0xE1, ///< Motion Controller Version (NOT USED)
		   CTRL_DATE = 0xE2, ///< Motion Controller Release Date (NOT USED)
		   CTRL_ADDR = 0xE3,  ///< Motion Controller Board address (NOT USED) (NOT USED)
         BCST_RSET =	0x00, //< RESET Command
			BCST_DYNA = 0x01, ///< DYNAMIC ADDRESSING of the connected boards
	      BCST_NODE =	0x02, ///< Assign a NODE ADDRESS to the all connected boards
	      BCST_SNUM = 	0x03, ///< 8-character serial number, stored on the boards
	      BCST_SBUS =	0x55,	///< Set the same interface (RS485 or PPI) speed on
						            ///< all boards. The speed is stored in all boards.
      }


      /// <summary>
      /// Only the four CTRL_* commands are kept out of logs. Every other byte may be logged,
      /// including values outside the enum.
      /// </summary>
      public static bool CommandMayBeLogged(Byte b)
      {
         CommandsGateway cmd = (CommandsGateway)b;
         switch (cmd)
         {
            case CommandsGateway.CTRL_ADDR:
               return false;

            case CommandsGateway.CTRL_DATE:

               return false;

            case CommandsGateway.CTRL_TYPE:

               return false;

            case CommandsGateway.CTRL_VERS:

               return false;

            default:
               break;
         }
         return true;
      }


      /// <summary>
      /// Checks characters 1 to 3 of Serial against the gateway's tester id, so "X042…" must match
      /// id 42. Mismatches are reported as error messages, not thrown. If the read fails, id is 0
      /// and is still compared.
      /// </summary>
      public override void Initialize()
      {
         // The counter is created only when the category is registered on this machine.
         if (PerformanceCounterCategory.Exists("WELRORA"))
         {
            CommunicationProblemCounter = new PerformanceCounter("WELRORA", "# communication problems gateway", "", false);
         }
         int id;
         int type;

         GetIdAndType(out id, out type);

         if (!String.IsNullOrEmpty(Serial))
         {
            int snr;
            if (Serial.Length >= 4 && int.TryParse(Serial.Substring(1, 3), out snr))
            {
               if (snr != id)
               {
                  string s = string.Format("Panic: Serial number ({0}) indicates tester number {1}. Gateway however returns {2}", Serial, snr, id);
                  OnNewErrorMsg(s);
               }
            }
            else
            {
               OnNewErrorMsg(String.Format("Panic: Serial number ({0}) does not contain a valid tester number", Serial));
            }
         }
         else
         {
            OnNewErrorMsg("Gateway has no valid serial number");
         }
      }
      /// <summary>
      /// The power flag reads 0 after power-up, so false means the axes still need referencing.
      /// Throws CondorDisconnectedException when there is no answer.
      /// </summary>
      public bool HasMachineBeenInitializedSincePowerOn()
      {
         bool homeable = ReadPowerStatus();
         return homeable;
      }

      /// <summary>
      /// Sets the power flag to 1, which the command table says disables homing for all axes. Does
      /// nothing when the channel reports no communication.
      /// </summary>
      public void MarkMachineInitialized()
      {
         bool ignore;
         bool communicating = m_channel.GetCommunicationStatus(out ignore);
         if (communicating)
         {
            SetPowerOn(true);
         }
      }



      /// <summary>
      /// Packs the serial into 8 bytes with ' ' as fill and sends it without waiting to node 0xFF
      /// on each bus address, allowing 400 ms each.
      /// </summary>
      public void BroadcastSerialNumber(string serialNumber)
      {
         Utils.DisplayHeader(string.Format("SetSerialNumberAllBoards('{0}')", serialNumber));
         byte[] b = new byte[8];
         Utils.string2bytes(b, 0, b.Length, serialNumber, (byte)' ');

         CommandsGateway cmd = CommandsGateway.BCST_SNUM;

         if (null != m_channel && Ok)
         {
            // Relies on BusAddress values from GW to GRV being contiguous.
            for (BusAddress addr = BusAddress.GW; addr <= BusAddress.GRV; ++addr)
            {
               m_channel.SendCommandNoWait(addr, 0xFF, (byte)cmd, cmd.ToString(), b, TimeSpan.FromMilliseconds(400));
            }
         }
      }

      private void SetPowerOn(bool on)
      {
         Trace.WriteLine(String.Format("SetPowerOn({0})", on));
         SendCommand(CommandsGateway.GWAY_SPON, (on ? (byte)0x01 : (byte)0x00));
         // Reads the flag back so the resulting state is traced; the value is discarded.
         ReadPowerStatus();
      }


      public void SetIdAndType(UInt16 newId, UInt16 newType)
      {
         // The local fields change before the command is sent.
         BondTesterId = (Int32)newId;
         BondTesterType = (Int32)newType;

         Utils.DisplayHeader(GetType().Name + string.Format(CultureInfo.InvariantCulture,
            ".SetIdAndType(bondTesterId={0}, bondTesterType={1})", newId, newType));

         // Low byte first: id 0x0102 is sent as 0x02, 0x01.
         byte[] dat = new byte[]{
            (byte)newId,(byte)(newId >> 8),
            (byte)newType,(byte)(newType >> 8) };

         SendCommand(CommandsGateway.GWAY_SET, dat);
      }


      public bool GetIdAndType(out int id, out int type)
      {
         byte[] dat = SendCommandGetAnswer(CommandsGateway.GWAY_GET);
         // A missing or short answer (under 4 bytes) yields 0 for both and leaves the fields
         // unchanged.
         if (null != dat && dat.Length > 3)
         {
            // Low byte first: 0x2A, 0x00 gives 42.
            id = (dat[1] << 8) + dat[0];
            type = (dat[3] << 8) + dat[2];

            BondTesterId = id;
            BondTesterType = type;

            return true;
         }
         else
         {
            id = 0;
            type = 0;
            return false;
         }
      }


      private byte[] SendCommandGetAnswer(CommandsGateway cmd)
      {
         return SendCommandGetAnswer((byte)cmd, cmd.ToString(), true);
      }

      private void SendCommand(CommandsGateway cmd, byte b)
      {
         SendCommand((byte)cmd, cmd.ToString(), new byte[] { b });
      }

      private void SendCommand(CommandsGateway cmd, byte[] b)
      {
         SendCommand((byte)cmd, cmd.ToString(), b);         
      }

      private bool ReadPowerStatus()
      {

         byte[] powerStatus = SendCommandGetAnswer(CommandsGateway.GWAY_GPON);

         // power status is null when something goes wrong
         if (null == powerStatus)
         {
            throw new CondorDisconnectedException("Cannot read power status");
         }

         // Only the first byte counts; any non-zero value means initialized since power-on.
         if (0 == powerStatus[0])
         {
            Trace.WriteLine("Powered Off (axes should be referenced)");
            return false;
         }

         return true;
      }
   }
}
