using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.Statistics;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Class defines a structure for keeping track of all the statistical parameters for each test result present in the method.
    /// </summary>    
    public class MeasurementResultStatisticalControlProperty : IXmlSerializable
    {
        /// <summary>
        /// The property name of this property.
        /// </summary>        
        public string PropertyName { get; set; }

        /// <summary>
        /// The screen name for this property.
        /// </summary>        
        public string ScreenName { get; set; }

        /// <summary>
        /// Contains the chart series data - data recieved from the DB for this property.
        /// </summary>
        public List<ChartSeriesData> ListChartSeriesData { get; set; }
        
        /// <summary>
        /// Hold the test result type for the SPC process.
        /// </summary>
        public TestResultType TestResultType { get; set; }

        /// <summary>
        /// Hold the SPC parameters needed for the SPC process.
        /// </summary>
        public SPCParameters SPCParameters { get; set; }

        /// <summary>
        /// This property keeps track of which type of way this properties statistics is being done. This will help in saving the previous state of the user.
        /// </summary>        
        public ENControlLimitTypes PropertyStatisticsType { get; set; }

        /// <summary>
        /// No implementation here.
        /// </summary>        
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// This method read the values of the object from the XML reader.
        /// </summary>        
        public void ReadXml(XmlReader reader)
        {
            // Reads until the closing tag of this class, whose name is fixed and matches the name
            // written by WriteXml.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string elementName = reader.Name;
                        switch (elementName)
                        {
                            case "PropertyName":
                                this.PropertyName = reader.ReadString();
                                break;

                            case "ScreenName":
                                this.ScreenName = reader.ReadString();
                                break;

                            case "TestResultType":
                                TestResultType result;
                                // An unknown result type is skipped and the current value is kept.
                                if (Enum.TryParse(reader.ReadString(), out result))
                                {
                                    this.TestResultType = result;
                                }
                                break;

                            // Must come before any ChartSeriesData element; a ChartSeriesData
                            // without its container causes a null dereference.
                            case "ListChartSeriesData":
                                ListChartSeriesData = new List<ChartSeriesData>();
                                break;

                            case "ChartSeriesData":
                                ChartSeriesData chartseriesdata = new ChartSeriesData();
                                // The nested ReadXml decides how far the reader moves forward.
                                chartseriesdata.ReadXml(reader);
                                ListChartSeriesData.Add(chartseriesdata);
                                break;

                            case "SPCParameters":
                                this.SPCParameters = new SPCParameters();
                                this.SPCParameters.ReadXml(reader);
                                break;

                            case "PropertyStatisticsType":
                                // Enum.Parse throws on an unknown name, and nothing here catches
                                // it.
                                this.PropertyStatisticsType = ((ENControlLimitTypes)Enum.Parse(typeof(ENControlLimitTypes), reader.ReadString()));
                                break;

                        }
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Name == "MeasurementResultStatisticalControlProperty")
                        {
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// This method writes all the required variables into the XML for RevisionMethod.
        /// </summary>        
        public void WriteXml(XmlWriter writer)
        {
            // WriteXml writes its own element, so callers must not wrap it; SPCParameters is
            // written before the series list, and the reader accepts either order.
            writer.WriteStartElement(this.GetType().Name);
            writer.WriteElementString("PropertyName", this.PropertyName);
            writer.WriteElementString("ScreenName", this.ScreenName);
            writer.WriteElementString("TestResultType", this.TestResultType.ToString());
            if (this.SPCParameters != null)
            {
                writer.WriteStartElement("SPCParameters");
                this.SPCParameters.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (ListChartSeriesData != null)
            {
                writer.WriteStartElement("ListChartSeriesData");
                foreach (ChartSeriesData chartseriesdata in ListChartSeriesData)
                {
                    chartseriesdata.WriteXml(writer);
                }
                writer.WriteEndElement();
            }
            writer.WriteElementString("PropertyStatisticsType", this.PropertyStatisticsType.ToString());
            // An empty ListChartSeriesData still writes its container, so the list comes back
            // empty on read instead of null.
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// This class is the custom class to serialize the statistical controls of a User and bring it back from the xml file.
    /// </summary>    
    public class SPCParametersForStatistics: IXmlSerializable
    {        
        /// <summary>
        /// The element name for this class.
        /// </summary>
        public const string GenericRootElementName = "SPCParametersForStatistics";

        /// <summary>
        /// List of all the measurement results available in the method. This will also include plots which are not used for statistics.
        /// </summary>
        public List<MeasurementResultStatisticalControlProperty> ListSPCParametersForStatistics;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SPCParametersForStatistics() {}

        /// <summary>
        /// Constructor method that creates the list of all the parameters for this method.
        /// </summary>
        public SPCParametersForStatistics(IMethod method)
        {
            //Create the Dictionary and initialize it with the values.
            this.ListSPCParametersForStatistics = new List<MeasurementResultStatisticalControlProperty>();

            //Step 1 - Get the static list of all the items in the SPC click and set it to the list.
            List<StatisticalProperty> listStatisticalProperties = GeneralStatistics.GetControlLimitsforProperties();

            //Step 2 - Verify if the method has the test result type or not - otherwise create the empty list of test results and add it to the dictionary.
            List<TestResultDefinition> listTestResultDefinition = method.TestResultDefinitions;

            //Step 3 - Now we have to add the items from the static list to the Dictionary and initialize SPC parameters with the SPCParameters.
            if (listTestResultDefinition != null)
            {
                // The result is definitions times properties entries, for example 3 result types
                // and 4 properties give 12 entries.
                foreach (TestResultDefinition definition in listTestResultDefinition)
                {
                    foreach (StatisticalProperty statisticalProperty in listStatisticalProperties)
                    {
                        // Each entry gets its own copy of the definition's SPC parameters, so
                        // edits don't reach the method.
                        MeasurementResultStatisticalControlProperty data = new MeasurementResultStatisticalControlProperty()
                        {
                            TestResultType = definition.TestResultType,
                            PropertyStatisticsType = ENControlLimitTypes.AllMeasurementStatistics,
                            SPCParameters = SPCParameters.CopySPCParameters(definition.SPCParameters),
                            PropertyName = statisticalProperty.PropertyName,
                            ScreenName = statisticalProperty.ScreenName
                        };
                        this.ListSPCParametersForStatistics.Add(data);
                    }
                }
            }
        }

        /// <summary>
        /// This method returns the MeasurementResultStatisticalControlProperty from the stored list for the property.
        /// </summary>        
        public MeasurementResultStatisticalControlProperty GetSPCParametersforStatistics(string propname, TestResultType type, IMethod method, ENControlLimitTypes controltype)
        {
            // Step 1 - verify that the property exists in our list of static collection - otherwise this property is not of Statistics and we return null.            
            var statisticalproperty = GeneralStatistics.GetControlLimitsforProperties().Find(pr => pr.PropertyName == propname);
            // Only properties from the static statistics list are answered; anything else returns
            // null.
            if (statisticalproperty != null)
            {
                // Step 2 - Get the list of the test results from the method.
                List<TestResultDefinition> testresults = method.TestResultDefinitions;
                if (testresults != null)
                {
                    // Step 3 - Loop and find the property that we are looking for.                    
                    foreach (TestResultDefinition testresult in testresults)
                    {
                        if (testresult.TestResultType == type)
                        {
                            // Builds a new entry each time and does not look up or add to the
                            // stored list.
                            MeasurementResultStatisticalControlProperty newitem = new MeasurementResultStatisticalControlProperty()
                            {
                                TestResultType = testresult.TestResultType,
                                PropertyStatisticsType = controltype,
                                SPCParameters = SPCParameters.CopySPCParameters(testresult.SPCParameters),
                                PropertyName = propname,
                                ScreenName = statisticalproperty.ScreenName,
                            };
                            return newitem;
                        }
                    }
                }
            }            
            return null;
        }

        /// <summary>
        /// This method should be called every time the method or revision is changed so that the internal structures of Dictionary are updated - i.e. before the user can add/remove properties for statistics.
        /// </summary>        
        public void VerifySPCParametersForStatistics(IMethod method)
        {
            // Builds the expected set for the method and adds only the entries that are missing;
            // stale entries stay.
            SPCParametersForStatistics compareList = new SPCParametersForStatistics(method);
            foreach(MeasurementResultStatisticalControlProperty spcparameter in compareList.ListSPCParametersForStatistics)
            {
                // Key is property name, result type and control type; the expected set always uses
                // AllMeasurementStatistics, so entries of other control types are never matched
                // here.
                var control = this.ListSPCParametersForStatistics.Find(mr => mr.PropertyName == spcparameter.PropertyName && mr.TestResultType == spcparameter.TestResultType && mr.PropertyStatisticsType == spcparameter.PropertyStatisticsType);
                if (control == null)
                {
                    this.ListSPCParametersForStatistics.Add(spcparameter);
                }
                else
                {
                    // The only thing that we have to verify is the SPC Parameters.
                    List<TestResultDefinition> testresults = method.TestResultDefinitions;
                    if (testresults != null)
                    {
                        TestResultDefinition item = testresults.Find(r => r.TestResultType == spcparameter.TestResultType);
                        if (item != null)
                        {
                            // Existing entries take a copy of the method's SPCParameters, like new
                            // entries.
                            control.SPCParameters = SPCParameters.CopySPCParameters(item.SPCParameters);
                        }
                    }                     
                }
            }
        }

        /// <summary>
        /// Implementation not needed for this interface.
        /// </summary>        
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// This method reads the current object from XMLReader.
        /// </summary>        
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string elementName = reader.Name;
                        switch (elementName)
                        {
                            case "ListSPCParametersForStatistics":
                                // Keeps an existing list, so reading into an object built from a
                                // method adds to the entries it already has.
                                if (ListSPCParametersForStatistics == null)
                                {
                                    this.ListSPCParametersForStatistics = new List<MeasurementResultStatisticalControlProperty>();
                                }
                                break;

                            case "MeasurementResultStatisticalControlProperty":
                                MeasurementResultStatisticalControlProperty item = new MeasurementResultStatisticalControlProperty();
                                item.ReadXml(reader);
                                // Throws if the container element was missing and the list is
                                // still null.
                                this.ListSPCParametersForStatistics.Add(item);

                                break;
                        }
                        break;

                    case XmlNodeType.EndElement:
                        // Stops at the class's own end tag, which matches the root name WriteXml
                        // writes from GetType().Name.
                        if (reader.Name == SPCParametersForStatistics.GenericRootElementName)
                        {
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// This method writes the current XML object to XMLWriter.
        /// </summary>        
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(GetType().Name);
            if (ListSPCParametersForStatistics != null)
            {
                writer.WriteStartElement("ListSPCParametersForStatistics");
                foreach (MeasurementResultStatisticalControlProperty property in ListSPCParametersForStatistics)
                {
                    property.WriteXml(writer);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
