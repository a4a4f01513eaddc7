// Stand-in for the main form of IDS's "uEye .NET Cockpit" sample program (namespace DotnetCockpit),
// which 189 opens to control a uEye camera by hand. Neither the sample nor the uEye SDK is
// installed here: the form only says so.
using System.Windows.Forms;

namespace DotnetCockpit
{
    public class MainForm : Form
    {
        public MainForm()
        {
            Text = "uEye Cockpit";
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                Text = "The IDS uEye Cockpit and the uEye SDK are not installed on this computer.",
            });
        }
    }
}
