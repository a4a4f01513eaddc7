/*
 * Keeps a font's family, size, weight, style and two colours in two linked forms: plain strings, a
 * double and flags that XML serialization writes, and the WPF FontFamily, Brush, FontWeight and
 * FontStyle objects, marked XmlIgnore, that the UI binds to. Setting a serialized property
 * rebuilds its WPF counterpart and raises change notifications for both. The WPF properties can
 * also be set directly, without notification, so UpdateSerializedValues must run before saving to
 * copy them back into the serialized properties.
 */
namespace AutomationModel
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Xml.Serialization;

    /// <summary>
    /// Contains font settings that are serializable
    /// </summary>
    [System.Serializable]
    public class SerializableFontSettings : WELRORA.UtilsManaged45.SimpleINotifyPropertyChangedImplementation
    {
        public string FontFamilyName
        {
            get => _fontFamilyName;
            set
            {
                if (_fontFamilyName != value)
                {
                    // A null or empty name is ignored, so the previous family stays in effect and
                    // no notification is raised.
                    if (string.IsNullOrEmpty(value))
                    {
                        return;
                    }

                    _fontFamilyName = value;
                    FontFamily = new FontFamily(value);
                    OnPropertyChanged(nameof(FontFamilyName));
                    OnPropertyChanged(nameof(FontFamily));
                }
            }
        }

        public double FontSize
        {
            get => _fontSize;
            set
            {
                if (_fontSize != value)
                {
                    _fontSize = value;
                    OnPropertyChanged(nameof(FontSize));
                }
            }
        }

        public bool Bold
        {
            get => _bold;
            set
            {
                if (_bold != value)
                {
                    _bold = value;
                    // Bold maps only to the Bold or Regular weight, so any other weight is
                    // replaced once this setter changes the flag.
                    FontWeight = _bold ? FontWeights.Bold : FontWeights.Regular;
                    OnPropertyChanged(nameof(Bold));
                    OnPropertyChanged(nameof(FontWeight));
                }
            }
        }

        public bool Italic
        {
            get => _italic;
            set
            {
                if (_italic != value)
                {
                    _italic = value;
                    FontStyle = _italic ? FontStyles.Italic : FontStyles.Normal;
                    OnPropertyChanged(nameof(Italic));
                    OnPropertyChanged(nameof(FontStyle));
                }
            }
        }

        public string TextColorHex
        {
            get => _textColorHex;
            set
            {
                if (_textColorHex != value)
                {
                    _textColorHex = value;
                    // BrushConverter parses the string as a colour, for example "#FFFF0000" or a
                    // named colour such as "Red", and the result is cast to SolidColorBrush.
                    TextColor = (SolidColorBrush)new BrushConverter().ConvertFrom(value);
                    OnPropertyChanged(nameof(TextColorHex));
                    OnPropertyChanged(nameof(TextColor));
                }
            }
        }

        public string BackgroundColorHex
        {
            get => _backgroundColorHex;
            set
            {
                if (_backgroundColorHex != value)
                {
                    _backgroundColorHex = value;
                    BackgroundColor = (SolidColorBrush)new BrushConverter().ConvertFrom(value);
                    OnPropertyChanged(nameof(BackgroundColorHex));
                    OnPropertyChanged(nameof(BackgroundColor));
                }
            }
        }

        /// <summary>
        /// These five WPF properties are plain accessors: setting them raises no PropertyChanged
        /// and leaves the matching serialized property stale until UpdateSerializedValues runs.
        /// </summary>
        [XmlIgnore]
        public Brush TextColor { get => _textColor; set => _textColor = value; }
        [XmlIgnore]
        public Brush BackgroundColor { get => _backgroundColor; set => _backgroundColor = value; }
        [XmlIgnore]
        public FontFamily FontFamily { get => _fontFamily; set => _fontFamily = value; }
        [XmlIgnore]
        public FontStyle FontStyle { get => _fontStyle; set => _fontStyle = value; }
        [XmlIgnore]
        public FontWeight FontWeight { get => _fontWeight; set => _fontWeight = value; }

        /// <summary>
        /// Defaults are 16-point bold Segoe UI with white text on red; the two hex strings and the
        /// family name start null and stay null until UpdateSerializedValues fills them.
        /// </summary>
        string _fontFamilyName;
        double _fontSize = 16;
        bool _bold = true, _italic;
        Brush _textColor = Brushes.White;
        Brush _backgroundColor = Brushes.Red;
        FontFamily _fontFamily = new FontFamily("Segoe UI");
        FontStyle _fontStyle = FontStyles.Normal;
        FontWeight _fontWeight = FontWeights.Bold;
        string _textColorHex;
        string _backgroundColorHex;

        /// <summary>
        /// Copies the current WPF objects back into strings and flags through the setters, so
        /// values are reparsed and notifications are raised only where a value changed. The family
        /// name is the first entry of FamilyNames. A weight such as SemiBold gives Bold = false,
        /// and if _bold was true the setter then resets FontWeight to Regular.
        /// </summary>
        public void UpdateSerializedValues()
        {
            BackgroundColorHex = new BrushConverter().ConvertToString(BackgroundColor);
            TextColorHex = new BrushConverter().ConvertToString(TextColor);
            FontFamilyName = FontFamily.FamilyNames.Values.First();
            Bold = FontWeight == FontWeights.Bold;
            Italic = FontStyle == FontStyles.Italic;
        }
    }
}
