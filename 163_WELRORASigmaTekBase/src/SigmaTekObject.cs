using System;
using System.Globalization;
using WELRORA.UtilsManaged45;

namespace WELRORA.SigmaTek.Base
{
    /// <summary>
    /// One variable of a server (an object) on a SigmaTek PLC, addressed as "Server.Object". It
    /// holds the value last read from the PLC or written to it; Update(uint) takes a raw 32-bit
    /// value from the PLC and derived classes give it their own type.
    /// </summary>
    public class SigmaTekObject : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Format for enum values: the raw value as 8 hex digits, then the name.
        /// </summary>
        protected const string formatEnums = "0x{0:X08} (= {1})";

        /// <summary>
        /// Name of the variable within its server.
        /// </summary>
        public string ObjectName { get; set; }

        /// <summary>
        /// "Server.Object"; set when the address is resolved.
        /// </summary>
        public string FullName { get; private set; }

        /// <summary>
        /// Address on the PLC; 0 until resolved.
        /// </summary>
        public uint Address { get; private set; }

        /// <summary>
        /// Type of the value on the PLC (informative).
        /// </summary>
        public Type Type { get; set; } = typeof(uint);

        /// <summary>
        /// When false the object is written only and never read back from the PLC.
        /// </summary>
        public bool Monitor { get; set; } = true;

        /// <summary>
        /// When true the object is put in the refresh list, which reports each change.
        /// </summary>
        public bool MonitorContinuously { get; set; }

        /// <summary>
        /// Name of the server, kept for reading the object by its path.
        /// </summary>
        protected string ServerName { get; private set; }

        private uint _value;

        public uint Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        /// <summary>
        /// Takes a raw value from the PLC.
        /// </summary>
        public virtual void Update(uint uiData)
        {
            Value = uiData;
        }

        /// <summary>
        /// Reads the object from the PLC and takes its value. With readIfNeeded an object in the
        /// refresh list is not read, since the list keeps it up to date.
        /// </summary>
        public void Update(SigmaTekBase sigmaTekBase, bool readIfNeeded = true, bool logMessage = true)
        {
            if (readIfNeeded && MonitorContinuously)
            {
                return;
            }
            Read(sigmaTekBase, logMessage);
        }

        protected virtual void Read(SigmaTekBase sigmaTekBase, bool logMessage)
        {
            Update(sigmaTekBase.ServerRead(FullName, logMessage));
        }

        /// <summary>
        /// Gives the object its full name "serverName.ObjectName" and looks up its address on the
        /// PLC.
        /// </summary>
        public void ResolveObjectAddress(string serverName, SigmaTekBase sigmaTekBase)
        {
            ServerName = serverName;
            FullName = string.IsNullOrEmpty(serverName) ? ObjectName : serverName + "." + ObjectName;
            Address = sigmaTekBase.GetServerAddress(FullName);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} (= 0x{0:X08})", Value);
        }
    }

    public class SigmaTekObjectInt : SigmaTekObject
    {
        private int _value;

        public SigmaTekObjectInt()
        {
            Type = typeof(int);
        }

        public new int Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        /// <summary>
        /// The 32 bits are taken as a signed value, so 0xFFFFFFFF is -1.
        /// </summary>
        public override void Update(uint uiData)
        {
            Value = unchecked((int)uiData);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} (= 0x{1:X08})", Value, unchecked((uint)Value));
        }
    }

    public class SigmaTekObjectUInt : SigmaTekObject
    {
        private uint _value;

        public new uint Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public override void Update(uint uiData)
        {
            Value = uiData;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} (= 0x{0:X08})", Value);
        }
    }

    /// <summary>
    /// A signed 32-bit value on the PLC held as a double, so scaling to SI units keeps fractions.
    /// </summary>
    public class SigmaTekObjectDouble : SigmaTekObject
    {
        private double _value;

        public SigmaTekObjectDouble()
        {
            Type = typeof(int);
        }

        public new double Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public override void Update(uint uiData)
        {
            Value = unchecked((int)uiData);
        }

        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A flag on the PLC: any value other than 0 is true.
    /// </summary>
    public class SigmaTekObjectBoolean : SigmaTekObject
    {
        private bool _value;

        public SigmaTekObjectBoolean()
        {
            Type = typeof(bool);
        }

        public new bool Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public override void Update(uint uiData)
        {
            Value = uiData != 0;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    /// <summary>
    /// A string object on the PLC (String2 class), read from its data member
    /// "Server\Object.Data" rather than as a 32-bit value.
    /// </summary>
    public class SigmaTekObjectString2 : SigmaTekObject
    {
        private string _value;

        public SigmaTekObjectString2()
        {
            Type = typeof(string);
        }

        public new string Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        protected override void Read(SigmaTekBase sigmaTekBase, bool logMessage)
        {
            Value = sigmaTekBase.ServerReadString($"{ServerName}\\{ObjectName}.Data");
        }

        public override string ToString()
        {
            return $"'{Value}'";
        }
    }
}
