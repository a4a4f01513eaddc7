/*
 * Wraps a USB-connected tweezer device. Each operation builds a byte packet and passes it to
 * SendCommand, which hands it to the shared UsbCommunicator. The packet's first byte is a command
 * code from EnUsbCommands, followed by big-endian arguments. Connect must run first to create that
 * communicator and record the firmware version, which gates GetDebugOutput. Motion commands set
 * PositioningState around the send, ReadDeviceStatus resolves it once the motor reports idle, and
 * changes to PositioningState or Initialized raise PropertyChanged. Store writes the EEPROM in
 * chunks, then checks it by reading back through Retrieve, and Dispose stops the tweezer and
 * switches the light off before releasing the communicator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.Interfaces;
using WELRORA.CommunicationsManaged;

namespace WELRORA.solbenix
{
  /// <summary>
  /// Class to hold easily accesible data from the tweezer
  /// It should hold all tweezer implementations without any reference to the implementation itself
  /// The revision information enables us to get different results from the tweezer
  /// </summary>
  [ComVisible(false)]
  public class BasicTweezer : INotifyPropertyChanged, IDisposable
  {
    /// <summary>
    /// Shared link to the device; it is null until Connect succeeds, and SendCommand throws while
    /// it is null.
    /// </summary>
    protected UsbCommunicator usbCommunicator = null;

    public const int InitialEndPositionInPulses = 57000;

    public const int EEPROM_SIZE = 1024;

    #region Private Usb commands

    /// <summary>
    /// These three identifiers are passed to the UsbCommunicator constructor in Connect to select
    /// the device and its pipe.
    /// </summary>
    private string vid = "vid_04d8";
    private string pid = "pid_ff13";
    private string pipeName = @"\MCHP_EP1";

    /// <summary>
    /// Command codes sent as the first byte of every packet; SendCommand casts that byte back to
    /// this enum only to decide whether to trace it.
    /// </summary>
    private enum EnUsbCommands : byte
    {
      CMD_GENERIC_READREVISION = 0x16,   //  22
      CMD_GENERIC_RUNBOOTLOADER = 0xC8,   // 200
      CMD_GENERIC_RESET = 0xC9,   // 201

      CMD_GENERIC_READ_EEPROM = 0xCB,   // 203
      CMD_GENERIC_WRITE_EEPROM = 0xCC,   // 204
      CMD_GENERIC_CHECK_EEPROM = 0xCD,   // 205

      CMD_GENERIC_POSSIBLY_INVALIDCOMMAND = 0xFF,   // 255

      CMD_CLOSETWEEZER = 0x82,   // 130
      CMD_OPENTWEEZER = 0x83,   // 131

      CMD_STOPTWEEZER = 0x84,   // 132

      CMD_GOTOHOME = 0x85,   // 133
      CMD_READCURRENTPOSITION = 0x86,   // 134
      CMD_READFORCE = 0x87,   // 135

      CMD_LAMP = 0x88,   // 136
      CMD_READLAMP = 0x89,   // 137

      CMD_MOTORENABLE = 0x8A,   // 138

      CMD_WRITEPROFILE = 0x8B,   // 139
      CMD_STARTPROFILE = 0x8C,   // 140
      CMD_READMOTORSTATE = 0x8D,   // 141
      CMD_SETMAXFORCE = 0x8E,   // 142

      CMD_SETWORKAREA = 0x8F,   // 143

      CMD_DEVICESTATUS = 0x91,   // 145
      CMD_INITPOSITION = 0x92,   // 146

      CMD_TUNEPOTMETER = 0x3C,    // 60
      CMD_POTMETERUP = 0x3D,    // 61
      CMD_POTMETERDOWN = 0x3E,    // 62
      CMD_SETPOTMETER = 0x3F,    // 63

      CMD_DEBUGOUT = 0x40,   // 64

      CMD_FORCEPGAIN = 0x18,   // 24
      CMD_FORCEIGAIN = 0x19,   // 25
      CMD_FORCEDGAIN = 0x1A,   // 26
      CMD_READSENSORS = 0x93,   // 147

      CMD_SETENDPOSITION = 0x94    // 148
    }

    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    public BasicTweezer()
    {
    }

    TweezerState _positioningState = TweezerState.Unknown;
    /// <summary>
    /// The setter raises PropertyChanged only on an actual change, so repeated SetPositioningState
    /// calls with the same state notify nothing.
    /// </summary>
    public TweezerState PositioningState
    {
      get { return _positioningState; }
      set
      {
        if (_positioningState != value)
        { _positioningState = value; OnPropertyChanged("PositioningState"); }
      }
    }

    /// <summary>
    /// Firmware version reported during Connect; it stays 0 without a connection, which makes
    /// GetDebugOutput return null.
    /// </summary>
    protected int version=0;

    public string Version { get { return UsbCommunicator.VersionToString(this.version); } }

    /// <summary>
    /// Returns false for the four read commands debug output, current position, force and device
    /// status, so SendCommand does not trace them; every other command is traced.
    /// </summary>
    private bool MayBeLogged(EnUsbCommands cmd)
    {
      switch (cmd)
      {
        case EnUsbCommands.CMD_DEBUGOUT:
        case EnUsbCommands.CMD_READCURRENTPOSITION:
        case EnUsbCommands.CMD_READFORCE:
        case EnUsbCommands.CMD_DEVICESTATUS:
          return false;
      }
      return true;
    }

    bool _connected = false;
    /// <summary>
    /// Setting false also clears Initialized, which raises its change notification; setting true
    /// leaves Initialized untouched.
    /// </summary>
    protected bool connected
    {
      get { return _connected; }
      set
      {
        if (_connected != value)
        {
          _connected = value;
        }

        if (value == false)
          Initialized = false;
      }
    }

    bool _initialized = false;
    /// <summary>
    /// Holds the device's initialized flag as last read by ReadDeviceStatus and is forced to false
    /// whenever connected goes false.
    /// </summary>
    public bool Initialized
    {
      get { return _initialized; } 
      set { if (_initialized!=value){ _initialized = value; OnPropertyChanged("Initialized"); }}
    }

    /// <summary>
    /// Any existing communicator is disposed first, so a reconnect never keeps two open. If the
    /// device is not found, usbCommunicator stays null and connected false; any other exception
    /// propagates to the caller.
    /// </summary>
    protected void Connect()
    {
      Trace.WriteLine("Connect");
      if (usbCommunicator != null)
      {
        usbCommunicator.Dispose();
        usbCommunicator = null;
        this.connected = false;
      }
      try
      {
        int version;
        byte[] data;
        // The constructor hands back the firmware version through an out parameter; the serial
        // number and data outputs are not used here.
        usbCommunicator = new UsbCommunicator(vid, pid, pipeName, "TWE", null, out string replyingSerialNumber, out data, out version);
        this.version = version;
        this.connected = true;
      }
      catch (CannotFindRequestedDeviceException)
      {
        this.connected = false;
      }
    }

    /// <summary>
    /// Payload limit per EEPROM write: a 64-byte packet minus the six header bytes built in
    /// StoreBlobMaxUsbSize, so 58 bytes.
    /// </summary>
    const int c_maxSize = 64 - 6;

    /// <summary>
    /// Packet layout: command, a constant 1, 16-bit address high byte first, 16-bit count high byte
    /// first, then n bytes copied from data starting at startaddress. Only the low 16 bits of
    /// address and n are sent, and no reply is awaited.
    /// </summary>
    private void StoreBlobMaxUsbSize(int address, byte[] data, int startaddress, int n)
    {
      int length = 6 + n;
      byte[] senddata = new byte[length];
      int i = 0;
      senddata[i++] = (byte)EnUsbCommands.CMD_GENERIC_WRITE_EEPROM;
      senddata[i++] = (byte)1;
      senddata[i++] = (byte)(address >> 8);
      senddata[i++] = (byte)(address >> 0);
      senddata[i++] = (byte)(n >> 8);
      senddata[i++] = (byte)(n >> 0);

      for (int k = 0; k < n; k++)
      {
        senddata[i++] = data[startaddress + k];
      }
      SendCommand(senddata, false);
    }

    /// <summary>
    /// Writes data from EEPROM address 0 upward in chunks of at most c_maxSize bytes, then reads
    /// the same length back and shows a message box saying whether the bytes match. Example: 130
    /// bytes go out as 58 at address 0, 58 at 58 and 14 at 116.
    /// </summary>
    public void Store(byte[] data)
    {
      Trace.WriteLine("Store");
      int address = 0;
      while (address < data.Length)
      {
        int n = data.Length - address;
        if (n>c_maxSize)
        {
          n = c_maxSize;
        }
        StoreBlobMaxUsbSize(address, data, address, n);
        address += n;
      }

      byte[] validationData = Retrieve(data.Length);

      if (!Utils.Compare(data, validationData))
      {
        MessageBox.Show("Storing tweezer properties failed");
      }
      else
      {
        MessageBox.Show("Storing tweezer properties succeeded");
      }

    }

    /// <summary>
    /// Reads nrOfBytes from address 0 in requests of at most 64 bytes and concatenates the replies.
    /// The address advances by the length actually returned, not by the size requested. Example:
    /// 150 bytes are requested as 64, 64 and 22 when each reply is full. A zero or negative
    /// nrOfBytes returns an empty array.
    /// </summary>
    public byte[] Retrieve(int nrOfBytes)
    {
      Trace.WriteLine("Retrieve");
      List<byte> dataRead = new List<byte>();
      int n = 0;
      while(n<nrOfBytes)
      {
        int nn = nrOfBytes - n;
        if (nn>64)
        {
          nn=64;
        }

        byte[] blob = RetrieveBlobMaxUsbSize(n, nn);
        dataRead.AddRange(blob);
        n+=blob.Length;
      }

      return dataRead.ToArray();
    }

    private byte[] RetrieveBlobMaxUsbSize(int address, int nMax)
    {
      Trace.WriteLine(string.Format("RetrieveBlobMaxUsbSize({0}, {1})", address, nMax));
      // Same six-byte header as the write packet, with address and count masked to 16 bits and no
      // payload; the reply is returned as the data.
      byte[] senddata = new byte[] { (byte)EnUsbCommands.CMD_GENERIC_READ_EEPROM, (byte)1, (byte)((address & 0XFF00) >> 8), (byte)((address & 0x00FF) >> 0), (byte)((nMax & 0xFF00) >> 8), (byte)((nMax & 0x00FF) >> 0) };
      return SendCommand(senddata, true);
    }

    /// <summary>
    /// Read lamp device state
    /// </summary>
    /// <returns>lamp intensity. 0 = off, otherwise on</returns>
    protected int ReadLamp()
    {
      byte[] data = SendCommandGetAnswer(EnUsbCommands.CMD_READLAMP);
      if (data.Length < 2)
      {
        throw new System.ApplicationException(string.Format("ReadLamp: Received {0} bytes, less bytes as expected", data.Length));
      }
      // Big-endian: reply bytes 0x12 0x34 give 0x1234 = 4660; any bytes after the first two are
      // ignored.
      return (data[0] << 8) + (data[1] << 0);
    }

    /// <summary>
    /// Reply layout: initialized flag, home flag, motor state byte, then the maximum displacement
    /// and the work-area minimum and maximum, each a 32-bit big-endian integer. Besides filling the
    /// out values, it resolves PositioningState when the motor is idle and copies the initialized
    /// flag into Initialized.
    /// </summary>
    protected virtual void ReadDeviceStatus(out bool initialized, out bool foundHome, out MotorState motorState, out int maxDisplacementInPulses, out int workAreaMin, out int workAreaMax)
    {
      byte[] data = SendCommandGetAnswer(EnUsbCommands.CMD_DEVICESTATUS);
      if (data.Length < 9)
      {
        throw new System.ApplicationException(string.Format("ReadDeviceStatus: Received {0} bytes, less bytes as expected", data.Length));
      }

      initialized = data[0] != 0;
      foundHome = data[1] != 0;
      motorState = (MotorState)data[2];
      int n = 3;
      // Each shift-and-add folds in the next byte, most significant first, so 00 00 DE A8 gives
      // 57000. The n++ operands evaluate left to right, moving n from 3 to 7.
      maxDisplacementInPulses = (((((data[n++] << 8) + data[n++]) << 8) + data[n++]) << 8) + (data[n++] << 0);
      workAreaMin = (((((data[n++] << 8) + data[n++]) << 8) + data[n++]) << 8) + (data[n++] << 0);
      workAreaMax = (((((data[n++] << 8) + data[n++]) << 8) + data[n++]) << 8) + (data[n++] << 0);

      // Confirms that the three 4-byte fields consumed exactly 15 bytes.
      Trace.Assert(n == 3 + 4 + 4 + 4);

      // Only an idle motor lets the last commanded motion be turned into an end state; while the
      // motor moves, PositioningState stays as the command set it.
      if (motorState == MotorState.Idle)
      {
        SetPositioningState(DetermineBestStateWhenIdle(PositioningState));
      }
      Initialized = initialized;
    }

    /// <summary>
    /// For Idle or Stopped, a nut position of 0 maps to Opened, and a position at or beyond the
    /// maximum maps to Closed. Any position in between, or any other starting state, returns the
    /// input unchanged. Example: Stopped at 100 of 57000 pulses stays Stopped.
    /// </summary>
    protected static TweezerState DetermineBestStateWhenUnknownOrStopped(TweezerState positioningState, int nutPositionInPulses, int maxNutPositionInPulses)
    {
      // This method should give a guess where the nut stopped (if not opening or closing)
      switch (positioningState)
      {
        case TweezerState.Idle:
        case TweezerState.Stopped:
          if (nutPositionInPulses == 0)
            return TweezerState.Opened;
          else if (nutPositionInPulses >= maxNutPositionInPulses)
            return TweezerState.Closed;
          else
            return positioningState;

      }
      return positioningState;
    }

    /// <summary>
    /// Maps the motion in progress to the state it ends in: opening, homing and calibrating end
    /// Opened, and closing ends Closed. Closed, Opened, Stopped and Unknown are kept, and any other
    /// state becomes Idle.
    /// </summary>
    private static TweezerState DetermineBestStateWhenIdle(TweezerState positioningState)
    {
      // There is nothing more to do if we're idle
      switch (positioningState)
      {
        case TweezerState.Opening:
        case TweezerState.GoingHome:
        case TweezerState.CalibratingPositions:
          return TweezerState.Opened;
        case TweezerState.Closing:
          return TweezerState.Closed;
        case TweezerState.Closed:
        case TweezerState.Opened:
        case TweezerState.Stopped:
        case TweezerState.Unknown:
          return positioningState;  // No idea
        default:
          return TweezerState.Idle;
      }
    }

    /// <summary>
    /// Single path for state changes from this class and derived classes; the property setter
    /// handles change notification.
    /// </summary>
    protected void SetPositioningState(TweezerState positioningState)
    {
      PositioningState = positioningState;
    }

    /// <summary>
    /// Increase force offset
    /// </summary>
    [Obsolete("Superseded by SetForceOffset (which has a bug?)")]
    protected void IncreaseForceOffset()
    {
      Trace.WriteLine("IncreaseForceOffset");
      SendCommand(EnUsbCommands.CMD_POTMETERUP);
    }

    /// <summary>
    /// Decrease force offset
    /// </summary>
    [Obsolete("Superseded by SetForceOffset (which has a bug?)")]
    protected void DecreaseForceOffset()
    {
      Trace.WriteLine("DecreaseForceOffset");
      SendCommand(EnUsbCommands.CMD_POTMETERDOWN);
    }

    /// <summary>
    /// Force offset
    /// </summary>
    /// <param name="offset">Count out of 256 bits</param>
    protected void SetForceOffset(int offset)
    {
      Trace.WriteLine(string.Format("SetForceOffset({0} AD Counts)", offset));
      // Utils.clip is given the bounds 0 and 255, the range of the single byte sent next.
      offset = Utils.clip(offset, 0, 255);
      byte[] buffer = new byte[] { (byte)EnUsbCommands.CMD_SETPOTMETER, (byte)0x00 };
      buffer[1] = (byte)offset;
      SendCommand(buffer, false);
    }

    /// <summary>
    /// Gain is sent as a 16-bit big-endian value, and higher bits are dropped: 70000 goes out as
    /// 0x11 0x70, which the device receives as 4464.
    /// </summary>
    public void SetForcePgain(int gain)
    {
      Trace.WriteLine(string.Format("SetForcePgain({0})", gain));
      byte[] buffer = new byte[] { (byte)EnUsbCommands.CMD_FORCEPGAIN, (byte)0x00, (byte)0x00 };
      buffer[1] = (byte)((byte)(gain >> 8));
      buffer[2] = (byte)gain;
      SendCommand(buffer, false);
    }

    /// <summary>
    /// Same 16-bit big-endian layout as SetForcePgain, under the I-gain command code.
    /// </summary>
    public void SetForceIgain(int gain)
    {
      Trace.WriteLine(string.Format("SetForceIgain({0})", gain));
      byte[] buffer = new byte[] { (byte)EnUsbCommands.CMD_FORCEIGAIN, (byte)0x00, (byte)0x00 };
      buffer[1] = (byte)((byte)(gain >> 8));
      buffer[2] = (byte)gain;
      SendCommand(buffer, false);
    }

    /// <summary>
    /// Same 16-bit big-endian layout as SetForcePgain, under the D-gain command code.
    /// </summary>
    public void SetForceDgain(int gain)
    {
      Trace.WriteLine(string.Format("SetForceDgain({0})", gain));
      byte[] buffer = new byte[] { (byte)EnUsbCommands.CMD_FORCEDGAIN, (byte)0x00, (byte)0x00 };
      buffer[1] = (byte)((byte)(gain >> 8));
      buffer[2] = (byte)gain;
      SendCommand(buffer, false);
    }

    /// <summary>
    /// Sends all 32 bits, most significant byte first; InitialEndPositionInPulses, 57000, goes out
    /// as 00 00 DE A8.
    /// </summary>
    public void SetEndPosition(int endPosition)
    {
      Trace.WriteLine(string.Format("SetEndPosition({0})", endPosition));
      byte[] buffer = new byte[] { (byte)EnUsbCommands.CMD_SETENDPOSITION, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00 };
      buffer[1] = (byte)(endPosition >> 24);
      buffer[2] = (byte)(endPosition >> 16);
      buffer[3] = (byte)(endPosition >> 8);
      buffer[4] = (byte)(endPosition >> 0);
      SendCommand(buffer, false);
    }

    /// <summary>
    /// PositioningState becomes Closing before the packet is sent, so it remains Closing even if
    /// the send throws. Packet: command, running mode byte, then the force as a 16-bit big-endian
    /// value.
    /// </summary>
    protected void CloseTweezer(CloseRunningMode runningMode, int forceInAdCounts)
    {
      Trace.WriteLine(string.Format("CloseTweezer({0}, force = {1} [AD Counts])", runningMode, forceInAdCounts));
      SetPositioningState(TweezerState.Closing);
      byte closeRunningMode = (byte)runningMode;
      byte[] buffer = new byte[] { (byte)EnUsbCommands.CMD_CLOSETWEEZER, closeRunningMode, (byte)0x00, (byte)0x00 };
      buffer[2] = (byte)(forceInAdCounts >> 8);
      buffer[3] = (byte)(forceInAdCounts >> 0);
      SendCommand(buffer, false);
    }

    /// <summary>
    /// Sets Opening first, then sends the running mode in one byte; ReadDeviceStatus turns Opening
    /// into Opened once the motor reports idle.
    /// </summary>
    protected void OpenTweezer(OpenRunningMode runningMode)
    {
      Trace.WriteLine(string.Format("OpenTweezer({0})", runningMode));
      SetPositioningState(TweezerState.Opening);
      byte[] buffer = new byte[] { (byte)EnUsbCommands.CMD_OPENTWEEZER, (byte)0x00 };
      buffer[1] = (byte)runningMode;
      SendCommand(buffer, false);
    }

    /// <summary>
    /// Stopped is set only after the command goes out, so a failed send leaves the previous state
    /// in place.
    /// </summary>
    public void StopTweezer()
    {
      SendCommand(EnUsbCommands.CMD_STOPTWEEZER);
      SetPositioningState(TweezerState.Stopped);

    }

    /// <summary>
    /// Sets CalibratingPositions, which ReadDeviceStatus turns into Opened once the motor is idle,
    /// then sends the calibration command.
    /// </summary>
    public virtual void CalibratePositions()
    {
      Trace.WriteLine("CalibratePositions");
      SetPositioningState(TweezerState.CalibratingPositions);
      SendCommand(EnUsbCommands.CMD_INITPOSITION);
    }

    protected int ReadSensors()
    {
      byte[] data = SendCommandGetAnswer(EnUsbCommands.CMD_READSENSORS);
      if (data.Length < 1)
      {
        throw new System.ApplicationException(string.Format("ReadSensors: Received {0} bytes, less bytes as expected", data.Length));
      }
      // Only the first reply byte is used, giving a value from 0 to 255.
      return data[0] << 0;
    }


    /// <summary>
    /// GoingHome likewise resolves to Opened when ReadDeviceStatus next reads an idle motor.
    /// </summary>
    protected void HomeTweezer()
    {
      Trace.WriteLine("HomeTweezer");
      SetPositioningState(TweezerState.GoingHome);
      SendCommand(EnUsbCommands.CMD_GOTOHOME);
    }

    #region ReadAndSend

    protected int ReadForce()
    {
      byte[] data = SendCommandGetAnswer(EnUsbCommands.CMD_READFORCE);
      if (data.Length < 2)
      {
        throw new System.ApplicationException(string.Format("ReadForce: Received {0} bytes, less bytes as expected", data.Length));
      }
      // Force as a 16-bit big-endian value from the first two reply bytes, ranging from 0 to
      // 65535.
      return (data[0] << 8) + (data[1] << 0);
    }

    protected virtual int ReadCurrentPosition()
    {
      byte[] data = SendCommandGetAnswer(EnUsbCommands.CMD_READCURRENTPOSITION);
      if (data.Length < 4)
      {
        throw new System.ApplicationException(string.Format("ReadCurrentPosition: Received {0} bytes, less bytes as expected", data.Length));
      }
      // 32-bit big-endian position from the first four reply bytes; a top byte of 0x80 or above
      // yields a negative int.
      return (((((data[0] << 8) + data[1]) << 8) + data[2]) << 8) + (data[3] << 0);
    }

    /// <summary>
    /// Packet: command, profile number, then for each step a 16-bit timer count and a 16-bit
    /// displacement, both big-endian. So n steps need 2 + 4n bytes; for example, 3 steps make 14.
    /// </summary>
    protected void SendProfile(Profile profile, EnProfile profileNumber)
    {
      Trace.WriteLine(string.Format("SendProfile({0})", profileNumber));
      var buffer = new byte[2 + (4 * profile.Steps.Count)];
      buffer[0] = (byte)EnUsbCommands.CMD_WRITEPROFILE;
      buffer[1] = (byte)profileNumber;

      for (int i = 0; i < profile.Steps.Count; i++)
      {
        var charNew = profile.Steps[i];
        buffer[(4 * i) + 2] = (byte)(charNew.TimerCounts >> 8);
        buffer[(4 * i) + 3] = (byte)(charNew.TimerCounts >> 0);
        buffer[(4 * i) + 4] = (byte)(charNew.Displacement >> 8);
        buffer[(4 * i) + 5] = (byte)(charNew.Displacement >> 0);
      }
      SendCommand(buffer, false);
    }

    /// <summary>
    /// 100% = 0x2000
    /// </summary>
    /// <param name="value"></param>
    public void ChangeLight(int value)
    {
      Trace.WriteLine(string.Format("ChangeLight({0})", value));
      byte[] buffer = new byte[] { (byte)EnUsbCommands.CMD_LAMP, (byte)0x00, (byte)0x00 };
      // Intensity is sent as 16-bit big-endian; Dispose sends 0 to switch the lamp off.
      buffer[1] = (byte)((byte)(value >> 8));
      buffer[2] = (byte)value;
      SendCommand(buffer, false);
    }

    public void SetWorkArea(int min, int max)
    {
      Trace.WriteLine(string.Format("SetWorkArea(min = {0}, max = {1})", min, max));
      // Both bounds go out as 32-bit big-endian values, min first, in a 9-byte packet, the same
      // order in which ReadDeviceStatus reads them back.
      byte[] buffer = new byte[] { (byte)EnUsbCommands.CMD_SETWORKAREA, (byte)((byte)(min >> 24)), (byte)((byte)(min >> 16)), (byte)((byte)(min >> 8)), (byte)((byte)(min >> 0)), (byte)((byte)(max >> 24)), (byte)((byte)(max >> 16)), (byte)((byte)(max >> 8)), (byte)((byte)(max >> 0)) };
      SendCommand(buffer, false);
    }

    public void GetDebugOutput(out short[] shorts)
    {
      // Firmware below version 8 gets no request, and shorts is null, so callers must handle null.
      if (version >= 8)
      {
        SendCommandGetnShorts(EnUsbCommands.CMD_DEBUGOUT, out shorts);
        return;
      }
      shorts = null;
    }

    /// <summary>
    /// Wrapper
    /// </summary>
    private void SendCommand(EnUsbCommands cmd)
    {
      // Sends the bare command byte and discards any result.
      SendCommand(new byte[] { (byte)cmd }, false);
    }

    private byte[] SendCommandGetAnswer(EnUsbCommands cmd)
    {
      return SendCommand(new byte[] { (byte)cmd }, true);
    }

    /// <summary>
    /// Every packet passes through here. The first byte is read as the command for trace filtering,
    /// the communicator writes the packet, and its result is returned. Success sets connected; with
    /// no communicator, connected is cleared, which also clears Initialized, and an exception is
    /// thrown.
    /// </summary>
    private byte[] SendCommand(byte[] cmd, bool getAnswer)
    {
      if (usbCommunicator != null)
      {
        EnUsbCommands c = (EnUsbCommands)cmd[0];
        if (MayBeLogged(c))
        {
          Trace.WriteLine(c);

        }
        byte[] response = usbCommunicator.WriteFile(cmd, getAnswer);
        this.connected = true;
        return response;
      }
      this.connected = false;
      throw new System.ApplicationException("No tweezer connected to usb port");
    }

    /// <summary>
    /// Interpret each word as a uint16
    /// </summary>
    private void SendCommandGetnShorts(EnUsbCommands cmd, out short[] shorts)
    {
      byte[] data = SendCommandGetAnswer(cmd);
      // Integer division drops an odd trailing byte. Each pair is combined high byte first and
      // cast to a signed short, so 0xFF 0xFE gives -2.
      shorts = new short[data.Length / 2];
      for (int i = 0; i < shorts.Length; ++i)
      {
        shorts[i] = (short)((data[2 * i] << 8) + (data[2 * i + 1] << 0));
      }
    }

    #endregion ReadAndSend

    #region Implementation of INotifyPropertyChanged

    /// <summary> Handlers. </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string name)
    {
      // The handler is copied to a local so that a subscriber removed between the null check and
      // the call cannot cause a null invocation.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(name));
      }
    }

    /// <summary>
    /// When connected, stops the tweezer and turns the light off, tracing any failure instead of
    /// rethrowing it, so the communicator is still disposed afterwards.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (connected == true)
        {
          try
          {
            StopTweezer();
            ChangeLight(0);
          }
          catch (UsbCommunicationException ex)
          {
            Trace.WriteLine(Utils.DescribeExpectedException(ex));
          }
          catch (Exception ex)
          {
            Trace.WriteLine(Utils.DescribeException(ex));
          }
        }
        if (usbCommunicator != null)
        {
          usbCommunicator.Dispose();
        }
      }
    }

    #endregion

    public void Dispose()
    {
      // Flushes trace output, runs the managed cleanup, then suppresses finalization.
      Trace.Flush();
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
