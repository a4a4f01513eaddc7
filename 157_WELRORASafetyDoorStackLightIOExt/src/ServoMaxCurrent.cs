/*
 * Writes a maximum current limit for the servo to the SigmaTek controller through the shared
 * SigmaTekBase. The overload, current-used and MaxCurrent objects are exposed as properties, and
 * Parse does nothing.
 */
using System.Globalization;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaTek.Base;

namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    public class ServoMaxCurrent : SigmaTekServer
    {
        #region attributes
        private readonly SigmaTekBase sigmaTek;
        private ServoMaxCurrentViewModel _viewModel;
        #endregion

        #region properties
        public SigmaTekObjectInt OverLoad { get; private set; }
        public SigmaTekObjectInt oCurrendUsed { get; private set; }

        public SigmaTekObjectInt MaxCurrent { get; private set; }


        #endregion

        public ServoMaxCurrent(SigmaTekBase sigmaTek)
        {
            this.sigmaTek = sigmaTek;
        }

        #region sigmatek
        #endregion

        #region public
        /// <summary>
        /// Calls the <see cref="SigmaTekServer"/> specific function "Parse".
        /// </summary>
        /// <param name="format"></param>
        /// <param name="variableName"></param>
        /// <param name="objectName"></param>
        /// <param name="uiData"></param>
        public override void Parse(string format, string variableName, string objectName, uint uiData)
        {
        }

        internal void SetMaxCurrent(double maxCurrentIn_mA)
        {
            Utils45.LogFunctionCall(string.Format(CultureInfo.InvariantCulture, "maxCurrent = {0:F1} [mA]", maxCurrentIn_mA));

            // The value in mA is truncated to an unsigned integer, so 150.7 mA is sent as 150.
            sigmaTek.Write(MaxCurrent, (uint)maxCurrentIn_mA);
        }

        #endregion

    }
}
