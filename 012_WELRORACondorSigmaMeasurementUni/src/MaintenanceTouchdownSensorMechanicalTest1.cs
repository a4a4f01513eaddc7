/*
 * Maintenance task that runs the MU's first mechanical touchdown test with a distance, a speed and
 * a threshold that can be edited and are saved as XML. Execute forwards the three values unchanged
 * to the MU, GetUIElement returns their editor, and ReadXMLElement and WriteXml keep them in the
 * task's configuration by matching element names.
 */
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public class MaintenanceTouchdownSensorMechanicalTest1 : MaintenanceTaskWithDurationMu
    {
        /// <summary>
        /// These defaults apply until a saved value is read: 3E-3 (0.003) for the distance, 50E-3
        /// (0.05) for the speed and 10 for the threshold.
        /// </summary>
        public double TouchdownSensorMoveDownInTheAirDistance { get; set; } = 3E-3;
        public double TouchdownSensorMoveDownInTheAirTestSpeed { get; set; } = 50E-3;
        public int Threshold { get; set; } = 10;

        public MaintenanceTouchdownSensorMechanicalTest1(MU mu) : base(mu) { }

        public override string Description
        {
            get { return "Maintenance touchdown sensor: Mechanical test, move up/down in the air"; }
        }
        public override void Execute(ISensorController sensorControllerDummy,
                                     IMoveZWithTDDetection moveZWithTDDetection,
                                     System.Threading.CancellationToken cancellationToken)
        {
            Trace.WriteLine(GetType().Name + "." + Utils45.GetNameOfCallingFunction("Execute"));
            // The values are not checked here, so zero or negative values reach the MU unchanged.
            mu.ExecuteTouchdownSensorMechanicalTest1(moveZWithTDDetection,
                                                     TouchdownSensorMoveDownInTheAirDistance,
                                                     TouchdownSensorMoveDownInTheAirTestSpeed, 
                                                     Threshold, 
                                                     cancellationToken);
        }

        public override UIElement GetUIElement()
        {
            // The control receives this same instance, not a copy of its values.
            return new UserControlMaintenanceTouchdownSensorMechanicalTest1(this);
        }
        public override bool ReadXMLElement(string elementName, XmlReader reader)
        {
            switch (elementName)
            {
                case "TouchdownSensorMoveDownInTheAirDistance":
                    // Invariant culture makes "0.003" parse the same under any locale; text that
                    // is not a number throws FormatException out of the read.
                    TouchdownSensorMoveDownInTheAirDistance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    return true;
                case "TouchdownSensorMoveDownInTheAirTestSpeed":
                    TouchdownSensorMoveDownInTheAirTestSpeed = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    return true;
                case "Threshold":
                    Threshold = int.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    return true;

                default:
                    return base.ReadXMLElement(elementName, reader);
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // Base elements are written first. The names here must match the cases in
            // ReadXMLElement, and "R" makes each double read back equal to the value written.
            base.WriteXml(writer);
            writer.WriteElementString("TouchdownSensorMoveDownInTheAirDistance",
                                      TouchdownSensorMoveDownInTheAirDistance.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TouchdownSensorMoveDownInTheAirTestSpeed",
                                      TouchdownSensorMoveDownInTheAirTestSpeed.ToString("R", CultureInfo.InvariantCulture));            
            writer.WriteElementString("Threshold",
                                      Threshold.ToString(CultureInfo.InvariantCulture));
        }
    }
}
