using System;
using WELRORA.UtilsManaged45;
using Halcon = HalconDotNet;

namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// ImageProcessingCommand used in remembering the active image processing region.
    /// </summary>
    public class RememberNewCurrentRegionImageProcessingCommand : BaseImageProcessingCommand
    {
        #region Fields
        /// <summary>
        /// Label of this rememeber region.
        /// </summary>
        string _label;
        /// <summary>
        /// Guid this remembered region can be identified with.
        /// </summary>
        Guid _guid=Guid.NewGuid();
        #endregion
        #region Properties
        /// <summary>
        /// Label of this rememeber region.
        /// </summary>
        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                if (_label != value)
                {
                    _label = value;
                    OnPropertyChanged("Label");
                }
            }
        }
        /// <summary>
        /// Guid this remembered region can be identified with.
        /// </summary>
        public Guid Guid
        {
            get
            {
                return _guid;
            }
            // Only code in this assembly can change the Guid, so other code cannot make two
            // commands share one.
            internal set
            {
                if (_guid != value)
                {
                    _guid = value;
                    OnPropertyChanged("Guid");
                }
            }
        }
     
        #endregion
        #region Routines
        /// <summary>
        /// Returns a string that describes this instance.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Remember currently active region";
        }
        #endregion
    }
}
