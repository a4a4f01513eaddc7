/*
 * Lists the export modes. Each member carries a Description with readable text, and conversion of
 * the type goes through CustomEnumTypeConverter.
 */
namespace WELRORA.SigmaInterfaces
{
    using WELRORA.UtilsManaged;
    using System.ComponentModel;

    [TypeConverter(typeof(CustomEnumTypeConverter<ENExportModes>))]
    public enum ENExportModes
    {
        [Description("Measurement based")]
        Measurement,
        [Description("Sample closed")]
        Sample,
        [Description("Automation entry based")]
        Automation,
        [Description("Summary")]
        SummaryMode,
        [Description("One merged file")]
        OneMergedFile,
    }
}
