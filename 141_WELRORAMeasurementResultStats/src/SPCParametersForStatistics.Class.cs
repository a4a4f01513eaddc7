using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.Statistics;

namespace WELRORA.MeasurementResultStats
{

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
