namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;

    using WELRORA.SigmaInterfaces;
    using WELRORA.SigmaTek.Base;
    using WELRORA.UtilsManaged;

    /// <summary>
    /// Plugin of the Keyence touchdown sensor.
    /// </summary>
    public class KeyenceData : SigmaTekServer, IKeyenceDataEventHandler
    {
        private readonly SigmaTekBase sigmaTek;

        /// <summary>
        /// May be null. In that case, changes of the sensor output are only traced.
        /// </summary>
        private readonly ITouchdownDetectedEventHandler touchdownDetectedEventHandler;

        public SigmaTekObjectInt TouchdownPosition { get; private set; } = new()
        {
            ObjectName = "TouchdownPosition"
        };

        public SigmaTekObjectInt Command { get; private set; } = new()
        {
            ObjectName = "Command"
        };

        public SigmaTekObjectKeyenceDataSensorState SensorOutputState;

        /// <summary>
        /// Positions on the PLC are counted in steps of 10 nm. For example, 0.0025 m corresponds to
        /// 250000.
        /// </summary>
        private const double tensOfNanoMeterPerMeter = 100000000.0;

        public KeyenceData(in SigmaTekBase sigmaTek, ITouchdownDetectedEventHandler touchdownDetectedEventHandler)
        {
            this.sigmaTek = sigmaTek;
            this.touchdownDetectedEventHandler = touchdownDetectedEventHandler;
            // The state object calls back into HandleEventOutputHighSet whenever the PLC updates
            // it.
            SensorOutputState = new SigmaTekObjectKeyenceDataSensorState(this)
            {
                ObjectName = nameof(SensorOutputState),
                MonitorContinuously = true
            };

            allServerObjects = new List<SigmaTekObject> { this.TouchdownPosition, this.Command, this.SensorOutputState };
        }

        #region SigmaTekBase interface methods, overridden

        public override void Parse(string format, string variableName, string objectName, uint value)
        {
            // empty, nothing to do
        }

        #endregion SigmaTekBase interface methods, overridden

        public void HandleEventOutputHighSet(bool flagIsSet)
        {
            Trace.WriteLine($"{Utils.Timestamp} Keyence output high: {flagIsSet}");
            if (touchdownDetectedEventHandler != null)
            {
                if (flagIsSet)
                {
                    // A touchdown is always reported on the Z axis, whatever axis the stage is
                    // moving.
                    touchdownDetectedEventHandler.HandleEventTouchdownDetected(ExternalMotionPlatformMotionAxes.Z, true);
                }
                else
                {
                    touchdownDetectedEventHandler.HandleEventTouchdownDetected(ExternalMotionPlatformMotionAxes.Z, false);
                }
            }
        }

        /// <summary>
        /// Executes Reset Keyence to dafault position, only executable on out.of.range, not while peak mode or touchdown.
        /// </summary>
        internal void ExecurePreset()
        {
            // Writes command code 6 to the PLC.
            this.sigmaTek.Write(this.Command, 6);
            // Gives the PLC time to act on the command before the caller continues.
            Thread.Sleep(TimeSpan.FromSeconds(0.1));
        }

        /// <summary>
        /// Sets the touchdown position.
        /// </summary>
        /// <param name="triggerDistance">in meter.</param>
        internal void SetTouchdownPosition(double triggerDistance)
        {
            // Casting through int keeps the signed bit pattern of a negative distance.
            this.sigmaTek.Write(this.TouchdownPosition, (uint)(int)(triggerDistance * tensOfNanoMeterPerMeter));
        }

        /// <summary>
        /// Set touchdown level at maximal clamp distance.
        /// </summary>
        internal void SetTouchdownPositionToMax()
        {
            var maxTouchDownPosInNM = this.sigmaTek.ServerRead(ServerName + ".MaxTouchDownPosition");
            // Copies the maximum from the PLC straight back to it, so no unit conversion is
            // needed.
            this.sigmaTek.Write(this.TouchdownPosition, maxTouchDownPosInNM);
        }

        /// <summary>
        /// Compare effective InPosition-Level with maximal Level and return true if equal
        /// </summary>
        /// <returns>isMax</returns>
        internal bool IsTouchdownPositionMax()
        {
            var maxTouchDownPosInNM = this.sigmaTek.ServerRead(ServerName + ".MaxTouchDownPosition");
            var currentTouchDownPosInNM = this.sigmaTek.ServerRead(ServerName + ".TouchdownPosition");

            return maxTouchDownPosInNM == currentTouchDownPosInNM;
        }

        /// <summary>
        /// Receives Touchdown-Distance from Keyence
        /// </summary>
        internal double GetTouchdownLevelInM()
        {
            // The cast to int reads the raw value as signed, so positions below zero stay negative
            // after division.
            return (int)this.sigmaTek.ServerRead(TouchdownPosition.FullName) / tensOfNanoMeterPerMeter;
        }

        /// <summary>
        /// Receives Distancemeasurement Keyence
        /// Be aware!: do not query server periodically after initialization.
        /// Use SetOutConfiguration, then Output Distance each 1ms peak2pek via Serial interface. 
        /// Otherwise cicle misses occur.
        /// </summary>
        internal double GetCurrentPositionInM()
        {
            // Each call reads from the PLC synchronously, which is why the warning above applies.
            return (int)this.sigmaTek.ServerRead(ServerName + ".ActualPosition") / tensOfNanoMeterPerMeter;
        }

        /// <summary>
        /// Receives Sensor clampdistance max
        /// </summary>
        internal double GetMaxClampDistanceInM()
        {
            return (int)this.sigmaTek.ServerRead(ServerName + ".MaxTouchDownPosition") / tensOfNanoMeterPerMeter;
        }

        /// <summary>
        /// Receives Signal OutputState from keyence
        /// </summary>
        /// <returns>is high active</returns>
        internal bool IsOutputTriggerHigh()
        {
            // Reads the PLC directly instead of using the cached SensorOutputState.Value.
            var state = (KeyenceOutputs)(int)this.sigmaTek.ServerRead(SensorOutputState.FullName);
            return state.HasFlag(KeyenceOutputs.KeyenceOutputsHighActive);
        }
    }
}
