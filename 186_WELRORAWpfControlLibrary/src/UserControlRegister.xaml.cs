/*
 * Shows a 16-bit register as a grid of labelled check boxes and keeps them in step with the Word
 * dependency property. Each BitNN property reads and writes one bit of Word through
 * UtilsBitRanges. Each check box's IsChecked is bound to one of these properties, so a click flows
 * through the bit setter into Word. Any change to Word, whether from a binding or from code,
 * passes through OnWordChanged, which raises PropertyChanged for all sixteen bit names so that
 * every check box re-reads its bit. The check boxes exist only when the constructor taking label
 * texts is used.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Shapes;
using WELRORA.UtilsManaged;
using UtilsBitRanges = WELRORA.NuGet.BinaryUtilities.UtilsBitRanges;
namespace WELRORA.Wpf.ControlLibrary
{
    /// <summary>
    /// Interaction logic for UserControlRegister.xaml
    /// </summary>
    public partial class UserControlRegister : UserControl, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// This is the total number of bits shown. DrawBits asserts that at least this many label
        /// texts are supplied, and derives the binding names Bit15 down to Bit00 from it.
        /// </summary>
        private const int nrOfBits = 16;
        private const int nrOfBitsPerLine = 8;
        /// <summary>
        /// Eight columns by two rows gives exactly one grid cell per bit.
        /// </summary>
        private const int nrOfColumns = 8;
        private const int nrOfRows = 2;
        
        /// <summary>
        /// Holds one check box per bit, indexed by display position: index 0 holds Bit15 and index
        /// 15 holds Bit00. It stays null when the parameterless constructor is used.
        /// </summary>
        private CheckBox[] checkBoxes;
        
        /// <summary>
        /// The getter reads this bit from the current Word. The setter copies Word to a local,
        /// changes the bit through SetBit by reference and writes the whole word back. It does this
        /// only when the bit actually differs, so setting a bit to its current value raises
        /// nothing.
        /// </summary>
        public bool Bit15
        {
            get => UtilsBitRanges.ExtractBit(Word, 15);
            set
            {
                ushort temp = Word;
                if (UtilsBitRanges.ExtractBit(temp, 15) != value) 
                {
                    UtilsBitRanges.SetBit(ref temp, value, 15);
                    // Assigning Word runs OnWordChanged, which notifies all sixteen bit names
                    // before this setter raises its own name.
                    Word = temp;
                    OnPropertyChanged("Bit15");
                }
            }
        }

        public bool Bit14
        {
            get => UtilsBitRanges.ExtractBit(Word, 14);
            set
            {
                ushort temp = Word;
                if (UtilsBitRanges.ExtractBit(temp, 14) != value)
                {
                    UtilsBitRanges.SetBit(ref temp, value, 14);
                    Word = temp;
                    OnPropertyChanged("Bit14");
                }
            }
        }

        public bool Bit13
        {
            get => UtilsBitRanges.ExtractBit(Word, 13);
            set
            {
                ushort temp = Word;
                if (UtilsBitRanges.ExtractBit(temp, 13) != value)
                {
                    UtilsBitRanges.SetBit(ref temp, value, 13);
                    Word = temp;
                    OnPropertyChanged("Bit13");
                }
            }
        }

        public bool Bit12
        {
            get => UtilsBitRanges.ExtractBit(Word, 12);
            set
            {
                // Here the comparison reads Word directly before the copy is taken; the resulting
                // behaviour matches the other bits.
                if (UtilsBitRanges.ExtractBit(Word, 12) != value) 
                {
                    ushort temp = Word;
                    UtilsBitRanges.SetBit(ref temp, value, 12);
                    Word = temp;
                    OnPropertyChanged("Bit12");
                }
            }
        }

        public bool Bit11
        {
            get => UtilsBitRanges.ExtractBit(Word, 11);
            set
            {
                ushort temp = Word;
                if (UtilsBitRanges.ExtractBit(temp, 11) != value)
                {
                    UtilsBitRanges.SetBit(ref temp, value, 11);
                    Word = temp;
                    OnPropertyChanged("Bit11");
                }
            }
        }

        public bool Bit10
        {
            get => UtilsBitRanges.ExtractBit(Word, 10);
            set
            {
                ushort temp = Word;
                if (UtilsBitRanges.ExtractBit(temp, 10) != value)
                {
                    UtilsBitRanges.SetBit(ref temp, value, 10);
                    Word = temp;
                    OnPropertyChanged("Bit10");
                }
            }
        }

        public bool Bit09
        {
            get => UtilsBitRanges.ExtractBit(Word, 9);
            set
            {
                ushort temp = Word;
                if (UtilsBitRanges.ExtractBit(temp, 9) != value)
                {
                    UtilsBitRanges.SetBit(ref temp, value, 9);
                    Word = temp;
                    OnPropertyChanged("Bit09");
                }
            }
        }

        /// <summary>
        /// Bit 8 is the lowest bit of the upper byte, so its check box ends the top row at index 7.
        /// </summary>
        public bool Bit08
        {
            get => UtilsBitRanges.ExtractBit(Word, 8);
            set
            {
                ushort temp = Word;
                if (UtilsBitRanges.ExtractBit(temp, 8) != value) 
                {
                    UtilsBitRanges.SetBit(ref temp, value, 8);
                    Word = temp;
                    OnPropertyChanged("Bit08");
                }
            }
        }

        /// <summary>
        /// Bit 7 starts the second row, at check box index 8.
        /// </summary>
        public bool Bit07
        {
            get => UtilsBitRanges.ExtractBit(Word, 7);
            set
            {
                ushort temp = Word;
                if (UtilsBitRanges.ExtractBit(temp, 7) != value)
                {
                    UtilsBitRanges.SetBit(ref temp, value, 7);
                    Word = temp;
                    OnPropertyChanged("Bit07");
                }
            }
        }

        public bool Bit06
        {
            get => UtilsBitRanges.ExtractBit(Word, 6);
            set
            {
                ushort temp = Word;
                if (UtilsBitRanges.ExtractBit(temp, 6) != value)
                {
                    UtilsBitRanges.SetBit(ref temp, value, 6);
                    Word = temp;
                    OnPropertyChanged("Bit06");
                }
            }
        }

        public bool Bit05
        {
            get => UtilsBitRanges.ExtractBit(Word, 5);
            set
            {
                ushort temp = Word;
                if (UtilsBitRanges.ExtractBit(temp, 5) != value) 
                {
                    UtilsBitRanges.SetBit(ref temp, value, 5);
                    Word = temp;
                    OnPropertyChanged("Bit05");
                }
            }
        }

        public bool Bit04
        {
            get => UtilsBitRanges.ExtractBit(Word, 4);
            set
            {
                ushort temp = Word;
                if (UtilsBitRanges.ExtractBit(temp, 4) != value)
                {
                    UtilsBitRanges.SetBit(ref temp, value, 4);
                    Word = temp;
                    OnPropertyChanged("Bit04");
                }
            }
        }

        public bool Bit03
        {
            get => UtilsBitRanges.ExtractBit(Word, 3);
            set
            {
                ushort temp = Word;
                if (UtilsBitRanges.ExtractBit(temp, 3) != value)
                {
                    UtilsBitRanges.SetBit(ref temp, value, 3);
                    Word = temp;
                    OnPropertyChanged("Bit03");
                }
            }
        }

        public bool Bit02
        {
            get => UtilsBitRanges.ExtractBit(Word, 2);
            set
            {
                ushort temp = Word;
                if (UtilsBitRanges.ExtractBit(temp, 2) != value) 
                {
                    UtilsBitRanges.SetBit(ref temp, value, 2);
                    Word = temp;
                    OnPropertyChanged("Bit02");
                }
            }
        }

        public bool Bit01
        {
            get => UtilsBitRanges.ExtractBit(Word, 1);
            set
            {
                ushort temp = Word;
                if (UtilsBitRanges.ExtractBit(temp, 1) != value) 
                {
                    UtilsBitRanges.SetBit(ref temp, value, 1);
                    Word = temp;
                    OnPropertyChanged("Bit01");
                }
            }
        }

        /// <summary>
        /// Bit 0 is the least significant bit, and its check box sits bottom-right in the grid at
        /// index 15.
        /// </summary>
        public bool Bit00
        {
            get => UtilsBitRanges.ExtractBit(Word, 0);
            set
            {
                ushort temp = Word;
                if (UtilsBitRanges.ExtractBit(temp, 0) != value) 
                {
                    UtilsBitRanges.SetBit(ref temp, value, 0);
                    Word = temp;
                    OnPropertyChanged("Bit00");
                }
            }
        }
        #endregion

        #region DependencyProperties

        /// <summary>
        /// Registered with a default of 0 and OnWordChanged as its change callback, so both
        /// bindings and direct assignments refresh the bit properties.
        /// </summary>
        public static readonly DependencyProperty WordProperty = DependencyProperty.Register(
             "Word", typeof(ushort), typeof(UserControlRegister),
             new FrameworkPropertyMetadata((ushort)0,
                 new PropertyChangedCallback(OnWordChanged)));

        /// <summary>
        /// CLR wrapper over WordProperty; every bit setter writes through it.
        /// </summary>
        public ushort Word 
        { 
            get => (ushort)GetValue(WordProperty); 
            set => SetValue(WordProperty, value); 
        }

        /// <summary>
        /// This static callback is shared by all instances. d is the control whose Word changed,
        /// and the type test ignores any other object.
        /// </summary>
        private static void OnWordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UserControlRegister userControlRegister = d as UserControlRegister;
            if (userControlRegister != null)
            {
                userControlRegister.Word = (ushort)e.NewValue;

                // There is no per-bit change tracking, so all sixteen names are raised. Each bound
                // check box re-reads its getter, and only those whose bit differs change state.
                userControlRegister.OnPropertyChanged("Bit15");
                userControlRegister.OnPropertyChanged("Bit14");
                userControlRegister.OnPropertyChanged("Bit13");
                userControlRegister.OnPropertyChanged("Bit12");
                userControlRegister.OnPropertyChanged("Bit11");
                userControlRegister.OnPropertyChanged("Bit10");
                userControlRegister.OnPropertyChanged("Bit09");
                userControlRegister.OnPropertyChanged("Bit08");
                userControlRegister.OnPropertyChanged("Bit07");
                userControlRegister.OnPropertyChanged("Bit06");
                userControlRegister.OnPropertyChanged("Bit05");
                userControlRegister.OnPropertyChanged("Bit04");
                userControlRegister.OnPropertyChanged("Bit03");
                userControlRegister.OnPropertyChanged("Bit02");
                userControlRegister.OnPropertyChanged("Bit01");
                userControlRegister.OnPropertyChanged("Bit00");
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Builds only the XAML content. checkBoxes stays null and no bits are drawn, so the bit
        /// grid needs the overload that takes texts.
        /// </summary>
        public UserControlRegister()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so that placeHolderRegisters exists
        /// before DrawBits fills it. The texts supply the labels, first to last, for Bit15 down to
        /// Bit00.
        /// </summary>
        public UserControlRegister(String[] texts) : this()
        {
            // Makes the control its own data context for bindings that rely on it. The check box
            // bindings below set their Source explicitly and do not depend on this.
            DataContext = this;

            checkBoxes = new CheckBox[nrOfBits];
            DrawBits(placeHolderRegisters, texts);
        }
        #endregion

        #region DrawBits

        /// <summary>
        /// Adds row and column definitions to the given grid, then one label-plus-checkbox cell per
        /// bit. Calling it again on the same grid appends further definitions.
        /// </summary>
        private void DrawBits(Grid grid, String[] texts)
        {
            // Trace.Assert is also active in release builds. With fewer than 16 texts the
            // assertion fails; texts beyond the sixteenth are ignored.
            Trace.Assert(texts.Length >= nrOfBits);

            for (int row = 0; row < nrOfRows; row++)
            {
                RowDefinition rowDefinition = new RowDefinition();
                // Rows size to their content, while columns are a fixed 40 units wide.
                rowDefinition.Height = GridLength.Auto;
                grid.RowDefinitions.Add(rowDefinition);
            }

            for (int column = 0; column < nrOfColumns; column++)
            {
                ColumnDefinition colDef = new ColumnDefinition();
                colDef.Width = new GridLength(40);
                grid.ColumnDefinitions.Add(colDef);
            }

            int actualColumn = 0;
            int actualRow = 0;
            for (int i = 0; i < nrOfBits; i++)
            {
                // Wraps to the next row every 8 bits, so i = 8 moves to row 1, column 0.
                if (i != 0 && (i % 8 == 0))
                {
                    actualColumn = 0;
                    actualRow++;
                }

                StackPanel sp = new StackPanel();

                TextBlock tb = new TextBlock();
                tb.Text = texts[i];
                sp.Children.Add(tb);

                // Create the CheckBox
                checkBoxes[i] = new CheckBox();
                // Display position i maps to bit 15 - i, formatted with two digits to match the
                // property names. For example, i = 0 gives "Bit15" and i = 9 gives "Bit06".
                string bitProperty = String.Format("Bit{0:D2}", nrOfBits - 1 - i);
                // The binding's Source is this control, regardless of the DataContext. IsChecked
                // binds two-way by default, so a click calls the matching bit setter.
                Binding binding = new Binding
                {
                    Path = new PropertyPath(bitProperty),
                    Source = this
                };
                checkBoxes[i].SetBinding(ToggleButton.IsCheckedProperty, binding);

                // The tooltip shows the bound property name, for example "Bit06".
                sp.ToolTip = bitProperty;
                
                sp.Children.Add(checkBoxes[i]);

                grid.Children.Add(sp);
                // The column advances after each cell; the row is set by the wrap check above.
                Grid.SetColumn(sp, actualColumn++);
                Grid.SetRow(sp, actualRow);
            }
        }
        #endregion

        #region Event OnPropertyChange

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the delegate to a local keeps the null check and the call on the same handler
        /// list, even if a subscriber detaches in between.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
