// Stand-in for WELRORA.ToolInspection.ServiceUI.IToolInspectionServiceUI (tool-inspection product, absent from the
// code base): the members that image processing (078) calls. 117 resolves an implementation only when that service runs.
namespace WELRORA.ToolInspection.ServiceUI
{
    public interface IToolInspectionServiceUI
    {
        /// <summary>Sets the tool width in pixels and the allowed range for the next inspection.</summary>
        void SetParameters(double toolWidthInPixels, double maxRange);

        /// <summary>The required area and the allowed size of the inspection.</summary>
        (double requiredArea, double allowedSize) GetParameters();
    }
}
