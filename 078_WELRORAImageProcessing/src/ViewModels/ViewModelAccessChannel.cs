/*
 * Connects an access-channel command to a color space choice. The getter reads the space name
 * stored on the command and swaps in the matching entry from ColorSpaces. The setter writes a new
 * space's name back to the command. Until a name is matched, the rgb-space default is used.
 */
using System.Collections.Generic;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.UtilsManaged45;

namespace WELRORA.ImageProcessing.ViewModels
{
    public class ViewModelAccessChannel : SimpleINotifyPropertyChangedImplementation
    {
        private ColorSpace _currentColorSpace = HalconHelperMethods.RGBspace;
        #region Constructor
        /// <summary>
        /// The notification makes bindings read CurrentColorSpace once the command is set, which
        /// runs the name sync in the getter.
        /// </summary>
        public ViewModelAccessChannel(AccessChannelImageProcessingCommand accessChannelCommand)
        {
            this.AccessChannel = accessChannelCommand;
            OnPropertyChanged("CurrentColorSpace");
        }

        #endregion

        #region Properties
        public AccessChannelImageProcessingCommand AccessChannel { get; set; }

        public ColorSpace CurrentColorSpace
        {
            get
            {
                // If the command's name matches no entry, the previous space is kept and returned.
                if (this.AccessChannel != null && this.AccessChannel.ColorSpace != this._currentColorSpace.Name)
                {
                    var colorSpaceItem = this.ColorSpaces?.Find(a => a.Name == this.AccessChannel.ColorSpace);
                    if (colorSpaceItem != null)
                    {
                        this._currentColorSpace = colorSpaceItem;
                        OnPropertyChanged("CurrentColorChannels");
                    }

                }
                return this._currentColorSpace;
            }
            set
            {
                // Ignored when the new space has the same Name or no command is attached.
                if (this._currentColorSpace.Name != value.Name && this.AccessChannel != null)
                {
                    this._currentColorSpace = value;
                    this.AccessChannel.ColorSpace = value.Name;
                    OnPropertyChanged("CurrentColorSpace");
                    OnPropertyChanged("CurrentColorChannels");
                    // The channel number is set to -1 and then back to its old value, so it is
                    // reassigned after the space changes even though its final value is unchanged.
                    var channelnr = this.AccessChannel.ChannelNr;
                    this.AccessChannel.ChannelNr = -1;
                    this.AccessChannel.ChannelNr = channelnr;
                }
            }
        }

        public List<Channel> CurrentColorChannels { get { return this._currentColorSpace.Channels; } }

        public List<ColorSpace> ColorSpaces => HalconHelperMethods.ColorSpaces;

        #endregion
    }



}
