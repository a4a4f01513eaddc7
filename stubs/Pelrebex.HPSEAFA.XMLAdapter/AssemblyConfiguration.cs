// Stand-in for Pelrebex.HPSEAFA.XMLAdapter's configuration: the settings the IFX/HPS equipment
// interface (020) reads, written from its callers. They come from the XML file
// "Pelrebex.HPSEAFA.XMLAdapter.config" beside the program when it is there, else the defaults
// below. There is one configuration a process: what a caller changes in it (an interface's demo
// mode, host and ports) is what the transports it then creates read.
using System;
using System.IO;
using System.Xml.Serialization;

namespace Pelrebex.HPSEAFA.XMLAdapter
{
    public class Connection
    {
        [XmlAttribute] public string Host { get; set; } = "127.0.0.1";
        [XmlAttribute] public int Port { get; set; } = 8080;
    }

    public class AssemblyConfiguration
    {
        public const string FileName = "Pelrebex.HPSEAFA.XMLAdapter.config";

        /// <summary>"EA/FA" (TCP to the factory system) or "EAF" (the local EAF connector).</summary>
        public string ClientType { get; set; } = "EA/FA";
        public Connection[] Connections { get; set; } = new Connection[0];
        public int ListenerPort { get; set; }
        public bool KeepAlive { get; set; }
        /// <summary>Milliseconds to wait for an answer; 0 waits without limit.</summary>
        public int Timeout { get; set; } = 30000;
        public string EquipmentID { get; set; } = string.Empty;
        public string Operation { get; set; } = string.Empty;
        public bool DemoMode { get; set; }
        public string DemoDataPath { get; set; } = "Demo";
        public string EventDataPath { get; set; } = Path.Combine("Demo", "Events");
        public string RootMessageFolder { get; set; } = string.Empty;
        public string InvokeMessageFolder { get; set; } = "Invoke";
        public string OriginalMessageFolder { get; set; } = "Messages";
        public bool SplitMessageFolder { get; set; }

        private static readonly Lazy<AssemblyConfiguration> configuration = new Lazy<AssemblyConfiguration>(Read);

        public static AssemblyConfiguration GetConfiguration() => configuration.Value;

        private static AssemblyConfiguration Read()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
            if (!File.Exists(file))
            {
                return new AssemblyConfiguration();
            }
            using (var reader = File.OpenRead(file))
            {
                return (AssemblyConfiguration)new XmlSerializer(typeof(AssemblyConfiguration)).Deserialize(reader);
            }
        }
    }
}
