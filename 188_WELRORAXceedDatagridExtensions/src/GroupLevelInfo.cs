using WELRORA.SigmaInterfaces;

namespace WELRORA.XceedDatagridExtensions
{
    /// <summary>One grouping level of a grid, as XCeedDataGridWithDynamicColumns reports it.</summary>
    public class GroupLevelInfo : IGroupLevelInfo
    {
        public string FieldName { get; set; }
        public string Title { get; set; }
    }
}
