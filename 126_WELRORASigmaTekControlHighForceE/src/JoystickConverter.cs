namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using WELRORA.SigmaInterfaces;
    using WELRORA.SigmaTek.Base;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    /// <summary>
    /// This class is merely a wrapper around the four "Joystick..." variables that must be sent to the PLC
    /// for correct operation of the movement of the joystick. Only the "JoystickSpeed" variable updates the
    /// PLC continuously. Thus, in the event that one of the other three values must be passed to the PLC,
    /// it is passed the last value of JoystickSpeed.
    /// See document: PLC FW / OnlineSigmatek documentation / OnlineSigmatek V4 or V5 documentation / OnlineSigmatek V5 documentation / T1000IOs
    /// see T9_OnlineSigmatek562, paragraph 1-8-1-2
    /// </summary>
    public class JoystickConverter : SigmaTekServer, IJoystickConverterEventHandler, INeedsExternalMotionPlatformEventHandlerEventHandler
    {
        /// <summary>
        /// All writes to the PLC go through this gateway, including the maximum speed and both
        /// zero-point voltages.
        /// </summary>
        private readonly SigmaTekBase sigmatecGateway;

        private double convertedSpeedMax;

        /// <summary>
        /// Holds a maximum speed that was requested before Initialize ran. Initialize replays it,
        /// but only when it is not 0.
        /// </summary>
        private double pendingConvertedSpeedMax;

        private IJoystickEventHandler joystickEventHandler;

        private bool isJoystickOutputEnabled;

        private bool isInitialised;

        /// <summary>
        /// Set only in CreateAllServers, when the configuration reports support for the joystick
        /// reference voltage. While it is false, SetZeroPointOffsetVoltage throws.
        /// </summary>
        private bool supportsVoltageZeroOffset;

        public SigmaTekObjectDouble ConvertedSpeed { get; private set; }

        public SigmaTekObjectDouble ConvertedSpeedMax { get; private set; }

        /// <summary>
        /// In the joystick control loop, the servo system must operate in speed mode only, so that the joystick provides
        /// speed commands to this kind of servo system.
        /// For details, see
        /// ServoChip: servosyn.tex (Latex theory manual), section 3.7, p. 195-196, Formula 3.87
        /// ServoChip: newcontroller_control.tex (macros manual), section 5.5, "Joystick control (speed)": Converter joystick input value <--> PLC speed set point values.
        /// </summary>
        private double _joystickConverterInternalUnitsToSIUnits;

        public double JoystickConverterInternalUnitsToSIUnits
        {
            get
            {
                return _joystickConverterInternalUnitsToSIUnits;
            }

            set
            {
                // A factor of 0 would make every speed from GetJoystickSpeed read as 0, so the
                // setter rejects it. The backing field starts at 0 until this setter is called.
                if (value == 0)
                {
                    throw new ExternalMotionPlatformGen2Exception($"{nameof(JoystickConverterInternalUnitsToSIUnits)} cannot be 0.", ApplicationErrors.InitializationError);
                }

                if (_joystickConverterInternalUnitsToSIUnits != value)
                {
                    _joystickConverterInternalUnitsToSIUnits = value;
                }
            }
        }

        /// <summary>
        /// The motion axis.
        /// </summary>
        private readonly ExternalMotionPlatformMotionAxes motionAxis;

        public JoystickConverter(in SigmaTekBase sigmaTek, in ExternalMotionPlatformMotionAxes motionAxis, bool monitorInputContinuously)
        {
            this.sigmatecGateway = sigmaTek;
            this.motionAxis = motionAxis;
            // ConvertedSpeed takes the handler by in-reference, so the handler must be a local
            // variable rather than this.
            IJoystickConverterEventHandler joystickConverterEventHandler = this;
            ConvertedSpeed = new SigmaTekObjectJoystickConverterConvertedSpeed(in joystickConverterEventHandler, in motionAxis)
            {
                ObjectName = nameof(ConvertedSpeed),
                MonitorContinuously = monitorInputContinuously
            };
            joystickConverterEventHandler = this;
            ConvertedSpeedMax = new SigmaTekObjectJoystickConverterConvertedSpeedMax(in joystickConverterEventHandler)
            {
                ObjectName = nameof(ConvertedSpeedMax)
            };
            this.isInitialised = false;
            this.isJoystickOutputEnabled = false;
            this.convertedSpeedMax = 0;
            this.pendingConvertedSpeedMax = 0;
        }

        public SigmaTekObjectInt VoltageSpeed0 { get; private set; } = new()
        {
            ObjectName = "VoltageSpeed0"
        };

        public SigmaTekObjectInt VoltageZeroOffset { get; private set; } = new()
        {
            ObjectName = "VoltageZeroOffset"
        };

        protected override void CreateAllServers(SigmaTecServerConfigurationInfoBase configInfo)
        {
            // The base class registers and monitors only the objects in this list.
            // VoltageZeroOffset is added only when the PLC supports it.
            this.allServerObjects = new List<SigmaTekObject>() { this.ConvertedSpeed, this.ConvertedSpeedMax, this.VoltageSpeed0 };

            if (configInfo is SigmaTecServerConfigurationInfoEMPv2 emp2Config && emp2Config.SupportsJoystickReferenceVoltage)
            {
                supportsVoltageZeroOffset = true;
                allServerObjects.Add(VoltageZeroOffset);
            }
        }

        public override void Initialize(SigmaTekBase sigmaTekBase, string format)
        {
            try
            {
                base.Initialize(sigmaTekBase, format);
            }
            catch (Exception ex)
            {
                // A failure in base initialisation is logged and swallowed, so the converter still
                // counts as initialised and the pending maximum speed is still written.
                Utils.HandleException(ex, false);
            }
            finally
            {
                isInitialised = true;

                // Because of this test, a pending value of 0 is never replayed, and
                // convertedSpeedMax stays 0 until the PLC reports it.
                if (pendingConvertedSpeedMax != 0)
                {
                    this.SetMaxVelocityJoystick(pendingConvertedSpeedMax);
                }
            }
        }

        public void SetExternalMotionPlatformEventHandlerEventHandler(in IExternalMotionPlatformEventHandler motionPlatformEventHandler)
        {
            this.joystickEventHandler = motionPlatformEventHandler;
        }

        #region SigmaTekBase interface

        public override void Parse(string format, string variableName, string objectName, uint value)
        {
            // empty
        }

        #endregion SigmaTekBase interface

        #region Public interface methods

        /// <summary>
        /// Enable the joystick input, if the server "is aliave" on sigmatec PLC
        /// </summary>
        /// <param name="enable">Enable / disable input</param>
        public void EnableJoystickOutput(bool enable)
        {
            // While disabled, incoming speed values are dropped and not forwarded to the
            // motion-platform handler.
            this.isJoystickOutputEnabled = enable;
        }

        /// <summary>
        /// Sets the maximum available speed, which is defined by servo loop.
        /// </summary>
        /// <param name="maxVelocity"></param>
        public void SetMaxVelocityJoystick(double maxVelocity)
        {
            Utils45.LogFunctionCall($"{nameof(maxVelocity)}: {maxVelocity}", nameof(SetMaxVelocityJoystick));

            if (isInitialised)
            {
                convertedSpeedMax = maxVelocity;
                // The cast truncates toward zero. For example, 12.9 is written as 12, and negative
                // or fractional values do not reach the PLC as given.
                this.sigmatecGateway.Write(ConvertedSpeedMax, (uint)maxVelocity);
            }
            else
            {
                pendingConvertedSpeedMax = maxVelocity;
            }
        }

        public void HandleEventJoystickInputValue(double value)
        {
            // 0 means no maximum is known yet. Returning here avoids a division by zero and stops
            // an infinite value from being forwarded.
            if (convertedSpeedMax == 0)
            {
                Trace.WriteLine($@"{Utils45.GetNameOfCallingFunction(nameof(HandleEventJoystickInputValue))}: JoystickConverterEventHandler convertedSpeedMax is 0");
                return;
            }

            if (isJoystickOutputEnabled)
            {
                // The forwarded value is normalised to the maximum speed. For example, 250 with a
                // maximum of 1000 is forwarded as 0.25.
                joystickEventHandler?.HandleEventJoystickValue(motionAxis, value / convertedSpeedMax);
            }
        }

        public void HandleEventJoystickMaxConvertedSpeed(double value)
        {
            // A negative maximum would flip the sign of every normalised speed, so it is rejected.
            // A value of 0 is accepted and mutes the input until a non-zero maximum arrives.
            if (value < 0)
            {
                throw new ExternalMotionPlatformGen2Exception($"{Utils45.GetNameOfCallingFunction(nameof(HandleEventJoystickMaxConvertedSpeed))}: Value of {nameof(this.ConvertedSpeedMax)} cannot be < 0, value is: {value}.", ApplicationErrors.InitializationError);
            }

            convertedSpeedMax = value;
        }

        /// <summary>
        /// control joystick to zero position.
        /// Sets VoltageSpeed0 voltage to zero.
        /// For details, see
        /// (servochip_e. Manual) servo_bedienung.tex, section 3.1"Fehlerbehebung des SigmatecPLC". Set joystick bias to zero
        /// </summary>
        /// <param name="zeroValue">of electric voltage signal joystick in volt.  </param>
        public void SetZeroPointAnalogueInput(double zeroValue)
        {
            // The cast truncates the voltage toward zero. For example, 2.7 V is written as 2.
            this.sigmatecGateway.Write(VoltageSpeed0, (uint)zeroValue);
        }

        /// <summary>
        /// Digital software offset of the joystick's voltage-zero-point. Supported by PLC FW V2.1.0 and later only.
        /// </summary>
        /// <param name="offset">Offset voltage in Volt.</param>
        public void SetZeroPointOffsetVoltage(double offset)
        {
            if (supportsVoltageZeroOffset)
            {
                this.sigmatecGateway.Write(VoltageZeroOffset, unchecked((uint)(int)offset));
            }
            else
            {
                throw new ExternalMotionPlatformGen2Exception($"{Utils45.GetNameOfCallingFunction(nameof(SetZeroPointOffsetVoltage))}: Voltage-zero-point offset is not supported by this PLC firmware version.", ApplicationErrors.CommandNotSupported);
            }
        }

        #endregion Public interface methods

        /// <summary>
        /// Read latest value from servo cycle, which is estimated by servo signal.
        /// </summary>
        /// <returns>JOY_SPEED value in SI unit [Speed].</returns>
        public double GetJoystickSpeed()
        {
            // The raw PLC value is scaled by the conversion factor. For example, a raw 500 with a
            // factor of 0.001 gives 0.5.
            return ConvertedSpeed.Value * JoystickConverterInternalUnitsToSIUnits;
        }

        /// <summary>
        /// The explicit interface implementation delegates to the public method, so both call paths
        /// set the same handler.
        /// </summary>
        void INeedsExternalMotionPlatformEventHandlerEventHandler.SetExternalMotionPlatformEventHandlerEventHandler(in IExternalMotionPlatformEventHandler externalMotionPlatformEventHandler)
        {
            SetExternalMotionPlatformEventHandlerEventHandler(in externalMotionPlatformEventHandler);
        }
    }
}
