/*
 * Bindable pair of an integer index and a double offset; each raises a change notification only
 * when a set value differs from the stored one.
 */
using System;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses.AutogradingSettings
{
    public class PictureOffset : SimpleINotifyPropertyChangedImplementation
    {
        private int _index;
        public int Index
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    _index = value;
                    this.OnPropertyChanged("Index");
                }
            }
        }

        private double _offset;
        public double Offset
        {
            get { return _offset; }
            set
            {
                // A plain != on doubles means any difference, however small, raises the
                // notification.
                if (_offset != value)
                {
                    _offset = value;
                    this.OnPropertyChanged("Offset");
                }
            }
        }
    }
}
