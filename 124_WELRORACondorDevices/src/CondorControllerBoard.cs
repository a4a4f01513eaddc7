using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Text;
using System.Globalization;
using WELRORA.CondorCommunicationShared;
using WELRORA.CondorCommunication;
using WELRORA.Lib;
using WELRORA.UtilsManaged;
using System.Threading;

namespace WELRORA.CondorDevices
{
    /// <summary>
    /// base class for any node behind the gateway or the head. The head is not considered to be a control card.
    /// In addition to the features of any control card it provides upwards a interface allowing communication with control cards via ICommunicateLikeCondorExtended
    /// </summary>
#pragma warning restore 1591
    [XmlInclude(typeof(CondorControllerBoardAdc)),
    XmlInclude(typeof(CondorControllerBoardDualStage)),
    XmlInclude(typeof(CondorControllerBoardHead)),
    XmlInclude(typeof(CondorControllerBoardJoystick)),
    XmlInclude(typeof(CondorControllerBoardGateway))]
    [Serializable]
    public abstract class CondorControllerBoard : IDisposable
    {
        private static System.Diagnostics.TraceSwitch tsSubdevice = new System.Diagnostics.TraceSwitch("logControllerBoard", "");
#pragma warning restore 1591
        #region FieldsAndProperties

        //BusAddress and NodeAddress change with every tray, so cannot be serialized

        #region forCommunication
        /// <summary>
        /// interface for communication with the control card.
        /// forComm (for communication). Non serialized. read-only, because it is gonna be set on load from ICommunicateLikeCondorExtended
        /// </summary>
        [field:NonSerialized]
        protected ICommunicateLikeCondorExtended m_channel = null;
        /// <summary>
        /// FieldOf forComm: provides information about the bus-address.
        /// </summary>
        public BusAddress BusAddress { get; set; }
        /// <summary>
        /// FieldOf forComm: provides information about the node-address.
        /// </summary>
        public byte NodeAddress { get; set; }
        #endregion
        #region metaInformation
        /// <summary>
        /// FieldOf metainformation about the control card: Name of the controllboard. Example is "head"
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// FieldOf metainformation about the control card: date
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// FieldOf metainformation about the control card: serial number
        /// </summary>
        public string Serial { get; set; }
        /// <summary>
        /// FieldOf metainformation about the control card: software version of firmware on the control card , e.g. "1.17"
        /// </summary>
        public string Version { get { return ((double)this.Version100 / 100).ToString("F2", CultureInfo.InvariantCulture); } }
        /// <summary>
        /// FieldOf metainformation about the control card: software version of firmware on the control card , e.g. 117
        /// </summary>
        public int Version100 { get; set; }
        /// <summary>
        /// the name returned by twister, i.e. the frontend node of the GetDeviceTree
        /// it must be virtual, so that xmlserializer does not serialize it
        /// </summary>
        public virtual string Name
        {
            get
            {
                if (Type == null)
                {
                    // When no type has been read yet, the name falls back to the node address in
                    // hex, e.g. 0x1A gives "board at node address 1A".
                    return "board at node address " + NodeAddress.ToString("X2");
                }
                return Type;
            }
        }
        /// <summary>
        /// FieldOf metainformation about the control card. True if everything is ok, i.e. no error during/after calling ctor.
        /// </summary>
        [XmlIgnore]
        public bool Ok { get; set; }
        #endregion

        #endregion

        #region Funcs

        /// <summary>
        /// default ctor always constructs am unmovable controllboard. Use Initialize() to create a control card (move it)
        /// </summary>
        protected CondorControllerBoard()
            : this(null, (BusAddress)0, 0, null)
        {
        }

        /// <summary>
        /// Special ctor for unit-tests. Not to be used by external clients, they should call Initialize() instead.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="busAddress"></param>
        /// <param name="nodeAddress"></param>
        /// <param name="type"></param>
        protected CondorControllerBoard(ICommunicateLikeCondorExtended channel, BusAddress busAddress, byte nodeAddress, string type)
        {
            m_channel = channel;
            BusAddress = busAddress;
            NodeAddress = nodeAddress;
            Type = type;
            Ok = true;
        }

        public override string ToString()
        {
            // The "hh" format is a 12-hour clock with no AM/PM marker. Version is printed as
            // Version100 / 100, e.g. 117 gives 1.17.
            return string.Format(CultureInfo.InvariantCulture, "Type='{0,-8}', Version='{1}', Date='{2:yyyy-MM-dd hh:mm:ss}', Serial='{3}', busAddress={4}, NodeAddress=0x{5:X2}", Type, Version100 / 100d, Date, Serial, BusAddress, NodeAddress);
        }

