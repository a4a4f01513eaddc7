/*
 * Shows a MachineParameters object through data binding and embeds the property editors supplied
 * by its SPC exporter and formatter, when they are present.
 */
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlMachineParameters.xaml
    /// </summary>
    public partial class UserControlMachineParameters : UserControl
    {
        public UserControlMachineParameters()
        {
            InitializeComponent();
        }

        public UserControlMachineParameters(MachineParameters machineParameters)
            : this()
        {
            // The XAML bindings resolve against this object; the parameterless constructor leaves
            // DataContext unset.
            this.DataContext = machineParameters;

            // SPC-export 
            ISPCExporter spcExporterHelper = machineParameters.SpcExporter;
            // Without an exporter or formatter, the matching placeholder keeps its XAML content.
            if (spcExporterHelper != null)
            {
                this.placeHolderSPCExport.Content = spcExporterHelper.GetUserControlSpcExporterProperties();
            }

            // SPC-export-formatteri
            ISPCFormatter spcFormatterHelper = machineParameters.SpcFormatter;
            if (spcFormatterHelper != null)
            {
                this.placeHolderSPCExportFormatter.Content = spcFormatterHelper.GetUserControlSpcFormatterProperties();
            }

        }
    }
}
