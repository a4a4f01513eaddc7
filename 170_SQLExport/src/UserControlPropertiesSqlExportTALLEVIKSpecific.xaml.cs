using System.Windows.Controls;

namespace SQLExport
{
    /// <summary>
    /// Edits the export directory and the age after which backups of export files are deleted.
    /// </summary>
    public partial class UserControlPropertiesSqlExportTALLEVIKSpecific : UserControl
    {
        public UserControlPropertiesSqlExportTALLEVIKSpecific()
        {
            InitializeComponent();
        }
    }
}
