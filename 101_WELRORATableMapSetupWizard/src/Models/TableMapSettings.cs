/*
 * Bundles the table, corner and record settings, the same three types TableMapModel exposes, so
 * they can be handled as one bindable object.
 */
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.TableMapSetupWizard.Models
{
    public class TableMapSettings : BindableBase
    {
        public TableSettings TableSettings { get { return GetProperty<TableSettings>(); } set { SetProperty(value); } }

        public CornerPositions CornerPositions { get { return GetProperty<CornerPositions>(); } set { SetProperty(value); } }

        public RecordSettings RecordSettings { get { return GetProperty<RecordSettings>(); } set { SetProperty(value); } }
    }
}
