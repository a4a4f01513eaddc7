/*
 * Drives the touchdown sensor through a communicator and uses it to check a clamping unit. Every
 * request goes through SendCommand. It sends one frame and blocks until OnMessageReceivedAsync
 * parses the reply into the shared GT2PositionSensor and signals _receiveDone, or until the
 * timeout passes; getters then return the value now stored in the model. Clamping is checked by
 * reading the position before and after actuation and testing the move against
 * _minimalClampDistance and MaxTouchdownPosition. InitializePositionSensor must run first, and
 * SetTouchdownCalibrationData must run before SetTouchdownForceLimit can succeed.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using WELRORA.Keyence.TouchdownPositionSensor.HelperClasses;
using WELRORA.Keyence.TouchdownPositionSensor.Models;
using WELRORA.NuGet.Communicators.Interfaces;
using WELRORA.NuGet.Communicators.Models;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Keyence.TouchdownPositionSensor.Service
{
    public class TouchdownPositionSensorService : ITouchdownPositionSensorService
    {
        protected internal Func<StateRequest, Task<StateResponse>> _stateAsyncHandler;
        protected internal Func<StateRequest, StateResponse> _stateRequestHandler;
        

        public ICommunicatorServiceBase CommunicatorToDevice
        {
            set => _communicatorToDevice = value;
        }

        public bool ToolClamped => _isToolClamped;
        
        /// <summary>
        /// Resets MaxTouchdownPosition to the 250 µm default and creates _receiveDone, without
        /// which SendCommand does nothing. The receive and online-state callbacks are registered
        /// before Connect, so they are in place once the communicator starts.
        /// </summary>
        public void InitializePositionSensor(GT2PositionSensor positionSensor, GenericContainerBuilder sigmaMainNugetPackageModuleContainer, ICommunicatorServiceBase communicatorToDevice, CancellationToken cancellationToken)
        {
            _positionSensor = positionSensor;
            _positionSensor.MaxTouchdownPosition = _defaultMaxTouchdownPositionInM;
            _cancellationToken = cancellationToken;
            _receiveDone = new ManualResetEvent(false);
            
            _communicatorToDevice = communicatorToDevice;
            _communicatorToDevice.RegisterAsyncReceiver(OnMessageReceivedAsync);
            _communicatorToDevice.RegisterOnlineState(OnlineStateChanged);
            Connect(cancellationToken);
        }
        
        public void Connect(CancellationToken cancellationToken)
        {
            _communicatorToDevice.Initialize(cancellationToken);
        }

        /// <summary>
        /// Coming online starts RefreshSensorData on a pool thread, so this callback returns
        /// without waiting for its four round trips, each of which can block up to
        /// MaxResponseTimeLimitInSeconds.
        /// </summary>
        public OnlineStateResponse OnlineStateChanged(OnlineStateRequest onlineStateRequest)
        {
            _positionSensor.Connected = onlineStateRequest.OnlineState;
            CallStateUpdateHandler();
            if (onlineStateRequest.OnlineState)
            {
                Task.Run(() =>
                {
                    RefreshSensorData();
                });
            }

            return new OnlineStateResponse();
        }

        public async Task<ReceiverResponse> OnMessageReceivedAsync(ReceiverRequest receiverRequest)
        {
            return await Task.Factory.StartNew(() => 
	            { 
		            // HandleResponse updates the model by reference; a true result releases the
		            // SendCommand call waiting on _receiveDone.
		            if (CommunicationResponseHelper.HandleResponse(receiverRequest.ReceivedMessage, ref _positionSensor))
		            {
			            _receiveDone.Set();
		            }

		            if (_positionSensor.ModelDataChanged)
		            {
			            CallStateUpdateHandler();
		            }
                    
		            return new ReceiverResponse(); 
	            }, 
	            _cancellationToken, creationOptions: TaskCreationOptions.LongRunning, scheduler: TaskScheduler.Default)
	            .ConfigureAwait(false);
        }

        /// <summary>
        /// Use to register handler for state changes via StateRequest from the sensor
        /// </summary>
        public void RegisterStateChange(Func<StateRequest, StateResponse> handler)
        {
	        // Replaces any earlier handler, so only one state handler is kept.
	        _stateRequestHandler = handler;
        }
        
        public void GetVersionInfo()
        {
	        SendCommand(KeyenceCommandEnum.SR, KeyenceDataNumberEnum.ProductName, 0);

	        SendCommand(KeyenceCommandEnum.SR, KeyenceDataNumberEnum.SeriesVersion, 0);
        }

        /// <summary>
        /// Returns whatever CurrentTouchdownPosition holds after the round trip; on timeout or
        /// while disconnected this is the previous value.
        /// </summary>
        public double GetTouchdownPosition()
        {
	        SendCommand(KeyenceCommandEnum.SR, KeyenceDataNumberEnum.Bank0_HighSetting, 0);

	        return _positionSensor.CurrentTouchdownPosition;
        }

        public double GetCurrentPosition()
        {
            SendCommand(KeyenceCommandEnum.MS, KeyenceDataNumberEnum.None, 0);

            return _positionSensor.CurrentPosition;
        }

        public void SetClampingProvider(in IClampingProvider clampingProvider)
        {
	        // A null provider is reported and ignored, and the earlier provider and clamp state
	        // stay as they were.
	        if (clampingProvider == null)
	        {
		        var ex = new SigmaInterfaceException($"{Utils45.GetNameOfCallingFunction()}(clampingProvider == NULL)", SigmaInterfaceApplicationErrors.ConfigurationErrorException);
		        ex.ShowInMessageBox = true;
		        Utils.ReportError(ex);
				return;
			}

	        _clampingProvider = clampingProvider;

	        InitTestAndUnclampTool();
        }

        void ITouchdownPositionSensorService.SetClampingProvider(in IClampingProvider clampingProvider)
        {
	        SetClampingProvider(in clampingProvider);
        }

        /// <summary>
        /// Check the clamping functionality and initialize _isToolClamped by checking whether remains after unclamping.
        /// </summary>
        private void InitTestAndUnclampTool()
        {
	        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}() - checking touchdown functionality.", Utils45.GetNameOfCallingFunction()));

	        // The tool is unclamped directly, nulled, and _isToolClamped is set to false, so the
	        // next ClampToolWithSafetyCheck(true) is not skipped as already clamped.
	        _clampingProvider?.ClampTouchdownTool(false);
	        Thread.Sleep(TimeSpan.FromSeconds(1));
			NullTouchdownSensor();
	        _isToolClamped = false;

	        try
			{
		        // A full clamp and unclamp cycle, each step checked against the measured distance.
		        ClampToolWithSafetyCheck(true);
				ClampToolWithSafetyCheck(false);
	        }
	        catch (SigmaInterfaceException ex)
			{
		        Utils.ReportError(ex);
		        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: Clamp initialisation failed, unclamping is not working correctly, set touchdown active ({1})", Utils45.GetNameOfCallingFunction(), ex.Message));
				// On failure the tool is unclamped but marked as clamped, so
				// EnableTouchdownDetection(true) refuses until a later check passes.
				_clampingProvider?.ClampTouchdownTool(false);
				_isToolClamped = true;
				throw;
			}

			Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: Clamp initialisation and check succeeded.", Utils45.GetNameOfCallingFunction()));
        }

        public void ClampTool(bool clamp)
        {
	        try
	        {
		        ClampToolWithSafetyCheck(clamp);
	        }
	        catch (SigmaInterfaceException ex)
	        {
		        Utils.ReportError(ex);
				throw;
	        }
        }

        private void ClampToolWithSafetyCheck(bool clamp)
        {
	        // With no provider, or with the tool already in the requested state, this only logs
	        // and returns without an exception.
	        if (_clampingProvider == null)
	        {
		        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}, Tool is not {1}clamped clampingProvider not (yet) set.", Utils45.GetNameOfCallingFunction(), (clamp ? "":"un-")));
				return;
			}

	        if (_isToolClamped == clamp)
	        {
		        Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}, already {(clamp ? "":"un-")}clamped");
				return;
	        }

			double distanceBefore = GetCurrentClampDistance();

			_clampingProvider.ClampTouchdownTool(clamp);
			// The flag follows the command before the measurement, so it shows the commanded state
			// even if a check below throws.
			_isToolClamped = clamp;
			Thread.Sleep(TimeSpan.FromSeconds(1));

			double distanceAfter = GetCurrentClampDistance();

	        double maxTouchdownPosition = _positionSensor.MaxTouchdownPosition;

	        // The move is stored before the checks, so GetClampDistanceCorrection returns it even
	        // after a failed check.
	        _lastMeasuredClampDistance = distanceAfter - distanceBefore;

			// Checks run in this order: too large, wrong sign, too small. With the 250 µm default,
			// a clamp move of +180 µm passes, +300 µm fails here, -150 µm fails the sign check and
			// +50 µm fails the minimum check.
			if (Math.Abs(_lastMeasuredClampDistance) > maxTouchdownPosition)
	        {
		        var clampingError = new SigmaInterfaceException(string.Format(CultureInfo.InvariantCulture, "{0}: Clamping failed. Check if clamping unit is loose. (Absolute (un-)clamp-distance: {1:0.0} [µm] cannot be >= {2:0.0} [µm])", Utils45.GetNameOfCallingFunction(), 1e6 * _lastMeasuredClampDistance, 1e6 * maxTouchdownPosition), SigmaInterfaceApplicationErrors.ConfigurationErrorException);
				clampingError.ShowInMessageBox = true;
		        throw clampingError;
	        }

	        _lastMeasuredClampDistance = distanceAfter - distanceBefore;

	        // && binds tighter than ||, so this reads (clamp and move < 0) or (unclamp and move >
	        // 0).
	        if (clamp && (_lastMeasuredClampDistance < 0.0) || !clamp && (_lastMeasuredClampDistance > 0.0))
	        {
		        var invertedClampingError = new SigmaInterfaceException(string.Format(CultureInfo.InvariantCulture, "{0}: Clamping inverted? Check air pressure line connection for clamping unit. (measured {1}clamp-distance: {2:0.0} [µm] should be {3} 0)", Utils45.GetNameOfCallingFunction(), clamp ? "":"un-", 1e6 * _lastMeasuredClampDistance, (clamp ? ">" : "<")), SigmaInterfaceApplicationErrors.ConfigurationErrorException);
		        invertedClampingError.ShowInMessageBox = true;
	            throw invertedClampingError;
	        }

	        if (Math.Abs(_lastMeasuredClampDistance) < _minimalClampDistance)
	        {
				var logicallyClampingError = new SigmaInterfaceException(string.Format(CultureInfo.InvariantCulture, "{0}: Clamping failed. Check air pressure and communication to clamping unit. (Absolute of measured (un-)clamp-distance: {1:0.0} [µm] should be >= {2:0.0} [µm])", Utils45.GetNameOfCallingFunction(), Math.Abs(1e6 * _lastMeasuredClampDistance), 1e6 * _minimalClampDistance), SigmaInterfaceApplicationErrors.ConfigurationErrorException);
				logicallyClampingError.ShowInMessageBox = true;
				throw logicallyClampingError;
	        }
			
	        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}, {1}clamp distance = {2:0.0} [µm], measured {1}clamp-distance is enough.", Utils45.GetNameOfCallingFunction(), (clamp ? "":"un-"), 1e6 * _lastMeasuredClampDistance));

	        // distanceAfter is measured from the last null, so an unclamped position more than 100
	        // µm below zero triggers a new null.
	        if (!clamp && (distanceAfter < -1.0 * _minimalClampDistance))
	        {
		        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: Negative unclamping distance: {1:0.0} [µm], performing extra nulling now.", Utils45.GetNameOfCallingFunction(), 1e6 * distanceAfter));
				NullTouchdownSensor();
	        }
        }

        /// <summary>
        /// Set force limit to trigger touchdown detection and transfers the relevant data to underlying sensor.
        /// </summary>
        /// <param name="landingForceInN">force limit in Newton when touchdown detection is triggered</param>
        public void SetTouchdownForceLimit(double landingForceInN)
        {
            // The sensor is nulled first, so the trigger distance counts from the present
            // position.
            NullTouchdownSensor();

            // _springConstant is zero until SetTouchdownCalibrationData sets it, so this check
            // fails before calibration. Errors here are reported, not thrown, and nothing is sent.
            if (_springConstant <= 0)
            {
                var ex = new SigmaInterfaceException(string.Format(Utils45.GetNameOfCallingFunction() + ": SpringConstantNperMeter cannot be <= 0"), SigmaInterfaceApplicationErrors.ConfigurationErrorException);
                ex.ShowInMessageBox = true;
                Utils.ReportError(ex);
                return;
            }
            
            // convert the force limit to the trigger distance required by the underlying sensor:
            double triggerDistanceInM = landingForceInN / _springConstant;
            
            if (triggerDistanceInM <= 0)
            {
                var ex = new SigmaInterfaceException(
                    string.Format(CultureInfo.InvariantCulture, string.Format(Utils45.GetNameOfCallingFunction() + ": triggerDistance = {0} [m]" + ": cannot be <= 0 [m]", triggerDistanceInM)), SigmaInterfaceApplicationErrors.ConfigurationErrorException);
                ex.ShowInMessageBox = true;
                Utils.ReportError(ex);
                return;
            }

            // Example: with a spring constant of 1e4 N/m, 1 N gives 1e-4 m, which is below the
            // 2.5e-4 m default maximum and is accepted; 3 N gives 3e-4 m and is rejected.
            if (triggerDistanceInM >= _positionSensor.MaxTouchdownPosition)
            {
                var ex = new SigmaInterfaceException(
                    string.Format(CultureInfo.InvariantCulture, string.Format(Utils45.GetNameOfCallingFunction() + ": triggerDistance = {0} [m]" + ": cannot be >= {1} [m]", triggerDistanceInM, _positionSensor.MaxTouchdownPosition)), SigmaInterfaceApplicationErrors.ConfigurationErrorException);
                ex.ShowInMessageBox = true;
                Utils.ReportError(ex);
                return;
            }

            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, string.Format("{0}: Setting touchdown limit to: '{1} [m]'", Utils45.GetNameOfCallingFunction(), triggerDistanceInM)));
            SetTouchdownPosition(triggerDistanceInM);
        }

        /// <summary>
        /// Use to set a distance based limit for touchdown detection in cases of crash while clamping or when the tool is released
        /// </summary>
        /// <param name="maxLevelInM">Max. allowed distance to trigger touchdown detection</param>
        public void SetMaxTouchdownLevel(double maxLevelInM)
        {
	        // Only stored in the model. It bounds force limits and clamp moves, and is the level
	        // sent when detection is disabled.
	        _positionSensor.MaxTouchdownPosition = maxLevelInM;
        }

        /// <summary>
        /// Enables/Disables the touchdown detection feature of the sensor.
        /// </summary>
        public void EnableTouchdownDetection(bool enable)
        {
	        if (enable)
	        {
		        // Enabling while clamped is both reported and thrown.
		        if (_isToolClamped)
		        {
			        var ex = new SigmaInterfaceException(Utils45.GetNameOfCallingFunction() + "(Tool is clamped, no touchdown detection possible)",
				        SigmaInterfaceApplicationErrors.ConfigurationErrorException);
			        ex.ShowInMessageBox = true;
			        Utils.ReportError(ex);
			        throw ex;
		        }

				SetAndEnableTouchdownPosition(_positionSensor.LastRequestedTouchdownPosition);
	        }
	        else
	        {
		        // Disabling sends the maximum level and keeps LastRequestedTouchdownPosition, so
		        // re-enabling restores the previous level.
		        SetAndEnableTouchdownPosition(_positionSensor.MaxTouchdownPosition);
	        }
        }

        public void SetTouchdownPosition(double triggerPositionInM)
        {
	        // Remembered before sending, so EnableTouchdownDetection(true) can send it again
	        // later.
	        _positionSensor.LastRequestedTouchdownPosition = triggerPositionInM;
			SetAndEnableTouchdownPosition(triggerPositionInM);
        }

        public void EnableToolProtection(bool enable)
        {
	        EnableTouchdownDetection(enable);
        }

        /// <summary>
        /// returns the last measured clamp distance since (un-)clamping
        /// </summary>
        /// <returns>last measured clamp distance since (un-)clamping</returns>
        public double GetClampDistanceCorrection()
        {
	        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1} = {2:0.0} [µm]", Utils45.GetNameOfCallingFunction(), nameof(_lastMeasuredClampDistance), 1e6 * _lastMeasuredClampDistance));
	        return _lastMeasuredClampDistance;
        }

        /// <summary>
        /// returns the current measured clamping distance, what is the "corrected" touchdown default position.
        /// </summary>
        /// <returns>current measured position of the sensor</returns>
        public double GetCurrentClampDistance()
        {
	        return GetCurrentPosition();
        }

        /// <summary>
        /// set sensor to zero position (e.g. at touchdown detection)
        /// </summary>
        public void NullTouchdownSensor()
        {
            // Sends the preset request with value 1, then reads the position so CurrentPosition
            // shows the new zero.
            SendCommand(KeyenceCommandEnum.SW, KeyenceDataNumberEnum.PerformPresetRequest, 1);
            GetCurrentPosition();
        }

        /// <summary>
        /// For EP axis touchdown detects: values are: f0: offset: ~0, f1: linear: ~2e6, f2: square: ~-30, f3: cubic: ~0.003
        /// </summary>
        public void SetTouchdownCalibrationData(double f0, double f1, double f2, double f3)
        {
	        // Only f1 is used, scaled by 1e6. A negative f1 is ignored and keeps the previous
	        // spring constant, and f1 = 0 sets it to zero, which SetTouchdownForceLimit rejects.
	        if (f1 >= 0.0)
	        {
		        _springConstant = f1 * 1.0e6;
		        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
			        string.Format("{0}: Setting touchdown parameters, only linear component is set: '{1} [N/m]', rest is discarded.",
				        Utils45.GetNameOfCallingFunction(), f1)));
	        }
        }
        
        private void SetAndEnableTouchdownPosition(double touchdownPosition)
        {
            SendCommand(KeyenceCommandEnum.SW, KeyenceDataNumberEnum.Bank0_HighSetting, touchdownPosition);
            // Reads the level back so CurrentTouchdownPosition holds what the device now reports.
            GetTouchdownPosition();
        }

        private void CallStateUpdateHandler()
        {
	        // The same request object is reused, and it points at the live model rather than a
	        // snapshot.
	        _stateRequest.GT2PositionSensor = _positionSensor;
	        _stateRequestHandler?.Invoke(_stateRequest);
        }

        private void RefreshSensorData()
        {
	        GetVersionInfo();
	        GetCurrentPosition();
	        GetTouchdownPosition();
			// Taking the device's present level as the last request means a later enable restores
			// it and does not send zero.
			_positionSensor.LastRequestedTouchdownPosition = _positionSensor.CurrentTouchdownPosition;
        }

		private void SendCommand(KeyenceCommandEnum cmd, KeyenceDataNumberEnum dataNumber, double dataValueInM)
        {
	        // While disconnected, or before InitializePositionSensor has created _receiveDone,
	        // commands are skipped silently and getters return stale values.
	        if (!_positionSensor.Connected)
	        {
		        return;
	        }
	        
	        if(_receiveDone == null)
		        return;

            byte[] byteData = CommunicationCommandHelper.AssembleCommand(cmd, dataNumber, dataValueInM);

            if (byteData.Length > 0)
            {
                // Set before sending, so the model passed to the response handler already names
                // the command being answered.
                _positionSensor.LastKeyenceCommand = cmd;
                _communicatorToDevice?.Send(byteData);

                // A timeout is reported but not thrown. The event is reset in both cases so the
                // next command waits for its own reply.
                if (_receiveDone.WaitOne(TimeSpan.FromSeconds(_positionSensor.MaxResponseTimeLimitInSeconds)) == false)
                {
                    Utils.ReportError(new SigmaInterfaceException(
                        $"Timeout while waiting response for {cmd} command from the position sensor host!",
                        SigmaInterfaceApplicationErrors.ConfigurationErrorException));
                }
                _receiveDone?.Reset();
            }
        } 
        
        private ICommunicatorServiceBase _communicatorToDevice;
        private GT2PositionSensor _positionSensor;
        private ManualResetEvent _receiveDone;
        private StateRequest _stateRequest = new StateRequest();
        
        private CancellationToken _cancellationToken;
        /// <summary>
        /// 0.25e-3 m is 250 µm, applied on each InitializePositionSensor.
        /// </summary>
        private const double _defaultMaxTouchdownPositionInM = 0.25e-3;
        
        private double _springConstant;
        
        private IClampingProvider _clampingProvider;

		/// <summary>
		/// Starts true, so touchdown detection cannot be enabled until clamp initialisation has
		/// passed.
		/// </summary>
		private bool   _isToolClamped = true;

		/// <summary>
		/// the last distance in meter, which was measured/detected during clamping/unclamping
		/// </summary>
		private double _lastMeasuredClampDistance;

		private const double _minimalClampDistance = 1e-4; // 1e-1 mm = 100 µm : if no significant force is detected after clamping, something must be wrong.
    }
}
