using System.Xml;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    /// <summary>
    /// Defines the air cylinder sigmatek server
    /// </summary>
    public class AirCylinder : SigmaTekServer
    {
        #region Enum tAirCylinderCommands

        /// <summary>
        /// The air cylinder commands
        /// </summary>
        public enum tAirCylinderCommands : uint
        {
            /// <summary>
            /// The undefined
            /// </summary>
            Cc_Undefined = 0x0, // must be 0!

            /// <summary>
            /// The move out
            /// </summary>
            Cc_MoveOut = 0x1,  // move to out-position

            /// <summary>
            /// The move in
            /// </summary>
            Cc_MoveIn = 0x2,   // move to in-position

            /// <summary>
            /// The deaerate
            /// </summary>
            Cc_Deaerate = 0x3, // switch off air supply

            /// <summary>
            /// The freeze
            /// </summary>
            Cc_Freeze = 0x4    // stop action
        }

        #endregion

        #region Enum tAirCylinderSteps

        /// <summary>
        /// The air cylinder steps
        /// </summary>
        public enum tAirCylinderSteps : uint
        {
            /// <summary>
            /// The undefined
            /// </summary>
            Cs_Undefined = 0x0,  // must be 0!

            /// <summary>
            /// The start action
            /// </summary>
            Cs_StartAction = 0x1,   // start action

            /// <summary>
            /// The wait action ready
            /// </summary>
            Cs_WaitActionReady = 0x2 // wait action ready
        }

        #endregion

        /// <summary>
        /// The SigmaTekBase that should be used to update variables for this class.
        /// </summary>
        private readonly SigmaTekBase sigmaTek;

        public AirCylinder(in SigmaTekBase sigmaTek)
        {
            this.sigmaTek = sigmaTek;
        }

        /// <summary>
        /// Gets the external command
        /// </summary>
        public SigmaTekObject Command { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the action is busy
        /// </summary>
        public SigmaTekObjectBoolean ActionBusy { get; private set; }

        /// <summary>
        /// Gets the step
        /// </summary>
        public SigmaTekObjectAirCylinderSteps ActionStep { get; private set; }

        /// <summary>
        /// Gets the air cylinder connected
        /// </summary>
        public SigmaTekObjectAirCylinderState Connected { get; private set; }

        /// <summary>
        /// Gets the air cylinder state
        /// </summary>
        public SigmaTekObjectAirCylinderState States { get; private set; }

        /// <summary>
        /// Gets the travel duration out
        /// </summary>
        public SigmaTekObjectUInt TravelDurationOut { get; private set; }

        /// <summary>
        /// Gets the travel duration in
        /// </summary>
        public SigmaTekObjectUInt TravelDurationIn { get; private set; }

        /// <summary>
        /// Gets the maximum travel duration out
        /// </summary>
        public SigmaTekObjectUInt MaxTravelDurationOut { get; private set; }

        /// <summary>
        /// Gets the maximum travel duration in
        /// </summary>
        public SigmaTekObjectUInt MaxTravelDurationIn { get; private set; }

        #region SigmaTekObject enums

        /// <summary>
        /// The SigmaTek object for the <see cref="tAirCylinderSteps" />
        /// </summary>
        public class SigmaTekObjectAirCylinderSteps : SigmaTekObject
        {
            private tAirCylinderSteps _value;

            /// <summary>
            /// Gets the steps
            /// </summary>
            public tAirCylinderSteps Value
            {
                get => this._value;

                set
                {
                    // PropertyChanged is raised only when the step actually differs, so polling
                    // the same step does not refresh bindings.
                    if (this._value != value)
                    {
                        this._value = value;
                        this.OnPropertyChanged(nameof(this.Value));
                    }
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="SigmaTekObjectAirCylinderSteps"/> class.
            /// </summary>
            public SigmaTekObjectAirCylinderSteps()
            {
                this.Type = typeof(tAirCylinderSteps);
            }

            /// <summary>
            /// Updates the object with the given raw value, which should be parsed here first
            /// and should then update the value of the object.
            /// </summary>
            /// <param name="uiData">The value.</param>
            public override void Update(uint uiData)
            {
                // The raw controller value is cast without validation. An unknown step number is
                // stored and shown as a number.
                this.Value = (tAirCylinderSteps)uiData;
            }

            /// <summary>
            /// Returns a <see cref="System.String" /> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="System.String" /> that represents this instance.
            /// </returns>
            public override string ToString() => $"0x{(uint)this.Value:X08} (= {this.Value})";
        }

        /// <summary>
        /// The SigmaTek object for the <see cref="tAirCylinderState" />
        /// </summary>
        public class SigmaTekObjectAirCylinderState : SigmaTekObject
        {
            private tAirCylinderState _value;
            private bool _endSwitchOut, _endSwitchIn;

            /// <summary>
            /// Gets the state
            /// </summary>
            public tAirCylinderState Value
            {
                get => this._value;

                set
                {
                    if (this._value != value)
                    {
                        this._value = value;
                        this.OnPropertyChanged(nameof(this.Value));
                        // The end-switch flags are derived from the state bits only when Value
                        // changes. At the initial value of 0 both flags are false and no
                        // notification has been raised for them.
                        this.EndSwitchIn = this._value.HasFlag(tAirCylinderState.EndSwitchIn);
                        // Each flag setter raises its own PropertyChanged, so bindings to
                        // EndSwitchIn and EndSwitchOut refresh separately from Value.
                        this.EndSwitchOut = this._value.HasFlag(tAirCylinderState.EndSwitchOut);
                    }
                }
            }

            /// <summary>
            /// Gets a value indicating whether the cylinder is out
            /// </summary>
            public bool EndSwitchOut
            {
                get => this._endSwitchOut;

                set
                {
                    if (this._endSwitchOut != value)
                    {
                        this._endSwitchOut = value;
                        this.OnPropertyChanged(nameof(this.EndSwitchOut));
                    }
                }
            }

            /// <summary>
            /// Gets a value indicating whether the cylinder is in
            /// </summary>
            public bool EndSwitchIn
            {
                get => this._endSwitchIn;

                set
                {
                    if (this._endSwitchIn != value)
                    {
                        this._endSwitchIn = value;
                        this.OnPropertyChanged(nameof(this.EndSwitchIn));
                    }
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="SigmaTekObjectAirCylinderState"/> class.
            /// </summary>
            public SigmaTekObjectAirCylinderState()
            {
                this.Type = typeof(tAirCylinderState);
            }

            /// <summary>
            /// Updates the object with the given raw value, which should be parsed here first
            /// and should then update the value of the object.
            /// </summary>
            /// <param name="uiData">The value.</param>
            public override void Update(uint uiData)
            {
                // The whole raw word is taken as tAirCylinderState flags, so several bits,
                // including both end switches, can be set at once.
                this.Value = (tAirCylinderState)uiData;
            }

            /// <summary>
            /// Returns a <see cref="System.String" /> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="System.String" /> that represents this instance.
            /// </returns>
            public override string ToString() => $"0x{(uint)this.Value:X08} (= {this.Value})";
        }

        #endregion

        /// <summary>
        /// Reads the XML element and returns if parsing was successful.
        /// </summary>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="reader">The reader.</param>
        /// <returns>
        /// True if the element value was successfully parsed, false if not.
        /// </returns>
        protected override bool ReadXMLElementAndUpdateServerChannel(string elementName, XmlReader reader)
        {
            // Only the two maximum travel durations are persisted. The measured TravelDurationOut
            // and TravelDurationIn come from the controller and are not saved.
            switch (elementName)
            {
                case "MaxTravelDurationOut":
                    {
                        // uint.Parse throws on empty, negative or non-numeric text, so a bad
                        // settings file stops loading at this element.
                        this.sigmaTek.UpdateServerChannel(this.MaxTravelDurationOut, uint.Parse(reader.ReadString()));
                        return true;
                    }

                case "MaxTravelDurationIn":
                    {
                        this.sigmaTek.UpdateServerChannel(this.MaxTravelDurationIn, uint.Parse(reader.ReadString()));
                        return true;
                    }

                // Unhandled elements do not throw. Returning false signals that this server did
                // not consume the element.
                default:
                {
                    XmlUtils.HandleUnhandledElement(reader, elementName, this.GetType(), throwException: false);
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes the part of this item in XML to the given XML writer.
        /// </summary>
        /// <param name="writer">The XML writer to write the XML to.</param>
        public override void WriteXml(XmlWriter writer)
        {
            // The names written here must stay identical to the case labels read back, or the
            // values are lost on the next load.
            writer.WriteElementString("MaxTravelDurationOut", this.MaxTravelDurationOut.Value.ToString());
            writer.WriteElementString("MaxTravelDurationIn", this.MaxTravelDurationIn.Value.ToString());
        }

        /// <summary>
        /// Changes the SigmaTekObject from which the variablename was given
        /// </summary>
        /// <param name="format">The format of the given value. Should be u for uint, xu for uint8.</param>
        /// <param name="variableName">The sigmatek variable name.</param>
        /// <param name="objectName">The sigmatek object name (or ID).</param>
        /// <param name="value">The object value.</param>
        public override void Parse(string format, string variableName, string objectName, uint value)
        {
            this.UpdateObject(this.sigmaTek, format, variableName, objectName, value);
        }
    }
}
