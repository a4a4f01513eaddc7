using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WELRORA.NuGet.Lights.Common;
using WELRORA.Wpf.MVVM;

namespace WELRORA.Lights.UI.ViewModels
{
    /// <summary>
    /// The lights of one camera, each switched on or off and, where it has a dimmer, set to a
    /// brightness from 0 to 1 (shown by UserControlLight beside the camera image).
    /// </summary>
    public class ViewModelLights : ViewModelBase
    {
        public ViewModelLights(IEnumerable<ILight> lights)
        {
            Lights = new ObservableCollection<ViewModelLight>((lights ?? Enumerable.Empty<ILight>()).Select(l => new ViewModelLight(l)));
        }

        public ObservableCollection<ViewModelLight> Lights { get; }
    }

    /// <summary>
    /// One light: its on/off state and the brightness factor of its dimmer.
    /// </summary>
    public class ViewModelLight : ViewModelBase
    {
        private readonly ILight _light;

        public ViewModelLight(ILight light)
        {
            _light = light;
        }

        public string Name => $"{_light.GetLightType()} {_light.GetId()}";

        public bool IsDimmable => _light.GetDimmer() != null;

        public bool IsOn
        {
            get => _light.IsOn();
            set
            {
                if (value == _light.IsOn())
                    return;
                if (value)
                    _light.TurnOn();
                else
                    _light.TurnOff();
                OnPropertyChanged();
            }
        }

        public double Brightness
        {
            get => _light.GetDimmer()?.GetCurrentBrightnessFactor() ?? (_light.IsOn() ? 1.0 : 0.0);
            set
            {
                var dimmer = _light.GetDimmer();
                if (dimmer == null)
                    return;
                dimmer.Dim(value);
                OnPropertyChanged();
            }
        }
    }
}
