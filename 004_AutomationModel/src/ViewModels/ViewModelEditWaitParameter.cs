/*
 * Edits a wait entry's message, font, colours, close-door flag and operator-assist flag in
 * view-model state and writes them to the entry only when the save command runs. The constructor
 * copies the entry's values, including a fresh font settings object, so closing via Cancel leaves
 * the entry as it was. The font and colour buttons open Windows Forms dialogs and convert between
 * WPF and System.Drawing types in both directions. Save and Cancel receive the window as the
 * command parameter and close it.
 */
using AutomationModel.Entries;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using WELRORA.SharedClasses;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    public class ViewModelEditWaitParameter : ViewModelBase
    {
        private WaitEntry _waitEntry;

        private bool _operatorAssist;
        private Visibility _closeDoorVisible = Visibility.Collapsed;
        private bool _closeDoor;

        public bool OperatorAssist
        {
            get { return _operatorAssist; }
            set
            {
                if (_operatorAssist != value)
                {
                    _operatorAssist = value;
                    OnPropertyChanged(nameof(OperatorAssist));
                }
            }
        }

        public Visibility CloseDoorVisible
        {
            get { return _closeDoorVisible; }
            set
            {
                if (_closeDoorVisible != value)
                {
                    _closeDoorVisible = value;
                    OnPropertyChanged(nameof(CloseDoorVisible));
                }
            }
        }

        public bool CloseDoor
        {
            get { return _closeDoor; }
            set
            {
                if (_closeDoor != value)
                {
                    _closeDoor = value;
                    OnPropertyChanged(nameof(CloseDoor));
                }
            }
        }


        private string _waitMessage;

        public string WaitMessage
        {
            get { return _waitMessage; }
            set { _waitMessage = value; OnPropertyChanged(nameof(WaitMessage)); }
        }

        private SerializableFontSettings _fontSettings;

        public SerializableFontSettings FontSettings
        {
            get { return _fontSettings; }
            set { _fontSettings = value; OnPropertyChanged(nameof(FontSettings)); }
        }

        /// <summary>
        /// Converts between the WPF-based settings and a System.Drawing.Font for the font dialog.
        /// The getter returns null when no font family is set.
        /// </summary>
        public Font Font
        {
            get
            {
                if (FontSettings.FontFamily != null)
                {
                    // FamilyNames maps languages to names, and the first one is used; First throws
                    // if that map is empty.
                    var fontfamilyname = System.Linq.Enumerable.First(FontSettings.FontFamily.FamilyNames.Values);
                    // Example: Italic and Bold both true give Italic | Bold. Regular is zero, so
                    // OR-ing it in changes nothing.
                    System.Drawing.FontStyle fontstyle = FontSettings.Italic ? System.Drawing.FontStyle.Italic : System.Drawing.FontStyle.Regular;
                    fontstyle = fontstyle | (FontSettings.Bold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);

                    return new Font(fontfamilyname, (float)FontSettings.FontSize, fontstyle);
                }
                return null;
            }
            set
            {
                // A null font leaves the settings unchanged. Only family name, size, italic and
                // bold are taken from the font.
                if (value != null)
                {
                    FontSettings.FontFamilyName = value.Name;
                    FontSettings.FontSize = value.Size;
                    FontSettings.Italic = value.Italic;
                    FontSettings.Bold = value.Bold;
                }
            }
        }


        public ICommand SaveButtonClickedCommand { get; private set; }
        public ICommand CancelButtonClickedCommand { get; private set; }
        public ICommand DefaultButtonClickedCommand { get; private set; }

        public ICommand ButtonFontClickedCommand { get; private set; }
        public ICommand ButtonBackgroundColourClickedCommand { get; private set; }
        public ICommand ButtonTextColourClickedCommand { get; private set; }

        public ViewModelEditWaitParameter(WaitEntry waitEntry)
        {
            InitCommands();

            _waitEntry = waitEntry;

            if (_waitEntry.GetTester() is ITester tester)
            {
                // The close-door option is shown only when the tester has an external motion platform.
                CloseDoorVisible = tester.HasExternalMotionPlatform() ? Visibility.Visible : Visibility.Collapsed;
            }


            WaitMessage = waitEntry.WaitMessage;
            // A copy of the entry's font settings, so font and colour edits reach the entry only
            // on Save.
            FontSettings = new SerializableFontSettings
            {
                BackgroundColorHex = waitEntry.FontSettings.BackgroundColorHex,
                TextColorHex = waitEntry.FontSettings.TextColorHex,
                FontFamilyName = waitEntry.FontSettings.FontFamilyName,
                FontSize = waitEntry.FontSettings.FontSize,
                Italic = waitEntry.FontSettings.Italic,
                Bold = waitEntry.FontSettings.Bold
            };
            CloseDoor = waitEntry.CloseDoor;
            OperatorAssist = waitEntry.OperatorAssist;
        }

        public override void InitCommands()
        {
            var x = $"{nameof(ViewModelEditWaitParameter)}";

            // Save and Cancel are built by calling methods that return an Action<object>, so they
            // can receive the window as a parameter. The other buttons take no parameter.
            SaveButtonClickedCommand = new DelegateCommand(SaveButtonClicked(), $"{x}.{nameof(SaveButtonClicked)}", true);
            CancelButtonClickedCommand = new DelegateCommand(CancelButtonClicked(), $"{x}.{nameof(CancelButtonClicked)}", true);
            DefaultButtonClickedCommand = new RelayCommand(DefaultButtonClicked, $"{x}.{nameof(DefaultButtonClicked)}", true);
            ButtonFontClickedCommand = new RelayCommand(ButtonFontClicked, $"{x}.{nameof(ButtonFontClicked)}", true);
            ButtonBackgroundColourClickedCommand = new RelayCommand(ButtonBackgroundColourClicked, $"{x}.{nameof(ButtonBackgroundColourClicked)}", true);
            ButtonTextColourClickedCommand = new RelayCommand(ButtonTextColourClicked, $"{x}.{nameof(ButtonTextColourClicked)}", true);
        }

        private Action<object> CancelButtonClicked()
        {
            return new Action<object>((x) =>
            {
                if (x is Window window)
                {
                    window.Close();
                }
            });
        }

        private Action<object> SaveButtonClicked()
        {
            return new Action<object>((x) =>
            {
                _waitEntry.WaitMessage = WaitMessage;
                // The view model's settings object itself is handed to the entry, so after Save
                // the two share one instance.
                _waitEntry.FontSettings = FontSettings;
                _waitEntry.CloseDoor = CloseDoor;
                _waitEntry.OperatorAssist = OperatorAssist;

                // When the parameter is not a Window, the values are still saved but no window is
                // closed.
                if (x is Window window)
                {
                    window.Close();
                }
            });
        }

        private void DefaultButtonClicked()
        {
            // Only the message is reset; the font, colours and flags keep their current values.
            WaitMessage = Resources.ViewModelEditWaitParameter_DefaultText;
        }

        private void ButtonFontClicked()
        {
            var fd = new System.Windows.Forms.FontDialog
            {
                Font = Font,
                ShowApply = false,
                ShowEffects = false
            };

            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Font = fd.Font;
            }
        }

        private void ButtonBackgroundColourClicked()
        {
            // If the colour dialog is cancelled, GetColor returns the same brush, so the colour is
            // unchanged. UpdateSerializedValues runs after each brush change, including a
            // cancelled one.
            FontSettings.BackgroundColor = GetColor(FontSettings.BackgroundColor);
            FontSettings.UpdateSerializedValues();
        }

        private void ButtonTextColourClicked()
        {
            FontSettings.TextColor  = GetColor(FontSettings.TextColor);
            FontSettings.UpdateSerializedValues();
        }

        private System.Windows.Media.Brush GetColor(System.Windows.Media.Brush current)
        {
            // Precondition: current must be a SolidColorBrush. The as-cast yields null for any
            // other brush, and reading Color then throws.
            var mediaColor = (current as SolidColorBrush).Color;
            var cd = new System.Windows.Forms.ColorDialog
            {
                Color  = System.Drawing.Color.FromArgb(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B)
            };

            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return new SolidColorBrush(new System.Windows.Media.Color { R = cd.Color.R, G = cd.Color.G, B = cd.Color.B, A = cd.Color.A });
            }

            // Cancelling the dialog returns the original brush object.
            return current;
        }
    }
}
