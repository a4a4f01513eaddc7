using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using WELRORA.UtilsManaged;

namespace WELRORA.Wpf.ControlLibrary
{
    /// <summary>
    /// TextBox that selects all of its text on focus or double-click, and makes the first click
    /// give focus instead of placing the caret.
    /// </summary>
    public class ClickSelectTextBox : TextBox
    {
        public ClickSelectTextBox()
            : base()
        {
            //WPF Textbox 框: click 無法全選的解決辦法
            //此為抑制滑鼠按鍵事件的關鍵

            // Sets up the event handlers required to get the click-to-select behaviour          
            this.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);
            // Registered with handledEventsToo set to true so these handlers still run when the
            // base TextBox has already marked the event handled.
            this.AddHandler(GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText), true);            
            this.AddHandler(MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText), true);
        }
        private static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            UtilsManaged.Utils.OperatorLogSend("ClickSelectTextBox.SelectivelyIgnoreMouseButton");

            // Find the TextBox  
            DependencyObject parent = e.OriginalSource as UIElement;
            // The click source may be an inner visual of the template, so walk up the visual tree
            // to the owning TextBox.
            while(parent != null && !(parent is TextBox))  
            {  
                parent = VisualTreeHelper.GetParent(parent);  
            } 

            if (parent != null)  
            {  
                var textBox = (TextBox)parent;  
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focussed, give it the focus and 
                    // stop further processing of this click event.
                    textBox.Focus();  
                    // Marking the click handled keeps the base TextBox from moving the caret,
                    // which would clear the selection made on focus.
                    e.Handled = true; //抑制滑鼠按鍵事件
                }  
            }
        }

        private static void SelectAllText(object sender, RoutedEventArgs e)
        {
            UtilsManaged.Utils.OperatorLogSend("ClickSelectTextBox.SelectAllText");

            // Only acts when the event came from the TextBox itself, not from a child element.
            var textBox = e.OriginalSource as TextBox;  
            if (textBox != null)  
            {
                textBox.SelectAll();  
                e.Handled = true;
            }
        }
    }
}
