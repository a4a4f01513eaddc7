/*
 * Presents a 32-bit integer as 32 named, bindable flags split into four groups of eight, one group
 * per byte. The constructor pads the caller's names to 32 and builds the four collections once.
 * SetState then only rewrites the Value of the existing items, so a bound view gets
 * property-change notices and never sees a collection replaced. The constructor fills every
 * collection that SetState indexes.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.CondorSigma.ViewModels.Maintenance
{
    /// <summary>
    /// One named flag; Name and Value are kept in BindableBase's property store, so changes notify
    /// bound views.
    /// </summary>
    public class ViewModelBit : BindableBase
    {
        public string Name
        {
            get => GetProperty<string>();
            set => SetProperty(value);
        }

        public bool Value
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }
    }

    public class ViewModel32Bit : BindableBase
    {
        /// <summary>
        /// This is a private copy of the caller's names, with at least 32 entries once the
        /// constructor has run. Any names beyond the 32nd are kept but never shown.
        /// </summary>
        private readonly List<string> _bitNames;

        public string Name
        {
            get => GetProperty<string>();
            set => SetProperty(value);
        }

        public ObservableCollection<ViewModelBit> BitValuesByte1
        {
            get => GetProperty<ObservableCollection<ViewModelBit>>();
            set => SetProperty(value);
        }

        public ObservableCollection<ViewModelBit> BitValuesByte2
        {
            get => GetProperty<ObservableCollection<ViewModelBit>>();
            set => SetProperty(value);
        }

        public ObservableCollection<ViewModelBit> BitValuesByte3
        {
            get => GetProperty<ObservableCollection<ViewModelBit>>();
            set => SetProperty(value);
        }

        public ObservableCollection<ViewModelBit> BitValuesByte4
        {
            get => GetProperty<ObservableCollection<ViewModelBit>>();
            set => SetProperty(value);
        }

        public ViewModel32Bit(string title, List<string> bitNames)
        {
            Name = title;
            BitValuesByte1 = new ObservableCollection<ViewModelBit>();
            BitValuesByte2 = new ObservableCollection<ViewModelBit>();
            BitValuesByte3 = new ObservableCollection<ViewModelBit>();
            BitValuesByte4 = new ObservableCollection<ViewModelBit>();

            // ToList makes a new list, so the padding below never changes the caller's list. A
            // null bitNames throws here.
            _bitNames = bitNames.ToList();
            // Missing names get 1-based labels. For example, with three names given, indexes 3 to
            // 31 become "Bit 4" through "Bit 32".
            for (int i = _bitNames.Count; i < 32; ++i)
            {
                string bitName = $"Bit {(i + 1)}";
                _bitNames.Add(bitName);
            }

            // Byte1 takes bits 0 to 7, the least significant byte. Each later loop takes the next
            // eight names in order.
            for (int b = 0; b < 8; ++b)
            {
                BitValuesByte1.Add(new ViewModelBit
                {
                    Name = _bitNames[b],
                    Value = false
                });
            }
            for (int b = 8; b < 16; ++b)
            {
                BitValuesByte2.Add(new ViewModelBit
                {
                    Name = _bitNames[b],
                    Value = false
                });
            }
            for (int b = 16; b < 24; ++b)
            {
                BitValuesByte3.Add(new ViewModelBit
                {
                    Name = _bitNames[b],
                    Value = false
                });
            }
            for (int b = 24; b < 32; ++b)
            {
                BitValuesByte4.Add(new ViewModelBit
                {
                    Name = _bitNames[b],
                    Value = false
                });
            }
        }

        /// <summary>
        /// Bit i of state goes to item i % 8 of the collection for byte i / 8, and all 32 flags are
        /// written on each call. For example, state 261 (0x105) sets items 0 and 2 of Byte1 and
        /// item 0 of Byte2 (bit 8); every other flag becomes false.
        /// </summary>
        public void SetState(int state)
        {
            for (int i = 0; i < 32; ++i)
            {
                // For i = 31, 1 << i is int.MinValue, so the sign bit maps to the last flag of
                // Byte4 and a negative state is handled like any other.
                bool value = ((state & (1 << i)) != 0);

                if (i < 8)
                {
                    BitValuesByte1[i].Value = value;
                }
                else if (i < 16)
                {
                    BitValuesByte2[i - 8].Value = value;
                }
                else if (i < 24)
                {
                    BitValuesByte3[i - 16].Value = value;
                }
                else if (i < 32)
                {
                    BitValuesByte4[i - 24].Value = value;
                }
            }
        }
    }
}
