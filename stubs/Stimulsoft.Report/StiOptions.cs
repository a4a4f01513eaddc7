// Stand-in for Stimulsoft Reports (Stimulsoft.Report): the export formats, the PDF export settings and
// the global viewer options that the report code sets. The stand-in has no viewer; the options are kept.
namespace Stimulsoft.Report
{
    public enum StiExportFormat
    {
        None,
        Pdf,
        Csv,
        Excel,
        Excel2007,
        Word2007,
        PowerPoint2007
    }

    public static class StiOptions
    {
        public static class Viewer
        {
            public static class Windows
            {
                public static bool ShowBookmarksPanel { get; set; } = true;
                public static bool ShowEditorTool { get; set; } = true;
                public static bool ShowOpenButton { get; set; } = true;
                public static bool ShowPageDesignButton { get; set; } = true;
                public static bool ShowPageNewButton { get; set; } = true;
                public static bool ShowPageDeleteButton { get; set; } = true;
                public static bool ShowPageSizeButton { get; set; } = true;
                public static bool ShowSelectTool { get; set; } = true;
                public static double Zoom { get; set; } = 1d;
            }
        }
    }
}

namespace Stimulsoft.Report.Export
{
    public class StiPdfExportSettings
    {
        public float ImageQuality { get; set; } = 0.75f;
        public float ImageResolution { get; set; } = 100f;
    }
}
