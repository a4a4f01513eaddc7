using WELRORA.BridgeInterfaces;

namespace AutomationModel
{
    /// <summary>
    /// Links a recognition API to the name stored in recipes and the name shown in the UI.
    /// </summary>
    public class FiducialRecognitionType
    {
        /// <summary>
        /// Api of the fiducial recognition
        /// </summary>
        public IFiducialRecognitionApi Api { get; set; }
        /// <summary>
        /// Name of the type to be stored in automation
        /// </summary>
        public string TypeName { get; set; }
        /// <summary>
        /// Visible name in ui
        /// </summary>
        public string DisplayName { get; set; }
    }

    
}
