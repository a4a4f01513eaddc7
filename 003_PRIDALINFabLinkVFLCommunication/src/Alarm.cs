namespace PRIDALIN.FabLink.VFLCommunication
{
    using System.Runtime.Serialization;

    /// <summary>An alarm (ALID, name, text) and whether it is set or cleared.</summary>
    [DataContract]
    public class Alarm : IAlarm
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool Set { get; set; }

        [DataMember]
        public uint Id { get; set; }

        [DataMember]
        public string Text { get; set; }
    }
}
