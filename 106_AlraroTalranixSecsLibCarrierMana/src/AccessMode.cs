namespace Alraro.Talranix.SecsLib.CarrierManagement
{
    public enum AccessMode
    {
        /// <summary>
        /// Default value, so new ports start in manual mode.
        /// </summary>
        MANUAL,	//auf 0 gesetzt
        AUTO	//"Automatik"
    }
}
