/*
 * Maps one stage axis onto a PLC server. The constructor registers the axis objects and wires
 * ActPos back to this class, so each ActPos update reaches HandleEventActualPosition. That method
 * scales the raw count by LMCPositionUnitsToSIUnits, stores the result in ActualPosition and
 * forwards it to the position handler. The handler is attached later through
 * SetExternalMotionPlatformEventHandlerEventHandler. The scale factor must be assigned before
 * positions or velocities mean anything, because its backing field starts at 0. AxisError and
 * ActVelocity are read from the PLC on demand rather than monitored.
 */
namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    using System.Collections.Generic;
    using System.Windows;

    using WELRORA.SigmaInterfaces;
    using WELRORA.SigmaTek.Base;
    using WELRORA.UtilsManaged;

    /* stage coordinate <--(L12)--> encoder unit = integer counter <--(JP13)--> PLC variables */

    /// <summary>
    /// Manages the single axis of the stage.
    /// PELVILIA axis naming convention of stage:
    /// X - piezo1, P - piezo2,   Y - piezo3, Q - piezo4,  Z - dickschiff1, W - dickschiff2.
    /// </summary>
    public partial class LMCAxis : SigmaTekServer, ILMCAxisEventHandler, INeedsExternalMotionPlatformEventHandlerEventHandler
    {
        private readonly SigmaTekBase sigmaTek;

        private IPositionEventHandler positionEventHandler;

        /// <summary>
        /// Single axis
        /// </summary>
        public SigmaTekObjectDouble ActPos { get; private set; }

        /// <summary>
        /// Each read builds a new control bound to the same gateway and this axis.
        /// </summary>
        public override UIElement UIElementManualControl => new UserControlLMCAxis(this.sigmaTek, this);

        public ExternalMotionPlatformMotionAxes MotionAxis { get; set; }

        /// <summary>
        /// The current position of this motion axis in SI units.
        /// </summary>
        public double ActualPosition { get; set; }

        /// <summary>
        /// Starts at 0 and is read directly by GetActualVelocity, bypassing the property getter.
        /// </summary>
        private double _LMCPositionUnitsToSIUnits;

        public double LMCPositionUnitsToSIUnits
        {
            get
            {
                return _LMCPositionUnitsToSIUnits;
            }

            set
            {
                // Zero is rejected because it would turn every scaled position and velocity into
                // 0.
                if (value == 0)
                {
                    throw new ExternalMotionPlatformGen2Exception($"{nameof(LMCPositionUnitsToSIUnits)} cannot be 0.", ApplicationErrors.InitializationError);
                }

                if (_LMCPositionUnitsToSIUnits != value)
                {
                    _LMCPositionUnitsToSIUnits = value;
                }
            }
        }
        public SigmaTekObjectInt SetPos { get; private set; } = new()
        {
            ObjectName = "SetPos"
        };

        public SigmaTekObjectInt Destination { get; private set; } = new()
        {
            ObjectName = "Destination"
        };

        public SigmaTekObjectInt SWMinPos { get; private set; } = new()
        {
            ObjectName = "SWMinPos"
        };

        public SigmaTekObjectInt SWMaxPos { get; private set; } = new()
        {
            ObjectName = "SWMaxPos"
        };

        /// <summary>
        /// Error occurrence at axis
        /// </summary>
        public SigmaTekObjectInt AxisError { get; private set; } = new()
        {
            ObjectName = "AxisError"
        };

        public LMCAxis(in SigmaTekBase sigmaTek, in ExternalMotionPlatformMotionAxes hFMotionAxesId)
        {
            this.sigmaTek = sigmaTek;
            this.MotionAxis = hFMotionAxesId;
            // Passing this as the handler makes every ActPos update call
            // HandleEventActualPosition; continuous monitoring keeps ActualPosition current
            // without polling.
            ILMCAxisEventHandler lmcAxisEventHandler = this;
            ActPos = new SigmaTekObjectLMCAxisActPos(in lmcAxisEventHandler)
            {
                ObjectName = "ActPos",
                MonitorContinuously = true
            };

            allServerObjects = new List<SigmaTekObject>() { this.ActPos, this.SetPos, this.Destination, this.SWMinPos, this.SWMaxPos, this.SWMinPos, this.SWMaxPos, this.AxisError };

            ActualPosition = 0;
        }

        public void SetExternalMotionPlatformEventHandlerEventHandler(in IExternalMotionPlatformEventHandler motionPlatformEventHandler)
        {
            this.positionEventHandler = motionPlatformEventHandler;
        }

        #region SigmaTekBase interface

        public override void Parse(string format, string variableName, string objectName, uint value)
        {
            // empty
        }

        #endregion SigmaTekBase interface

        public void HandleEventActualPosition(double position)
        {
            // Example: with a factor of 1e-8, a raw count of 250000 gives 0.0025.
            this.ActualPosition = position * LMCPositionUnitsToSIUnits;
            // Without a handler the position is still stored, just not forwarded.
            this.positionEventHandler?.HandleEventActualPosition(this.MotionAxis, ActualPosition);
        }
        /// <summary>
        /// Receives AxisError
        /// </summary>
        internal bool IsAxisErrorActive()
        {
            // Refreshes the value from the PLC first, so the result is current at call time; any
            // nonzero code counts as an active error.
            this.AxisError.Update(this.sigmaTek);

            return this.AxisError.Value != 0;
        }

        /// <summary>
        /// Reads the actual velocity of the axis.
        /// </summary>
        /// <returns>The actual velocity in SI units.</returns>
        internal double GetActualVelocity()
        {
            // The int cast keeps negative velocities signed, so raw 0xFFFFFFF6 becomes -10 before
            // it is scaled.
            return (int)this.sigmaTek.ServerRead(ServerName + ".ActVelocity") * this._LMCPositionUnitsToSIUnits;
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the public setter, so both routes
        /// store the same handler.
        /// </summary>
        void INeedsExternalMotionPlatformEventHandlerEventHandler.SetExternalMotionPlatformEventHandlerEventHandler(in IExternalMotionPlatformEventHandler externalMotionPlatformEventHandler)
        {
            SetExternalMotionPlatformEventHandlerEventHandler(in externalMotionPlatformEventHandler);
        }
    }
}
