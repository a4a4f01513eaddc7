/*
 * Describes a stepper motor server: the step enum with its typed wrapper, the command, status,
 * speed, position and jog channels, and the XML load and save of its adjustable settings. Parse
 * forwards every raw value with the stored base to UpdateObject. The step wrapper turns that value
 * into tStepperSteps and raises PropertyChanged only when it changes.
 * ReadXMLElementAndUpdateServerChannel pushes nine settings into their server channels through the
 * same base, and WriteXml writes the same nine under matching element names.
 */
using System.Xml;
using WELRORA.SigmaTek;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    public class StepperController : SigmaTekServer
    {
        #region Class type definitions

        /// <summary>
        /// Ss_Undefined is zero, the value a new wrapper starts with, so a first raw 0 fires no
        /// event.
        /// </summary>
        public enum tStepperSteps : uint
        {
            Ss_Undefined = 0,
            Ss_PowerOn = 1,
            Ss_PowerOff = 2,
            Ss_WaitPowerChange = 3,
            Ss_StartReference = 4,
            Ss_WaitReferenceReady = 5,
            Ss_WaitMoveReady = 6,
            Ss_StartMove = 7,
            Ss_Move = 8,
            Ss_Ready = 9
        }

        public class SigmaTekObjectStepperSteps : SigmaTekObject
        {
            private tStepperSteps _value = default;

            public tStepperSteps Value
            {
                get => _value;
                set
                {
                    // The event is raised only when the step differs, so repeated reports of the
                    // same step stay silent.
                    if (_value != value)
                    {
                        _value = value;
                        OnPropertyChanged(nameof(Value));
                    }
                }
            }

            public SigmaTekObjectStepperSteps()
            {
                Type = typeof(tStepperSteps);
            }

            public override void Update(uint value)
            {
                // The cast has no range check, so raw 12 is kept and prints as 0x0000000C (= 12).
                Value = (tStepperSteps)value;
            }

            public override string ToString()
            {
                // Example: raw 9 prints as 0x00000009 (= Ss_Ready).
                return string.Format("0x{0:X08} (= {1})", (uint)Value, Value);
            }
        }


        #endregion Class type definitions

        private readonly SigmaTekBase sigmaTek;

        public StepperController(in SigmaTekBase sigmaTek)
        {
            this.sigmaTek = sigmaTek;
        }

        #region Objects
        public SigmaTekObject Command { get; private set; }

        public SigmaTekObjectBoolean ActionBusy { get; private set; }

        public SigmaTekObjectStepperSteps ActionStep { get; private set; }

        public SigmaTekObjectInt RefPosition { get; private set; }    // 0..1

        public SigmaTekObjectInt PctRefSpeed { get; private set; }    // 0..100

        public SigmaTekObjectInt PctSpeed { get; private set; }    // 0..100

        public SigmaTekObjectInt PctAccDec { get; private set; }    // 0..100

        public SigmaTekObjectInt InpositionMargin { get; private set; }    // 0..16000


        public SigmaTekObjectInt NewPosition { get; private set; }

        public SigmaTekObjectInt ActPosition { get; private set; }

        public SigmaTekObjectUInt MoveDuration { get; private set; }    // 0..200

        // Adjustable parameters
        public SigmaTekObjectInt PosMin { get; private set; }    // -3700..0

        public SigmaTekObjectInt PosMax { get; private set; }    // 2220..18000

        public SigmaTekObjectUInt TimeToMaxJogSpeed { get; private set; } // Milliseconds

        public SigmaTekObjectInt MaxJogSpeed { get; private set; }  // pulses/second
                                                                    //Used for driving motor 3 jog mode-driven with LSE

        public SigmaTekObjectInt LseJogMove { get; private set; } // Jog request receiving LSE movement value

        #endregion Objects

        protected override bool ReadXMLElementAndUpdateServerChannel(string elementName, XmlReader reader)
        {
            switch (elementName)
            {
                case "RefPosition":
                    // Each setting is parsed from the element text. int.Parse accepts negative
                    // values, which PosMin needs for its range down to -3700.
                    sigmaTek.UpdateServerChannel(RefPosition, int.Parse(reader.ReadString()));
                    return true;

                case "PctRefSpeed":
                    sigmaTek.UpdateServerChannel(PctRefSpeed, int.Parse(reader.ReadString()));
                    return true;

            // The ranges noted on the properties are not checked here, so PctSpeed 150 is passed
            // on unchanged.
            case "PctSpeed":
                    sigmaTek.UpdateServerChannel(PctSpeed, int.Parse(reader.ReadString()));
                    return true;

                case "PctAccDec":
                    sigmaTek.UpdateServerChannel(PctAccDec, int.Parse(reader.ReadString()));
                    return true;

                case "InpositionMargin":
                    sigmaTek.UpdateServerChannel(InpositionMargin, int.Parse(reader.ReadString()));
                    return true;

                case "PosMin":
                    sigmaTek.UpdateServerChannel(PosMin, int.Parse(reader.ReadString()));
                    return true;

                case "PosMax":
                    sigmaTek.UpdateServerChannel(PosMax, int.Parse(reader.ReadString()));
                    return true;

                case "TimeToMaxJogSpeed":
                    // TimeToMaxJogSpeed is the only unsigned setting, so negative text throws here
                    // while the signed cases accept it.
                    sigmaTek.UpdateServerChannel(TimeToMaxJogSpeed, uint.Parse(reader.ReadString()));
                    return true;
                case "MaxJogSpeed":
                    sigmaTek.UpdateServerChannel(MaxJogSpeed, int.Parse(reader.ReadString()));
                    return true;

                default:
                    // Unknown elements go to the shared handler, and false reports that nothing
                    // was applied.
                    XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true);
                    return false;
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // Written in the same order as the read cases. LseJogMove, NewPosition and ActPosition
            // are not saved, so settings files never restore them.
            writer.WriteElementString("RefPosition", $"{RefPosition.Value}");
            writer.WriteElementString("PctRefSpeed", $"{PctRefSpeed.Value}");
            writer.WriteElementString("PctSpeed", $"{PctSpeed.Value}");
            writer.WriteElementString("PctAccDec", $"{PctAccDec.Value}");
            writer.WriteElementString("InpositionMargin", $"{InpositionMargin.Value}");
            writer.WriteElementString("PosMin", $"{PosMin.Value}");
            writer.WriteElementString("PosMax", $"{PosMax.Value}");
            writer.WriteElementString("TimeToMaxJogSpeed", $"{TimeToMaxJogSpeed.Value}");
            writer.WriteElementString("MaxJogSpeed", $"{MaxJogSpeed.Value}");
        }

        public override void Parse(string format, string variableName, string objectName, uint value)
        {
            // Raw values are forwarded with the stored base; this class adds no mapping of its
            // own.
            UpdateObject(sigmaTek, format, variableName, objectName, value);
        }
    }
}
