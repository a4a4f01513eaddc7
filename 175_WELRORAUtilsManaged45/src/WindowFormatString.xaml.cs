/*
 * Lets the user pick a format string from five tabs (no format, number, date, time, custom) and
 * shows a live sample of its output. Whenever the tab or a combo box selection changes,
 * PrepareFormatAndTextBasedOnTabChoice reads the tab control's current index, stores the chosen
 * pattern in the static GeneratedFormat (and, for numbers, GeneratedNumberFormat), and formats
 * fixed sample values into FormattedString. The bindable option lists, the Used* properties and
 * the NumberFormatInfo together supply the inputs for that step. Callers read the static results
 * after the dialog closes with DialogResult true.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using WELRORA.UtilsManaged;

namespace WELRORA.UtilsManaged45
{
    /// <summary>
    /// Interaction logic for WindowFormatString.xaml
    /// </summary>
    public partial class WindowFormatString : Window, INotifyPropertyChanged
    {
        private ENNegativePatterns _usedNegativePattern = ENNegativePatterns.MinNumber;
        private int _usedGroupSize = 3;
        private string _formattedString;
        /// <summary>
        /// Each default is also an entry of its pattern list, and the group size 3 is in
        /// GroupSizeChoices, so the initial values match an item in their lists.
        /// </summary>
        private string _usedDateFormat = "{0:MM/dd/yy}";
        private string _usedTimeFormat = "{0:hh:mm:ss}";
        private string _usedCustomFormat = "{0:000000}";
        /// <summary>
        /// The NumberFormatInfo constructor replaces this writable default, and the Number tab reads and writes it.
        /// </summary>
        private NumberFormatInfo _numberFormatInfo = new NumberFormatInfo();


        /// <summary>
        /// 今回使われたフォーマット文字列
        /// </summary>
        public static string GeneratedFormat
        { get; set; } = null;

        /// <summary>
        /// 今回使われた数値書式
        /// </summary>
        public static NumberFormatInfo GeneratedNumberFormat
        { get; set; } = null;

        /// <summary>
        /// Each read of these option properties builds a new array, so a caller never shares or
        /// alters a stored list.
        /// </summary>
        public int[] DigitChoices {
            get { return new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }; }
        }

        public int[] GroupSizeChoices {
            get { return new int[] { 0, 1, 2, 3, 4, 5, 6 }; }
        }

        public string[] DecimalSeparators {
            get {
                return new string[] {
                    ".",
                    "," };
            }
        }

        /// <summary>
        /// The empty entry lets the user choose no group separator at all.
        /// </summary>
        public string[] GroupSeparators {
            get {
                return new string[] {
                    ",",
                    ".",
                    "",
                    " " };
            }
        }

        public string[] DateFormatPatterns {
            get {
                return new string[] {
                    "{0:ddd}",
                    "{0:dddd}",
                    "{0:MMM}",
                    "{0:MMMM}",
                    "{0:yyyy}",
                    "{0:M/d/yyyy}",
                    "{0:MM/dd/yyyy}",
                    "{0:MM/dd/yy}",
                    "{0:d-M-yyyy}",
                    "{0:dd-MM-yyyy}",
                    "{0:dd-MM-yy}",
                    "{0:d.M.yyyy}",
                    "{0:dd.MM.yyyy}",
                    "{0:dd.MM.yy}",
                    "{0:yyyy_M_d}",
                    "{0:yyyy_MM_dd}",
                    "{0:yy_MM_dd}",
                };
            }
        }
        
        public string[] TimeFormatPatterns {
            get {
                return new string[] {
                    "{0:hh}",
                    "{0:HH}",
                    "{0:mm}",
                    "{0:ss}",
                    "{0:h:m:s}",
                    "{0:hh:mm:ss}",
                    "{0:H:m:s}",
                    "{0:HH:mm:ss}",
                    "{0:HH_mm_ss}",
                };
            }
        }

        public string[] CustomFormatPatterns {
            get {
                return new string[] {
                    "{0:000}",
                    "{0:000000}",
                    "{0:0000000000}",
                    "{0:0000000000000000000}",
                };
            }
        }

        /// <summary>
        /// 数値書式のマイナスの表現
        /// </summary>
        public ENNegativePatterns UsedNegativePattern {
            get { return _usedNegativePattern; }
            set {
                if (_usedNegativePattern != value) {
                    _usedNegativePattern = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 数値書式の桁区切り文字間の間隔
        /// </summary>
        public int UsedGroupSize {
            get { return _usedGroupSize; }
            set {
                if (_usedGroupSize != value) {
                    _usedGroupSize = value;
                    OnPropertyChanged();
                }
            }
        }

        public string FormattedString {
            get { return _formattedString; }
            set {
                if (_formattedString != value) {
                    _formattedString = value;
                    OnPropertyChanged();
                }
            }
        }

        public string UsedDateFormat {
            get { return _usedDateFormat; }
            set {
                if (_usedDateFormat != value) {
                    _usedDateFormat = value;
                    OnPropertyChanged();
                }
            }
        }

        public string UsedTimeFormat {
            get { return _usedTimeFormat; }
            set {
                if (_usedTimeFormat != value) {
                    _usedTimeFormat = value;
                    OnPropertyChanged();
                }
            }
        }

        public string UsedCustomFormat {
            get { return _usedCustomFormat; }
            set {
                if (_usedCustomFormat != value) {
                    _usedCustomFormat = value;
                    OnPropertyChanged();
                }
            }
        }

        private enum tabEnums
        {
            NoFormat,
            NumberFormat,
            DateFormat,
            TimeFormat,
            CustomFormat,
        }

        /// <summary>
        /// Both statics are cleared here, so they stay null until the user selects a tab or option.
        /// Because they are static, all instances share them, and opening another instance resets
        /// the previous result.
        /// </summary>
        public WindowFormatString()
        {
            InitializeComponent();
            this.DataContext = this;
            // The Number group binds straight to the NumberFormatInfo, so edits in that group
            // change the object that PrepareFormatAndTextBasedOnTabChoice later formats with.
            groupNumber.DataContext = _numberFormatInfo;
            GeneratedFormat = null;
            GeneratedNumberFormat = null;
        }

        /// <param name="numberFormatInfo"></param>
        public WindowFormatString(NumberFormatInfo numberFormatInfo)
            : this()
        {
            // Only the reference is stored, so the Number tab changes the caller's
            // NumberFormatInfo in place.
            _numberFormatInfo = numberFormatInfo;
            // An empty NumberGroupSizes array leaves UsedGroupSize at its default of 3.
            if (_numberFormatInfo.NumberGroupSizes.Length > 0) {
                UsedGroupSize = _numberFormatInfo.NumberGroupSizes[0];
            }
            // The enum members are numbered 0 to 4, the same values NumberNegativePattern takes,
            // so the cast maps each pattern onto a named member.
            UsedNegativePattern = (ENNegativePatterns)_numberFormatInfo.NumberNegativePattern;
            // The parameterless constructor bound the group to its own default object, so the
            // binding is set again to point at the new one.
            groupNumber.DataContext = _numberFormatInfo;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <param name="name"></param>
        protected void OnPropertyChanged([CallerMemberName] string name = "") {
            // Copying the delegate to a local keeps a handler removed between the null check and
            // the call from causing a null dereference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // This skips selection events raised before the window has loaded, such as initial
            // selections set while the XAML loads, when the preview cannot be built yet.
            if (this.IsLoaded) {
                Utils45.OperatorLogSend(this, "ComboBox_SelectionChanged");
                try {
                    // An index of -1 means no tab is selected and would not map to any tabEnums
                    // value. A combo change rebuilds the preview for whichever tab is currently
                    // selected.
                    if (tabFormatOptions.SelectedIndex > -1) {
                        PrepareFormatAndTextBasedOnTabChoice((tabEnums)tabFormatOptions.SelectedIndex);
                    }
                } catch (Exception ex) {
                    Utils.HandleException(ex, false);
                }
            }
        }

        /// <param name="tab"></param>
        private void PrepareFormatAndTextBasedOnTabChoice(tabEnums tab) {
            int selectedIndex = (int)tabFormatOptions.SelectedIndex;

            switch (selectedIndex) {
                case ((int)tabEnums.NoFormat):
                    GeneratedFormat = string.Empty;
                    string text1 = "AaBbCc1234";
                    FormattedString = string.Format("{0}", text1);
                    break;
                case ((int)tabEnums.NumberFormat):
                    // The enum and the group size are written back into the shared
                    // NumberFormatInfo before formatting. A single-element array {3} groups every
                    // three digits, while {0} turns grouping off.
                    _numberFormatInfo.NumberNegativePattern = (int)UsedNegativePattern;
                    _numberFormatInfo.NumberGroupSizes = new[] { UsedGroupSize };
                    GeneratedFormat = "{0:N}";
                    // This assigns the same object, not a copy, so later edits in the Number tab
                    // also change GeneratedNumberFormat.
                    GeneratedNumberFormat = _numberFormatInfo;
                    double number3 = 123456789.123456789;
                    double number4 = -123456789.123456789;
                    // With a new NumberFormatInfo (two decimals, "," as separator), group size 3
                    // and MinNumber, the samples print 123,456,789.12 and -123,456,789.12.
                    // ParenthesisNumberParenthesis shows the second as (123,456,789.12), and group
                    // size 0 gives 123456789.12.
                    FormattedString = string.Format(GeneratedNumberFormat, GeneratedFormat, number3) + Environment.NewLine +
                                      string.Format(GeneratedNumberFormat, GeneratedFormat, number4);
                    break;
                case ((int)tabEnums.DateFormat):
                    DateTime day1 = DateTime.Today;
                    DateTime day2 = new DateTime(1968, 1, 1);
                    DateTime day3 = new DateTime(2010, 12, 31);
                    // These patterns are formatted with the current culture, so "/" in a date
                    // pattern becomes that culture's date separator. Under the invariant culture,
                    // {0:MM/dd/yy} turns 2010-12-31 into 12/31/10.
                    GeneratedFormat = UsedDateFormat;
                    FormattedString = string.Format(GeneratedFormat, day1) + Environment.NewLine +
                                      string.Format(GeneratedFormat, day2) + Environment.NewLine +
                                      string.Format(GeneratedFormat, day3);
                    break;
                case ((int)tabEnums.TimeFormat):
                    DateTime time1 = DateTime.Now;
                    DateTime time2 = new DateTime(1968, 1, 1, 03, 15, 23);
                    DateTime time3 = new DateTime(2010, 12, 31, 23, 50, 10);
                    // hh is the 12-hour clock, so {0:hh:mm:ss} prints 23:50:10 as 11:50:10, while
                    // HH keeps 23.
                    GeneratedFormat = UsedTimeFormat;
                    FormattedString = string.Format(GeneratedFormat, time1) + Environment.NewLine +
                                      string.Format(GeneratedFormat, time2) + Environment.NewLine +
                                      string.Format(GeneratedFormat, time3);
                    break;
                case ((int)tabEnums.CustomFormat):
                    int number1 = 12;
                    byte number2 = byte.MaxValue;
                    int number3_1 = int.MaxValue;
                    long number4_2 = long.MaxValue;
                    GeneratedFormat = UsedCustomFormat;
                    // Zero placeholders pad but never cut digits. {0:000000} gives 000012 for 12
                    // and 000255 for byte.MaxValue, but prints all ten digits of int.MaxValue.
                    FormattedString = string.Format(GeneratedFormat, number1) + Environment.NewLine +
                                      string.Format(GeneratedFormat, number2) + Environment.NewLine +
                                      string.Format(GeneratedFormat, number3_1) + Environment.NewLine +
                                      string.Format(GeneratedFormat, number4_2);
                    break;
            }
        }

        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonOK_Click(object sender, RoutedEventArgs e) {
            Utils45.OperatorLogSend(this, "ButtonOK_Click");
            try {
                // Setting DialogResult throws if the window was not opened with ShowDialog, and
                // the catch below handles that case.
                DialogResult = true;
                Close();
            } catch (Exception ex) {
                Utils.HandleException(ex, false);
            }
        }

        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tabFormatOptions_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // This uses the same guards as the combo handler, checking that the tab control has
            // loaded and that a tab is selected.
            if (tabFormatOptions.IsLoaded) {
                Utils45.OperatorLogSend(this, "tabFormatOptions_SelectionChanged");
                try {
                    if (tabFormatOptions.SelectedIndex > -1) {
                        PrepareFormatAndTextBasedOnTabChoice((tabEnums)tabFormatOptions.SelectedIndex);
                    }
                } catch (Exception ex) {
                    Utils.HandleException(ex, false);
                }
            }
        }
    }

    /// <summary>
    /// マイナス表記について。
    /// Enumを説明付き＋TypeConverter対応で定義したもの。リストボックスにバインドして使用することを想定。
    /// </summary>
    [TypeConverter(typeof(CustomEnumTypeConverter<ENNegativePatterns>))]
    public enum ENNegativePatterns
    {
        /// <summary>
        /// The Description text shows how each NumberNegativePattern value places the minus sign
        /// around the number n.
        /// </summary>
        [Description("(n)")]
        ParenthesisNumberParenthesis = 0,
        [Description("-n")]
        MinNumber = 1,
        [Description("- n")]
        MinSpaceNumber = 2,
        [Description("n-")]
        NumberMin = 3,
        [Description("n -")]
        NumberSpaceMin = 4
    }
}
