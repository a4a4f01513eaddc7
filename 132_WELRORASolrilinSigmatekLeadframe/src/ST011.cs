using System.Windows;
using WELRORA.SigmaTek.Base;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    /// <summary>
    /// A Sigmatek ST011 I/O terminal of the loader; the loader reads none of its variables, so
    /// incoming values are ignored (like the DI160 module).
    /// </summary>
    public class ST011 : SigmaTekServer
    {
        public override UIElement UIElementManualControl => null;

        public override void Parse(string format, string variableName, string objectName, uint uiData)
        {
        }
    }
}
