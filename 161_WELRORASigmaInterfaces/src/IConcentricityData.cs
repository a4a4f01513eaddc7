using System.Collections.Generic;
using System.Windows.Input;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Inputs and results of the rotation-center (concentricity) analysis.
    /// </summary>
    public interface IConcentricityData
    {
        /// <summary>
        /// Image pairs with the rotation angle between them.
        /// </summary>
        IList<IConcentricityInputData> InputData { get; }

        /// <summary>
        /// PhiZero entered in a GUI.
        /// </summary>
        double[] XPos { get; set; }
        /// <summary>
        /// PhiZero entered in a GUI.
        /// </summary>
        double[] YPos { get; set; }

        /// <summary>
        /// Stored in Config-dat.
        /// </summary>
        string Version { get; set; }
        /// <summary>
        /// Command to call Analyze M# func.
        /// </summary>
        ICommand AnalyzeCommand { get; set; }
        /// <summary>
        /// Indicator to calculate again.
        /// </summary>
        void Calculate();
        /// <summary>
        /// Indicator already calculated once since device starting up.
        /// </summary>
        bool Calculated { get; }
        /// <summary>
        /// Indicator that the Analyze M# func has been called.
        /// </summary>
        bool TryRunPerformed { get; set; }

        /// <summary>
        /// Values set with SetPixelValue command when Confi Tab is loaded.
        /// </summary>
        double PixelSizeX { get; set; }
        /// <summary>
        /// Values set with SetPixelValue command when Confi Tab is loaded.
        /// </summary>
        double PixelSizeY { get; set; }
        /// <summary>
        /// Images width in pixel. 
        /// </summary>
        int Width { get; }
        /// <summary>
        /// Images height in pixel. 
        /// </summary>
        int Height { get; }
        /// <summary>
        /// The difference  between the real rotation center and the OCH position in in pixel
        /// </summary>        
        double? XOffsetInPixels { get; }
        /// <summary>
        /// The difference  between the real rotation center and the OCH position in in pixel
        /// </summary>
        double? YOffsetInPixels { get; }
        /// <summary>
        /// The difference  between the real rotation center and the OCH position in in pixel
        /// </summary>
        double? PhiZero { get; }
        /// <summary>
        /// The base theta offset cosine rule distance // curved arrow
        /// </summary>
        double? OffsetAngle { get; }

        /// <summary>
        /// The base theta offset cosine rule distance // curved arrow in um
        /// </summary>            
        double? XOffsetDistance { get; }
        /// <summary>
        /// The base theta offset cosine rule distance // curved arrow in um
        /// </summary>
        double? YOffsetDistance { get; }
    }
}
