using System.IO;
using WELRORA.UtilsManaged;

namespace WELRORA.solbenix
{
    /// <summary>
    /// Settings of this application kept in its config file: the open/close parameter set in use
    /// and which panels the main window shows (edited in Window_DisplayOptions).
    /// </summary>
    public class ApplicationConfig
    {
        public string OpenCloseParametersFile { get; set; }

        public bool ShowSimpleControlPanel { get; set; } = true;
        public bool ShowAdvancedControlPanel { get; set; } = true;
        public bool ShowOpeningOptions { get; set; } = true;
        public bool ShowClosingOptions { get; set; } = true;
        public bool ShowLightControlPanel { get; set; } = true;
        public bool ShowValueDisplay { get; set; } = true;
        public bool ShowChangeTips { get; set; } = true;

        /// <summary>
        /// A missing file gives the defaults.
        /// </summary>
        public static ApplicationConfig LoadFromFile(string file)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("ApplicationConfig.LoadFromFile('{0}')", file));
            if (File.Exists(file))
            {
                return XmlUtils.XmlRead<ApplicationConfig>(file);
            }
            return new ApplicationConfig();
        }

        public void Save(string file)
        {
            Utils.XmlWrite(file, this, null, "Configuration of WELRORA tweezer application");
        }
    }
}
