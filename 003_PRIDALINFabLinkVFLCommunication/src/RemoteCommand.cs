namespace PRIDALIN.FabLink.VFLCommunication
{
    using System;
    using System.Linq.Expressions;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Encapsulates a remote command. 
    /// </summary>
    /// <example>
    /// <code>
    /// // original format:
    /// private static final short S2F41 = 0x0202;
    /// 'S','2','F','4','1' W 
    /// 	L: n 
    /// 		<A <CMD>>/<A <PPID>>  
    /// 		L: n 
    /// 			L: 2 
    /// 				<A < PARAMETER_NAME >> 
    /// 				<Exx <PARAMETER_VALUE>> 
    /// 			. 
    /// 			. 
    /// 			. 
    /// 		.
    /// </code>
    /// Accordingly to <see cref="SemiValue"/> you can set the Remote Command in different ways.
    /// </example>
    [ComVisible(true)]
    [Guid("D3550EA2-62F1-45B8-B024-898F290407C8")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IRemoteCommand))]
    [DataContract]
    public class RemoteCommand : SemiValue, IRemoteCommand
    {
        /// <summary>
        /// Actual parameter list
        /// </summary>
        [DataMember]
        [ComVisible(false)]
        public List<SemiValueTuple> Parameters { get; set; } = new List<SemiValueTuple>();

        /// <summary>
        /// holds the name of the command
        /// </summary>
        public string Name { get => this.Value.ToString(); }

        /// <summary>
        /// Gets the type of the command name
        /// </summary>
        public SemiType NameType { get => this.Type; }

        /// <inheritdoc />
        SemiValueTupleList IRemoteCommand.Parameters => new SemiValueTupleList(this.Parameters);

        /// <summary>
        /// Built once on first use and then cached. Changes made to Parameters afterwards are not
        /// reflected in it.
        /// </summary>
        private RemoteCommandParameterList parameterList;

        /// <summary>
        /// Lazily creates the cached list from the Parameters present at first access, so both
        /// acknowledge methods work on the same snapshot.
        /// </summary>
        private RemoteCommandParameterList InitializedParameterList =>
            parameterList ?? (parameterList = new RemoteCommandParameterList(this.Parameters.ToRemoteCommandParameters()));

        /// <summary>
        /// The default command parameter list of the command
        /// </summary>
        IRemoteCommandParameterList IRemoteCommand.ParametersList => this.InitializedParameterList;

        /// <inheritdoc />
        IRemoteCommandACK IRemoteCommand.CreateAcknowledgeAutomatic()
        {
            // The acknowledge is built from the cached parameter list, so it matches the
            // parameters seen at first access.
            return this.InitializedParameterList.Parameters.CreateAcknowledge();
        }

        /// <inheritdoc />
        IRemoteCommandACK IRemoteCommand.CreateAcknowledgeCustom(byte customAcknowledge)
        {
            // Same as the automatic variant, but the caller supplies the acknowledge code.
            return this.InitializedParameterList.Parameters.CreateAcknowledge(customAcknowledge);
        }

        /// <inheritdoc />
        SemiValue IRemoteCommand.Value { get => this; set { Type = value.Type; Value = value.Value; } }
    }
}
