using WELRORA.NuGet.Gpio;
using WELRORA.NuGet.Lights.Common;
using WELRORA.NuGet.SerializationService.Helper;
using WELRORA.NuGet.SerializationService.ServiceUI;

namespace WELRORA.Lights.OnOffLight.ServiceUI
{
    /// <summary>
    /// A camera light switched by one of the camera's GPIO outputs.
    /// </summary>
    public interface IOnOffLightServiceUi : ILight
    {
        void Initialize(string id, LightType lightType, IGpioHandler gpioHandler);
    }

    /// <summary>
    /// The dome light hangs on GPIO pin 1, the coaxial light on pin 2. It has no dimmer.
    /// </summary>
    public class OnOffLightServiceUi : IOnOffLightServiceUi
    {
        private string _id;
        private LightType _lightType;
        private IGpioHandler _gpioHandler;

        private int Pin => _lightType == LightType.Dome ? 1 : 2;

        public void Initialize(string id, LightType lightType, IGpioHandler gpioHandler)
        {
            _id = id;
            _lightType = lightType;
            _gpioHandler = gpioHandler;
        }

        public string GetId() => _id;
        public LightType GetLightType() => _lightType;
        public bool IsOn() => _gpioHandler.GetOutput(Pin);
        public void TurnOn() => _gpioHandler.SetOutput(Pin, true);
        public void TurnOff() => _gpioHandler.SetOutput(Pin, false);
        public IDimmer GetDimmer() => null;

        public void SaveSettings(string filePath)
        {
            var serializer = new SerializationServiceUi();
            serializer.Initialize(SerializationType.Json);
            serializer.Serialize(filePath, new LightSettingsModel { Id = _id, LightType = _lightType, IsOn = IsOn() });
        }
    }
}
