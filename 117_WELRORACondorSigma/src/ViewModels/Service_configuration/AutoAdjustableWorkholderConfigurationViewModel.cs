/*
 * Exposes workholder settings and a move API to a configuration view. The constructor builds three
 * named special positions from the settings' foil-home, strip-load and strip-unload values, each
 * with a display name and tooltip. ValidateInput is meant to be wired to a text-input event and
 * rejects typed text unless every character is numeric.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using WELRORA.ApplicationService.Models;
using WELRORA.MoveApi;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.CondorSigma.ViewModels.Service_configuration
{
    public class AutoAdjustableWorkholderConfigurationViewModel : BindableBase
    {
        private NamedSpecialPosition _specialPositionFoilHome;
        private NamedSpecialPosition _specialPositionStripLoad;
        private NamedSpecialPosition _specialPositionStripUnload;
        /// <summary>
        /// Backing list for the three named positions. Assigning the property raises change
        /// notification through SetProperty.
        /// </summary>
        private List<NamedSpecialPosition> _namedSpecialPositions;

        public AutoAdjustableWorkholderSettings Settings { get; set; }
        public List<NamedSpecialPosition> NamedSpecialPositions
        {
            get { return _namedSpecialPositions; }
            set { SetProperty(ref _namedSpecialPositions, value); }
        }
        public ISimpleMoveApi SimpleMoveApi { get; set; }

        public AutoAdjustableWorkholderConfigurationViewModel(AutoAdjustableWorkholderSettings settings, ISimpleMoveApi simpleMoveApi)
        {
            Settings = settings;
            SimpleMoveApi = simpleMoveApi;
            // Settings must be non-null here, because its position values are read immediately.
            _specialPositionFoilHome = new NamedSpecialPosition { Position = Settings.AbsPositionFoilHome, Name = "Foil home", ToolTip = "Home position to connect the adjusting cylinder to the foil." };
            _specialPositionStripLoad = new NamedSpecialPosition { Position = Settings.AbsPositionStripLoad, Name = "Strip load", ToolTip = "Load position to load a strip onto the workholder." };
            _specialPositionStripUnload = new NamedSpecialPosition { Position = Settings.AbsPositionStripUnload, Name = "Strip unload", ToolTip = "Unload position to unload a strip from the workholder." };
            // The list order is fixed: foil home, strip load, strip unload. Views that show it by
            // index depend on this order.
            NamedSpecialPositions = new List<NamedSpecialPosition>() { _specialPositionFoilHome, _specialPositionStripLoad, _specialPositionStripUnload };
            SimpleMoveApi = simpleMoveApi;
        }

        /// <summary>
        /// Setting Handled to true stops the typed text from reaching the control. For example, "5"
        /// passes, while "-", "." or "a" are blocked. Negative and decimal entries therefore cannot
        /// be typed. char.IsNumber also accepts non-ASCII numerals such as '½'. Empty text passes,
        /// because All is true on an empty sequence.
        /// </summary>
        public void ValidateInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.All(char.IsNumber);
        }
    }
}
