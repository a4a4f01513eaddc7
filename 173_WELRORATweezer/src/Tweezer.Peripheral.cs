using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.Tweezer
{
    /// <summary>
    /// The tweezer as the machine sees it: a peripheral with views. The tweezer container makes one per
    /// attached tweezer; MEF also makes one through <see cref="IPeripheral"/>, which the main window takes
    /// out again, as it takes the tweezers from the container.
    /// </summary>
    public sealed partial class Tweezer : TweezerInADCounts, ITweezer, IPeripheral, ILightController, ISelfStorable
    {
        public Tweezer() : this(TweezerServiceLevel.Operator)
        {
        }

        /// <summary>
        /// level decides what its views show and allow.
        /// </summary>
        public Tweezer(TweezerServiceLevel level)
        {
            Level = level;
        }

        /// <summary>
        /// The tweezer on the simulator's pipe (see <see cref="TweezerContainer"/>).
        /// </summary>
        public Tweezer(ICommunicator communicator) : base(communicator)
        {
            Level = TweezerServiceLevel.Operator;
        }

        public TweezerServiceLevel Level { get; }

        public UIElement UserControl => new UserControlTweezerProperties(this, null, Level);

        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator) => new UserControlStatusBarItem(this);

        public UIElement GetUIElementControlTweezerInMethodEditor() => new UserControlTweezerProperties(this, null, TweezerServiceLevel.Operator);

        public UIElement GetUIElementTweezerInfoOperator() => new UserControlTweezerProperties(this, null, TweezerServiceLevel.Operator);

        public UIElement GetUIElementLight(IMasterLightProvider masterLightProvider) => new UserControlLights(this, masterLightProvider);

        public string LightControllerDescription => Name;

        /// <summary>
        /// Stores the configuration in the tweezer's EEPROM.
        /// </summary>
        public void Store()
        {
            StoreConfiguration(GetConfigAsBytes());
        }
    }
}
