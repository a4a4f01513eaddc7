/*
 * Switches two air valves through digital outputs: list index 0 belongs to ApplyValve1 and index 1
 * to ApplyValve2, and each AirValveItem holds its enabled flag, vacuum flag and assigned output.
 * Outputs arrive through SetDigitalOutputs, which stores each pin both in its property and in the
 * matching item. Apply and Toggle refuse disabled or unassigned valves, write the pin, then tell
 * the registered wafer table host whether any vacuum valve is on. Configuration is saved and
 * restored as XML holding only the items' flags. Reading it or requesting defaults replaces the
 * item list, so the current outputs are then put back onto the new items.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Xml;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.VacuumOnDigitalIO
{
    public class AirValveImpl : SimpleINotifyPropertyChangedImplementation, IAirValve, ILaunchableAssemblyBase, IPeripheral,
        IDigitalOutputConsumer, IOutputConsumer, ISavesConfigurationExternally, ISupportsConfigFromFunction, ISupportsGettingDefaultConfig
    {
        public event EventHandler<SaveConfigurationRequestEventArgs> SaveConfigurationRequested;

        public string Name => "AirValve";

        public string TypeName => GetType().Name;

        /// <summary>
        /// The setter raises a change notification only when a different reference is assigned; the
        /// item at index 0 is kept pointing at the same output by SetDigitalOutput and after every
        /// item list rebuild.
        /// </summary>
        public IDigitalOutput ApplyValve1
        {
            get { return _applyValve1; }
            set
            {
                if(_applyValve1 != value)
                {
                    _applyValve1 = value;
                    OnPropertyChanged("ApplyValve1");
                }
            }
        }
        IDigitalOutput _applyValve1;


        public IDigitalOutput ApplyValve2
        {
            get { return _applyValve2; }
            set
            {
                if(_applyValve2 != value)
                {
                    _applyValve2 = value;
                    OnPropertyChanged("ApplyValve2");
                }
            }
        }
        IDigitalOutput _applyValve2;


        /// <summary>
        /// The code below assumes at least two entries, because indexes 0 and 1 are used directly;
        /// the list is replaced as a whole, never resized.
        /// </summary>
        public List<AirValveItem> AirValveItems
        {
            get { return _airValveItems; }
            private set
            {
                if(_airValveItems != value)
                {
                    _airValveItems = value;
                    OnPropertyChanged("AirValveItems");
                }
            }
        }
        List<AirValveItem> _airValveItems;


        /// <summary>
        /// Starts with two disabled vacuum valves and no outputs, so Apply throws
        /// AirValveNotEnabled until configuration enables them.
        /// </summary>
        public AirValveImpl()
        {
            AirValveItems = InitializeAirValveItems(enableAll: false);
        }


        private List<AirValveItem> InitializeAirValveItems(bool enableAll)
        {
            return  new List<AirValveItem> { new AirValveItem { Enabled = enableAll, IsVacuum = true  },
                                             new AirValveItem { Enabled = enableAll, IsVacuum = true  }};
        }


        IWaferTableHost vacuumDetectSwitchActionProvider;


        public void RegisterVacuumDetectSwitchActionProvider(IWaferTableHost vacuumDetectSwitchActionProvider)
        {
            this.vacuumDetectSwitchActionProvider = vacuumDetectSwitchActionProvider;
        }


        /// <summary>
        /// An index outside 0..1 fails in the list indexer before any check. The enabled check
        /// comes before the output check, so a disabled valve without output reports
        /// AirValveNotEnabled.
        /// </summary>
        public void Apply(int index, bool enable)
        {
            LogSend(Utils45.GetNameOfCallingFunction()
                    + "("
                    + nameof(index)   + ": " + index     + ", "
                    + nameof(enable)  + ": " + enable
                    + ")");

            AirValveItem item = AirValveItems[index];
            if (!item.Enabled)
            {
                throw new AirValveException("Please enable this airvalve", ApplicationErrorsAirValve.AirValveNotEnabled);
            }

            IDigitalOutput pin = item.DigitalOutput;
            if(pin == null)
            {
                throw new AirValveException("Please assign IO to the vacuum functions", ApplicationErrorsAirValve.AssignIoToAirValveFunction);
            }

            pin.Write(enable);

            // can be 'null' if all peripherals are to be initialized
            vacuumDetectSwitchActionProvider?.EnableAbortOnVacuumDetectFailure(OneOrMoreValvesForVacuumAreEnabled());
        }


        /// <summary>
        /// These checks repeat those in Apply so that pin.Value is not read from a missing output;
        /// Apply then receives the inverse of the current value and logs the call.
        /// </summary>
        public void Toggle(int index)
        {
            AirValveItem item = AirValveItems[index];
            if (!item.Enabled)
            {
                throw new AirValveException("Please enable this airvalve", ApplicationErrorsAirValve.AirValveNotEnabled);
            }

            IDigitalOutput pin = item.DigitalOutput;
            if (pin == null)
            {
                throw new AirValveException("Please assign IO to the vacuum functions", ApplicationErrorsAirValve.AssignIoToAirValveFunction);
            }

            Apply(index, !pin.Value);
        }


        #region IAirValve implementation
        #region IDigitalOutputConsumer implementation
        /// <summary>
        /// Returns names qualified with the class name, for enabled valves only; with valve 0
        /// enabled and valve 1 disabled the result is just "AirValveImpl.ApplyValve1".
        /// </summary>
        public IEnumerable<String> GetAssociatedFunctions()
        {/// Return any function that is used in this implementation as a IDigitalOutput
            List<string> functions = new List<string>();

            if (AirValveItems[0].Enabled)
            {
                functions.Add(nameof(AirValveImpl) + "." + nameof(ApplyValve1));
            }

            if (AirValveItems[1].Enabled)
            {
                functions.Add(nameof(AirValveImpl) + "." + nameof(ApplyValve2));
            }
            return functions;
        }
        #endregion IDigitalOutputConsumer implementation
        #region IOutputConsumer implementation
        /// <summary>
        /// Matches pin.Function against the unqualified names "ApplyValve1" and "ApplyValve2". Both
        /// the property and the item are set so that Apply, which reads the item, and
        /// ExecuteOutputFunction, which reads the property, use the same pin.
        /// </summary>
        void SetDigitalOutput(IDigitalOutput pin)
        {
            switch(pin.Function)
            {
                case nameof(ApplyValve1):
                    ApplyValve1 = pin;
                    AirValveItems[0].DigitalOutput = ApplyValve1;
                    break;

                case nameof(ApplyValve2):
                    ApplyValve2 = pin;
                    AirValveItems[1].DigitalOutput = ApplyValve2;
                    break;
                    
                default:
                    throw new AirValveException("Function '" + pin.Function + "' unknown in '" + GetType().Name + "'", ApplicationErrorsAirValve.ConfigurationErrorDigitalIO);
            }
        }
        /// <summary>
        /// Pins are assigned in list order; an unknown function throws and stops the loop, leaving
        /// earlier pins already assigned.
        /// </summary>
        public void SetDigitalOutputs(IList<IDigitalOutput> pins)
        {
            foreach (IDigitalOutput pin in pins)
            {
                SetDigitalOutput(pin);
            }
        }

        /// <summary>
        /// Unlike GetAssociatedFunctions, these names are unqualified, in the form SetDigitalOutput
        /// and ExecuteOutputFunction accept.
        /// </summary>
        public IList<string> GetNamesOfOutputs()
        {
            List<string> names = new List<string>();

            if(AirValveItems[0].Enabled)
            {
                names.Add(nameof(ApplyValve1));
            }

            if (AirValveItems[1].Enabled)
            {
                names.Add(nameof(ApplyValve2));
            }

            return names;
        }

        /// <summary>
        /// Writes through the properties directly: unlike Apply, it checks neither Enabled nor
        /// assignment and does not notify the vacuum-detect provider.
        /// </summary>
        public void ExecuteOutputFunction(string function, bool value)
        {
            switch(function)
            {
                case nameof(ApplyValve1):
                    ApplyValve1.Write(value);
                    break;

                case nameof(ApplyValve2):
                    ApplyValve2.Write(value);
                    break;

                default:
                    throw new AirValveException("Function '" + function + "' unknown in '" + GetType().Name + "'", ApplicationErrorsAirValve.ConfigurationErrorDigitalIO);
            }
        }
        #endregion IOutputConsumer implementation
        #region ISupportsConfigFromFunction implementation
        /// <summary>
        /// Calls for other consumers are ignored. A matching function only ever enables its valve,
        /// so repeated calls are harmless and nothing is disabled here.
        /// </summary>
        public void ReconstructConfigFromFunction(string consumer, string function)
        {
            if (consumer != GetType().Name)
            {
                return;
            }

            switch (function)
            {
                case nameof(ApplyValve1):     AirValveItems[0].Enabled = true;    break;
                case nameof(ApplyValve2):     AirValveItems[1].Enabled = true;    break;

                default:
                    throw new AirValveException("function: '" + function + "' not supported", ApplicationErrorsAirValve.FunctionNotSupported);
            }
        }
        #endregion

        #region ISavesConfigurationExternally implementation
        /// <summary>
        /// The bytes sent are produced from the current items at the moment of the call; with no
        /// subscriber, nothing is saved.
        /// </summary>
        internal void RequestSaveConfiguration()
        {
            Utils45.LogFunctionCall(this);
            SaveConfigurationRequested?.Invoke(this, new SaveConfigurationRequestEventArgs(Name, GetConfiguration()));
        }
        #endregion
        #endregion IAirValve implementation


        private void LogSend(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " > AirValve." + msg);
        }


        /// <summary>
        /// True as soon as one item is a vacuum valve, enabled, assigned an output, and that output
        /// reads true; two items that are both off give false.
        /// </summary>
        bool OneOrMoreValvesForVacuumAreEnabled()
        {
            foreach (AirValveItem airValveItem in AirValveItems)
            {
                if (airValveItem.IsVacuum && airValveItem.Enabled && airValveItem.DigitalOutput != null && airValveItem.DigitalOutput.Value)   // at least one of them is 'true'
                {
                    return true;
                }
            }
            return false;
        }


        #region IPeripheral implementation

        /// <summary>
        /// Each read builds a new control bound to this instance.
        /// </summary>
        public UIElement UserControl
        {
            get { return new UserControlVacuum(this); }
        }

        public void Initialize(CancellationToken cancellationToken)
        {
            // does not make use of any settable value, so is connected whenever actions are performed
        }

        public void SanityCheck()
        { }

        #region ISupportsReportConfiguration implementation
        public void ReportConfiguration(XmlWriter writer)
        { }
        #endregion

        #region ISupportsGetOverView implementation
        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            IPeripheral _this = this;
            return new UserControlPeripheralOverview(ref _this,  ref userRightsEvaluator);
        }
        #endregion
        #endregion IPeripheral implementation


        #region ISupportsConfigFromFunction implementation
        #region IBackup implementation
        /// <summary>
        /// WriteXml is passed as the writer callback, tagged with the class name, so the bytes hold
        /// only the items' Enabled and IsVacuum flags, never the outputs.
        /// </summary>
        public byte[] GetConfiguration()
        {
            return XmlUtils.GetConfiguration(WriteXml, GetType().Name);
        }
        #endregion IBackup implementation

        #region IRestore implementation
        public void SetConfiguration(byte[] bytes)
        {
            XmlUtils.SetConfiguration(bytes, ReadXml, GetType().Name);
        }
        #endregion IRestore implementation

        #region IConvertsToByteArray implementation

        /// <summary>
        /// Reads forward from the current position and returns at the first end tag, consuming it.
        /// Items must therefore be empty elements, as WriteXml produces them; an item written with
        /// its own closing tag would end the list there.
        /// </summary>
        static List<AirValveItem> ReadAirValveItems(XmlReader reader)
        {
            List<AirValveItem> airValveItems = new List<AirValveItem>();

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string elementName = reader.Name;

                        switch(elementName)
                        {
                            case nameof(AirValveItem):
                                AirValveItem item = new AirValveItem();
                                // Attributes that are missing keep the item's default of false,
                                // and unknown attribute names are skipped.
                                for (int i = 0; i < reader.AttributeCount; i++)
                                {
                                    reader.MoveToAttribute(i);
                                    switch (reader.Name)
                                    {
                                        // Case-insensitive so that "True", as written by
                                        // bool.ToString in WriteXml, reads back as true; any other
                                        // text gives false.
                                        case nameof(AirValveItem.Enabled):     item.Enabled = String.Compare(reader.Value, "true", ignoreCase: true) == 0;    break;
                                        case nameof(AirValveItem.IsVacuum):    item.IsVacuum = String.Compare(reader.Value, "true", ignoreCase: true) == 0;   break;

                                        default:                                                                                                               break;
                                    }
                                }

                                airValveItems.Add(item);

                                break;

                            default:
                                throw new AirValveException("elementName '" + elementName + "' not expected", ApplicationErrorsAirValve.XmlElementInXmlFileNotRecognized);
                        }
                        break;

                    case XmlNodeType.EndElement:
                        reader.ReadEndElement();
                        return airValveItems;
                }
            }

            // Reached only when the input runs out before any end tag.
            throw new AirValveException("EndElement not found", ApplicationErrorsAirValve.XmlEndElementNotInXmlFile);
        }
        #endregion

        #region ISupportsGetDefaultConfig implementation
        public byte[] GetDefaultConfig()
        {
            // Replaces the current items with both valves enabled; this is a side effect on the
            // live state, not only the returned bytes; the assigned outputs are given to the new items.
            AirValveItems  = InitializeAirValveItems(enableAll: true);
            AirValveItems[0].DigitalOutput = ApplyValve1;
            AirValveItems[1].DigitalOutput = ApplyValve2;

            return GetConfiguration();
        }
        #endregion
        #region ISupportsConfigFromFunction implementation
        public void ReadXml(XmlReader reader)
        {
            XmlUtils.ReadXml(reader, ReadXmlElement);
        }

        void ReadXmlElement(XmlReader reader, string elementName)
        {
            switch (elementName)
            {
                // The items read here are new objects with no outputs, so the currently assigned
                // pins are put back on them; fewer than two items fail at these indexes, and any
                // items past the second get no output.
                case nameof(AirValveItems):
                    AirValveItems      = ReadAirValveItems(reader);
                    AirValveItems[0].DigitalOutput = ApplyValve1;
                    AirValveItems[1].DigitalOutput = ApplyValve2;

                    return;
            }

            // Element names other than AirValveItems go to the shared handler.
            XmlUtils.HandleUnhandledElement(reader, elementName, GetType());
        }

        /// <summary>
        /// Writes one element per item in list order, so position in the XML matches the valve
        /// index on reading, e.g. the second AirValveItem becomes the ApplyValve2 item.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            Utils45.LogFunctionCall(this);

            if(AirValveItems != null)
            {
                writer.WriteStartElement(nameof(AirValveItems));

                foreach(AirValveItem item in AirValveItems)
                {
                    writer.WriteStartElement(nameof(AirValveItem));
                    {
                        writer.WriteAttributeString(nameof(AirValveItem.Enabled),  item.Enabled.ToString());
                        writer.WriteAttributeString(nameof(AirValveItem.IsVacuum), item.IsVacuum.ToString());
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }
        #endregion ISupportsConfigFromFunction implementation
        #endregion ISupportsConfigFromFunction implementation
    }
}
