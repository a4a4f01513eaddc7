/*
 * Viewmodel that binds a color space and channel picker to an access channel command. The chosen
 * space is kept in a field and synced with the command's ColorSpace name in both directions. The
 * getter switches to the command's space when the names differ, and the setter writes the new name
 * back to the command. CurrentColorChannels follows the chosen space, including the All entry.
 */
using System.Collections.Generic;
using System.Diagnostics;
using WELRORA.UtilsManaged45;

namespace WELRORA.Halcon.VersionIndependent.ViewModels
{
    public class ViewModelAccessChannel : SimpleINotifyPropertyChangedImplementation
    {
        public AccessChannelImageProcessingCommand AccessChannelCommand { get; set; }
        /// <summary>
        /// Starts as RGB until the getter finds that the command names a different space.
        /// </summary>
        private ColorSpace _currentColorSpace = AvailableColorSpaces.RGBspace;
        public ColorSpace CurrentColorSpace { get
            {
                if(AccessChannelCommand != null)
                {
                    if(AccessChannelCommand.ColorSpace != _currentColorSpace.Name)
                    {
                        // A name not found in the list keeps the current space; when a match is
                        // found, this getter raises CurrentColorChannels as a side effect.
                        var space = ColorSpaces?.Find(a => a.Name == AccessChannelCommand.ColorSpace);
                        if(space != null)
                        {
                            _currentColorSpace = space;
                            OnPropertyChanged(nameof(CurrentColorChannels));
                            Trace.WriteLine($"Current color space {_currentColorSpace}");
                        }
                    }
                }
                return _currentColorSpace;
            } 
            set
            {
                // Nothing happens when the name is unchanged or no command is attached; value must
                // not be null because its Name is read.
                if(_currentColorSpace.Name != value.Name && AccessChannelCommand != null)
                {
                    _currentColorSpace = value;
                    AccessChannelCommand.ColorSpace = value.Name;
                    OnPropertyChanged(nameof(CurrentColorSpace));
                    OnPropertyChanged(nameof(CurrentColorChannels));

                    // The number is saved first so it can be restored after the reset below.
                    var channelNr = AccessChannelCommand.ChannelNr;
                    AccessChannelCommand.ChannelNr = -1; // reset to delete the hobject ! 
                    AccessChannelCommand.ChannelNr = channelNr;

                }
            }
                
        }
        public List<Channel> CurrentColorChannels { get { return _currentColorSpace.Channels; } }
        public List<ColorSpace> ColorSpaces { get { return AvailableColorSpaces.ColorSpaces; } }
        

        
        public ViewModelAccessChannel(AccessChannelImageProcessingCommand accessChannelCommand)
        {
            AccessChannelCommand = accessChannelCommand;
            OnPropertyChanged(nameof(CurrentColorSpace)); // update, just to show ChannelInfo ok
        }
    }
}
