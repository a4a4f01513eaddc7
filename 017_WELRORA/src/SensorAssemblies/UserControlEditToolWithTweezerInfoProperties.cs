using System.Windows.Controls;
using System.Windows.Markup;

using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;


namespace WELRORA.SensorAssemblies
{
    public partial class UserControlEditToolWithTweezerInfoProperties : UserControl
    {
        public UserControlEditToolWithTweezerInfoProperties(ToolWithTweezerInfo tool)
        {
            this.InitializeComponent();

            this.DataContext = tool;

            // The nested info view always gets the WELRORA user rights and DisplayLevel2,
            // whatever rights the caller of this control holds.
            this.placeHolderToolInfo.Content =
                new UserControlToolInfo(tool, UserRightsEvaluatorSimple.Create_UserRightsEvaluatorWELRORAUser(), (int)SigmaPelviliaGlobals.DisplayLevel.DisplayLevel2);
        }
    }
}
