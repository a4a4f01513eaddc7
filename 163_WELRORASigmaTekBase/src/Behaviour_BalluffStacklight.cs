/*
 * Drives a stack light through a SigmaTek gateway by writing named PLC objects: one command, the
 * buzzer, blink, speed and direction settings, and a colour object and a blink-data object for
 * each of five segments. The constructor registers these objects in allServerObjects, and every
 * write goes through the private Write helper to the SigmaTekBase passed in. SetState first
 * switches the light to manual settings, then writes the global settings and finally each segment,
 * and it keeps the state so ResendCachedStacklightState can replay it. Buzzing mirrors the last
 * buzzer value written, and disposing switches the light back to manual mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using static WELRORA.SigmaTek.Base.SigmaTekBase;

namespace WELRORA.SigmaTek.Base
{
    /// <summary>
    /// Pairs one segment's colour object with its blink-data object, which SetSegmentBlinking sets
    /// to 1 or 0.
    /// </summary>
    public class SegmentObject
    {
        public SigmaTekObjectInt Color;
        public SigmaTekObjectInt Data;
    }

    public class BalluffStacklight : SigmaTekServer
    {
        private readonly SigmaTekBase sigmaTekBaseGateway;

        private readonly SigmaTekObjectInt Seg1Color = new SigmaTekObjectInt() { ObjectName = "Seg1Color", Type = typeof(tBalluffCommands) };
        private readonly SigmaTekObjectInt Seg2Color = new SigmaTekObjectInt() { ObjectName = "Seg2Color", Type = typeof(tBalluffCommands) };
        private readonly SigmaTekObjectInt Seg3Color = new SigmaTekObjectInt() { ObjectName = "Seg3Color", Type = typeof(tBalluffCommands) };
        private readonly SigmaTekObjectInt Seg4Color = new SigmaTekObjectInt() { ObjectName = "Seg4Color", Type = typeof(tBalluffCommands) };
        private readonly SigmaTekObjectInt Seg5Color = new SigmaTekObjectInt() { ObjectName = "Seg5Color", Type = typeof(tBalluffCommands) };

        private readonly SigmaTekObjectInt Seg1Data = new SigmaTekObjectInt() { ObjectName = "Seg1Data", Type = typeof(tBalluffBlinkMode) };
        private readonly SigmaTekObjectInt Seg2Data = new SigmaTekObjectInt() { ObjectName = "Seg2Data", Type = typeof(tBalluffBlinkMode) };
        private readonly SigmaTekObjectInt Seg3Data = new SigmaTekObjectInt() { ObjectName = "Seg3Data", Type = typeof(tBalluffBlinkMode) };
        private readonly SigmaTekObjectInt Seg4Data = new SigmaTekObjectInt() { ObjectName = "Seg4Data", Type = typeof(tBalluffBlinkMode) };
        private readonly SigmaTekObjectInt Seg5Data = new SigmaTekObjectInt() { ObjectName = "Seg5Data", Type = typeof(tBalluffBlinkMode) };

        /// <summary>
        /// Index i holds segment i+1, and SetState uses a segment's SegmentId directly as that
        /// index, so valid IDs are 0 to 4.
        /// </summary>
        private readonly List<SegmentObject> segmentsObjects;

        /// <summary>
        /// These global setting objects are created with Monitor set to false, while the segment
        /// objects above keep the default.
        /// </summary>
        private readonly SigmaTekObject Command = new SigmaTekObject() { ObjectName = "Command", Type = typeof(tBalluffCommands), Monitor = false };
        private readonly SigmaTekObject BalluffBlinkMode = new SigmaTekObject() { ObjectName = "BalluffBlinkMode", Type = typeof(tBalluffBlinkMode), Monitor = false };
        private readonly SigmaTekObject BlinkFreq = new SigmaTekObject() { ObjectName = "BlinkFreq", Type = typeof(tBalluffBlinkFrequency), Monitor = false };
        private readonly SigmaTekObjectBoolean BuzzerOn = new SigmaTekObjectBoolean() { ObjectName = "BuzzerOn", Monitor = false };
        private readonly SigmaTekObject BuzzerType = new SigmaTekObject() { ObjectName = "BuzzerType", Type = typeof(tBalluffBuzzerType), Monitor = false };
        private readonly SigmaTekObjectInt BuzzerTime = new SigmaTekObjectInt() { ObjectName = "BuzzerTime", Monitor = false };
        private readonly SigmaTekObjectInt BuzzerVolume = new SigmaTekObjectInt() { ObjectName = "BuzzerVolume", Monitor = false };
        private readonly SigmaTekObjectInt RunningSpeed = new SigmaTekObjectInt() { ObjectName = "RunningSpeed", Monitor = false };
        private readonly SigmaTekObjectInt DirTopDown = new SigmaTekObjectInt() { ObjectName = "DirTopDown", Monitor = false };

        /// <summary>
        /// Holds the last state passed to SetState. It is stored before any write, so it is kept
        /// even when the writes stop at a not-connected exception.
        /// </summary>
        private IStacklightState cachedStacklightState;

        public event EventHandler BuzzingValueChanged;

        private BalluffStackLightViewModel _viewModel;

        private bool _buzzing;

        /// <summary>
        /// Raises BuzzingValueChanged only on a real change; setting the current value again raises
        /// nothing.
        /// </summary>
        public bool Buzzing
        {
            get => _buzzing;
            set
            {
                if (_buzzing != value)
                {
                    _buzzing = value;
                    OnBuzzingValueChanged();
                }
            }
        }

        public UIElement UIElementStatusBar()
        {
            return new StatusbarItemView()
            {
                DataContext = new StatusbarItemViewModel(this)
            };
        }

        private bool _disposed = false;

        public BalluffStacklight(SigmaTekBase sigmaTekBase)
        {
            this.sigmaTekBaseGateway = sigmaTekBase;
            // Turns off the segment trace in SetState, the call logging in SetBalluffCommand and
            // the log flag passed with each gateway write.
            log = false;

            segmentsObjects = new List<SegmentObject>()
            {
                new SegmentObject() { Color = this.Seg1Color, Data = this.Seg1Data },
                new SegmentObject() { Color = this.Seg2Color, Data = this.Seg2Data },
                new SegmentObject() { Color = this.Seg3Color, Data = this.Seg3Data },
                new SegmentObject() { Color = this.Seg4Color, Data = this.Seg4Data },
                new SegmentObject() { Color = this.Seg5Color, Data = this.Seg5Data },
            };

            // The eight global objects come first, then the Color and Data pair of each segment in
            // order, giving eighteen registered objects.
            allServerObjects = new List<SigmaTekObject>
            {
                Command,
                BlinkFreq,
                BuzzerOn,
                BuzzerType,
                BuzzerTime,
                BuzzerVolume,
                RunningSpeed,
                DirTopDown
            };

            foreach (SegmentObject seg in segmentsObjects)
            {
                allServerObjects.Add(seg.Color);
                allServerObjects.Add(seg.Data);
            }
        }

        public void SetState(IStacklightState stacklightState)
        {
            cachedStacklightState = stacklightState;
            // Writes run in order. A SigmaTekNotConnectedException stops at the failing write and
            // is swallowed, so the rest of the state is not sent and the caller sees no error.
            try
            {
                // Puts the light in manual-settings mode before any value is written.
                SetManual();

                Write(BlinkFreq, (uint)stacklightState.BlinkFrequency);
                // Booleans go out as 1 or 0. Buzzing is updated only after this write returns, so
                // a failed write leaves it unchanged.
                Write(BuzzerOn, (uint)(stacklightState.BuzzerOn ? 1 : 0));
                Buzzing = stacklightState.BuzzerOn;
                Write(BuzzerType, (uint)stacklightState.BuzzerType);
                Write(BuzzerTime, (uint)stacklightState.BuzzerTime);
                Write(BuzzerVolume, (uint)stacklightState.BuzzerVolume);
                Write(RunningSpeed, (uint)stacklightState.RunningSpeed);
                Write(DirTopDown, (uint)(stacklightState.DirTopDown ? 1 : 0));
                // A null segment list leaves every segment as it was; each listed segment is
                // written blink first, then colour.
                if (stacklightState.Segments != null)
                {
                    foreach (IStacklightSegment segment in stacklightState.Segments)
                    {
                        // An ID outside 0 to 4 makes the list indexer in SetSegmentBlinking throw
                        // ArgumentOutOfRangeException, which the catch below does not handle.
                        int id = segment.SegmentId;
                        if (log)
                        {
                            Trace.WriteLine($"Segment {id}: {nameof(IStacklightSegment.SegmentColor)}: {segment.SegmentColor}, {nameof(IStacklightSegment.Blink)}: {segment.Blink}");
                        }

                        SetSegmentBlinking(id, segment.Blink);
                        SetSegmentColour(id, segment.SegmentColor);
                    }
                }
            }
            catch (SigmaTekNotConnectedException)
            {
            }
        }


        public void Clear()
        {
            SetManual(); // reset back to manual mode.
        }

        /// <summary>
        /// Values reported back for this server are ignored.
        /// </summary>
        public override void Parse(string format, string variableName, string objectName, uint value)
        {
        }
        internal void SetBalluffCommand(tBalluffCommands balluffCommand)
        {
            if (log)
            {
                Utils45.LogFunctionCall($"{nameof(balluffCommand)}: {balluffCommand}");
            }

            // The enum goes out as its underlying number, cast to uint.
            Write(Command, (uint)balluffCommand);
        }

        internal void SetManual()
        {
            SetBalluffCommand(tBalluffCommands.Bc_9_ManualSettings);
        }

        private void SetSegmentColour(int i, SegmentColors segmentColor)
        {
            // For example, SegmentId 2 writes the colour's number into Seg3Color.
            Write(segmentsObjects[i].Color, (uint)segmentColor);
        }

        private void SetSegmentBlinking(int i, bool blinkingOn)
        {
            Write(segmentsObjects[i].Data, (uint)(blinkingOn ? 1 : 0));
        }

        private void Write(SigmaTekObject sigmaTekObject, uint data)
        {
            sigmaTekBaseGateway.Write(sigmaTekObject, data, null, log);
        }

        /// <summary>
        /// Does nothing until SetState has been called once.
        /// </summary>
        public void ResendCachedStacklightState()
        {
            if (cachedStacklightState != null)
            {
                SetState(cachedStacklightState);
            }
        }

        /// <summary>
        /// Writes only the buzzer flag, without the manual-settings command. The cached state is
        /// left as it was, so a later ResendCachedStacklightState writes its BuzzerOn value again.
        /// </summary>
        public void StopBuzzing()
        {
            Write(BuzzerOn, 0);
            Buzzing = false;
        }

        public void OnBuzzingValueChanged()
        {
            BuzzingValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The _disposed flag turns repeat calls into no-ops. Only an explicit dispose resets the
        /// light to manual mode, and a lost connection there is ignored so base disposal still
        /// runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    try
                    {
                        Clear();
                    }
                    catch (SigmaTekNotConnectedException)
                    {
                    }
                }

                base.Dispose(disposing);
                _disposed = true;
            }
        }
    }
}
