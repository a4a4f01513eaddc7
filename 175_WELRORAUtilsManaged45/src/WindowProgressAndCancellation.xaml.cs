/*
 * Shows the progress of a long task through bindable subtitle, text and percentage properties, and
 * lets the user request cancellation. The window does not stop any work itself. The Cancel button
 * only signals the CancellationTokenSource the caller passed in, and the running code must watch
 * that token and close the window.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WELRORA.UtilsManaged;

namespace WELRORA.UtilsManaged45
{
    /// <summary>
    /// 処理進捗状況と、キャンセルができるウィンドウ
    /// </summary>
    public partial class WindowProgressAndCancellation : Window, INotifyPropertyChanged
    {
        private CancellationTokenSource cancellationTokenSource;
        private string _windowSubTitle;
        private string _progressText;
        private int _progressPercentage;

        /// <summary>
        /// ウィンドウのサブタイトル
        /// </summary>
        public string WindowSubTitle {
            get { return _windowSubTitle; }
            set {
                if (_windowSubTitle != value) {
                    _windowSubTitle = value;
                    // Every new subtitle is also written to the trace output, which keeps a log of
                    // the task's stages.
                    System.Diagnostics.Trace.WriteLine(value);
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 進捗状況の表示テキスト
        /// </summary>
        public string ProgressText {
            get { return _progressText; }
            set {
                if (_progressText != value) {
                    _progressText = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 進捗状況のパーセンテージ
        /// </summary>
        public int ProgressPercentage {
            get { return _progressPercentage; }
            set {
                if (_progressPercentage != value) {
                    _progressPercentage = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// With this constructor no token source is set, so Cancel only logs the click.
        /// </summary>
        public WindowProgressAndCancellation()
        {
            InitializeComponent();
        }

        /// <param name="owner"></param>
        /// <param name="cancellationTokenSource"></param>
        public WindowProgressAndCancellation(Window owner, CancellationTokenSource cancellationTokenSource)
            : this()
        {
            this.Owner = owner;
            this.cancellationTokenSource = cancellationTokenSource;
        }

        /// <param name="name"></param>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnCancel_Click");
            // The null-conditional call makes Cancel a no-op when no token source was given.
            cancellationTokenSource?.Cancel();
        }
    }
}