        /// <summary>
        /// diagnoses the controlboard by connecting to it, stores the device type, the version number... in its member variables
        /// <remarks>retrieves versoin info, type, date, serial number</remarks>
        /// </summary>
        /// <param name="channel"></param>
        public virtual void InitCommunication(ICommunicateLikeCondorExtended channel)
        {
            Ok = true;
            try
            {
                m_channel = channel;
                // The answer is zero-padded, e.g. "Dual\0\0\0\0\0". Zero bytes are dropped during
                // conversion, and Trim removes any spaces left around the name.
                string retString = this.GetAnswerAsString(AllBoardsCommands.GetType);	//cmdAll_CTRL_TYPE	-> e.g. "Dual\0\0\0\0\0" for a DSDA
                if (retString != null)
                {
                    this.Type = retString.Trim();
                }
                else
                {
                    OnNewErrorMsg(new ErrorMsgExtended { enError = EnError.cannotCommunicateWithDevice, ErrorString = "Disabled after sending 'CTRL_TYPE'" });
                    if (CommunicationProblemCounter != null)
                        CommunicationProblemCounter.Increment();
                    // Once Ok is false, RetrieveVersionInfo returns without sending anything, so
                    // Version, Date and Serial keep their defaults.
                    Ok = false;
                }

                

                // retrieve software version
                RetrieveVersionInfo();
            }
            catch (Exception)
            {
                // Ok is cleared before the exception is rethrown, so a board whose initialization
                // threw never counts as usable.
                Ok = false;
                throw;
            }
        }
        /// <summary>
        /// static version of GetDeviceType() instance method, does not disable instance-flag Ok. ICommunicateLikeCondor should go to shared library where CondorControllerBoard is not implemented  
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="a"></param>
        /// <param name="nodeAddress"></param>
        /// <returns></returns>
        public static string GetDeviceType(ICommunicateLikeCondorExtended channel, BusAddress a, byte nodeAddress)
        {
            if (CondorControllerBoard.tsSubdevice.TraceVerbose)
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "GetDeviceType(nodeAddress=0x{0:X2})", nodeAddress));
            // This path has no retries and never touches an instance Ok flag, so it can probe a
            // node before any board object exists. byteArray2string turns a null answer into "",
            // so Trim never sees null.
            return GetAnswerAsStringWithoutRetries(channel, a, nodeAddress, AllBoardsCommands.GetType).Trim();	//cmdAll_CTRL_TYPE	//added trim: "dualS" 
        }

        /// <summary>
        /// makes sure that Version100 is set
        /// </summary>
        private void RetrieveVersionInfo()
        {
            if (CondorControllerBoard.tsSubdevice.TraceVerbose)
                Trace.WriteLine(GetType().Name + ".RetrieveVersionInfo");
            if (Ok)
            {
                //ther are controlcards so mindful that send a version like v3.20 instead of just number 320, maybe happens also with ADC-controlcard
                for (int attempt = 0; attempt < 3; ++attempt)
                {
                    string retString = this.GetAnswerAsString(AllBoardsCommands.GetVersion);//cmdAll_CTRL_GET_VER_NO 0xE1
                    if (retString != null)
                    {
                        // Some cards answer "v3.20" instead of "3.20", so the leading 'v' is
                        // stripped before parsing.
                        string version = retString.TrimStart('v');
                        if (version != null)
                        {
                            double dbVersion;
                            //System.Data is not reachable from here, so use the double.TryParse version
                            if (double.TryParse(version, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out dbVersion))
                            {
                                // Rounded, so a parsed 1.17 that lands just below 117 in binary
                                // floating point still gives 117. Only 100..999, meaning 1.00 to
                                // 9.99, counts as a usable version.
                                Version100 = (int)Math.Round(dbVersion * 100);
                                //if the version is properly parsed, the version should be between these so check it
                                if (Version100 >= 100 && Version100 < 1000)
                                {
                                    // Both branches leave the loop. An outdated firmware is
                                    // reported but the board is not disabled, and ReportOnlyOnce
                                    // with a fixed Guid lets the receiver show this warning only
                                    // once.
                                    if (Version100 >= MinimumVersion100)
                                        break;
                                    else
                                    {
                                        ErrorMsgExtended errorMsg = new ErrorMsgExtended
                                        {
                                            ErrorString = String.Format(CultureInfo.InvariantCulture, "Please upgrade firmware version (currently {0}) to version {1} or higher", Utils.version100ToString(Version100), Utils.version100ToString(MinimumVersion100)),
                                            ReportOnlyOnce = true,
                                            ReportOnlyOnceId = new Guid("{A754EC92-1DD7-4929-A52D-206607D56E7F}"),
                                        };
                                        OnNewErrorMsg(errorMsg);
                                        break;
                                    }
                                }
                                else
                                {
                                    //dbVersion is not between 1.00 and 9.99
                                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Retrying GetVersion, got '{0}' on attempt no {1}", retString, attempt + 1));
                                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "TryParse({0}) returns dbVersion={1}, which leads to Version100 = {2}", version, dbVersion, Version100));
                                }
                            }
                        }
                        else
                        {
                            Trace.WriteLine("Unexpected version string '" + retString + "'");
                        }
                    }
                }

                //get date and serialnr

                string dateString = GetDate();
                if (dateString != null)
                {
                    // The expected layout is DDMMYYYY, e.g. "01062007" gives day 1, month 6, year
                    // 2007. Any other length or non-numeric part leaves Date unchanged. Digits
                    // that parse but make an impossible date, such as month 13, make the DateTime
                    // constructor throw.
                    if (dateString.Length == 8)
                    {
                        int year;
                        int month;
                        int day;
                        if (Int32.TryParse(dateString.Substring(4, 4), out year)
                        && Int32.TryParse(dateString.Substring(2, 2), out month)
                        && Int32.TryParse(dateString.Substring(0, 2), out day))
                        {
                            Date = new DateTime(year, month, day);
                        }
                    }
                }
                Serial = GetSerial();
                return;
            }
            else
            {
                return; //leave member variables at default initialization
            }
        }

        /// <summary>
        /// returns date of control card, as string like "01062007" ("DDMMYYYY")
        /// </summary>
        /// <returns></returns>
        public string GetDate()
        {

            if (CondorControllerBoard.tsSubdevice.TraceVerbose)
                Trace.WriteLine(GetType().Name + ".GetDate");

            return this.GetAnswerAsString(AllBoardsCommands.GetDate);	//cmdAll_CTRL_GET_DATE
        }

        /// <summary>
        /// returns serial number of the contorl card, as string
        /// </summary>
        /// <returns></returns>
        private string GetSerial()
        {
            if (Ok)
            {
                if (CondorControllerBoard.tsSubdevice.TraceVerbose)
                    Trace.WriteLine(GetType() + ".GetSerial");
                byte[] answer = this.SendCommandGetAnswer(AllBoardsCommands.GetSerial); //cmdAll_CTRL_GET_ID
                //somtimes, this function fails to receive 9 bytes (1 address + 8 strings manually found)
                if (answer != null && answer.Length > 0)
                {
                    byte returnedAddress = answer[0];
                    // A different echoed address is only traced. The serial is still taken from
                    // the answer.
                    if (NodeAddress != returnedAddress)
                    {
                        Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "nodeAddress = 0x{0:X2}, address returned = 0x{1:X2}", NodeAddress, returnedAddress));
                    }
                    StringBuilder sb = new StringBuilder();
                    // Byte 0 is the node address echoed by the card, so the serial starts at index
                    // 1. Zero bytes are padding and are skipped.
                    for (int i = 1; i < answer.Length; ++i)
                    {
                        if (answer[i] != (byte)0)
                        {
                            sb.Append((char)answer[i]);
                        }
                    }


                    return sb.ToString();
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        private byte[] SendCommandGetAnswer(AllBoardsCommands command)
        {
            return SendCommandGetAnswer((byte)command, command.ToString(), true);
        }

        private string GetAnswerAsString(AllBoardsCommands cmd)
        {
            //defensive programming. Actually, it usually is not totally wrong to expect that the testcard always works, 
            //but there are quite a few (3GU) where strange 0xFF (seen 17 times up to now: 5 times in integration test, 1 times in  unit test, 11 times in the real world) are retrieved
            //so for now, catch that and repeat on the first such occasion, report and go on after that
            if (!Ok)
            {
                return null;
            }
            else
            {
                // The bound `attempts <= 3` gives four sends in all. Each non-ASCII answer waits
                // 200 ms before the next try, so the worst case adds about 800 ms.
                for (int attempts = 0; attempts <= 3; ++attempts)
                {
                    byte[] answer = SendCommandGetAnswer(cmd);
                    // A null or empty answer ends the loop at once without a retry. It reports "No
                    // device", counts a communication problem and clears Ok, so every later call
                    // on this board returns null.
                    if (answer != null && !answer.AreNull())    //=>if we received valid answer
                    {
                        if (answer.AreAscii())                  //=>if we received valid ascii
                        {
                            string sWhoCares = byteArray2string(answer);
                            if (attempts > 0)
                            {
                                Trace.WriteLine(string.Format("Retry worked: received '{0}'", sWhoCares));
                            }
                            return sWhoCares;
                        }
                        else
                        {
                            //a bunch of 0xFF hapenned once. Clock stretching should not happen with correct hard-/and software
                            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Ascii expected, got '{0}' (hex), attempt no {1}", Utils.byteArray2a(answer), attempts + 1));
                            int msDelay = 200;
                            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Waiting {0} [ms]", msDelay));
                            Thread.Sleep(msDelay);
                            continue;
                        }
                    }
                    else
                    {
                        OnNewErrorMsg(new ErrorMsgExtended { ErrorString = string.Format(CultureInfo.InvariantCulture, "No device at NodeAddress 0x{0:X2} ({1})", NodeAddress, GetType().Name), enError = EnError.cannotCommunicateWithDevice });
                        if (CommunicationProblemCounter != null)
                            CommunicationProblemCounter.Increment();
                        Ok = false;
                        return null;
                    }
                }

                // This is reached only when all four attempts returned non-ASCII bytes. A missing
                // answer already returned null above, so here the board is disabled and the caller
                // gets an exception instead of null.
                Ok = false;
                throw new AsciiExpectedException(string.Format("{0}: ASCII expected", Name));
            }
        }

        /// <summary>
        /// called by InitCommunication(), i.e. the one-time startup routine
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="busAddress"></param>
        /// <param name="nodeAddress"></param>
        /// <returns></returns>
        private static byte[] SendCommandGetAnswerWithoutRetries(ICommunicateLikeCondorExtended channel, BusAddress busAddress, byte nodeAddress, AllBoardsCommands command)
        {
            // The eight-byte payload is all zeros. Only the command byte matters for the query.
            byte[] data = new byte[8];  //as seen in ICommunicateLikeCondor.SendCommandGetAnswerNoRetry()
            {
                return channel.SendCommandGetAnswerWithoutRetries(busAddress, nodeAddress, (byte)command, command.ToString(), data);
            }
        }

        /// <summary>
        /// converts answer into ascii / string for "descriptive" commands like DUAL STAGE or VERSIONNO
        /// </summary>
        /// <param name="nodeAddress"></param>
        /// <param name="address"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        private static string GetAnswerAsStringWithoutRetries(ICommunicateLikeCondorExtended channel, BusAddress address, byte nodeAddress, AllBoardsCommands cmd)
        {
            byte[] retArray = SendCommandGetAnswerWithoutRetries(channel, address, nodeAddress, cmd);
            return byteArray2string(retArray); // NULL terminated
        }
        #region Communication with subclasses and call back
        /// <summary>
        /// progress changed event is used for example to update eta on loading page
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;
        protected void ReportProgressChange(int percentage, string text)
        {
            this.OnProgressChanged(new ProgressChangedEventArgs(percentage, text));
        }
        /// <summary>
        /// protected method to make it easy for subclasses to report progress
        /// </summary>
        /// <param name="e"></param>
        protected void OnProgressChanged(ProgressChangedEventArgs e)
        {
            if (ProgressChanged != null)
                ProgressChanged(this, e);
        }
        /// <summary>
        /// send a command without receiving an answer
        /// if the channel is not defined (m_channel == null) or we are not "ok"=> skip
        /// </summary>
        /// <param name="command"></param>
        /// <param name="sCommand"></param>
        /// <param name="data"></param>
        protected void SendCommandNoWait(byte command, string sCommand, byte[] data, TimeSpan lockTime)
        {
            // Unlike SendCommand, this does not catch channel exceptions and never clears Ok.
            if ((m_channel != null) && Ok)
            {
                m_channel.SendCommandNoWait(BusAddress, NodeAddress, command, sCommand, data, lockTime);
            } 
        }
        /// <summary>
        /// Call back from ICommunicateLikeCondor to notify of a new errorMsg
        /// </summary>
        public event EventHandler<NewErrorMsgEventArgs> NewErrorMsg;
        /// <summary>
        /// overload for convenience reasons, an Exception-Object cannot be passed as a ref in a event handling routine (actually the compiler will complain about just that)
        /// </summary>
        /// <param name="ex"></param>
        protected void OnNewErrorMsg(Exception ex)
        {
            OnNewErrorMsg(ex.Message);
        }
        /// <summary>
        /// overload for convenience reasons, an Exception-Object cannot be passed as a ref in a event handling routine (actually the compiler will complain about just that)
        /// </summary>
        /// <param name="msg"></param>
        protected void OnNewErrorMsg(string msg)
        {
            OnNewErrorMsg(new ErrorMsgExtended { ErrorString = msg });
        }
        protected void OnNewErrorMsg(ErrorMsgExtended errorMsg)
        {
            // TypeName and Source are filled in here, overwriting any values the caller set, so
            // every message names the concrete board type and its display name.
            errorMsg.TypeName = GetType().Name;
            errorMsg.Source = Name;
            OnNewErrorMsg(new NewErrorMsgEventArgs(errorMsg));
        }
        /// <summary>
        /// protected method to make it easy for subclasses to report error messages
        /// </summary>
        /// <param name="e"></param>
        protected void OnNewErrorMsg(NewErrorMsgEventArgs e)
        {
            if (NewErrorMsg != null)
                NewErrorMsg(this, e);
        }
        #endregion

        #region static helper functions
        /// <summary>
        /// POD-type payid should be used, then it would no more be necessary to convert a byte[], no more need for ridiculous convertersByParset
        /// </summary>
        /// <param name="ba"></param>
        /// <returns></returns>
        public static string byteArray2string(byte[] ba)
        {
            // A null array gives "" rather than null, and zero bytes anywhere are dropped, not
            // just trailing ones. Each byte is cast straight to a char, so bytes above 0x7F become
            // Latin-1 characters.
            if (ba != null)
            {
                StringBuilder result = new StringBuilder();
                foreach (byte b in ba)
                {
                    if (b != (byte)0)
                        result.Append((char)b);
                }
                return result.ToString();
            }
            else
            {
                return "";
            }
        }
        #endregion
        #region destructor

        protected virtual void Dispose(bool disposing)
        {
            // Disposing only clears Ok, which makes all later sends on this board no-ops or null
            // results. The channel itself is left untouched.
            Ok = false;
        }
        #endregion
        #endregion

        public void Dispose()
        {
            // Trace output is flushed before Ok is cleared.
            Trace.Flush();
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        #region performance counters
        protected PerformanceCounter CommunicationProblemCounter = null;
        #endregion

        public abstract int MinimumVersion100 { get; }
        public abstract void Initialize();

        public static bool CommandMayBeLogged(EnDefaultNodeAddresses nodeAddress, byte command, byte[] data)
        {
            // BroadcastToAll uses the Gateway rules. Unknown addresses are always logged.
            switch (nodeAddress)
            {
                case EnDefaultNodeAddresses.Gateway:
                case EnDefaultNodeAddresses.BroadcastToAll: //yield to Gateway
                    return CondorControllerBoardGateway.CommandMayBeLogged(command);
                case EnDefaultNodeAddresses.Joystick:
                    return CondorControllerBoardJoystick.CommandMayBeLogged(command);
                case EnDefaultNodeAddresses.DualStageXY:
                case EnDefaultNodeAddresses.DualStageZP:
                case EnDefaultNodeAddresses.DualStageT:
                    return CondorControllerBoardDualStage.CommandMayBeLogged(command, data);
                case EnDefaultNodeAddresses.Head:
                    return CondorControllerBoardHead.CommandMayBeLogged(command);
                case EnDefaultNodeAddresses.ADC:
                    return CondorControllerBoardAdc.CommandMayBeLogged(command); 
                default:
                    return true;
            }
        }

        public static string Command2a(EnDefaultNodeAddresses nodeAddress, byte command, byte[] data)
        {
            string sCmd;
            try
            {
                {
                    // The common identification commands are recognised first, whatever the node,
                    // so every board type labels them the same way.
                    AllBoardsCommands all = (AllBoardsCommands)command;
                    if (all == AllBoardsCommands.GetSerial || all == AllBoardsCommands.GetDate || all == AllBoardsCommands.GetType || all == AllBoardsCommands.GetVersion)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(nodeAddress.ToString());
                        sb.Append(", ");
                        sb.Append(all.ToString());
                        if (AppendData(data))
                        {
                            sb.Append(", ");
                            sb.Append(WELRORA.UtilsManaged.Utils.byteArray2a(data));
                        }
                        return sb.ToString();
                    }
                }
                switch (nodeAddress)
                {
                    case EnDefaultNodeAddresses.Gateway:
                    case EnDefaultNodeAddresses.BroadcastToAll: //yield to Gateway
                        sCmd = ((CondorControllerBoardGateway.CommandsGateway)command).ToString();
                        break;
                    case EnDefaultNodeAddresses.Joystick:
                        sCmd = ((CondorControllerBoardJoystick.CommandsJoystick)command).ToString();
                        break;
                    case EnDefaultNodeAddresses.DualStageXY:
                    case EnDefaultNodeAddresses.DualStageZP:
                    case EnDefaultNodeAddresses.DualStageT:
                        // Dual-stage boards build the whole text themselves, including the data,
                        // so the shared data append below is skipped.
                        return CondorControllerBoardDualStage.Command2a(nodeAddress, command, data);
                    case EnDefaultNodeAddresses.Head:
                        sCmd = ((CondorControllerBoardHead.Commands)command).ToString();
                        break;
                    case EnDefaultNodeAddresses.ADC:
                        sCmd = ((CondorControllerBoardAdc.CommandsAdc)command).ToString();
                        break;
                    default:
                        // Unknown node addresses show the raw command byte in hex, e.g. 0x3C gives
                        // "3C".
                        sCmd = command.ToString("X2");
                        break;
                }
                StringBuilder sbCmd = new StringBuilder();
                sbCmd.Append(sCmd);
                if (AppendData(data))
                {
                    sbCmd.Append(", ");
                    sbCmd.Append(WELRORA.UtilsManaged.Utils.byteArray2a(data));
                }
                return sbCmd.ToString();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(ex));
                Trace.Flush();
                // If formatting fails, the text falls back to the node name plus the command in
                // hex, so a log line is still produced.
                return String.Format("{0}, {1:X2}", nodeAddress.ToString(), command);
            }
        }

        /// <summary>
        /// Data is shown only if at least one byte is nonzero. Null, empty and all-zero arrays are
        /// left out of the log text.
        /// </summary>
        public static bool AppendData (byte [] data)
        {
            if (data == null)
            {
                return false;   
            }
            else if (data.Length == 0 )
            {
                return false;  
            }
            else
            {
                foreach (byte b in data)
                {
                    if (b != 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        protected void SendCommand(byte command, string sCommand)
        {
            SendCommand(command, sCommand, null);
        }

        protected void SendCommand(byte command, string sCommand, byte[] data)
        {
            if ((m_channel != null) && Ok)
            {
                try
                {
                    // Only ExceptionForUI is caught here, and it disables the board. Any other
                    // exception from the channel reaches the caller and leaves Ok unchanged.
                    m_channel.SendCommand(BusAddress, NodeAddress, command, sCommand, data);
                }
                catch (ExceptionForUI ex1)
                {
                    OnNewErrorMsg(ex1.ErrorMsg);
                    Trace.WriteLine(string.Format("Communication disabled after sending '" + sCommand + "'"));
                    if (CommunicationProblemCounter != null)
                        CommunicationProblemCounter.Increment();
                    Ok = false;
                }
            }
        }

        protected byte[] SendCommandGetAnswer(byte command, string sCommand, bool ignoreTimeOuts = true)
        {
            return SendCommandGetAnswer(command, sCommand, null, ignoreTimeOuts);
        }

        protected byte[] SendCommandGetAnswer(byte command, string sCommand, byte[] data, bool ignoreTimeOuts = true)
        {
            // A null result means the channel is missing or the board is already disabled. No
            // command is sent in either case.
            if ((m_channel != null) && Ok)
            {
                try
                {
                    byte[] answer = m_channel.SendCommandGetAnswer(BusAddress, NodeAddress, command, sCommand, data, ignoreTimeOuts);
                    return answer;
                }
                catch (CondorCommunicationException)    //if app shuts down
                {
                    throw;
                }
                catch (ApplicationException ex1)
                {
                    Trace.WriteLine(Utils.DescribeException(ex1));
                    Trace.WriteLine(string.Format("Communication disabled after sending '{0}'", sCommand));
                    if (CommunicationProblemCounter != null)
                        CommunicationProblemCounter.Increment();
                    Ok = false;
                    throw new NoControllerBoardException(String.Format(CultureInfo.InvariantCulture, "No device at NodeAddress 0x{0:X2}", NodeAddress));
                }
            }
            else
            {
                return null;
            }
        }
    }
}
