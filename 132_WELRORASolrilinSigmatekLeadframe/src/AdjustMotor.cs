using System.Globalization;
using System.Xml;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    /// <summary>
    /// Defines the adjust stepper motor sigmatek server.
    /// </summary>
    public class AdjustMotor : SigmaTekServer
    {
        #region Enum tAdjustMotorSteps

        /// <summary>
        /// Defines the functions of the Adjust motor
        /// </summary>
        public enum tAdjustMotorSteps : uint
        {

            /// <summary>
            /// The undefined
            /// </summary>
            Ams_Undefined = 0x0, // must be 0!

            /// <summary>
            /// The controller checked switched on signal
            /// </summary>
            Ams_ControllerOn = 0x1,  // wait on external condition

            /// <summary>
            /// The wait controller on
            /// </summary>
            Ams_WaitControllerOn = 0x2,  // wait on external condition

            /// <summary>
            /// The move to recipe position
            /// </summary>
            Ams_MoveToRecipePos = 0x3,

            /// <summary>
            /// The move to requested position
            /// </summary>
            Ams_MoveToRequestedPos = 0x4,

            /// <summary>
            /// The find sensor
            /// </summary>
            Ams_FindSensor = 0x5,

            /// <summary>
            /// The leave sensor
            /// </summary>
            Ams_LeaveSensor = 0x6,

            /// <summary>
            /// The action ready
            /// </summary>
            Ams_ActionReady = 0x7  // last step in action
        }

        #endregion

        /// <summary>
        /// The sigmatek base that should be used to update variables in this class.
        /// </summary>
        private readonly SigmaTekBase sigmaTek;

        public AdjustMotor(in SigmaTekBase sigmaTek)
        {
            this.sigmaTek = sigmaTek;
        }

        /// <summary>
        /// Gets the command
        /// </summary>
        public SigmaTekObject Command { get; private set; }

        /// <summary>
        /// Gets the action busy
        /// </summary>
        public SigmaTekObjectBoolean ActionBusy { get; private set; }

        /// <summary>
        /// Gets the action step
        /// </summary>
        public SigmaTekObjectAdjustMotorSteps ActionStep { get; private set; }

        /// <summary>
        /// Gets the actual position
        /// </summary>
        public SigmaTekObjectInt ActualPosition { get; private set; }

        /// <summary>
        /// Gets the manual position
        /// </summary>
        public SigmaTekObjectInt ManualPosition { get; private set; }

        /// <summary>
        /// Gets the recipe position
        /// </summary>
        public SigmaTekObjectInt RecipePosition { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the adjust position
        /// is at the last manual requested position
        /// </summary>
        public SigmaTekObjectBoolean AtManualPosition { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the adjust position
        /// is at recipe adjust position
        /// </summary>
        public SigmaTekObjectBoolean AtRecipePosition { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the actual position is within the limits before a motor command is started.
        /// Motor not enabled when the actual position is not within these limits.
        /// </summary>
        public SigmaTekObjectBoolean ActPosWithinLimits { get; private set; }

        /// <summary>
        /// Gets or sets the ref position.
        /// </summary>
        public SigmaTekObjectInt RefPosition { get; private set; }

        /// <summary>
        /// Gets or sets the percentage ref speed.
        /// </summary>
        public SigmaTekObjectInt PctRefSpeed { get; private set; }

        #region Custom members

        /// <summary>
        /// Moves the adjust (Z) motor to the recipe hooming position
        /// </summary>
        /// <param name="targetPosition">The target position in  [m]</param>
        public void MoveToHomingPosition(double targetPosition)
        {
            // targetPosition is in metres, so it is scaled by 1E3 to log millimetres; 0.0125 m is
            // logged as "12.5 [mm]". Invariant culture keeps the decimal point the same on every
            // machine.
            Utils45.LogFunctionCall(string.Format(CultureInfo.InvariantCulture, "{0}: {1:F1} [mm]", nameof(targetPosition), 1E3 * targetPosition));
            // The controller works in units of 100 um, so metres are multiplied by 10000 and
            // rounded to the nearest unit. For example, 0.0125 m becomes 125, which the millimetre
            // converter shows as 12.5 mm.
            var position = (uint)System.Math.Round(10000 * targetPosition);

            // Update the recipe position
            this.sigmaTek.Write(this.RecipePosition, position);

            // Start motor movement
            this.sigmaTek.Write(this.Command, 1U);
        }

        /// <summary>
        /// Reads the XML element and returns if parsing was succesful.
        /// </summary>
        /// <param name="elementName">The element name.</param>
        /// <param name="reader">The XML reader.</param>
        /// <returns>
        /// True if the element value was succesfully parsed, false if not.
        /// </returns>
        protected override bool ReadXMLElementAndUpdateServerChannel(string elementName, XmlReader reader)
        {
            // Only RefPosition and PctRefSpeed are read back. The names must match those written
            // in WriteXml so that saved settings load again.
            switch (elementName)
            {
                case "RefPosition":
                    {
                        // int.Parse uses the current culture and throws on empty or non-numeric
                        // text. The parsed value is pushed straight to the controller channel.
                        this.sigmaTek.UpdateServerChannel(this.RefPosition, int.Parse(reader.ReadString()));
                        return true;
                    }

                case "PctRefSpeed":
                    {
                        this.sigmaTek.UpdateServerChannel(this.PctRefSpeed, int.Parse(reader.ReadString()));
                        return true;
                    }

                // Unknown elements are passed on without throwing, and false tells the caller this
                // element was not consumed here.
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
            // The element order and names here are what ReadXMLElementAndUpdateServerChannel
            // expects when the file is loaded.
            writer.WriteElementString("RefPosition", this.RefPosition.Value.ToString());
            writer.WriteElementString("PctRefSpeed", this.PctRefSpeed.Value.ToString());
        }

        /// <summary>
        /// This writes the same start command as MoveToHomingPosition but leaves RecipePosition
        /// unchanged, so the motor moves to whatever recipe position was last written.
        /// </summary>
        internal void StartHoming() => this.sigmaTek.Write(this.Command, 1U);

        /// <summary>
        /// Changes the SigmaTekObject from which the variablename was given
        /// </summary>
        /// <param name="format">The format of the given value str</param>
        /// <param name="variableName">The sigmatek variable name.</param>
        /// <param name="objectName">The sigmatek object name (or ID).</param>
        /// <param name="value">The object value</param>
        public override void Parse(string format, string variableName, string objectName, uint value)
        {
            // The variable is matched to one of this server's objects and updated with the raw
            // controller value.
            this.UpdateObject(this.sigmaTek, format, variableName, objectName, value);
        }

        #endregion

        #region SigmaTekObject enums

        /// <summary>
        /// The SigmaTek object for the <see cref="tAdjustMotorSteps" />
        /// </summary>
        public class SigmaTekObjectAdjustMotorSteps : SigmaTekObject
        {
            private tAdjustMotorSteps _value;

            /// <summary>
            /// Gets the steps
            /// </summary>
            public tAdjustMotorSteps Value
            {
                get => this._value;

                set
                {
                    // PropertyChanged is raised only on a real change, so repeated identical
                    // controller reads do not refresh bindings.
                    if (this._value != value)
                    {
                        this._value = value;
                        this.OnPropertyChanged(nameof(this.Value));
                    }
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="SigmaTekObjectAdjustMotorSteps"/> class.
            /// </summary>
            public SigmaTekObjectAdjustMotorSteps()
            {
                this.Type = typeof(tAdjustMotorSteps);
            }

            /// <summary>
            /// Updates the object with the given raw value, which should be parsed here first
            /// and should then update the value of the object.
            /// </summary>
            /// <param name="uiData">The value.</param>
            public override void Update(uint uiData)
            {
                // The cast does not check the value. A number outside tAdjustMotorSteps is kept as
                // it is, and ToString then shows it as a plain number after the hex form.
                this.Value = (tAdjustMotorSteps)uiData;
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
    }
}
