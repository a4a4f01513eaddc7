/*
 * Observable color space model holding a name and its own channels. Channels gives a fresh copy of
 * those channels with the shared All entry added at the end.
 */
using System.Collections.Generic;
using WELRORA.UtilsManaged45;

namespace WELRORA.Halcon.VersionIndependent.ViewModels
{
    public class ColorSpace : SimpleINotifyPropertyChangedImplementation
    {
        private string _name;
        public string Name { get { return _name; } set { if (_name != value) { _name = value; OnPropertyChanged(nameof(Name)); } } }
        private List<Channel> _channelsOnly = new List<Channel>();
        /// <summary>
        /// A null assignment is ignored, so ChannelsOnly never becomes null; Channels is also
        /// raised because it is derived from this list.
        /// </summary>
        public List<Channel> ChannelsOnly { get { return _channelsOnly; } set { if (value != null) { _channelsOnly = value; OnPropertyChanged(nameof(ChannelsOnly)); OnPropertyChanged(nameof(Channels)); } } }
        /// <summary>
        /// A new list is built on every read, so adding to the result never changes this object.
        /// </summary>
        public List<Channel> Channels { get { return new List<Channel>(_channelsOnly) { AvailableChannels.All }; } }
        public override string ToString()
        {
            return "Color space name " + this.Name;
        }
    }
}
