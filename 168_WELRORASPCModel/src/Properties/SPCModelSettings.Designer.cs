namespace WELRORA.SPCModel.Properties
{


    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.2.0.0")]
    internal sealed partial class SPCModelSettings : global::System.Configuration.ApplicationSettingsBase
    {
        
        private static SPCModelSettings defaultInstance = ((SPCModelSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new SPCModelSettings())));
        
        public static SPCModelSettings Default
        {
            get
            {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MostRecentlyUsedTestScreenTab {
            get {
                return ((string)(this["MostRecentlyUsedTestScreenTab"]));
            }
            set {
                this["MostRecentlyUsedTestScreenTab"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MostRecentlyUsedAutomationRunScreenTab {
            get {
                return ((string)(this["MostRecentlyUsedAutomationRunScreenTab"]));
            }
            set {
                this["MostRecentlyUsedAutomationRunScreenTab"] = value;
            }
        }
    }
}
