/*
 * Front end that sets up and wraps the touchdown service. InitializePositionSensor bootstraps a
 * separate container, resolves a TCP client communicator from the main container using the sensor
 * model's settings, and hands both to the resolved service. Every other member forwards straight
 * to that service, so InitializePositionSensor must run first; until then _positionSensorService
 * is null and every call throws NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using WELRORA.Keyence.TouchdownPositionSensor.Bootstrap;
using WELRORA.Keyence.TouchdownPositionSensor.Models;
using WELRORA.Keyence.TouchdownPositionSensor.Service;
using WELRORA.NuGet.Communicators;
using WELRORA.NuGet.Communicators.Models;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Keyence.TouchdownPositionSensor.ServiceUI
{
    public class TouchdownPositionSensorServiceUI : ITouchdownPositionSensorServiceUI, IExternalTouchdownProvider, ITouchdownProvider
    {
        public void InitializePositionSensor(GT2PositionSensor positionSensor, GenericContainerBuilder sigmaMainNugetPackageModuleContainer, CancellationToken cancellationToken)
        {
            // boot strapping the position sensor service container.
            GenericContainerBuilder positionSensorServiceContainer = new PositionSensorSetupContainer().Bootstrap();
            positionSensorServiceContainer.Build();
            
            // The communicator is created only once. Later calls reuse it and ignore changed
            // connection settings in the model.
            if (_communicatorToDevice == null)
            {
                // The keyed parameters are taken from the model, so ModuleName, IPAddressAsString,
                // CommandPort, InBufferSize and ConnectTimeoutInSeconds must be filled in before
                // this call.
                _communicatorToDevice = sigmaMainNugetPackageModuleContainer.ResolveKeyed<ICommunicatorServiceBase>(CommunicatorTypes.TCP_CLIENT,
                    new Dictionary<string, object>()
                    {
                        {"hostName", positionSensor.ModuleName},
                        {"ipAddress", positionSensor.IPAddressAsString},
                        {"port", positionSensor.CommandPort},
                        {"inBufferSize", positionSensor.InBufferSize},
                        {"connectTimeoutInSeconds", positionSensor.ConnectTimeoutInSeconds}
                    });
            }

            _positionSensorService = positionSensorServiceContainer.Resolve<ITouchdownPositionSensorService>();
            // This starts the connection; data is read once the communicator reports it is online.
            _positionSensorService.InitializePositionSensor(positionSensor,sigmaMainNugetPackageModuleContainer, _communicatorToDevice, cancellationToken);
        }

        public void Connect(CancellationToken cancellationToken)
        {
            _positionSensorService.Connect(cancellationToken);
        }
        
        public void RegisterStateChange(Func<StateRequest, StateResponse> handler)
        {
            _positionSensorService.RegisterStateChange(handler);
        }
        
        public void SetTouchdownPosition(double triggerPositionInM)
        {
            _positionSensorService.SetTouchdownPosition(triggerPositionInM);
        }

        public double GetTouchdownPosition()
        {
            return _positionSensorService.GetTouchdownPosition();
        }

        public double GetCurrentPosition()
        {
            return _positionSensorService.GetCurrentPosition();
        }

        public void GetVersionInfo()
        {
	        _positionSensorService.GetVersionInfo();
        }

        public void SetMaxTouchdownLevel(double maxLevelInM)
        {
	        _positionSensorService.SetMaxTouchdownLevel(maxLevelInM);
        }

        /// <summary>
        /// Read from the service, which starts true until clamp initialisation succeeds.
        /// </summary>
        public bool ToolClamped => _positionSensorService.ToolClamped;

        void ITouchdownProvider.SetClampingProvider(in IClampingProvider clampingProvider)
        {
	        // Both the interface method and the public method end in the service's
	        // SetClampingProvider, which runs the clamp self-test.
	        this.SetClampingProvider(clampingProvider);
        }

        public void SetClampingProvider(in IClampingProvider clampingProvider)
        {
            _positionSensorService.SetClampingProvider(clampingProvider);
        }

        public void ClampTool(bool clamp)
        {
            _positionSensorService.ClampTool(clamp);
        }

        public void SetTouchdownForceLimit(double landingForce)
        {
            // The force is in newtons and only succeeds after SetTouchdownCalibrationData has set
            // a positive spring constant.
            _positionSensorService.SetTouchdownForceLimit(landingForce);
        }

        public void EnableTouchdownDetection(bool enable)
        {
            // Enabling throws while the tool is clamped; disabling sends the maximum level.
            _positionSensorService.EnableTouchdownDetection(enable);
        }

        public void EnableToolProtection(bool enable)
        {
            _positionSensorService.EnableToolProtection(enable);
        }

        public double GetClampDistanceCorrection()
        {
            // Holds the move from the last clamp check, including a failed one.
            return _positionSensorService.GetClampDistanceCorrection();
        }

        public double GetCurrentClampDistance()
        {
            return _positionSensorService.GetCurrentClampDistance();
        }

        public void NullTouchdownSensor()
        {
            _positionSensorService.NullTouchdownSensor();
        }

        public void SetTouchdownCalibrationData(double f0, double f1, double f2, double f3)
        {
            _positionSensorService.SetTouchdownCalibrationData(f0, f1, f2, f3);
        }

        private ICommunicatorServiceBase _communicatorToDevice;
        private ITouchdownPositionSensorService _positionSensorService;
    }
}
