using System;
using System.Xml;
using System.Xml.Serialization;
using Alraro.Talranix.SecsLib.Gem.DataCollection;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.Alarms
{
    /// <summary>
    /// Specifies the EventArgs for the AlarmReportSendEvent of the AlarmModel
    /// </summary>
    public class AlarmReportSendEventArgs : SerializeEventArgs
    {
        /// <summary>
        /// The alarm to report
        /// </summary>
        public Alarm Alarm { get; private set; }
        /// <summary>
        /// False if the AlarmText remained unchanged. True otherwise
        /// </summary>
        public bool AlarmTextModified { get; set; }
        /// <summary>
        /// The modified new description of the alarm. 
        /// Shall be equal to Alarm.Description if AlarmTextModified equals False
        /// </summary>
        public string NewAlarmDescription { get; set; }

        /// <summary>
        /// Instantiates a new instance of AlarmReportSendEventArgs
        /// </summary>
        public AlarmReportSendEventArgs()
        {
        }

        /// <summary>
        /// Instantiates a new instance of AlarmReportSendEventArgs
        /// </summary>
        public AlarmReportSendEventArgs(Alarm alarm)
        {
            // The description starts as the alarm's own text, so it matches Alarm.Description
            // until a handler changes it and sets AlarmTextModified.
            Alarm = alarm;
            AlarmTextModified = false;
            NewAlarmDescription = alarm.Description;
        }

        /// <summary>
        /// Deserializes an instance of AlarmReportSendEventArgs
        /// </summary>
        public override void ReadXml(System.Xml.XmlReader reader)
        {
            // ReadXml must read in the same order WriteXml writes: the Alarm element first, then
            // AlarmTextModified, then NewAlarmDescription.
            XmlSerializer serializer = new XmlSerializer(typeof(Alarm));
            Alarm = (Alarm)serializer.Deserialize(reader);
            // bool.Parse accepts the "True" or "False" that bool.ToString writes in WriteXml.
            AlarmTextModified = bool.Parse(reader.ReadElementString("AlarmTextModified"));
            NewAlarmDescription = reader.ReadElementString("NewAlarmDescription");
        }

        /// <summary>
        /// Serializes an instance of AlarmReportSendEventArgs
        /// </summary>
        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Alarm));
            // The Alarm is written as a nested element through its own XmlSerializer, ahead of the
            // two plain elements.
            serializer.Serialize(writer, Alarm);
            writer.WriteElementString("AlarmTextModified", AlarmTextModified.ToString());
            writer.WriteElementString("NewAlarmDescription", NewAlarmDescription.ToString());
        }
    }
}
