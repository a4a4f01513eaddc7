/*
 * Maintenance task that moves the Z axis a set distance from the touchdown start position and back
 * again at one speed. Both values are edited in its control and kept in XML through matching
 * element names in ReadXMLElement and WriteXml.
 */
using System.Globalization;
using System.Windows;
using System.Xml;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public class MaintenanceTouchdownSensorMechanicalTest3 : MaintenanceTaskWithDurationMu
    {
        /// <summary>
        /// Both values default to 10E-6 (0.00001); the same speed is used for the outward and the
        /// return move.
        /// </summary>
        public double TouchdownSensorMoveBelowSurfaceDistance { get; set; } = 10E-6;
        public double TouchdownSensorMoveBelowSurfaceTestSpeed { get; set; } = 10E-6;

        public MaintenanceTouchdownSensorMechanicalTest3(MU mu) : base(mu) { }

        public override string Description
        {
            get { return "Maintenance touchdown sensor: Move below surface"; }
        }
        public override void Execute(ISensorController sensorControllerDummy,
                                     IMoveZWithTDDetection moveZWithTDDetection,
                                     System.Threading.CancellationToken cancellationToken)
        {
            System.Diagnostics.Trace.WriteLine(GetType().Name + "." + WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction("Execute"));
            // The start position is reached before startZ is read, so the offset is measured from
            // there.
            moveZWithTDDetection.MoveToStartPositionTouchdownTest();
            cancellationToken.ThrowIfCancellationRequested();

            Utils.ReportProgress("Move below surface started");

            // The casts throw InvalidCastException if the mover does not implement IMoveZ.
            // Example: startZ 0.002 and distance 10E-6 give a target of 0.00201, after which the
            // axis goes back to 0.002.
            var startZ = ((IMoveZ)moveZWithTDDetection).GetZPosition(true);
            ((IMoveZ)(moveZWithTDDetection)).MoveZ(startZ + TouchdownSensorMoveBelowSurfaceDistance, TouchdownSensorMoveBelowSurfaceTestSpeed);
            // A cancel during the outward move throws here and leaves the axis at the offset
            // position; after this check the return move runs without a further check.
            cancellationToken.ThrowIfCancellationRequested();
            ((IMoveZ)(moveZWithTDDetection)).MoveZ(startZ, TouchdownSensorMoveBelowSurfaceTestSpeed);
            Utils.ReportProgress("Move below surface finished (back at original position)");
        }

        public override UIElement GetUIElement()
        {
            return new UserControlMaintenanceTouchdownSensorMechanicalTest3(this);
        }
        public override bool ReadXMLElement(string elementName, XmlReader reader)
        {
            switch (elementName)
            {
                case "TouchdownSensorMoveBelowSurfaceDistance":
                    TouchdownSensorMoveBelowSurfaceDistance = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    return true;
                case "TouchdownSensorMoveBelowSurfaceTestSpeed":
                    // Parsing uses invariant culture, and text that is not a number throws
                    // FormatException.
                    TouchdownSensorMoveBelowSurfaceTestSpeed = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    return true;

                default:
                    return base.ReadXMLElement(elementName, reader);
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            writer.WriteElementString("TouchdownSensorMoveBelowSurfaceDistance",
                                      TouchdownSensorMoveBelowSurfaceDistance.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("TouchdownSensorMoveBelowSurfaceTestSpeed",
                                      TouchdownSensorMoveBelowSurfaceTestSpeed.ToString("R", CultureInfo.InvariantCulture));
        }

    }
}
