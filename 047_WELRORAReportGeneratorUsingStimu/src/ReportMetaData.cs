/*
 * Carries the report title and unit that templates see as MetaData.
 */
namespace WELRORA.ReportGeneratorUsingStimulsoft
{
    public class ReportMetaData
    {
        public string Title { get; set; }
        public string Unit   { get; set; }
    }
}
