namespace PRIDALIN.FabLink.VFLCommunication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// One parameter (CPNAME, CPVAL) of a received remote command, with the acknowledge code
    /// (CPACK) the equipment gives it. A list value (L) of name/value tuples holds nested
    /// parameters.
    /// </summary>
    public class RemoteCommandParameter : IRemoteCommandParameter
    {
        private readonly SemiValueTuple tuple;
        private RemoteCommandParameterList parameterList;

        public RemoteCommandParameter(SemiValueTuple tuple)
        {
            this.tuple = tuple ?? throw new ArgumentNullException(nameof(tuple));
        }

        public string Name => tuple.FirstValue?.Value?.ToString();

        public SemiType NameType => tuple.FirstValue?.Type ?? SemiType.A;

        public SemiValue Value { get => tuple.SecondValue; set => tuple.SecondValue = value; }

        public byte AcknowledgeCode { get; set; }

        public IRemoteCommandParameterList ParameterList =>
            parameterList ?? (parameterList = new RemoteCommandParameterList(
                (Value?.Value as IEnumerable<SemiValueTuple>).ToRemoteCommandParameters()));
    }

    public class RemoteCommandParameterList : IRemoteCommandParameterList
    {
        public RemoteCommandParameterList(IEnumerable<RemoteCommandParameter> parameters)
        {
            Parameters = new List<RemoteCommandParameter>(parameters ?? Enumerable.Empty<RemoteCommandParameter>());
        }

        public List<RemoteCommandParameter> Parameters { get; }

        public int Count => Parameters.Count;

        public RemoteCommandParameter this[int index] => index >= 0 && index < Parameters.Count ? Parameters[index] : null;
    }

    internal static class RemoteCommandParameterExtensions
    {
        public static IEnumerable<RemoteCommandParameter> ToRemoteCommandParameters(this IEnumerable<SemiValueTuple> tuples)
        {
            return tuples == null ? Enumerable.Empty<RemoteCommandParameter>() : tuples.Select(t => new RemoteCommandParameter(t)).ToList();
        }

        /// <summary>
        /// HCACK 0 (Ok) when every parameter has CPACK 0, else 3 (ParameterInvalid); the list names
        /// each parameter with a CPACK other than 0.
        /// </summary>
        public static RemoteCommandACK CreateAcknowledge(this IEnumerable<RemoteCommandParameter> parameters)
        {
            bool allOk = parameters.All(p => p.AcknowledgeCode == 0);
            return parameters.CreateAcknowledge((byte)(allOk ? RemoteCommandAcknowledgeCode.Ok : RemoteCommandAcknowledgeCode.ParameterInvalid));
        }

        /// <summary>The given HCACK, with each parameter whose CPACK is not 0.</summary>
        public static RemoteCommandACK CreateAcknowledge(this IEnumerable<RemoteCommandParameter> parameters, byte acknowledge)
        {
            var ack = new RemoteCommandACK(acknowledge);
            foreach (var parameter in parameters.Where(p => p.AcknowledgeCode != 0))
            {
                ack.AddParameter(parameter.Name, parameter.AcknowledgeCode);
            }
            return ack;
        }
    }
}
