/*
 * Exposes read-only path strings for the base, results, calibration results, resource, filter,
 * picture, sensor, report, automation, query, map-data and other directories. Implementers decide
 * how each path is resolved.
 */
namespace WELRORA.SharedClasses
{
    public interface IApplicationDirectories
    {
        string FiducialDir { get; }
        string BaseDir { get; }
        string ResultsDir { get; }
        string CalResultsDir { get; }
        string ResourceDir { get; } 
        string FiltersDir { get; } 
        string ResultcodeImagesDir { get; }
        string FieldItemImagesDir { get; }
        string PictureDir { get; }
        string SensorDir { get; }
        string ReportDir { get; }
        string AutomationDir { get; }
        string AutoPrintDir { get; }
        string HalconDir { get; }
        string XYTableMapDataDir { get; }
        string QueryDir { get; }
    }
}
