using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.BaseClasses
{
    /// <summary>
    /// Watches the temperature of one monitoree (e.g. the sensor in use), read every Interval
    /// seconds: below HotTemperature it is Cold, from HotTemperature Hot and from
    /// TooHotTemperature TooHot. A change of state raises TemperatureStateChanged. The limits and
    /// interval are stored as XML with the owner's configuration.
    /// </summary>
    public class MonitorTemperature : IMonitorTemperature, IXmlSerializable
    {
        private const int maxNrOfReadingsInCourse = 100;

        private readonly Queue<string> course = new Queue<string>();
        private string monitoree;
        private bool monitoreeSupportsTemperatureMeasuring;
        private TemperatureState? lastState;

        public event EventHandler<TemperatureStateChangedEventArgs> TemperatureStateChanged;

        /// <summary>Seconds between two readings.</summary>
        public double Interval { get; set; } = 10;

        /// <summary>[°C] from which the temperature is Hot.</summary>
        public double HotTemperature { get; set; } = 50;

        /// <summary>[°C] from which the temperature is TooHot.</summary>
        public double TooHotTemperature { get; set; } = 60;

        /// <summary>
        /// The readings so far, one line each.
        /// </summary>
        public UIElement UserControl
        {
            get { return new TextBlock { Text = GetTemperatureCourse(), Margin = new Thickness(4) }; }
        }

        public TemperatureState EvaluateTemperature(double temperature)
        {
            TemperatureState state = temperature >= TooHotTemperature ? TemperatureState.TooHot
                : temperature >= HotTemperature ? TemperatureState.Hot
                : TemperatureState.Cold;

            lock (course)
            {
                course.Enqueue(string.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss} {1,6:F2} [°C] {2}", DateTime.Now, temperature, state));
                while (course.Count > maxNrOfReadingsInCourse)
                {
                    course.Dequeue();
                }
            }

            if (lastState != state)
            {
                lastState = state;
                TemperatureStateChanged?.Invoke(this, new TemperatureStateChangedEventArgs(monitoree, new TemperatureAndState(temperature, state)));
            }
            return state;
        }

        public string GetTemperatureCourse()
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Format("{0} (temperature measured: {1})", monitoree, monitoreeSupportsTemperatureMeasuring));
            lock (course)
            {
                foreach (var reading in course)
                {
                    sb.AppendLine(reading);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// A new monitoree starts with an empty course and no state.
        /// </summary>
        public void SetMonitoree(string monitoree, bool monitoreeSupportsTemperatureMeasuring)
        {
            this.monitoree = monitoree;
            this.monitoreeSupportsTemperatureMeasuring = monitoreeSupportsTemperatureMeasuring;
            lock (course)
            {
                course.Clear();
            }
            lastState = null;
        }

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the settings up to the end of the element the reader stands on.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string elementName = reader.Name;
                    switch (elementName)
                    {
                        case "Interval":
                            Interval = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            break;
                        case "HotTemperature":
                            HotTemperature = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            break;
                        case "TooHotTemperature":
                            TooHotTemperature = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            break;
                        default:
                            XmlUtils.HandleUnhandledElement(reader, elementName, GetType());
                            break;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                {
                    return;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Interval", Interval.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("HotTemperature", HotTemperature.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TooHotTemperature", TooHotTemperature.ToString("R", CultureInfo.InvariantCulture));
        }

        #endregion
    }
}
