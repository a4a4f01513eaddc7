/*
 * Maintenance task that runs a full touchdown through the MU, using a TouchdownParameters object
 * that is edited in its own control and saved in XML with type information.
 */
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
    public class MaintenanceTouchdownSensorMechanicalTest2 : MaintenanceTaskWithDurationMu
    {
        /// <summary>
        /// Null until it is set or read from XML; Execute passes it to the MU even when it is null.
        /// </summary>
        public TouchdownParameters TouchdownParameters { get; set; }

        public MaintenanceTouchdownSensorMechanicalTest2(MU mu) : base(mu) { }

        public override string Description
        {
            get { return "Maintenance touchdown sensor: Execute touchdown"; }
        }
        public override void Execute(ISensorController sensorController,
                                     IMoveZWithTDDetection moveZWithTDDetection,
                                     System.Threading.CancellationToken cancellationToken)
        {
            System.Diagnostics.Trace.WriteLine(GetType().Name + "." + WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction("Execute"));
            mu.ExecuteTouchdownSensorMechanicalTest2(sensorController, moveZWithTDDetection, TouchdownParameters, cancellationToken);
        }

        public override UIElement GetUIElement()
        {
            return new UserControlMaintenanceTouchdownSensorMechanicalTest2(this);
        }
        public override bool ReadXMLElement(string elementName, XmlReader reader)
        {
            if (elementName == "TouchdownParameters")
            {
                // The "as" cast turns a stored object of any other ITouchdownParameters type into
                // null rather than throwing.
                TouchdownParameters = reader.Read<ITouchdownParameters>() as TouchdownParameters;
                return true;
            }
            return base.ReadXMLElement(elementName, reader);
        }

        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            // When the property is null no element is written, so reading that file later leaves
            // it null.
            if (TouchdownParameters != null)
            {
                writer.XmlWriteWithTypeInfo("TouchdownParameters", TouchdownParameters);
            }
        }
    }
}
