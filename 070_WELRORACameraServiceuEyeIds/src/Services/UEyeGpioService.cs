/*
 * Drives camera GPIO pins through the uEye IO API, both by enum value and by 1-based pin number
 * for the IGpioHandler interface. Initialize stores the camera and error handler, and must run
 * before the other methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using uEye;
using uEye.Defines;
using uEye.Defines.IO;
using WELRORA.NuGet.Gpio;

namespace WELRORA.CameraService.uEyeIds.Services;

internal class UEyeGpioService : IUEyeGpioService, IGpioHandler
{
    private IUEyeErrorHandlingService? _errorHandler;
    private Camera? _camera;

    /// <summary>
    /// Pins switched to output mode during Initialize.
    /// </summary>
    private readonly List<GPIO> _usedOutputGpios = new()
    {
        GPIO.GPIO1, GPIO.GPIO2
    };

    public void Initialize(Camera camera, IUEyeErrorHandlingService errorHandler)
    {
        _camera = camera;
        _errorHandler = errorHandler;

        foreach (var gpio in _usedOutputGpios)
        {
            // This setup call bypasses the error handler, so a failure here is not logged.
            _camera.IO.Gpio.SetConfiguration(gpio, GPIOConfiguration.OUTPUT);
        }
    }

    public void SetOutput(GPIO gpio, State state)
    {
        // Writes the configuration and the level in one call, which keeps the pin in output mode.
        _errorHandler!.CheckStatus(_camera!.IO.Gpio.SetConfiguration, gpio, GPIOConfiguration.OUTPUT, state);
    }

    public State GetOutput(GPIO gpio)
    {
        // Both configuration values are discarded; only the current state is returned.
        _errorHandler!.CheckStatus(_camera!.IO.Gpio.GetConfiguration, gpio, out GPIOConfiguration _, out GPIOConfiguration _, out State valueState);
        return valueState;
    }

    public void SetOutput(int pin, bool value)
    {
        var gpio = ConvertPinNumberToGpio(pin);
        var state = value ? State.On : State.Off;
        SetOutput(gpio, state);
    }

    public bool GetOutput(int pin)
    {
        var gpio = ConvertPinNumberToGpio(pin);
        var state = GetOutput(gpio);
        return state == State.On;
    }

    private GPIO ConvertPinNumberToGpio(int pin)
    {
        // pinGpio[] value: 0, 1, 2, 4, 8
        return (GPIO)Enum.ToObject(typeof(GPIO), Convert.ToInt32(Math.Pow(2, pin - 1)));
    }
}
