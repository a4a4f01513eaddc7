using WELRORA.UtilsManaged;
using WELRORA.MoveApi;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// One movement request for position and the correction (actual movement) needed after that.
    /// Due to the divergence and nono-linearity at larger distances of the visual query, the actual movement higher precision than when using the raw visual query result.
    /// </summary>
    public class PosCorrMeasPoint
    {
        /// <summary>
        /// X and Y components of the position ... 
        /// </summary>
        public BasePELVILIAVector m_measurementPosition;
        
        /// <summary>
        /// ... and X and Y components of the camera, which correct that position.
        /// </summary>
        public BasePELVILIAVector m_correction;
    }
}
