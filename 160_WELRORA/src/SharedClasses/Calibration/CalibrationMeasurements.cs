/*
 * Holds one calibration run: its settings, metadata, a list of calibration lifts and a list of
 * temperature measurements, and saves and loads all of it as XML. InitCalibrationMeasurements
 * picks the calibration method from the available ones and resets the lists. SetCalibrationTarget
 * or VerifyTarget set the accuracy target, and Set fills in the certificate number, engineer and
 * software version. The Add and Del methods change the lists. ReadXml and WriteXml use the same
 * element names; the method is stored as a string and rebuilt through the data provider given to
 * the constructor.
 */
using System;
using System.ComponentModel;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using WELRORA.UtilsManaged45;
using System.Reflection;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses.Calibration
{
	public class CalibrationMeasurements : IXmlSerializable
	{        
        /// <summary>
        /// WriteXml emits the type name as the root, which for this class equals this constant, and
        /// ReadXml stops when it meets the end tag of this name.
        /// </summary>
        public const string GenericRootElementName = "CalibrationMeasurements";

        /// <summary>
        /// The user supplies the engineer name for Set and may be null, in which case no name is
        /// filled in; the data provider turns the stored method string back into a method object in
        /// ReadXml.
        /// </summary>
        public CalibrationMeasurements(CondorSigma.User user, ISPCDataProviderInterface dataProviderInterface)
        {
            this.user = user;
            this.dataProviderInterface = dataProviderInterface;
        }

        private CondorSigma.User user;
        private ISPCDataProviderInterface dataProviderInterface;


        public DateTimeOffset startdatetime
        {
            get;
            set;
        }

        public DateTimeOffset finishdatetime
        {
            get;
            set;
        }
                
        public int nroflifts
        {
            get;
            set;
        }


        public int nrofprelifts
        {
            get;
            set;
        }

        public bool multisegment
        {
            get;
            set;
        }

        public CalibrationTypes calibrationtype
        {
            get;
            set;
        }

        public CondorSigma.IMethod calibrationmethod
        {
            get;
            set;
        }

        public double calibrationtarget
        {
            get;
            set;
        }

        public string calibrationengineer
        {
            get;
            set;
        }

        public string calibrationcertificatenumber
        {
            get;
            set;
        }

        public string environmentalsettings
        {
            get;
            set;
        }

        public string softwareversion
        {
            get;
            set;
        }

        public string customerdata
        {
            get;
            set;
        }

        /// <summary>
        /// Null until InitCalibrationMeasurements runs or ReadXml meets the calibrationmeasurements
        /// element; AddCalibrationMeasurement needs it to exist.
        /// </summary>
        public BindingList<CalibrationMeasurement> calibrationmeasurements
        {
            get;
            set;
        }

        public BindingList<TemperatureMeasurement> temperaturemeasurements
        {
            get;
            set;
        }

        /// <summary>
        /// Raw bytes stored as Base64 text in the XML; the element is left out when the value is
        /// null.
        /// </summary>
        public Byte[] PreviousCalibrationData
        {
            get;
            set;
        }

        public Byte[] PreviousTemperatureCalibrationData
        {
            get;
            set;
        }

        /// <summary>
        /// Resets the start time, the lift counts and both lists, then scans every available
        /// method. A method matches when its kind fits caltype and IsSensorAssemblySuitable accepts
        /// the assembly. The loop does not stop at a match, so the last matching method wins. If
        /// nothing matches, it throws CalibrationMethodforSensorAssemblyNotAvailableException. This
        /// includes the cases where availableMethodTypes is null or caltype is neither Weight nor
        /// Gauge.
        /// </summary>
        public void InitCalibrationMeasurements(CondorSigma.ISensorAssembly sensorassembly, CalibrationTypes caltype, IEnumerable<CondorSigma.IMethod> availableMethodTypes)
        {
            // Captured at the start so the exception message can name the caller.
            string GenericMethodName = Utils45.GetNameOfCallingFunction("InitCalibrationMeasurements");
            startdatetime = DateTimeOffset.Now;
            multisegment = true;
            nroflifts = 5;
            nrofprelifts = 2; 
            calibrationtype = caltype;
            calibrationmethod = null;
            calibrationmeasurements = new System.ComponentModel.BindingList<CalibrationMeasurement>();
            temperaturemeasurements = new System.ComponentModel.BindingList<TemperatureMeasurement>();
            if(availableMethodTypes != null)
            {
                foreach (var itemmethod in availableMethodTypes)
                {
                    if (caltype == CalibrationTypes.Weight && itemmethod is CondorSigma.IMethodCalibration)
                    {
                        if (itemmethod.IsSensorAssemblySuitable(sensorassembly) == true)
                        {
                            var imethodcalibration = itemmethod as CondorSigma.IMethodCalibration;
                            // Builds a new method from the matching template, sized by the
                            // assembly's MaxValue, and names it after the assembly.
                            calibrationmethod = imethodcalibration.GetSampleMethod("Calibration", sensorassembly.MaxValue);
                            calibrationmethod.Name = sensorassembly.Name + " Calibration";

                            //all calibrations with jig must be intervalled at start
                            //This ensures that calibration test have a intervalled start to 
                            //- test highest possible force after contact is made on jig.
                            if (itemmethod is CondorSigma.IMethodJigShearCalibration)
                            {
                                // Casts the newly built sample method, not the template, so the
                                // touchdown defaults land on the method that is kept; the existing
                                // MaxDistanceFindSurface is carried into the new defaults.
                                var imethod = (CondorSigma.IMethodJigShearCalibration)calibrationmethod;
                                imethod.TouchdownParameters = CondorSigma.TouchdownParameters.GetDefault(sensorassembly.MaxValue, imethod.TouchdownParameters.MaxDistanceFindSurface);
                            }
                        }
                    }
                    else if(caltype == CalibrationTypes.Gauge && itemmethod is CondorSigma.IMethodForceGaugeCalibration)
                    {
                        if (itemmethod.IsSensorAssemblySuitable(sensorassembly) == true)
                        {
                            calibrationmethod = itemmethod.GetSampleMethod();

                            // Soft cast: a sample method of another type simply skips the
                            // touchdown setup.
                            var imethod = calibrationmethod as CondorSigma.IMethodForceGaugeCalibration;
                            if(imethod != null)
                            {
								// Touchdown is set up for shear when the sensor is an IShearSensor
								// and for a non-shear sensor otherwise, using the assembly's force
								// range in both cases.
								if (sensorassembly.Sensor is CondorSigma.IShearSensor)
								{
									imethod.InitTouchdown(true, sensorassembly.GetForceRange());
								}
								else
								{
									imethod.InitTouchdown(false, sensorassembly.GetForceRange());
								}
							}

							calibrationmethod.Name = sensorassembly.Name + " Calibration";
                            // Replaces the weight defaults of 5 lifts and 2 pre-lifts with 5 lifts
                            // and 1 pre-lift for a gauge method.
                            nroflifts = 5; nrofprelifts = 1;
                            multisegment = true;
                        }
                    }
                }
            }
            if(calibrationmethod == null)
            {
                throw new CalibrationMethodforSensorAssemblyNotAvailableException("No calibration method for current sensor module available. Calibration is not possible. Called from: " + GenericMethodName + " for sensor module: " + sensorassembly.ToString());
            }
        }

        /// <summary>
        /// Overwrites the target unconditionally; VerifyTarget only ever raises it.
        /// </summary>
        public void SetCalibrationTarget(int accuracyInBits)
        {
            calibrationtarget = GetCalibrationTarget(accuracyInBits);
        }

        /// <summary>
        /// 24 bits or more gives 0.075 and fewer gives 0.25; for example, 16 bits gives 0.25 and 24
        /// bits gives 0.075.
        /// </summary>
        private double GetCalibrationTarget(int accuracyInBits)
        {
            double target = 0.075;
            if (accuracyInBits < 24)
            {
                target = 0.25;
            }
            return target;
        }
        /// <summary>
        /// Only raises the target. With a stored 0.075 and 20 bits, the required 0.25 is larger, so
        /// the target becomes 0.25. With a stored 0.25 and 24 bits, the required 0.075 is smaller,
        /// so the stored value stays.
        /// </summary>
        public void VerifyTarget(int accuracyInBits)
        {
            double calibrationTarget = GetCalibrationTarget(accuracyInBits); 
            if (calibrationtarget < calibrationTarget)
            {
                SetCalibrationTarget(accuracyInBits);
            }
        }
		
        /// <summary>
        /// This functions sets the additional parameters that are required for full functioning calibration.
        /// </summary>
        public void Set(CondorSigma.ISensorAssembly assembly)
        {
            // The certificate number and engineer are filled only while they are empty, so loaded
            // or typed values survive; the software version is replaced whenever an entry assembly
            // exists.
            SetCertificateNumber(assembly);
            SetUser();
            SetSoftwareVersion();
        }

        private void SetCertificateNumber(CondorSigma.ISensorAssembly assembly)
        {
            if (string.IsNullOrEmpty(calibrationcertificatenumber))
            {
                var sensor = assembly.Sensor;
                if (sensor != null)
                {
                    // Builds the serial number, an underscore, the year, then the month and day
                    // padded to two digits with the invariant culture, so month 3 and day 7 give
                    // 0307 after the year. Nothing is built when the assembly has no sensor.
                    calibrationcertificatenumber = sensor.SerialNumber + "_" + DateTime.Now.Year.ToString() + string.Format(CultureInfo.InvariantCulture, "{0:D2}", DateTime.Now.Month) + string.Format(CultureInfo.InvariantCulture, "{0:D2}", DateTime.Now.Day);
                }
            }
        }

        private void SetUser()
        {
            if (user != null && string.IsNullOrEmpty(calibrationengineer))
            {
                this.calibrationengineer = user.Name;
            }
        }

        private void SetSoftwareVersion()
        {
            // When there is no entry assembly, any version loaded from XML is kept.
            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly != null)
            {
                softwareversion = string.Format("Condor Sigma {0}", assembly.GetName().Version);
            }
        }

        /// <summary>
        /// Requires calibrationmeasurements to exist. Stores the set point, the compared value and
        /// the sensor's force ADC and temperature readings, appends the new measurement and returns
        /// it, for example to pass later to DelCalibrationMeasurement.
        /// </summary>
        public CalibrationMeasurement AddCalibrationMeasurement(double setpoint, double comparer, double compensation, string setweightset, int liftnr, double sensForceADC, double sensTemp, double sensTempAdc)
        {
            CalibrationMeasurement calmeas = new CalibrationMeasurement();
            calmeas.setpoint = setpoint;
            calmeas.comparer = comparer;
            calmeas.compensation = compensation;
            calmeas.weightset = setweightset;;
            calmeas.liftnr = liftnr;

            calmeas.ADC = sensForceADC;
            calmeas.temperature = sensTemp;
            calmeas.temperatureADC = sensTempAdc;

            calibrationmeasurements.Add(calmeas);
            return calmeas;
        }

        public void DelCalibrationMeasurement(CalibrationMeasurement calmeas)
        {
            // An item that is not in the list is ignored.
            calibrationmeasurements.Remove(calmeas);
        }

        /// <summary>
        /// Fills the same fields as AddCalibrationMeasurement, but creates the list on demand,
        /// because a file read without a temperaturemeasurements element can leave it null. It
        /// returns the TemperatureMeasurement typed as its base class.
        /// </summary>
        public CalibrationMeasurement AddTemperatureMeasurement(double setpoint, double comparer, double compensation, string setweightset, int liftnr, double sensForceADC, double sensTemp, double sensTempAdc)
        {
            if (temperaturemeasurements == null)
            {
                temperaturemeasurements = new System.ComponentModel.BindingList<TemperatureMeasurement>();
            }


            TemperatureMeasurement calmeas = new TemperatureMeasurement();
            calmeas.setpoint = setpoint;
            calmeas.comparer = comparer;
            calmeas.compensation = compensation;
            calmeas.weightset = setweightset; ;
            calmeas.liftnr = liftnr;

            calmeas.ADC = sensForceADC;
            calmeas.temperature = sensTemp;
            calmeas.temperatureADC = sensTempAdc;

            temperaturemeasurements.Add(calmeas);
            return calmeas;
        }

        public void DelTemperatureMeasurement(TemperatureMeasurement tempmeas)
        {
            temperaturemeasurements.Remove(tempmeas);
        }

        /// <summary>
        /// IXmlSerializable implementations return null here; the format is defined by ReadXml and
        /// WriteXml.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads nodes until the end tag of GenericRootElementName, sets each property whose
        /// element it meets and ignores unknown elements. Properties without an element keep their
        /// current values, apart from the two defaults set first. Each measurement element goes to
        /// that measurement's own ReadXml and is appended to the matching list. The list's wrapper
        /// element therefore has to come first, to create the list while it is still null.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {

//////////////////////////////////////////////////////////////////////////////////
// default values for backward compatibility:
            multisegment = false;        // Olf setting
            calibrationtarget = 0.075;   // Old setting
//////////////////////////////////////////////////////////////////////////////////

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string readername = reader.Name;
                        switch (readername)
                        {
                            case ("startdatetime"):
                                // Parsed with the invariant culture to match the RFC 1123 text
                                // that WriteXml produces.
                                startdatetime = DateTimeOffset.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case ("finishdatetime"):
                                finishdatetime = DateTimeOffset.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case ("nroflifts"):
                                nroflifts = int.Parse(reader.ReadString());
                                break;

                            case ("nrofprelifts"):
                                nrofprelifts = int.Parse(reader.ReadString());
                                break;

                            case ("calibrationtarget"):
                                calibrationtarget = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;

                            case ("calibrationtype"):
                                try
                                {
                                    // An unknown type name falls back to Weight and is reported
                                    // through HandleExpectedException, and reading continues.
                                    calibrationtype = (CalibrationTypes)Enum.Parse(typeof(CalibrationTypes), reader.ReadString());
                                }
                                catch (ArgumentException argumentError)
                                {
                                    calibrationtype = CalibrationTypes.Weight;
                                    Utils.HandleExpectedException(argumentError, true, false);
                                }
                                break;

                            case ("temperaturemeasurements"):
                                if (temperaturemeasurements == null)
                                {
                                    temperaturemeasurements = new System.ComponentModel.BindingList<TemperatureMeasurement>();
                                }
                                break;

                            case ("calibrationmeasurements"):
                                if (calibrationmeasurements == null)
                                {
                                    calibrationmeasurements = new System.ComponentModel.BindingList<CalibrationMeasurement>();
                                }
                                break;

                            case ("calibrationmethod"):
                                // Rebuilds the method from the string that WriteXml produced with
                                // XmlWriteWithTypeInfo.
                                calibrationmethod = dataProviderInterface.GetMethodSettingFromString(reader.ReadString());
                                break;

                            case ("CalibrationMeasurement"):
                                CalibrationMeasurement calmeas = new CalibrationMeasurement();
                                calmeas.ReadXml(reader);
                                calibrationmeasurements.Add(calmeas);
                                break;

                            case ("TemperatureMeasurement"):
                                TemperatureMeasurement tempmeas = new TemperatureMeasurement();
                                tempmeas.ReadXml(reader);
                                temperaturemeasurements.Add(tempmeas);
                                break;

                            case ("multisegment"):
                                multisegment = bool.Parse(reader.ReadString());
                                break;

                            case ("softwareversion"):
                                softwareversion = reader.ReadString();
                                break;

                            case ("calibrationcertificatenumber"):
                                calibrationcertificatenumber = reader.ReadString();
                                break;                                 

                            case ("environmentalsettings"):
                                environmentalsettings = reader.ReadString();
                                break;

                            case ("calibrationengineer"):
                                calibrationengineer = reader.ReadString();
                                break;

                            case ("customerdata"):
                                customerdata = reader.ReadString();
                                break;

                            case ("PreviousCalibrationData"):
                                // Text that is not valid Base64 makes Convert.FromBase64String
                                // throw a FormatException.
                                PreviousCalibrationData = Convert.FromBase64String(reader.ReadString());
                                break;

                            case ("PreviousTemperatureCalibrationData"):
                                PreviousTemperatureCalibrationData = Convert.FromBase64String(reader.ReadString());
                                break;

                        }
                        break;

                    case XmlNodeType.EndElement:
                        // End tags of nested elements, such as the list wrappers, pass through;
                        // only the root's end tag stops reading.
                        if (reader.Name == CalibrationMeasurements.GenericRootElementName)
                        {
                            return;
                        }                        
                        break;                        
                }
            }


        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes the type name as the root, which for this class is the name ReadXml waits
            // for.
            writer.WriteStartElement(this.GetType().Name);

            // "R" gives the RFC 1123 form, which DateTimeOffset.Parse reads back in ReadXml.
            writer.WriteElementString("startdatetime", this.startdatetime.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("finishdatetime", this.finishdatetime.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("nroflifts", this.nroflifts.ToString());
            writer.WriteElementString("nrofprelifts", this.nrofprelifts.ToString());
            writer.WriteElementString("calibrationtype", this.calibrationtype.ToString());
            writer.WriteElementString("calibrationtarget", this.calibrationtarget.ToString(CultureInfo.InvariantCulture));
            // The method is written as an XML string carrying its type, which ReadXml passes to
            // the data provider.
            writer.WriteElementString("calibrationmethod", XmlUtils.XmlWriteWithTypeInfo("Method", this.calibrationmethod as IXmlSerializable));
            writer.WriteElementString("softwareversion", this.softwareversion);
            writer.WriteElementString("environmentalsettings", this.environmentalsettings);
            writer.WriteElementString("calibrationengineer", this.calibrationengineer);
            writer.WriteElementString("customerdata", this.customerdata);
            writer.WriteElementString("calibrationcertificatenumber", this.calibrationcertificatenumber);
            writer.WriteElementString("multisegment", multisegment.ToString());
            // The optional data blocks are written only when non-null, and ReadXml leaves them
            // unchanged when they are absent.
            if (PreviousCalibrationData != null)
            {
                writer.WriteElementString("PreviousCalibrationData", Convert.ToBase64String(PreviousCalibrationData));
            }

            if (PreviousTemperatureCalibrationData != null)
            {
                writer.WriteElementString("PreviousTemperatureCalibrationData", Convert.ToBase64String(PreviousTemperatureCalibrationData));
            }
                                    
            // Each list is wrapped in its own element, which ReadXml uses to create the list
            // before its items arrive.
            if(calibrationmeasurements != null)
            {
                writer.WriteStartElement("calibrationmeasurements");
                foreach (var item in this.calibrationmeasurements)
                {
                    item.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            if (temperaturemeasurements != null)
            {
                writer.WriteStartElement("temperaturemeasurements");
                foreach (var item in temperaturemeasurements)
                {
                    item.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

    }

    [Serializable()]
    public class CalibrationMethodforSensorAssemblyNotAvailableException : WELRORAApplicationException
    {
        public CalibrationMethodforSensorAssemblyNotAvailableException() { }

        public CalibrationMethodforSensorAssemblyNotAvailableException(string message) : base(message) { }

        public CalibrationMethodforSensorAssemblyNotAvailableException(string message, Exception inner) : base(message, inner) { }

        protected CalibrationMethodforSensorAssemblyNotAvailableException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Adds no members of its own; ReadXml recognises it by its element name and stores it in
    /// temperaturemeasurements instead of calibrationmeasurements.
    /// </summary>
    public class TemperatureMeasurement : CalibrationMeasurement
    {
        public TemperatureMeasurement() : base()
        {
        }
    }
}
