/*
 * Event payload reporting that the variable with id VID changed from OldValue to NewValue; the
 * constructor takes the old value before the new one, and the private setters leave handlers
 * read-only access.
 */
using System;

using Alraro.Talranix.SecsLib.Data;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Gem.Behavior
{
    public class ItemValueChangedEventArgs : EventArgs
    {

        public UInt32 VID
        {
            get;
            private set;
        }
        public Item NewValue
        {
            get;
            private set;
        }
        public Item OldValue
        {
            get;
            private set;
        }

        public ItemValueChangedEventArgs(UInt32 vid, Item oldValue, Item newValue)
        {
            this.VID = vid;
            this.NewValue = newValue;
            this.OldValue = oldValue;
        }
    }
}
