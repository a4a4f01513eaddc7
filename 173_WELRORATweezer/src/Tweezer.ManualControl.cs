using System.IO;
using System.Windows;
using WELRORA.FrontEnd;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.Tweezer
{
    /// <summary>
    /// The tweezer's manual control and what it hands to the front-end editor of 128: the tweezer is
    /// the editor's front end, image store, force reader, load provider and name provider.
    /// </summary>
    public sealed partial class Tweezer : ISupportsBackup, IFrontEndCommunicator, IImageStoreForFrontEndData, IForceReader, IApplyLoadProvider, INameProviderFrontEnd
    {
        private const string ExtensionFrontEnd = ".fe.xml";

        /// <summary>
        /// The manual control; its service functions show at <see cref="TweezerServiceLevel.Development"/>.
        /// hideServiceFunctions and userRightsEvaluator are taken for the callers' sake; the control
        /// decides by level alone.
        /// </summary>
        public UIElement GetUIElementControlManuallyTweezer(TweezerServiceLevel level, bool calibrateTipsOnly, bool hideServiceFunctions, IUserRightsEvaluator userRightsEvaluator)
        {
            return new UserControlManuallyControlTweezer(this, level, calibrateTipsOnly);
        }

        /// <summary>
        /// The front end's image in bank 2 of the EEPROM; the default when the bank holds none.
        /// </summary>
        public ADCFrontEndEeprom FrontEndEeprom
        {
            get
            {
                byte[] bytes = RetrieveFrontEndData();
                return ADCFrontEndEeprom.isValid(bytes) ? ADCFrontEndEeprom.ToADCFrontEndEeprom(bytes) : GetDefaultADCFrontEndEeprom(4.096);
            }
        }

        public static ADCFrontEndEeprom GetDefaultADCFrontEndEeprom(double vRef)
        {
            return new ADCFrontEndEeprom { InternalVRef = vRef };
        }

        #region IForceReader
        public int AccuracyInBits => 10;

        public double CurrentForce
        {
            get
            {
                UpdateCurrent();
                return Force;
            }
        }

        public double CurrentForceCount
        {
            get
            {
                UpdateCurrent();
                return ForceInADCounts;
            }
        }

        public int MaxADCount => TweezerInterface.PARM_SET_FORCE_MAX;

        public int MinADCount => 0;
        #endregion

        #region IApplyLoadProvider
        /// <summary>
        /// The tweezer has no moves to map: it loads by closing.
        /// </summary>
        public void RenewDefinition()
        {
        }

        public void Load()
        {
            CloseTweezer();
        }

        public void Unload()
        {
            OpenTweezer();
        }

        public UIElement GetUIElementApplyLoadParameters() => GetUIElementControlTweezerInMethodEditor();

        public string Description => Name;
        #endregion

        #region INameProviderFrontEnd
        string INameProviderFrontEnd.DeletePattern => RevisionIdentifier + "_*" + ExtensionFrontEnd;

        string INameProviderFrontEnd.SuggestFilename() => Path.GetFileNameWithoutExtension(SuggestFilename()) + ExtensionFrontEnd;

        string INameProviderFrontEnd.FileFilterFrontEnd => string.Format("FrontEnd configuration file (*{0})|*{0}", ExtensionFrontEnd) + "|All xml files (*.xml)|*.xml";
        #endregion
    }
}
