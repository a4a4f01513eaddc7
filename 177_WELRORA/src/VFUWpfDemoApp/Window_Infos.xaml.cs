using System.Reflection;
using System.Windows;

namespace VFUWpfDemoApp
{
    /// <summary>
    /// About box of the demo program: its name and version.
    /// </summary>
    public partial class Window_Infos : Window
    {
        public Window_Infos()
        {
            InitializeComponent();
            AssemblyName name = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
            textBlockInfo.Text = $"VFU camera demo\n{name.Name} {name.Version}";
        }
    }
}
