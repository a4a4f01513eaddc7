/*
 * Models a motor server on the SigmaTek base: command and step enums, typed wrappers that turn a
 * raw uint into an enum value and raise PropertyChanged on change, and the command, status and
 * parameter channels. Every raw value from the device goes through Parse, which hands it with the
 * stored base to UpdateObject. The two maximum travel durations are the adjustable settings.
 * ReadXMLElementAndUpdateServerChannel pushes each one into its server channel through the base
 * when its element is read, and WriteXml writes both back under the same element names.
 */
using System.Xml;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    public class Motor2Q : SigmaTekServer
    {
        #region Class type definitions
        // Matching Sigmatek file Motor2q.h

        public enum tMotor2qCommands : uint
        {
            M2Qc_Undefined = 0,
            M2Qc_MoveCw = 1,
            M2Qc_MoveCww = 2,
            M2Qc_StopMovement = 3
        }

        public enum tMotor2qSteps : uint
        {
            M2Qs_Undefined = 0,
            M2Qs_StartAction = 1,
            M2Qs_WaitActionReady = 2
        }

        /// <summary>
        /// Wraps a step channel. Update casts the raw word straight to the enum without a range
        /// check, so an unknown number such as 7 is kept and shown by ToString as 0x00000007 (= 7).
        /// </summary>
        public class SigmaTekObjectMotor2qSteps : SigmaTekObject
        {
            private tMotor2qSteps _value = default;

            public tMotor2qSteps Value
            {
                get => _value;
                set
                {
                    // The event is raised only on an actual change, so repeated updates with the
                    // same raw value produce no notification.
                    if (_value != value)
                    {
                        _value = value;
                        OnPropertyChanged(nameof(Value));
                    }
                }
            }

            public SigmaTekObjectMotor2qSteps()
            {
                Type = typeof(tMotor2qSteps);
            }

            public override void Update(uint uiData)
            {
                Value = (tMotor2qSteps)uiData;
            }

            public override string ToString()
            {
                // Example: a value of 2 gives 0x00000002 (= M2Qs_WaitActionReady).
                return (string.Format("0x{0:X08} (= {1})", (uint)Value, Value));
            }
        }

        /// <summary>
        /// Same pattern for tMotor2QState; both Connected and States use this wrapper.
        /// </summary>
        public class SigmaTekObjectMotor2qState : SigmaTekObject
        {
            private tMotor2QState _value = default;

            public tMotor2QState Value
            {
                get => _value;
                set
                {
                    if (_value != value)
                    {
                        _value = value;
                        OnPropertyChanged(nameof(Value));
                    }
                }
            }

            public SigmaTekObjectMotor2qState()
            {
                Type = typeof(tMotor2QState);
            }

            public override void Update(uint uiData)
            {
                Value = (tMotor2QState)uiData;
            }

            public override string ToString()
            {
                return (string.Format("0x{0:X08} (= {1})", (uint)Value, Value));
            }
        }
        #endregion Class type definitions

        private readonly SigmaTekBase sigmaTek;

        public Motor2Q(in SigmaTekBase sigmaTek)
        {
            this.sigmaTek = sigmaTek;
        }

        #region Objects
        public SigmaTekObject Command { get; private set; }

        public SigmaTekObjectBoolean ActionBusy { get; private set; }

        public SigmaTekObjectMotor2qSteps ActionStep { get; private set; }

        public SigmaTekObjectMotor2qState Connected { get; private set; }

        public SigmaTekObjectMotor2qState States { get; private set; }

        // Adjustable parameters
        public SigmaTekObjectUInt MaxTravelDurationCcw { get; private set; }

        public SigmaTekObjectUInt MaxTravelDurationCw { get; private set; }

        #endregion Objects


        protected override bool ReadXMLElementAndUpdateServerChannel(string elementName, XmlReader reader)
        {
            switch (elementName)
            {
                case "MaxTravelDurationCcw":
                    // ReadString returns the element text. uint.Parse throws on empty text, on a
                    // negative number such as -5, and on anything above 4294967295, and that
                    // exception leaves this method before true is returned.
                    sigmaTek.UpdateServerChannel(MaxTravelDurationCcw, uint.Parse(reader.ReadString()));
                    return true;

                case "MaxTravelDurationCw":
                    sigmaTek.UpdateServerChannel(MaxTravelDurationCw, uint.Parse(reader.ReadString()));
                    return true;

                default:
                    // Unknown elements go to the shared handler, and false tells the caller that
                    // this element was not applied.
                    XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true);
                    return false;
            }
        }
        public override void WriteXml(XmlWriter writer)
        {
            // Element names match the read cases above, so a file written here can be read back
            // into the same channels.
            writer.WriteElementString("MaxTravelDurationCcw", $"{MaxTravelDurationCcw.Value}");
            writer.WriteElementString("MaxTravelDurationCw", $"{MaxTravelDurationCw.Value}");
        }

        public override void Parse(string format, string variableName, string objectName, uint value)
        {
            // All incoming values are handed to the base together with the stored SigmaTekBase;
            // this class adds no mapping of its own.
            UpdateObject(sigmaTek, format, variableName, objectName, value);
        }
    }
}
