using System.Collections.Generic;
using System.Windows;
using WELRORA.MoveApi;

namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// represents the properties of the last executed page pattern
    /// </summary>
    public class PatternPosition
    {
        #region Properties

        /// <summary>
        /// pattern level of this pattern position
        /// </summary>
        public int PatternLevel
        {
            get;
            set;
        }

        /// <summary>
        /// pattern name of this pattern position
        /// </summary>
        public string PatternName
        {
            get;
            set;
        }

        /// <summary>
        /// start position of the pattern
        /// </summary>
        public Position StartPosition
        {
            get;
            set;
        }

        /// <summary>
        /// true if the pattern was a matrix pattern that produced mirrored elements
        /// </summary>
        public bool TrailingMove
        {
            get;
            set;
        }

        /// <summary>
        /// true if the pattern was a repeated pattern
        /// </summary>
        public bool Repeat
        {
            get;
            set;
        }

        /// <summary>
        /// true if the pattern was a matrix pattern
        /// </summary>
        public bool Matrix
        {
            get;
            set;
        }

        /// <summary>
        /// distance in y-direction between the mtrix elements
        /// </summary>
        public double RowPitch
        {
            get;
            set;
        }

        /// <summary>
        /// distance in x-direction between the matrix elements
        /// </summary>
        public double ColPitch
        {
            get;
            set;
        }

        /// <summary>
        /// the fiducial level of the fiducial that was used to set this pattern
        /// </summary>
        public int? FiducialLevel
        {
            get;
            set;
        }

        /// <summary>
        /// the defined matrix of this pattern
        /// </summary>
        public IDefineMatrixCommandParameters DefineMatrix
        {
            get;
            set;
        }

        /// <summary>
        /// list of automation entries that where part of the pattern
        /// </summary>
        public List<AutomationEntry> Entries
        {
            get;
            set;
        }

        #endregion
    }
}
