namespace PRIDALIN.FabLink.VFLCommunication
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// Response to a host remote command. 
    /// This may create commands which is transmitted via HSMS.
    /// </summary>
    [ComVisible(true)]
    [Guid("BECB4018-2C99-4F67-88BB-4B623B8589A8")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IRemoteCommandACK))]
    [DataContract]

    public class RemoteCommandACK : SemiValue, IRemoteCommandACK
    {
        /// <summary>
        /// Backs ParametersACK. Each constructor sets it; the (format, ack, parameters) and (byte,
        /// parameters) constructors can leave it null when given null.
        /// </summary>
        private List<SemiValueTuple> parametersACK;

        /// <summary>
        /// Ctor of class
        /// </summary>
        public RemoteCommandACK() 
        {
            // An empty list rather than null, so AddParameter works on a default instance.
            this.parametersACK = new List<SemiValueTuple>();
        }

        /// <summary>
        /// Ctor of class
        /// </summary>
        /// <param name="format">Type</param>
        /// <param name="ack">The nack</param>
        /// <param name="parameters">Collection of parameters</param>
        public RemoteCommandACK(SemiType format, object ack, List<SemiValueTuple> parameters)
            : base(format, ack)
        {
            // The caller's list is stored by reference, so later changes to that list show up in
            // this acknowledge.
            parametersACK = parameters;
        }

        /// <summary>
        /// Constructor of <see cref="RemoteCommandACK"/>.
        /// </summary>
        /// <param name="valueRemoteCommandAcknowledge"></param>
        public RemoteCommandACK(RemoteCommandAcknowledgeCode valueRemoteCommandAcknowledge) 
            : this(Convert.ToByte(valueRemoteCommandAcknowledge)) { }

        /// <summary>
        /// Constructor of <see cref="RemoteCommandACK"/>.
        /// </summary>
        /// <param name="valueRemoteCommandAcknowledge"></param>
        public RemoteCommandACK(byte valueRemoteCommandAcknowledge)
        {
            // The list is set before the value so the object is fully initialized even if
            // SetValueU1 throws.
            this.parametersACK = new List<SemiValueTuple>();
            // The acknowledge code is stored as a U1 item in the SemiValue base.
            SetValueU1(valueRemoteCommandAcknowledge);
        }

        /// <summary>
        /// Constructor of <see cref="RemoteCommandACK"/>.
        /// </summary>
        /// <param name="valueRemoteCommandAcknowledge"></param>
        /// <param name="parameters"></param>
        public RemoteCommandACK(RemoteCommandAcknowledgeCode valueRemoteCommandAcknowledge, List<SemiValueTuple> parameters)
            : this(Convert.ToByte(valueRemoteCommandAcknowledge), parameters) { }

        /// <summary>
        /// Constructor of <see cref="RemoteCommandACK"/>.
        /// </summary>
        /// <param name="valueRemoteCommandAcknowledge"></param>
        /// <param name="parameters"></param>
        public RemoteCommandACK(byte valueRemoteCommandAcknowledge, List<SemiValueTuple> parameters)
        {
            // No empty list is created here, so a null parameters argument leaves ParametersACK
            // null and AddParameter would then throw.
            SetValueU1(valueRemoteCommandAcknowledge);
            parametersACK = parameters;
        }

        /// <summary>
        /// Gets or sets the command parameter / command parameter acknowledge pairs.
        /// According to your S2F42 client the parameters shall be added to message.
        /// </summary>
        /// <example>
        /// <code>
        /// RemoteCommandACK rcAck = (RemoteCommandACK)args.SemiValue;
        /// // add your code which handles the internal behavior of PP-SELECT
        /// rcAck.AddParameter("PPID", 0x00); // add ppid acknowledge to message
        /// </code>
        /// </example>
        [DataMember]
        [ComVisible(false)]
        public List<SemiValueTuple> ParametersACK {
            get 
            { 
                return parametersACK; 
            }
            set 
            { 
                parametersACK = value; 
            }
        } // parameters

        #region IRemoteCommandACK
        /// <summary>
        /// The COM view wraps the current list in a new SemiValueTupleList on each read.
        /// </summary>
        SemiValueTupleList IRemoteCommandACK.ParametersACK
        {
            get { return new SemiValueTupleList(this.parametersACK); }
        }

        /// <summary>
        /// Setting through COM copies the type and value into this instance and keeps the
        /// ParametersACK list.
        /// </summary>
        SemiValue IRemoteCommandACK.Value { get => this; set { Type = value.Type; Value = value.Value; } }
        #endregion

        /// <summary>
        /// Add a commandparameter - commandparameteracknowledge pair
        /// </summary>
        /// <param name="commandParameterName">Command parameter</param>
        /// <param name="commandParameterAcknowledge">Command parameter acknowlegde code</param>
        public void AddParameter(string commandParameterName, byte commandParameterAcknowledge)
        {
            // first value: name of command parameter
            // second value: ack of command parameter
            SemiValueTuple parameter = new SemiValueTuple();
            // Each pair is an ASCII name followed by a one-byte acknowledge code.
            parameter.FirstValue.SetValueA(commandParameterName);
            parameter.SecondValue.Type = SemiType.U1;
            parameter.SecondValue.Value = commandParameterAcknowledge;
            // Added through the property, so a list replaced via the setter receives the pair.
            ParametersACK.Add(parameter);
        }

        /// <summary>
        /// Add a commandparameter - commandparameteracknowledge pair
        /// </summary>
        /// <param name="commandParameterName">Command parameter</param>
        /// <param name="commandParameterAcknowledge">Command parameter acknowlegde code</param>
        public void AddParameter(string commandParameterName, RemoteCommandParameterAcknowledgeCode commandParameterAcknowledge)
        {
            // Convert.ToByte throws OverflowException if the enum's underlying value is outside 0
            // to 255.
            this.AddParameter(commandParameterName, Convert.ToByte(commandParameterAcknowledge));
        }
    }
}
