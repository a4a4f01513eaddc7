// The user settings behind MachineParameters that the settings class did not hold yet.
namespace WELRORA.CondorSigma.Properties
{
    public sealed partial class Settings
    {
        /// <summary>
        /// Stored per user. When the current user has no saved value, the settings base turns the
        /// default text "False" into the bool false on first read.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FilterOnTester
        {
            // The key must spell the property name exactly, because the settings base looks the
            // setting up by that name. The cast unboxes the stored bool.
            get { return ((bool)(this["FilterOnTester"])); }
            // Assignment changes only the in-memory value. It reaches the user's configuration
            // file only when Save is called on the settings instance.
            set { this["FilterOnTester"] = value; }
        }

        /// <summary>
        /// Starts as true for a user who has never saved a value for it, unlike FilterOnTester.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ConfirmBeforeClose
        {
            get { return ((bool)(this["ConfirmBeforeClose"])); }
            set { this["ConfirmBeforeClose"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ResultcodeNotPreselected
        {
            get { return ((bool)(this["ResultcodeNotPreselected"])); }
            set { this["ResultcodeNotPreselected"] = value; }
        }

        /// <summary>
        /// False by default. It is read and written through its own key, independent of the flags
        /// around it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableFootSwitch
        {
            get { return ((bool)(this["EnableFootSwitch"])); }
            set { this["EnableFootSwitch"] = value; }
        }

        /// <summary>
        /// Also true by default, so a new profile reads true here until false is stored and saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PressingTestButtonWhileTestingImpliesAbort
        {
            get { return ((bool)(this["PressingTestButtonWhileTestingImpliesAbort"])); }
            set { this["PressingTestButtonWhileTestingImpliesAbort"] = value; }
        }

        /// <summary>
        /// A string setting whose default text is empty rather than absent, so a read before any
        /// save returns a zero-length string, not null.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AutomationBarcodeParser
        {
            // A null assigned through the setter passes this cast unchanged and is read back as
            // null.
            get { return ((string)(this["AutomationBarcodeParser"])); }
            set { this["AutomationBarcodeParser"] = value; }
        }

        /// <summary>Empty: the folder "Pictures" under the base directory.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PictureDir
        {
            get { return ((string)(this["PictureDir"])); }
            set { this["PictureDir"] = value; }
        }

        /// <summary>Empty: the folder "Results" under the base directory.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ResultsDir
        {
            get { return ((string)(this["ResultsDir"])); }
            set { this["ResultsDir"] = value; }
        }

        /// <summary>Empty: the folder "ResultcodeImages" under the base directory.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ResultcodeImagesDir
        {
            get { return ((string)(this["ResultcodeImagesDir"])); }
            set { this["ResultcodeImagesDir"] = value; }
        }
    }
}
