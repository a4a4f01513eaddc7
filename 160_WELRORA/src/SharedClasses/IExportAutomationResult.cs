/*
 * Declares an exporter contract for collecting measurements, exporting them with tester, wafer and
 * lot identifiers, and giving a tree view summary; InheritedExport makes MEF export implementing
 * types under this interface.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using WELRORA.CondorSigma;
namespace WELRORA.SharedClasses
{
    [InheritedExport(typeof(IExportAutomationResult))]
    public interface IExportAutomationResult
    {
        void StartNewCollection();
        void AddMeasurement(IMeasurement measurement);
        void Export(string testerName, string testerSerialNumber, string waferId, string lotId);
        TreeViewItem GetOverView();
    }
}
