/*
 * Holds the PLC side of a leadframe loader. This covers typed wrappers for the loader command,
 * action step, reference step and slot occupancy words; the loader's command, status and parameter
 * channels; and the XML load and save of its adjustable positions, delays and timeouts. Every raw
 * value from the device enters through Parse, which forwards it with the owning
 * SigmaTekBasedLeadframeLoader to UpdateObject. The typed wrappers cast the word to their enum and
 * raise PropertyChanged only when it changes. Reading settings pushes each parsed number into its
 * server channel through that same loader, while writing emits the three roller and belt timings
 * only when UseAdjustMotors is set.
 */
using System;
using System.Xml;
using WELRORA.SigmaTek;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    /// <summary>
    /// Define different actions depending on the value of 'CommandLeadframeLoader'
    /// </summary>
    public class SigmaTekObjectLoaderCommand : SigmaTekObject
    {
        /// <summary>
        /// The field starts at the zero member of tLoaderCommands, so a first Update with 0 raises
        /// no event and writes no trace line.
        /// </summary>
        private tLoaderCommands _value = default;

        public tLoaderCommands Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    // Each real change is written to the trace listeners before subscribers are
                    // notified, so the log shows every command transition in order.
                    System.Diagnostics.Trace.WriteLine($"LoaderCommand = {Value}");
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public SigmaTekObjectLoaderCommand()
        {
            Type = typeof(tLoaderCommands);
        }

        public override void Update(uint uiData)
        {
            // The raw word is cast without a range check, so a number outside tLoaderCommands is
            // kept and appears as a plain number in both the trace and ToString.
            Value = (tLoaderCommands)uiData;
        }

        public override string ToString()
        {
            // Example: raw 3 prints as 0x00000003, followed by the name of member 3 in brackets.
            return string.Format("0x{0:X08} (= {1})", (uint)Value, Value);
        }
    }

    /// <summary>
    /// Define different actions depending on the value of the command 'CommandLeadframeLoader'
    /// </summary>
    public class SigmaTekObjectLoaderActionSteps : SigmaTekObject
    {
        /// <summary>
        /// Same pattern as the command wrapper, but without trace output on change.
        /// </summary>
        private tLoaderActionSteps _value = default;

        public tLoaderActionSteps Value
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

        public SigmaTekObjectLoaderActionSteps()
        {
            Type = typeof(tLoaderActionSteps);
        }

        public override void Update(uint uiData)
        {
            Value = (tLoaderActionSteps)uiData;
        }

        public override string ToString()
        {
            return string.Format("0x{0:X08} (= {1})", (uint)Value, Value);
        }
    }


    public class PLCLeadframeLoader : SigmaTekServer
    {
        #region Class type definitions
        // Matching Sigmatek file Plc_definitions.h

        public enum tLoaderRefSteps : uint
        {
            Lrs_SwitchesOn = 0,
            Lrs_StartReference = 1,
            Lrs_ReferenceMotor1 = 2,
            Lrs_ReferenceMotor2 = 3,
            Lrs_ReferenceMotor3 = 4,
            Lrs_WaitReferenceReady = 5,
            Lrs_GoToStartPosition = 6,
            Lrs_RemoveMagazines = 7,
            Lrs_RemoveMagazineBelts = 8,
            Lrs_CheckBeltsAreEmpty = 9,
            // not existing in sqc file
            Lrs_Ready = 10
        }

        /// <summary>
        /// Flags makes ToString list every set slot: raw 5 gives Slot01, Slot03, and 0 gives None.
        /// Bit n-1 stands for slot n.
        /// </summary>
        [Flags]
        public enum tSlotOccupancy : uint
        {
            None = 0,
            Slot01 = 1 << 0,
            Slot02 = 1 << 1,
            Slot03 = 1 << 2,
            Slot04 = 1 << 3,
            Slot05 = 1 << 4,
            Slot06 = 1 << 5,
            Slot07 = 1 << 6,
            Slot08 = 1 << 7,
            Slot09 = 1 << 8,
            Slot10 = 1 << 9,
            Slot11 = 1 << 10,
            Slot12 = 1 << 11,
            Slot13 = 1 << 12,
            Slot14 = 1 << 13,
            Slot15 = 1 << 14,
            Slot16 = 1 << 15,
            Slot17 = 1 << 16,
            Slot18 = 1 << 17,
            Slot19 = 1 << 18,
            Slot20 = 1 << 19,
            Slot21 = 1 << 20,
            Slot22 = 1 << 21,
            Slot23 = 1 << 22,
            Slot24 = 1 << 23,
            Slot25 = 1 << 24,
            Slot26 = 1 << 25,
            Slot27 = 1 << 26,
            Slot28 = 1 << 27,
            Slot29 = 1 << 28,
            Slot30 = 1 << 29,
            Slot31 = 1 << 30,
            /// <summary>
            /// The 1u is required because 1 &lt;&lt; 31 is the negative int -2147483648, which
            /// cannot be a constant of a uint enum.
            /// </summary>
            Slot32 = 1u << 31
        }

        /// <summary>
        /// Reference-step wrapper. Each change is traced, so every step transition leaves one line
        /// such as LoaderRefSteps = Lrs_ReferenceMotor2.
        /// </summary>
        public class SigmaTekObjectLoaderRefSteps : SigmaTekObject
        {
            private tLoaderRefSteps _value = default;

            public tLoaderRefSteps Value
            {
                get => _value;
                set
                {
                    if (_value != value)
                    {
                        _value = value;
                        System.Diagnostics.Trace.WriteLine($"LoaderRefSteps = {Value}");
                        OnPropertyChanged(nameof(Value));
                    }
                }
            }
            public SigmaTekObjectLoaderRefSteps()
            {
                Type = typeof(tLoaderRefSteps);
            }

            public override void Update(uint uiData)
            {
                Value = (tLoaderRefSteps)uiData;
            }

            public override string ToString()
            {
                return string.Format("0x{0:X08} (= {1})", (uint)Value, Value);
            }
        }

        /// <summary>
        /// Slot mask wrapper. Update takes the whole 32-bit word, so all slot bits change in one
        /// assignment and only one event fires even when several slots change together.
        /// </summary>
        public class SigmaTekObjectSlotOccupancy : SigmaTekObject
        {
            private tSlotOccupancy _value = default;

            public tSlotOccupancy Value
            {
                get => _value;
                set
                {
                    if (_value != value)
                    {
                        _value = value;
                        System.Diagnostics.Trace.WriteLine($"SlotOccupancy = {Value}");
                        OnPropertyChanged(nameof(Value));
                    }
                }
            }

            public SigmaTekObjectSlotOccupancy()
            {
                Type = typeof(tSlotOccupancy);
            }

            public override void Update(uint uiData)
            {
                Value = (tSlotOccupancy)uiData;
            }

            public override string ToString()
            {
                // Example: raw 0x80000001 prints as 0x80000001 (= Slot01, Slot32).
                return string.Format("0x{0:X08} (= {1})", (uint)Value, Value);
            }
        }
        #endregion Class type definitions

        /// <summary>
        /// Owning loader. It is the target of UpdateServerChannel and UpdateObject, and it supplies
        /// the UseAdjustMotors switch that WriteXml checks.
        /// </summary>
        private readonly SigmaTekBasedLeadframeLoader leadframeLoader;

        public PLCLeadframeLoader(SigmaTekBasedLeadframeLoader leadframeLoader)
        {
            this.leadframeLoader = leadframeLoader;
        }

        #region Objects
        /// <summary>
        /// Typed command channel; each change is traced by SigmaTekObjectLoaderCommand.
        /// </summary>
        public SigmaTekObjectLoaderCommand Command { get; private set; }

        public SigmaTekObjectBoolean CommandBusy { get; private set; }

        public SigmaTekObjectBoolean ActionBusy { get; private set; }

        public SigmaTekObjectLoaderActionSteps ActionStep { get; private set; }

        public SigmaTekObjectBoolean HomingSteppersNextStart { get; private set; }

        public SigmaTekObjectInt RecipeChanged { get; private set; }

        public SigmaTekObjectLoaderRefSteps ReferenceStep { get; private set; }

        public SigmaTekObjectInt ManualMagStopperOff { get; private set; }    // 0..1

        public SigmaTekObjectInt ManualRollersUp { get; private set; }    // 0..1

        public SigmaTekObjectInt ActualSlot { get; private set; }    // 0..9

        public SigmaTekObjectInt NewSlot { get; private set; }    // 0..9

        /// <summary>
        /// Bit mask of occupied slots, one bit per slot from Slot01 to Slot32.
        /// </summary>
        public SigmaTekObjectSlotOccupancy SlotOccupancyMask { get; private set; }

        // Adjustable parameters

        // *** POSITIONS OF TRANSLATORS ***
        public SigmaTekObjectInt PosLeadframeLevel { get; private set; }

        public SigmaTekObjectInt PosMagazinePusher { get; private set; }

        public SigmaTekObjectInt PosEjectorInMagazine { get; private set; }

        public SigmaTekObjectInt PosEjectorOutMagazine { get; private set; }

        public SigmaTekObjectInt PosBeltNewLeadframe { get; private set; }

        // *** DELAYS & TIMEOUTS ***
        public SigmaTekObjectUInt DelayInjectorMagazineIn { get; private set; }

        public SigmaTekObjectUInt TimeOutRetractLeadframe { get; private set; }

        public SigmaTekObjectUInt DelayRollersDownToTester { get; private set; }// 0..2000

        public SigmaTekObjectUInt DelayRollersDownFromTester { get; private set; }// 0..2000

        public SigmaTekObjectUInt TimerCheckBeltsEmpty { get; private set; }// 0..10000

        public SigmaTekObjectInt PosSlotOccupancySensor { get; private set; } // -1..13700

        #endregion Objects

        #region Event handlers
        /// <summary>
        /// Handler for SigmaTek property changed.
        /// </summary>
        /// <param name="sender">Object that generates the event.</param>
        /// <param name="e">Event arguments.</param>
        private void RecipeChanged_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Exceptions are passed to Utils.HandleException instead of escaping into the code
            // that raised PropertyChanged.
            try
            {
                HandleRecipeChanged(RecipeChanged.Value);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Handler for SigmaTek property changed.
        /// </summary>
        /// <param name="sender">Object that generates the event.</param>
        /// <param name="e">Event arguments.</param>
        private void ActionStep_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The zero value counts as ready too, so a step reset to its default also reports
            // ready. The message is sent on each change into either value, not while the step
            // stays there.
            if (ActionStep.Value == tLoaderActionSteps.Las_ActionReady || ActionStep.Value == default(tLoaderActionSteps))
            {
                Utils.ReportProgress("Leadframe loader ready");
            }
        }
        #endregion Event handlers

        #region Support methods
        protected override bool ReadXMLElementAndUpdateServerChannel(string elementName, XmlReader reader)
        {
            switch (elementName)
            {
                case "PosLeadframeLevel":
                    // int.Parse accepts negative positions. A non-numeric or empty element throws
                    // and leaves this method before true is returned, so the channel is not
                    // updated.
                    leadframeLoader.UpdateServerChannel(PosLeadframeLevel, int.Parse(reader.ReadString()));
                    return true;

                case "PosMagazinePusher":
                    leadframeLoader.UpdateServerChannel(PosMagazinePusher, int.Parse(reader.ReadString()));
                    return true;

                case "PosEjectorInMagazine":
                    leadframeLoader.UpdateServerChannel(PosEjectorInMagazine, int.Parse(reader.ReadString()));
                    return true;

                case "PosEjectorOutMagazine":
                    leadframeLoader.UpdateServerChannel(PosEjectorOutMagazine, int.Parse(reader.ReadString()));
                    return true;

                case "PosBeltNewLeadframe":
                    leadframeLoader.UpdateServerChannel(PosBeltNewLeadframe, int.Parse(reader.ReadString()));
                    return true;

                case "DelayInjectorMagazineIn":
                    // Delays and timeouts use uint.Parse, so text such as -1 throws
                    // OverflowException here instead of being sent.
                    leadframeLoader.UpdateServerChannel(DelayInjectorMagazineIn, uint.Parse(reader.ReadString()));
                    return true;

                case "TimeOutRetractLeadframe":
                    leadframeLoader.UpdateServerChannel(TimeOutRetractLeadframe, uint.Parse(reader.ReadString()));
                    return true;

                // These three timings are accepted whether or not UseAdjustMotors is set, even
                // though WriteXml emits them only when it is.
                case "DelayRollersDownToTester":
                    leadframeLoader.UpdateServerChannel(DelayRollersDownToTester, uint.Parse(reader.ReadString()));
                    return true;

                case "DelayRollersDownFromTester":
                    leadframeLoader.UpdateServerChannel(DelayRollersDownFromTester, uint.Parse(reader.ReadString()));
                    return true;

                case "TimerCheckBeltsEmpty":
                    leadframeLoader.UpdateServerChannel(TimerCheckBeltsEmpty, uint.Parse(reader.ReadString()));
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
            // Reading matches each element by name, so the order written here does not matter to
            // ReadXMLElementAndUpdateServerChannel.
            writer.WriteElementString("PosLeadframeLevel", $"{PosLeadframeLevel.Value}");
            writer.WriteElementString("PosMagazinePusher", $"{PosMagazinePusher.Value}");
            writer.WriteElementString("PosEjectorInMagazine", $"{PosEjectorInMagazine.Value}");
            writer.WriteElementString("PosEjectorOutMagazine", $"{PosEjectorOutMagazine.Value}");
            writer.WriteElementString("PosBeltNewLeadframe", $"{PosBeltNewLeadframe.Value}");
            writer.WriteElementString("DelayInjectorMagazineIn", $"{DelayInjectorMagazineIn.Value}");
            writer.WriteElementString("TimeOutRetractLeadframe", $"{TimeOutRetractLeadframe.Value}");
            // Without adjust motors, the file carries no roller or belt timings, so loading it
            // later does not touch those three channels.
            if (leadframeLoader.UseAdjustMotors)
            {
                writer.WriteElementString("DelayRollersDownToTester", $"{DelayRollersDownToTester.Value}");
                writer.WriteElementString("DelayRollersDownFromTester", $"{DelayRollersDownFromTester.Value}");
                writer.WriteElementString("TimerCheckBeltsEmpty", $"{TimerCheckBeltsEmpty.Value}");
            }
        }
        #endregion Support methods

        public override void Parse(string format, string variableName, string objectName, uint value)
        {
            // Raw device values are passed on with the owning loader; no filtering happens here.
            UpdateObject(leadframeLoader, format, variableName, objectName, value);
        }


        #region Support queue and state methods
        private void HandleRecipeChanged(int nData)
        {
            System.Diagnostics.Trace.WriteLine($"{WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction(nameof(HandleRecipeChanged))}({nData}) : Not yet implemented");
        }


        #endregion Support queue and state methods
    }
}
