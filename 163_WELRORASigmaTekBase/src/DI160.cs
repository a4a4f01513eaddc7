/*
 * Device server whose Parse ignores every incoming value; its manual-control view is a new
 * UserControlDI160 bound to this object.
 */
using System.Windows;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaTek.Base
{
    public class DI160 : SigmaTekServer
    {
        public override UIElement UIElementManualControl
        {
            get => new UserControlDI160 { DataContext = this };
        }

        public override void Parse(string format, string variableName, string objectName, uint uiData)
        {
        }
    }
}
