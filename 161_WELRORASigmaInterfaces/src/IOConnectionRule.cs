using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SigmaInterfaces {
    /// <summary>
    /// An IOConnectionRule indicates to which InputPin an OutputFunction is connected.
    /// </summary>
    [Serializable]
    public class IOConnectionRule : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<IOConnectionRule> {
        #region Fields
        private string _provider;
        private string _pinDescription;
        private string _consumer;
        private string _function;
        #endregion Fields

        #region Properties
        /// <summary>
        /// The name of the <see cref="IDigitalOutput"/> that is connected.
        /// </summary>
        public string Provider {
            get { return _provider; }
            set {
                if (_provider != value) {
                    _provider = value;
                    OnPropertyChanged("Provider");
                }
            }
        }

        /// <summary>
        /// The description of the <see cref="IOPin"/> that is connected.
        /// </summary>
        public string PinDescription {
            get { return _pinDescription; }
            set {
                if (_pinDescription != value) {
                    _pinDescription = value;
                    OnPropertyChanged("PinDescription");
                }
            }
        }

        /// <summary>
        /// Consumer of the IO.
        /// </summary>
        public string Consumer {
            get { return _consumer; }
            set {
                if (_consumer != value) {
                    _consumer = value;
                    OnPropertyChanged("Consumer");
                    OnPropertyChanged("AssociatedFunction");
                }
            }
        }

        /// <summary>
        /// Function of the IO.
        /// </summary>
        public string Function {
            get { return _function; }
            set {
                if (_function != value) {
                    _function = value;
                    OnPropertyChanged("Function");
                    OnPropertyChanged("AssociatedFunction");
                }
            }
        }

        /// <summary>
        /// For updating old data.
        /// </summary>
        public string AssociatedFunction {
            // The stored key for a rule is "Consumer.Function". Equality, hashing, lookups and the
            // duplicate check all compare this combined string, not the separate parts.
            get { return Consumer + "." + Function; }
            set {
                if (value != null) {
                    // Only the first two dot-separated parts are used, so any text after a second
                    // dot is dropped. A value with no dot throws IndexOutOfRangeException when
                    // parts[1] is read.
                    string[] parts = value.Split('.');
                    Consumer = parts[0];
                    Function = parts[1]; }
            }
        }
        #endregion Properties
        
        #region Constructors
        /// <summary>
        /// Initialize an instance of <see cref="IOConnectionRule"/>.
        /// </summary>
        public IOConnectionRule() {
        }

        /// <summary>
        /// Initialize an instance of <see cref="IOConnectionRule"/> from antother.
        /// </summary>
        /// <param name="r">Another instance of <see cref="IOConnectionRule"/>.</param>
        public IOConnectionRule(IOConnectionRule r) {
            // The copy goes through the setters, so property-changed notifications fire on the new
            // instance.
            Provider = r.Provider;
            PinDescription = r.PinDescription;
            Consumer = r.Consumer;
            Function = r.Function;
        }
        #endregion Constructors

        #region Public and internal Methods
        /// <summary>
        /// Get a list of names of the IO consumers of the digital IO boards.
        /// The returned list should contain names of digital boards that have I/O functions convigured for them to control.
        /// </summary>
        /// <param name="ioConnectionRules">The list of <see cref="IOConnectionRule"/>s.</param>
        /// <returns>The distinct consumer names in lower case.</returns>
        public static IEnumerable<string> GetLowerCaseNamesDigitalIOConsumers(in IEnumerable<IOConnectionRule> ioConnectionRules) {
            var result = new List<string>();
            if (ioConnectionRules != null) {
                foreach (var item in ioConnectionRules) {
                    // A rule with a null Consumer throws here. Example: "IOA" and "ioa" collapse
                    // into the single entry "ioa".
                    result.Add(item.Consumer.ToLower());
                }
            }
            return result.Distinct().ToList();
        }

        /// <summary>
        /// Creates a (not very friendly looking) display of the functions of all <see cref="IOPin"/>s.
        /// </summary>
        /// <param name="pins"><see cref="IOPin"/>s to create a string representation from.</param>
        /// <returns>One line per pin with its description and associated function.</returns>
        public static string GetFunctionDescriptionAllPins(in IEnumerable<IOPin> pins) {
            var builder = new StringBuilder();
            foreach (var pin in pins) {
                // The description is left-aligned and padded to 15 characters so that the function
                // columns line up.
                builder.AppendLine(string.Format("{0,-15}: '{1}'", pin.Description, pin.DescriptionOfAssociatedFunction));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Create an instance of <see cref="IOConnectionRule"/> from the contents of an xml file.
        /// </summary>
        /// <param name="reader">A reader positioned before (!) the start of an element of type <see cref="IOConnectionRule"/>.</param>
        /// <returns>An instance of <see cref="IOConnectionRule"/>.</returns>
        public static IOConnectionRule FromXml(XmlReader reader) {
            var ioConnectionRule = new IOConnectionRule();
            ioConnectionRule.ReadXml(reader);
            return ioConnectionRule;
        }

        /// <summary>
        /// Check whether all <see cref="IOConnectionRule"/>s
        /// - assign each pin of a provider only once
        /// - and each consumer only once.
        /// </summary>
        /// <param name="ioConnectionRules">The list of <see cref="IOConnectionRule"/>s.</param>
        public static void CheckConnectionRules(in IEnumerable<IOConnectionRule> ioConnectionRules) {
            var errors = new StringBuilder();
            var result = new Dictionary<string, PinAssignments>();
            // The first pass counts, per provider, how many rules use each pin. A pin counts only
            // once per provider, so the same pin name on two providers is not a conflict.
            foreach (var rule in ioConnectionRules) {
                var provider = rule.Provider;
                // A null Provider or PinDescription throws ArgumentNullException here, because
                // dictionary keys cannot be null.
                if (!result.ContainsKey(provider))
                    result[provider] = new PinAssignments();
                var assignments = result[provider];

                var pin = rule.PinDescription;
                if (!assignments.ContainsKey(pin))
                    assignments[pin] = 1;
                else
                    assignments[pin]++;
            }
            foreach (var provider in result) {
                foreach (var assignment in provider.Value) {
                    if (assignment.Value > 1)
                        errors.AppendLine(string.Format("The pin '{0}' from provider {1} has been assigned to {2} functions", assignment.Key, provider.Key, assignment.Value));
                }
            }
            // The second pass counts how often each Consumer.Function pair appears. Example: two
            // rules for "Lift.Up" produce one error with the count 2.
            var consumers = new Dictionary<string, int>();
            foreach (var rule in ioConnectionRules) {
                var consumer = rule.AssociatedFunction;
                if (consumers.ContainsKey(consumer))
                    consumers[consumer]++;
                else
                    consumers[consumer] = 1;
            }
            foreach (var consumer in consumers) {
                if (consumer.Value > 1)
                    errors.AppendLine(string.Format("The function '{0}' has been assigned to {1} IO pins", consumer.Key, consumer.Value));
            }
            // All problems are collected before throwing, so a single exception reports every
            // duplicate at once.
            if (errors.Length > 0) {
                throw new SigmaInterfaceException(errors.ToString(), SigmaInterfaceApplicationErrors.WrongIOAssignment);
            }
        }

        /// <summary>
        /// Get a <see cref="IOConnectionRule"/> corresponding to the given name in the list.
        /// </summary>
        /// <returns>A <see cref="IOConnectionRule"/>.</returns>
        public static IOConnectionRule GetCorrespondingConnectionRule(string name, in IEnumerable<IOConnectionRule> ioConnectionRules) {
            // Returns the first match only, so if there are duplicate functions the earlier rule
            // wins. Run CheckConnectionRules to keep names unique.
            foreach (IOConnectionRule rule in ioConnectionRules) {
                if (rule.AssociatedFunction == name)
                    return rule;
            }
            throw new IOConnectionRuleException(string.Format("Cannot find an IO connection rule for '{0}'", name));
        }

        /// <summary>
        /// Find a <see cref="IDigitalInput"/> by name, based on the <see cref="IOConnectionRule"/>s.
        /// </summary>
        /// <param name="name">The name to search for in the IO consumer - IO function fashion.</param>
        /// <param name="ioConnectionRules">The list of <see cref="IOConnectionRule"/>s.</param>
        /// <param name="digitalInputs">The list of <see cref="IDigitalInput"/>s to search.</param>
        /// <returns>A reference to an instance of <see cref="IDigitalInput"/>, when found.</returns>
        public static IDigitalInput Find(string name, in IEnumerable<IOConnectionRule> ioConnectionRules,
            in IEnumerable<IDigitalInput> digitalInputs) {
            var rule = GetCorrespondingConnectionRule(name, in ioConnectionRules);
            foreach (var ioPin in digitalInputs) {
                // Inputs are matched by pin description alone; the rule's Provider is not
                // compared. Pins with the same description on different boards can therefore be
                // confused.
                if (ioPin.Description == rule.PinDescription) {
                    return ioPin;
                }
            }
            throw new IOConnectionRuleException("'" + rule.Provider + "' not configured or connected? (Cannot find an input '" + rule.PinDescription + "' for '" + name + "')");
        }

        /// <summary>
        /// Find a <see cref="IDigitalOutput"/> by name <paramref name="name"/>>, based on the <see cref="IOConnectionRule"/>s.
        /// </summary>
        /// <param name="name">The name to search for in the IO consumer - IO function fashion.</param>
        /// <param name="ioConnectionRules">The list of <see cref="IOConnectionRule"/>s.</param>
        /// <param name="digitalOutputs">The list of <see cref="IDigitalOutput"/>s to search.</param>
        /// <returns>A reference to an instance of <see cref="IDigitalOutput"/>, when found.</returns>
        public static IDigitalOutput Find(string name, in IEnumerable<IOConnectionRule> ioConnectionRules,
            in IEnumerable<IDigitalOutput> digitalOutputs) {
            var rule = GetCorrespondingConnectionRule(name, in ioConnectionRules);
            return Find(name, in rule, in digitalOutputs);
        }

        /// <summary>
        /// Find a <see cref="IDigitalOutput"/> by name <paramref name="name"/>>, based on the <see cref="IOConnectionRule"/> <paramref name="ioConnectionRule"/>.
        /// </summary>
        /// <param name="name">The name to search for in the IO consumer - IO function fashion.</param>
        /// <param name="ioConnectionRule">The <see cref="IOConnectionRule"/> to search for.</param>
        /// <param name="digitalOutputs">The list of <see cref="IDigitalOutput"/>s to search.</param>
        /// <returns>A reference to an instance of <see cref="IDigitalOutput"/>, when found.</returns>
        public static IDigitalOutput Find(string name, in IOConnectionRule ioConnectionRule, 
            in IEnumerable<IDigitalOutput> digitalOutputs) {
            // Matches by pin description only, like the input lookup. The exception text says
            // "input" even though this searches outputs.
            foreach (var output in digitalOutputs) {
                if (output.Description == ioConnectionRule.PinDescription) {
                    return output;
                }
            }
            throw new IOConnectionRuleException("'" + ioConnectionRule.Provider + "' not configured or connected? (Cannot find an input '" + ioConnectionRule.PinDescription + "' for '" + name + "')");
        }

        /// <summary>
        /// Search for a provider, a pin and the associated function in the list.
        /// </summary>
        /// <param name="ioConnectionRules">The list of <see cref="IOConnectionRule"/>s to search.</param>
        /// <param name="consumerName">The name of the IO peripheral to search.</param>
        /// <param name="function">Name of the IO function to search.</param>
        /// <param name="providerName">When found, holds the name of the IO board.</param>
        /// <param name="pinName">When found, holds the name of the pin associated with the <paramref name="consumerName"/>.</param>
        public static void LookupUpProvider(in IEnumerable<IOConnectionRule> ioConnectionRules, string consumerName, string function,
                out string providerName, out string pinName) {
            // Built the same way as AssociatedFunction, so the match is exact and case-sensitive.
            var associatedConsumerAndFunction = consumerName + "." + function;
            foreach (var ioConnectionRule in ioConnectionRules) {
                if (ioConnectionRule.AssociatedFunction == associatedConsumerAndFunction) {
                    providerName = ioConnectionRule.Provider;
                    pinName = ioConnectionRule.PinDescription;
                    return;
                }
            }
            throw new IOConnectionRuleException("No rule found for '" + associatedConsumerAndFunction + "'");
        }
        #endregion Public and internal Methods
        
        #region Private and protected Methods
        /// <summary>
        /// Every pin whose description matches is labelled, not just the first one.
        /// </summary>
        private static void AssignNamesToIOPin(in IOConnectionRule ioConnectionRule, in IEnumerable<IOPin> ioPins) {
            foreach (IOPin pin in ioPins) {
                if (pin.Description == ioConnectionRule.PinDescription) {
                    pin.Consumer = ioConnectionRule.Consumer;
                    pin.Function = ioConnectionRule.Function;
                }
            }
        }

        /// <summary>
        /// Filter a list of <see cref="IOConnectionRule"/>s to all of the ones for <paramref name="consumer"/>.
        /// </summary>
        /// <param name="ioConnectionRules">The full list.</param>
        /// <param name="consumer">The peripheral that is the consumer of the <see cref="IOConnectionRule"/>.</param>
        /// <returns>A filtered list.</returns>
        public static List<IOConnectionRule> FilterForConsumer(in IEnumerable<IOConnectionRule> ioConnectionRules, string consumer) {
            var filteredIoConnectionRules = new List<IOConnectionRule>();
            foreach (var ioConnectionRule in ioConnectionRules) {
                // An ordinal, case-sensitive comparison, unlike the lower-cased names returned by
                // GetLowerCaseNamesDigitalIOConsumers.
                if (ioConnectionRule.Consumer == consumer)
                    filteredIoConnectionRules.Add(ioConnectionRule);
            }
            return filteredIoConnectionRules;
        }
        #endregion Private and protected Methods
       
        #region Public and internal methods
        /// <summary>
        /// Modify the list of IO connection rules by adding the given rules
        /// which do not yet exist in the list.
        /// </summary>
        /// <param name="container">The list of IO connection rules to modify.</param>
        /// <param name="toApply">The list of IO connection rules to apply.</param>
        public static void Modify(in IList<IOConnectionRule> container, in IList<IOConnectionRule> toApply) {
            // Rules in toApply are added only when no rule in container is Equals to them. Because
            // container grows as the loop runs, duplicates inside toApply are added once. The rule
            // objects themselves are added, not copies.
            foreach (var rule in toApply) {
                IEnumerable<IOConnectionRule> container1 = container;
                if (!ContainsRuleForFunction(container1, in rule))
                    container.Add(rule);
            }
        }

        /// <summary>
        /// Determine whether the container of <see cref="IOConnectionRule"/>s contain an <see cref="IOConnectionRule"/>
        /// whose <see cref="IOConnectionRule.Equals"/> method returns true for the provided comparee.
        /// </summary>
        /// <param name="container">The container to search.</param>
        /// <param name="comparee">The comparee.</param>
        /// <returns>true, when an equal rule is found.</returns>
        private static bool ContainsRuleForFunction(in IEnumerable<IOConnectionRule> container, in IOConnectionRule comparee) {
            // Equals compares Provider, PinDescription and AssociatedFunction, so a rule that
            // keeps its function but moves to a different pin is still added.
            foreach (var ioConnectionRule in container) {
                if (ioConnectionRule.Equals(comparee))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A display friendly list of the <see cref="IOConnectionRule"/>s.
        /// </summary>
        /// <param name="ioConnectionRules">The <see cref="IOConnectionRule"/>s to display.</param>
        /// <returns>A text representation of the <see cref="IOConnectionRule"/>s.</returns>
        public static string ToString(in IEnumerable<IOConnectionRule> ioConnectionRules) {
            var builder = new StringBuilder();
            builder.AppendLine("------------------+----------------+--------------------------------------------");
            builder.AppendLine("Provider          | PinDescription | AssociatedFunction");
            builder.AppendLine("------------------+----------------+--------------------------------------------");
            foreach (IOConnectionRule ioConnectionRule in ioConnectionRules) {
                // The column widths of 18 and 16 match the dashed header lines above; change them
                // together.
                builder.AppendLine(string.Format("{0,-18}|{1,-16}|{2}", ioConnectionRule.Provider, ioConnectionRule.PinDescription, ioConnectionRule.AssociatedFunction));
            }
            builder.AppendLine("------------------+----------------+--------------------------------------------");
            return builder.ToString();
        }

        /// <summary>
        /// Assign the names of the IO consumers and functions to IO pins.
        /// At the moment, this method encapsulates lots of hidden wisdom, e.g., "in" pointers will be sent to IDigitalInputs,
        /// "out" pointers will be send to DigitalOutputs - but only if the provider implements the interface.
        /// </summary>
        public static void AssignNamesToIOPins(IEnumerable<IOConnectionRule> ioConnectionRules, IDigitalIOProvider provider) {
            // Inputs and outputs are merged into one list, so a rule is applied to every pin with
            // a matching description, of either direction. A null list from the provider is
            // skipped.
            var listOfIOPins = new List<IOPin>();
            var digitalInputs = provider.GetAllInputs();
            if (digitalInputs != null) {
                listOfIOPins.AddRange(digitalInputs);
            }
            var digitalOutputs = provider.GetAllOutputs();
            if (digitalOutputs != null) {
                listOfIOPins.AddRange(digitalOutputs);
            }
            foreach (var ioConnectionRule in ioConnectionRules) {
                IEnumerable<IOPin> ioPins = listOfIOPins;
                AssignNamesToIOPin(in ioConnectionRule, ioPins);
            }
        }
        #endregion public and internal methods

        #region IXmlSerialization
        /// <summary>
        /// No schema is provided for this type.
        /// </summary>
        /// <returns>Always null.</returns>
        public XmlSchema GetSchema() {
            return null;
        }
        
        /// <summary>
        /// Read one element of an xml file into an instance of <see cref="IOConnectionRule"/>.
        /// </summary>
        /// <param name="elementName">The name of the element to read.</param>
        /// <param name="reader">Xml reader for reading an xml file into an instance of <see cref="IOConnectionRule"/>.</param>
        /// <returns>Returns true, when the element is a member of the xml serialization of this class.</returns>
        protected virtual bool ReadXMLElement(string elementName, XmlReader reader) {
            switch (elementName) {
                case nameof(Provider):
                    Provider = reader.ReadString();
                    return true;
                case nameof(PinDescription):
                    PinDescription = reader.ReadString();
                    return true;
                case nameof(Consumer):
                    Consumer = reader.ReadString();
                    return true;
                case nameof(Function):
                    Function = reader.ReadString();
                    return true;
                case nameof(AssociatedFunction):
                    // This is the legacy combined form. It overrides any Consumer or Function read
                    // earlier in the same element, depending on the order in the file.
                    var af = reader.ReadString();
                    if (!string.IsNullOrEmpty(af)) {
                        var parts = af.Split('.');
                        if(parts != null && parts.Length > 0) {
                            Consumer = parts[0];
                            if (parts.Length > 1)
                                Function = parts[1];
                        }
                        // An error is reported but reading continues, so a rule with no function
                        // can still be loaded.
                        if (String.IsNullOrEmpty(Function))
                            Utils.ReportError(new SigmaInterfaceException("IOConnectionRule.ReadXMLElement: associatedFunction = '" + af + "'", SigmaInterfaceApplicationErrors.WrongIOAssignment));
                    }
                    return true;
            }
            // Unknown elements are passed to the shared handler and reading does not stop.
            XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true);
            return false;
        }

        /// <summary>
        /// Read in an instance of <see cref="IOConnectionRule"/>.
        /// </summary>
        /// <param name="reader"><see cref="XmlReader"/>.</param>
        public void ReadXml(XmlReader reader) {
            // Reads child elements until the first end tag, which is taken to be the rule's own
            // closing element. This is why FromXml expects the reader to be positioned before the
            // start element.
            while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        var elementName = reader.Name;
                        ReadXMLElement(elementName, reader);
                        continue;
                    case XmlNodeType.EndElement:
                        reader.ReadEndElement();
                        return;
                }
            }
        }

        /// <summary>
        /// Write out an instance of <see cref="IOConnectionRule"/>.
        /// </summary>
        /// <param name="writer">Write out an instance of <see cref="IOConnectionRule"/>.</param>
        public virtual void WriteXml(XmlWriter writer) {
            // Both the split fields and the combined AssociatedFunction are written, so older
            // readers that know only the combined form still work.
            writer.WriteElementString(nameof(Provider), Provider);
            writer.WriteElementString(nameof(PinDescription), PinDescription);
            writer.WriteElementString(nameof(Consumer), Consumer);
            writer.WriteElementString(nameof(Function), Function);
            writer.WriteElementString(nameof(AssociatedFunction), AssociatedFunction);
        }
        #endregion IXmlSerialization
        #region Overrides and Overloads
        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with.</param>
        /// <returns>Value indicating whether the specified object is equal to the current object.</returns>
        public override bool Equals(object other) {
            if (!(other is IOConnectionRule))
                return false;
            return Equals((IOConnectionRule)other);
        }

        /// <summary>
        /// Serves as the default hash function. 
        /// </summary>
        /// <returns>A hashe code of the object.</returns>
        public override int GetHashCode() {
            // Because the hash uses only AssociatedFunction, rules that are Equals always produce
            // the same hash.
            if (AssociatedFunction == null)
                return 0;
            return AssociatedFunction.GetHashCode();
        }

        /// <summary>
        /// Get a string representation of the <see cref="IOConnectionRule"/>.
        /// </summary>
        /// <returns>The provider, pin description and associated function.</returns>
        public override string ToString() {
            var builder = new StringBuilder();
            builder.Append(string.Format("{0}: {1},", nameof(Provider), Provider));
            builder.Append(string.Format("{0}: {1},", nameof(PinDescription), PinDescription));
            builder.Append(string.Format("{0}: {1}", nameof(AssociatedFunction), AssociatedFunction));
            return builder.ToString();
        }
        #endregion Overrides and Overloads

        #region IEquatable
        /// <summary>
        /// See <see cref="IEquatable"/>.
        /// </summary>
        /// <param name="other">See <see cref="IEquatable"/>.</param>
        /// <returns>See <see cref="IEquatable"/>.</returns>
        public bool Equals(IOConnectionRule other) {
            // A null other throws here. When Consumer and Function are equal, AssociatedFunction
            // is equal too; it is compared again only for consistency with the hash.
            if (Provider != other.Provider)
                return false;
            if (PinDescription != other.PinDescription)
                return false;
            if (AssociatedFunction != other.AssociatedFunction)
                return false;
            return true;
        }
        #endregion IEquatable
        
        /// <summary>
        /// Gets a fully qualified name from the pair of 'consumer' and 'function'.
        /// </summary>
        /// <param name="name">The name of the consumer.</param>
        /// <param name="functionName">The name of the function.</param>
        /// <returns>A fully qualified name of a function.</returns>
        public static string GetFullyQualifiedFunctionName(string name, string functionName) {
            return string.Format("{0}.{1}", name, functionName);
        }

        #region Internal classes
        /// <summary>
        /// Maps a pin description to the number of rules that use it, within one provider.
        /// </summary>
        private class PinAssignments : Dictionary<string, int> { }
        #endregion Internal classes
    }
}
