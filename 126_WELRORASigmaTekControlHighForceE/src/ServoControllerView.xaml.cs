/*
 * Code-behind for the servo controller user control; the constructor only loads the XAML-defined
 * layout via InitializeComponent and holds no other logic.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.SigmaTek.Base;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    /// <summary>
    /// ServoControllerView.xaml の相互作用ロジック
    /// </summary>
    public partial class ServoControllerView : UserControl
    {
        public ServoControllerView()
        {
            InitializeComponent();
        }
    }
}
