/*
 * Models a calibration run of a sensor assembly and saves and loads it as XML by hand through
 * IXmlSerializable. CalibrationMeasurements is the root object. InitCalibrationMeasurements resets
 * it and picks a calibration method from the machine's available methods for the assembly and
 * calibration type. The Add and Del methods grow or shrink its two lists of per-lift readings, and
 * Set fills in the certificate number, engineer and software version. WriteXml emits the scalar
 * elements, then a container of CalibrationMeasurement items and one of TemperatureMeasurement
 * items. ReadXml walks the same stream and hands each item element to that item's own ReadXml,
 * which reads up to the item's end tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.CommunicationsManaged;
using WELRORA.SensorAssemblies;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses.Calibration;
using WELRORA.DatabaseFunctionality.TesterRepository;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// One reading of a calibration lift: the applied weight and its compensation factor, the
    /// weight set and lift number, and the raw force ADC and temperature values from the sensor.
    /// </summary>
    public class CalibrationMeasurement : IXmlSerializable
    {
        public double weight { get; set; }
        public double compensation { get; set; }

        /// <summary>
        /// The effective load is weight times compensation. Weight 10 with compensation 0.98 gives
        /// 9.8, and the 1.0 that ReadXml presets leaves the weight unchanged.
        /// </summary>
        public double calcweight { get { return (this.weight * this.compensation); } }
        public String weightset { get; set; }
        public int liftnr { get; set; }
        public double ADC { get; set; }
        public double temperature { get; set; }
        public double temperatureADC { get; set; }

        /// <summary>
        /// No schema is supplied; returning null is what IXmlSerializable allows for this.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads child elements in any order until the end tag named CalibrationMeasurement,
        /// skipping names it does not know. On return the reader sits on that end tag, so the
        /// caller's loop carries on with the next sibling.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Because of this preset, a record without a compensation element gets a calcweight
            // equal to its weight.
            this.compensation = 1.0; //default not compensated.

            while (reader.Read())
            {

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "weight":
                                // Doubles use the invariant culture on both write and read, so a
                                // file written with a decimal point reads back the same under any
                                // locale.
                                this.weight = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "compensation":
                                this.compensation = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "weightset":
                                this.weightset = reader.ReadString();
                                break;
                            case "liftnr":
                                this.liftnr = int.Parse(reader.ReadString());
                                break;
                            case "ADC":
                                this.ADC = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "temperature":
                                this.temperature = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "temperatureADC":
                                this.temperatureADC = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            default:
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Only this end tag stops the loop; end tags of child elements such as
                        // weight fall through to the next Read.
                        if (reader.Name == "CalibrationMeasurement")
                            return;
                        break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // The element name comes from the runtime type, so a TemperatureMeasurement written
            // through this method still gets a TemperatureMeasurement element.
            writer.WriteStartElement(this.GetType().Name); 
            // The R format writes each double so that parsing it gives back the identical value,
            // which keeps readings unchanged across a save and load.
            writer.WriteElementString("weight", this.weight.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("compensation", this.compensation.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("weightset", this.weightset);
            writer.WriteElementString("liftnr", this.liftnr.ToString());
            writer.WriteElementString("ADC", this.ADC.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("temperature", this.temperature.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("temperatureADC", this.temperatureADC.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// A temperature-series reading with the same fields as its base. Its ReadXml differs only in
    /// the end tag it stops at and in not presetting compensation.
    /// </summary>
    public class TemperatureMeasurement : CalibrationMeasurement
    {
        /// <summary>
        /// This method hides the base method instead of overriding it. It runs only when the static
        /// type is TemperatureMeasurement, as in CalibrationMeasurements.ReadXml. A call through
        /// IXmlSerializable or a CalibrationMeasurement reference reaches the base method, which
        /// waits for a CalibrationMeasurement end tag instead.
        /// </summary>
        public new void ReadXml(XmlReader reader)
        {
            // Compensation is not preset here. An element without it keeps the current value,
            // which is 0 for a new instance, so calcweight becomes 0.
            while (reader.Read())
            {

                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "weight":
                                this.weight = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "compensation":
                                this.compensation = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "weightset":
                                this.weightset = reader.ReadString();
                                break;
                            case "liftnr":
                                this.liftnr = int.Parse(reader.ReadString());
                                break;
                            case "ADC":
                                this.ADC = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "temperature":
                                this.temperature = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "temperatureADC":
                                this.temperatureADC = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            default:
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Stops at this item's own end tag so the caller resumes right after it.
                        if (reader.Name == "TemperatureMeasurement")
                            return;
                        break;
                }
            }
        }

        /// <summary>
        /// Chosen by CalibrationMeasurements.WriteXml because its loop variable is typed
        /// TemperatureMeasurement. Its output matches the base method's, since both take the
        /// element name from the runtime type.
        /// </summary>
        public new void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(this.GetType().Name);
            writer.WriteElementString("weight", this.weight.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("compensation", this.compensation.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("weightset", this.weightset);
            writer.WriteElementString("liftnr", this.liftnr.ToString());
            writer.WriteElementString("ADC", this.ADC.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("temperature", this.temperature.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("temperatureADC", this.temperatureADC.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }


    }

    /// <summary>
    /// Raised by InitCalibrationMeasurements when no available method fits the sensor assembly and
    /// calibration type. The attribute, together with the protected constructor below, lets the
    /// exception pass through runtime serialization.
    /// </summary>
    [Serializable]
    public class CalibrationMethodforSensorAssemblyNotAvailableException : WELRORAApplicationException
    {
        public CalibrationMethodforSensorAssemblyNotAvailableException()
        {
        }

        public CalibrationMethodforSensorAssemblyNotAvailableException(string message)
            : base(message)
        {
        }

        public CalibrationMethodforSensorAssemblyNotAvailableException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// The runtime calls this constructor to rebuild the exception from serialized data.
        /// </summary>
        protected CalibrationMethodforSensorAssemblyNotAvailableException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Root of a calibration record: run settings, documentation strings and two lists of readings,
    /// all read and written as one CalibrationMeasurements element.
    /// </summary>
    public class CalibrationMeasurements : IXmlSerializable
    {
        /// <summary>
        /// ReadXml stops at the end tag with this name. WriteXml uses the runtime type name, which
        /// equals it for this class.
        /// </summary>
        public const string GenericRootElementName = "CalibrationMeasurements";
        /// <summary>
        /// Taken from App in the constructor. InitCalibrationMeasurements reads the available
        /// methods from it, and SetUser reads the current user.
        /// </summary>
        private MachineParameters machineParameters;
        /// <summary>
        /// ReadXml uses it to turn the calibrationmethod string back into a method object.
        /// </summary>
        private ITesterRepository repository;

        public DateTimeOffset startdatetime { get; set; }
        public DateTimeOffset finishdatetime { get; set; }
        public int nroflifts { get; set; }
        public int nrofprelifts { get; set; }
        public bool multisegment { get; set; }
        public CalibrationTypes calibrationtype { get; set; }
        /// <summary>
        /// Set by InitCalibrationMeasurements, or rebuilt from its XML string through the
        /// repository by ReadXml.
        /// </summary>
        public IMethod calibrationmethod { get; set; }
        public double calibrationtarget { get; set; }
        public string calibrationengineer { get; set; }
        public string calibrationcertificatenumber { get; set; }
        public string environmentalsettings { get; set; }
        public string softwareversion { get; set; }
        public string customerdata { get; set; }

        /// <summary>
        /// Both lists stay null until InitCalibrationMeasurements or ReadXml creates them; a
        /// BindingList raises ListChanged on every add and remove.
        /// </summary>
        public BindingList<CalibrationMeasurement> calibrationmeasurements { get; set; }
        public BindingList<TemperatureMeasurement> temperaturemeasurements { get; set; }

        public CalibrationMeasurements()
        {
            machineParameters = App.MachineParameters;
            repository = machineParameters.repository;
        }

        /// <summary>
        /// Initialize calibrationmeasurement with default values
        /// </summary>
        /// <param name="sensorassembly"></param>
        /// <param name="caltype"></param>
        public void InitCalibrationMeasurements(ISensorAssembly sensorassembly, CalibrationTypes caltype)
        {
            // The caller's name is taken first so the exception raised below can report where the
            // call came from.
            string callingfunction = Utils45.GetNameOfCallingFunction("InitCalibrationMeasurements");
            // Resets the run: a new start time and weight defaults of 5 lifts with 2 pre-lifts.
            // The lists are replaced with empty ones, so readings from an earlier run are dropped.
            startdatetime = DateTimeOffset.Now;
            multisegment = true;
            nroflifts = 5;
            nrofprelifts = 2;
            calibrationtype = caltype;
            calibrationmethod = null;

            calibrationmeasurements = new BindingList<CalibrationMeasurement>();
            temperaturemeasurements = new BindingList<TemperatureMeasurement>();

            // Every available method is checked with no early exit, so when several match, the
            // last suitable one in the list wins.
            List<IMethod> availablemethods = machineParameters.AvailableMethodTypes;
            if (availablemethods != null)
            {
                foreach (IMethod availablemethod in availablemethods)
                {
                    // Weight calibration takes any IMethodCalibration that accepts this assembly.
                    if (caltype == CalibrationTypes.Weight && availablemethod is IMethodCalibration)
                    {
                        if (availablemethod.IsSensorAssemblySuitable(sensorassembly))
                        {
                            IMethodCalibration method = availablemethod as IMethodCalibration;

                            // Pass sensor maximum to Calibration-method
                            calibrationmethod = 
                                method.GetSampleMethod(
                                    "Calibration", 
                                    sensorassembly.MaxValue);
                            
                            // The method is named after the assembly; an assembly named X gives "X
                            // Calibration".
                            calibrationmethod.Name = sensorassembly.Name + " Calibration";
                            
                            // Pass sensor maximum to JigShear-Calibration-method
                            if (availablemethod is IMethodJigShearCalibration)
                            {
                                // The type test is on availablemethod but the cast is on the
                                // returned sample method. A jig-shear method must therefore return
                                // a sample that also implements IMethodJigShearCalibration, or
                                // this cast throws InvalidCastException. Touchdown defaults are
                                // rebuilt for the sensor maximum, while MaxDistanceFindSurface
                                // keeps its current value.
                                IMethodJigShearCalibration jigshearMethod = (IMethodJigShearCalibration)calibrationmethod;
                                jigshearMethod.TouchdownParameters = 
                                    TouchdownParameters.GetDefault(sensorassembly.MaxValue,
                                                                   jigshearMethod.TouchdownParameters.MaxDistanceFindSurface);
                            }
                        }
                    }
                    // In case of a Gauge calibration, we will use the Gauge cal method
                    else if (caltype == CalibrationTypes.Gauge && availablemethod is IMethodForceGaugeCalibration && 
                        availablemethod.IsSensorAssemblySuitable(sensorassembly))
                    {
                        // Gauge calibration uses the method's own sample settings with a single
                        // lift and no pre-lifts, replacing the 5 and 2 set above.
                        calibrationmethod = availablemethod.GetSampleMethod();
                        calibrationmethod.Name = sensorassembly.Name + " Calibration";
                        nroflifts = 1;
                        nrofprelifts = 0;
                        multisegment = true;
                    }
                }
            }

            // A previous value is cleared at the start, so a method from an earlier call is never
            // kept.
            if(calibrationmethod == null)
            {
                // The message carries the caller's name and the assembly's ToString. Nothing is
                // rolled back, so the lists and the start time are already reset when this throws.
                throw new CalibrationMethodforSensorAssemblyNotAvailableException(
                    "No calibration method for current sensor module available. Calibration is not possible. " +
                    "Called from: " + callingfunction + " for sensor module: " + sensorassembly.ToString());
            }
        }

        /// <summary>
        /// The target is 0.075 for 24 or more bits of accuracy and 0.25 below that; for example, 20
        /// bits gives 0.25 and 24 gives 0.075.
        /// </summary>
        public void SetCalibrationTarget(int accuracyInBits)
        {
            calibrationtarget = 0.075;
            if (accuracyInBits < 24)
            {
                calibrationtarget = 0.25;
            }
        }

        /// <summary>
        /// Fills in record metadata. The certificate number and engineer are set only while still
        /// empty, so values loaded from XML are kept, and the software version is taken from the
        /// running program.
        /// </summary>
        public void Set(ISensorAssembly assembly)
        {
            SetCertificateNumber(assembly);
            SetUser();
            SetSoftwareVersion();
        }

        private void SetCertificateNumber(ISensorAssembly assembly)
        {
            // Built once from the serial number, an underscore, the year, and a two-digit month
            // and day, so month 3 and day 5 become 03 and 05. It stays empty when the assembly has
            // no sensor.
            if (String.IsNullOrEmpty(calibrationcertificatenumber))
            {
                ISensor sensor = assembly.Sensor;
                if (sensor != null)
                {
                    this.calibrationcertificatenumber = sensor.SerialNumber + "_" + DateTime.Now.Year +
                             String.Format(CultureInfo.InvariantCulture, "{0:D2}", DateTime.Now.Month) +
                             String.Format(CultureInfo.InvariantCulture, "{0:D2}", DateTime.Now.Day);
                }
            }
        }

        private void SetUser()
        {
            User user = machineParameters.CurrentUser;
            // Both conditions must hold: with no current user, or with an engineer already
            // recorded, the field is left as it is.
            if (user != null && String.IsNullOrEmpty(calibrationengineer))
            {
                calibrationengineer = user.Name;
            }
        }

        private void SetSoftwareVersion()
        {
            // GetEntryAssembly returns null when there is no managed entry assembly, and the
            // previous version text then stays.
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
                this.softwareversion = String.Format("Condor Sigma {0}", entryAssembly.GetName().Version);
            }
        }

        /// <summary>
        /// Requires calibrationmeasurements to exist, as it does after InitCalibrationMeasurements
        /// or ReadXml; otherwise Add throws NullReferenceException. The new reading is returned so
        /// the caller can later pass it to DelCalibrationMeasurement.
        /// </summary>
        public CalibrationMeasurement AddCalibrationMeasurement(double setweight, double compensation, string setweightset, int liftnr, double sensForceADC, 
                           double sensTemp, double sensTempAdc)
        {
            CalibrationMeasurement cm = new CalibrationMeasurement();

            cm.weight = setweight;
            cm.compensation = compensation;
            cm.weightset = setweightset;
            cm.liftnr = liftnr;
            cm.ADC = sensForceADC;
            cm.temperature = sensTemp;
            cm.temperatureADC = sensTempAdc;
            this.calibrationmeasurements.Add(cm);
            return cm;
        }

        public void DelCalibrationMeasurement(CalibrationMeasurement calmeas)
        {
            // Removal matches by reference, since CalibrationMeasurement does not override Equals;
            // an item that is not in the list is ignored.
            this.calibrationmeasurements.Remove(calmeas);
        }

        public CalibrationMeasurement AddTemperatureMeasurement(double setweight, double compensation, string setweightset, int liftnr, double sensForceADC,
                                       double sensTemp, double sensTempAdc)
        {
            // Unlike the calibration list, this list is created on first use, so temperature
            // readings can be added to a record that was loaded without any.
            if (this.temperaturemeasurements == null)
                this.temperaturemeasurements = new BindingList<TemperatureMeasurement>();

            TemperatureMeasurement tm = new TemperatureMeasurement();

            tm.weight = setweight;
            tm.compensation = compensation;
            tm.weightset = setweightset;
            tm.liftnr = liftnr;
            tm.ADC = sensForceADC;
            tm.temperature = sensTemp;
            tm.temperatureADC = sensTempAdc;
            this.temperaturemeasurements.Add(tm);
            return tm;
        }

        public void DelTemperatureMeasurement(TemperatureMeasurement tempmeas)
        {
            // Removal matches by reference as in DelCalibrationMeasurement, and throws
            // NullReferenceException while no temperature list exists.
            this.temperaturemeasurements.Remove(tempmeas);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        #region ReadXml

        /// <summary>
        /// Walks the whole CalibrationMeasurements element, filling properties from child elements
        /// in any order and stopping at its end tag; unknown element names are skipped.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // These presets make records that lack multisegment or calibrationtarget load as
            // single-segment with a 0.075 target.
            this.multisegment = false;

            this.calibrationtarget = 0.075;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string elementname = reader.Name;
                        switch (elementname)
                        {
                            case "startdatetime":
                                this.startdatetime = DateTimeOffset.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "finishdatetime":
                                this.finishdatetime = DateTimeOffset.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "nroflifts":
                                this.nroflifts = int.Parse(reader.ReadString());
                                break;
                            case "nrofprelifts":
                                this.nrofprelifts = int.Parse(reader.ReadString());
                                break;
                            case "calibrationtarget":
                                this.calibrationtarget = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "calibrationtype":
                                try
                                {
                                    // An unknown type name falls back to Weight, and the exception
                                    // goes to the shared handler instead of stopping the load.
                                    this.calibrationtype = (CalibrationTypes)Enum.Parse(typeof(CalibrationTypes), reader.ReadString());
                                }
                                catch (ArgumentException ex)
                                {
                                    this.calibrationtype = CalibrationTypes.Weight;
                                    Utils.HandleExpectedException(ex, true);
                                }
                                break;
                            case "temperaturemeasurements":
                                // A container element creates its list only when none exists, so
                                // loading into an instance that already holds readings appends to
                                // them.
                                if (this.temperaturemeasurements == null)
                                    this.temperaturemeasurements = new BindingList<TemperatureMeasurement>();
                                break;
                            case "calibrationmeasurements":
                                if (this.calibrationmeasurements == null)
                                    this.calibrationmeasurements = new BindingList<CalibrationMeasurement>();
                                break;
                            case "calibrationmethod":
                                // The string that WriteXml produced is rebuilt into a method by
                                // the repository the constructor captured.
                                this.calibrationmethod = this.repository.GetMethodSettingFromString(reader.ReadString());
                                break;
                            case "CalibrationMeasurement":
                                {
                                    // The item's own ReadXml takes over the reader and consumes
                                    // everything up to the item's end tag. The list must already
                                    // exist, so the container element has to come before its
                                    // items, as WriteXml writes them.
                                    CalibrationMeasurement calmeas = new CalibrationMeasurement();
                                    calmeas.ReadXml(reader);
                                    this.calibrationmeasurements.Add(calmeas);
                                }
                                break;
                            case "TemperatureMeasurement":
                                {
                                    TemperatureMeasurement calmeas = new TemperatureMeasurement();
                                    // Called on a TemperatureMeasurement variable, so the hiding
                                    // method runs and stops at the TemperatureMeasurement end tag.
                                    calmeas.ReadXml(reader);
                                    this.temperaturemeasurements.Add(calmeas);
                                }
                                break;
                            case "multisegment":
                                // bool.Parse accepts the True or False that WriteXml writes,
                                // ignoring case.
                                this.multisegment = bool.Parse(reader.ReadString());
                                break;
                            case "softwareversion":
                                this.softwareversion = reader.ReadString();
                                break;
                            case "calibrationcertificatenumber":
                                this.calibrationcertificatenumber = reader.ReadString();
                                break;
                            case "environmentalsettings":
                                this.environmentalsettings = reader.ReadString();
                                break;
                            case "calibrationengineer":
                                this.calibrationengineer = reader.ReadString();
                                break;
                            case "customerdata":
                                this.customerdata = reader.ReadString();
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // End tags of fields and containers pass through, and only the root's end
                        // tag ends the read. If the stream runs out first, the loop ends and the
                        // method returns all the same.
                        if (reader.Name == GenericRootElementName)
                            return;
                        break;
                }
            }

            return;
        }

        #endregion

        #region WriteXml

        /// <summary>
        /// Writes the fields in a fixed order and then the two lists. ReadXml does not depend on
        /// the field order, but it does need each container before its items, which this order
        /// provides.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
          
            // Writes its own wrapping element named after the runtime type, which for this class
            // is the name ReadXml stops at.
            writer.WriteStartElement(this.GetType().Name);

            // R writes the RFC 1123 form in UTC with whole seconds, so a reloaded time has offset
            // zero and no fraction of a second.
            writer.WriteElementString("startdatetime", this.startdatetime.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("finishdatetime", this.finishdatetime.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("nroflifts", this.nroflifts.ToString());
            writer.WriteElementString("nrofprelifts", this.nrofprelifts.ToString());
            // The enum member name is written, and Enum.Parse in ReadXml maps it back.
            writer.WriteElementString("calibrationtype", this.calibrationtype.ToString());
            writer.WriteElementString("calibrationtarget", this.calibrationtarget.ToString(CultureInfo.InvariantCulture));
            // The method is written with its type information into one string, which ReadXml
            // passes to the repository to rebuild the method.
            writer.WriteElementString("calibrationmethod", XmlUtils.XmlWriteWithTypeInfo("Method", this.calibrationmethod as IXmlSerializable));
            writer.WriteElementString("softwareversion", this.softwareversion);
            writer.WriteElementString("environmentalsettings", this.environmentalsettings);
            writer.WriteElementString("calibrationengineer", this.calibrationengineer);
            writer.WriteElementString("customerdata", this.customerdata);
            writer.WriteElementString("calibrationcertificatenumber", this.calibrationcertificatenumber);
            writer.WriteElementString("multisegment", this.multisegment.ToString());

            // A null list writes no container at all, and reading such a file leaves that list as
            // it was.
            if (this.calibrationmeasurements != null)
            {
                writer.WriteStartElement("calibrationmeasurements");
                foreach (CalibrationMeasurement calmeas in this.calibrationmeasurements)
                {
                    calmeas.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            if (this.temperaturemeasurements != null)
            {
                writer.WriteStartElement("temperaturemeasurements");
                foreach (TemperatureMeasurement tempmeas in this.temperaturemeasurements)
                {
                    // The static type TemperatureMeasurement selects the hiding WriteXml; both
                    // versions write the same element.
                    tempmeas.WriteXml(writer);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
#endregion
    }
}
