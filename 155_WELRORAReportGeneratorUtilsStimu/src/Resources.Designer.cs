namespace WELRORA.ReportGeneratorUtilsStimulsoft {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("WELRORA.ReportGeneratorUtilsStimulsoft.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        ///   Looks up a localized string similar to The report file '{0}' does not exist.
        /// </summary>
        internal static string F1_report_file_does_not_exist {
            get {
                return ResourceManager.GetString("F1_report_file_does_not_exist", Culture);
            }
        }
    }
}
