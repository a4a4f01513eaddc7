using WELRORA.SigmaTek.Base;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    /// <summary>
    /// Defines a SigmaTekServer that can read and write the Sigmatek ACCESS level
    /// </summary>
    public class Access : SigmaTekServer
    {
        /// <summary>
        /// The sigmatek base that should be used to update this class' values
        /// </summary>
        private SigmaTekBase leadframeLoader;

        /// <summary>
        /// Gets or sets the sigmatek server for access
        /// </summary>
        public SigmaTekObjectInt ClassSvr { get; private set; }

        /// <summary>
        /// Gets or sets the current access level
        /// </summary>
        public SigmaTekObjectInt CurrentLevel { get; private set; }

        /// <summary>
        /// Changes the SigmaTekObject from which the variablename was given
        /// </summary>
        /// <param name="format">The format of the given value</param>
        /// <param name="variableName">The name of the variable</param>
        /// <param name="objectName">The name of the object</param>
        /// <param name="value">The value of the variable</param>
        public override void Parse(string format, string variableName, string objectName, uint value)
        {
        }
    }
}
