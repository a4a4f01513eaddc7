/*
 * Reads the PLC's status and identification data through the SigmaTek gateway: supply, battery,
 * temperature and fan health, CPU type and details, serial number and application name. The
 * constructor registers these objects in allServerObjects, and Parse routes each incoming value to
 * UpdateObject. The typed nested objects turn raw numbers into enum values and raise
 * PropertyChanged only on change. Initialize throws if the 24 V supply or the battery is not OK,
 * and AssertApplicationName throws if the running application's name differs from the expected
 * one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaTek.Base
{
    public class PLC_Info : SigmaTekServer
    {
        private readonly SigmaTekBase sigmaTekBase;

        /// <summary>
        /// CPU type codes as read into WhoAmI; the trailing comments give each value in decimal. A
        /// number not listed here still converts by cast and then prints as the bare number.
        /// </summary>
        public enum DM_CPU_Types : UInt32
        {
            CPUNotIdentified      = 0x00000u, // 0000
            IPC_Text_CPU          =	0x00001u, // 0001
            IPC_800_CPU           = 0x00002u, // 0002
            IPC_1024_CPU          =	0x00003u, // 0003
            PCD_CPU               = 0x00004u, // 0004
            DSE_CPU               =	0x00005u, // 0005
            DCP_CPU               =	0x00006u, // 0006
            DCC080_CPU            = 0x00007u, // 0007
            DCP645_CPU            = 0x00008u, // 0008
            AK500_CPU             =	0x00009u, // 0009
            TSTROM_CPU            = 0x0000Au, // 0010
            NoCPU_11              = 0x0000Bu, // 0011
            NoCPU_12              = 0x0000Cu, // 0012
            NoCPU_13              = 0x0000Du, // 0013
            NoCPU_14              = 0x0000Eu, // 0014
            NoCPU_15              = 0x0000Fu, // 0015
            ELAN_CPU              =	0x00010u, // 0016
            ELAN800_CPU           = 0x00011u, // 0017
            WINPC_CPU             = 0x00012u, // 0018
            TERMINAL_CPU          =	0x00013u, // 0019
            DTC281_CPU            = 0x00014u, // 0020
            ELAN_TEXT_CPU         = 0x00015u, // 0021
            ELAN_800_CPU          = 0x00016u, // 0022
            ETT321_CPU            = 0x00017u, // 0023
            HERZ_CPU              =	0x00018u, // 0024
            ETT261_CPU            = 0x00019u, // 0025
            ETT431_CPU            = 0x0001Au, // 0026
            WIN_PC98_CPU          =	0x0001Bu, // 0027
            WINPC_NT_CPU          = 0x0001Cu, // 0028
            WINIPC_98_CPU         =	0x0001Du, // 0029
            WINIPC_NT_CPU         =	0x0001Eu, // 0030
            IPC_320_CPU           =	0x0001Fu, // 0031
            C_IPC_CPU             = 0x00020u, // 0032
            NoCPU_33              = 0x00021u, // 0033
            RK500_CPU             =	0x00022u, // 0034
            CCL721_CPU            = 0x00023u, // 0035
            CCL911_CPU            =	0x00024u, // 0036
            BDF2000_CPU           = 0x00025u, // 0037
            StandardPC_CPU        =	0x00026u, // 0038
            CCL081CET_CPU         = 0x00027u, // 0039
            CCL081_CPU            = 0x00028u, // 0040
            CCL722_CPU            = 0x00029u, // 0041
            DCL642_CPU            = 0x0002Au, // 0042
            Teachbox_CPU          =	0x0002Bu, // 0043
            DTC081_CPU            = 0x0002Cu, // 0044
            DTC081_IP_CPU         =	0x0002Du, // 0045
            ETV_CPU               = 0x0002Eu, // 0046
            HZS511_CPU            =	0x0002Fu, // 0047
            AUW11X_CPU            =	0x00030u, // 0048
            BDF2000_USB_CPU       =	0x00031u, // 0049
            DTC101_CPU            = 0x00032u, // 0050
            HZS515_CPU            =	0x00033u, // 0051
            CCP511_CPU            =	0x00034u, // 0052
            ETVEDGE_CPU           =	0x00035u, // 0053
            ARM_IMX6_CPU          = 0x10001u  // 65537
        }

        

        /// <summary>
        /// Holds the value as DM_CPU_Types instead of a raw number, so ToString can show the enum
        /// name next to the number.
        /// </summary>
        public class SigmaTekObjectDM_CPU_Types : SigmaTekObject
        {
            private DM_CPU_Types _value;
            public DM_CPU_Types Value
            {
                get => _value;
                set
                {
                    // PropertyChanged fires only when the value really changes.
                    if (_value != value)
                    {
                        _value = value;
                        OnPropertyChanged(nameof(Value));
                    }
                }
            }

            public SigmaTekObjectDM_CPU_Types()
            {
                Type = typeof(DM_CPU_Types);
            }

            /// <summary>
            /// The raw number is cast without a range check: 0x10001 becomes ARM_IMX6_CPU, while
            /// 0x3F becomes an unnamed value.
            /// </summary>
            public override void Update(uint uiData)
            {
                this.Value = (DM_CPU_Types)uiData;
            }

            public override string ToString()
            {
                // Passes the raw number first and the enum value second to the shared formatEnums
                // pattern.
                return string.Format(formatEnums, (uint)Value, Value);
            }
        }

        /// <summary>
        /// Follows the same pattern as SigmaTekObjectDM_CPU_Types for the IO_FLAG state, but every
        /// change is also written to the trace output.
        /// </summary>
        public class SigmaTekObjectState : SigmaTekObject
        {
            private IO_FLAG _value;
            public IO_FLAG Value
            {
                get => _value;
                set
                {
                    if (_value != value)
                    {
                        _value = value;
                        Trace.WriteLine($"State = {Value}");
                        OnPropertyChanged(nameof(Value));
                    }
                }
            }

            /// <summary>
            /// Casts the raw number to IO_FLAG without a check.
            /// </summary>
            public override void Update(uint uiData)
            {
                this.Value = (IO_FLAG)uiData;
            }

            public override string ToString()
            {
                return string.Format(formatEnums, (uint)Value, Value);
            }
        }

        public override UIElement UIElementManualControl
        {
            // Builds a new control bound to this server on each read.
            get => new UserControlPLC_Info { DataContext = this };
        }

        /// <summary>
        /// Type is set here because SigmaTekObjectState has no constructor that sets it.
        /// </summary>
        public SigmaTekObjectState State { get; private set; } = new SigmaTekObjectState() { ObjectName = "State", Type = typeof(IO_FLAG) };
        public SigmaTekObjectUInt XilinxVersion { get; private set; }= new SigmaTekObjectUInt { ObjectName = "XilinxVersion", Type = typeof(String) };
        /// <summary>
        /// BatteryOk, Supply24VOk, TemperatureOk and FanOk are monitored continuously; the other
        /// objects use the default.
        /// </summary>
        public SigmaTekObjectBoolean BatteryOk { get; private set; } = new SigmaTekObjectBoolean { ObjectName = "BatteryOk", MonitorContinuously = true };
        public SigmaTekObjectBoolean Supply24VOk { get; private set; } = new SigmaTekObjectBoolean() { ObjectName = "Supply24VOk", MonitorContinuously = true };
        public SigmaTekObjectUInt TemperatureOk { get; private set; } = new SigmaTekObjectUInt() { ObjectName = "TemperatureOk", MonitorContinuously = true };
        public SigmaTekObjectUInt CPUTemperature { get; private set; } = new SigmaTekObjectUInt() { ObjectName = "CPUTemperature" };
        public SigmaTekObjectUInt FanOk { get; private set; } = new SigmaTekObjectUInt() { ObjectName = "FanOk", MonitorContinuously = true };
        /// <summary>
        /// The server object names differ from the property names: SerNum reads String0, CPU_Name
        /// reads String1 and ApplicationName reads AppliName.
        /// </summary>
        public SigmaTekObjectString2 SerNum { get; private set; } = new SigmaTekObjectString2() { ObjectName = "String0" };
        public SigmaTekObjectDM_CPU_Types WhoAmI { get; private set; } = new SigmaTekObjectDM_CPU_Types { ObjectName = "WhoAmI" };
        public SigmaTekObjectString2 CPU_Name { get; private set; } = new SigmaTekObjectString2() { ObjectName = "String1" };
        public SigmaTekObject CPUIDString { get; private set; } = new SigmaTekObject { ObjectName = "CPUIDString", Type = typeof(string) };

        public SigmaTekObjectInt CPUModel { get; private set; } = new SigmaTekObjectInt { ObjectName = "CPUModel" };
        public SigmaTekObjectInt CPUStepping { get; private set; } = new SigmaTekObjectInt { ObjectName = "CPUStepping" };
        public SigmaTekObjectInt CPUType { get; private set; } = new SigmaTekObjectInt { ObjectName = "CPUType" };
        public SigmaTekObjectInt CPUFamily { get; private set; } = new SigmaTekObjectInt { ObjectName = "CPUFamily" };
        public SigmaTekObjectUInt CPUFeatures { get; private set; } = new SigmaTekObjectUInt { ObjectName = "CPUFeatures" };
        public SigmaTekObjectString2 ApplicationName { get; private set; } = new SigmaTekObjectString2() { ObjectName = "AppliName" };
        public SigmaTekObjectUInt ProjectRevision { get; private set; } = new SigmaTekObjectUInt() { ObjectName = "ProjectRevision" };
        public SigmaTekObjectString2 CPUBoardName { get; private set; } = new SigmaTekObjectString2() { ObjectName = "CPUBoard" };
        public SigmaTekObjectInt GetSysInfoID { get; private set; } = new SigmaTekObjectInt() { ObjectName = "GetSysInfoID" };
        public SigmaTekObjectInt SysInfoType { get; private set; } = new SigmaTekObjectInt() { ObjectName = "SysInfoType" };
        public SigmaTekObjectInt SysInfoValue { get; private set; } = new SigmaTekObjectInt() { ObjectName = "SysInfoValue" };
        public SigmaTekObjectString2 SysInfoString { get; private set; } = new SigmaTekObjectString2() { ObjectName = "SysInfo" };
        
        public PLC_Info(SigmaTekBase sigmaTekBase)
        {
            // Keeps the gateway for Parse and AssertApplicationName.
            this.sigmaTekBase = sigmaTekBase;

            allServerObjects = new List<SigmaTekObject>
            {
                State,
                XilinxVersion,
                BatteryOk,
                Supply24VOk,
                TemperatureOk,
                CPUTemperature,
                FanOk,
                SerNum,
                WhoAmI,
                CPU_Name,
                CPUIDString,
                CPUModel,
                CPUStepping,
                CPUType,
                CPUFamily,
                CPUFeatures,
                ApplicationName,
                ProjectRevision
            };
        }

        public override void Initialize(SigmaTekBase sigmaTekBase, string format)
        {
            // Base initialization runs first, and the checks then use whatever values Supply24VOk
            // and BatteryOk hold after it. The supply is checked before the battery, so when both
            // are bad only the 24 V error is thrown.
            base.Initialize(sigmaTekBase, format);

            if (!Supply24VOk.Value)
            {
                throw new SigmaTekException("24V power supply not OK on '" + sigmaTekBase.deviceName + "'", ApplicationErrors.Supply24VNotOk);
            }
            if (!BatteryOk.Value)
            {
                throw new SigmaTekException("Battery not OK on '" + sigmaTekBase.deviceName + "'", ApplicationErrors.BatteryNotOk);
            }
        }

        public void AssertApplicationName(string expectedApplicationName)
        {
            // Reads the name directly from the server path, not from the ApplicationName object;
            // with a ServerName of Info the path is Info\AppliName.Data.
            String applicationName = sigmaTekBase.ServerReadString(string.Format("{0}\\AppliName.Data", ServerName));
            // The comparison is exact and case-sensitive. A null read also counts as a mismatch
            // unless the expected name is null too.
            if (applicationName != expectedApplicationName)
            {
                throw new SigmaTekException("'" + sigmaTekBase.deviceName + "': This system is configured for a '" + expectedApplicationName +
                    "' SigmaTek PLC application. This PLC runs a '" + applicationName + "' application", ApplicationErrors.WrongApplicationName)
                    { ShowInMessageBox = true };
            }
        }

        public override void Parse(string format, string variableName, string objectName, uint value)
        {
            // Hands each value, together with the stored gateway, to UpdateObject.
            UpdateObject(sigmaTekBase, format, variableName, objectName, value);
        }


    }
}
