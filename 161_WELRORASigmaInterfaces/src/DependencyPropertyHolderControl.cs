using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// One shared object holding view settings that several views bind to through
    /// {x:Static local:DependencyPropertyHolderControl.Instance}.
    /// </summary>
    public class DependencyPropertyHolderControl : DependencyObject
    {
        public static DependencyPropertyHolderControl Instance { get; } = new DependencyPropertyHolderControl();

        public static readonly DependencyProperty OperatorVisibilityElementOrPanelProperty =
            DependencyProperty.Register(nameof(OperatorVisibilityElementOrPanel), typeof(bool), typeof(DependencyPropertyHolderControl), new PropertyMetadata(false));

        /// <summary>
        /// Whether the operator view shows the element (or panel) bound to it.
        /// </summary>
        public bool OperatorVisibilityElementOrPanel
        {
            get { return (bool)GetValue(OperatorVisibilityElementOrPanelProperty); }
            set { SetValue(OperatorVisibilityElementOrPanelProperty, value); }
        }
    }
}
