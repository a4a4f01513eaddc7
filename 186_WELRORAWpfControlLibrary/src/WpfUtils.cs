/*
 * Visual-tree and item-control helpers. They find an ancestor of a given type, find the item
 * container and data item under a point in an ItemsControl, and turn a selected tab's header into
 * text. GetObjectAtPoint builds on GetContainerAtPoint, and TabControlSelectedItemToString uses
 * InlinesToText for TextBlock headers.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace WELRORA.Wpf.ControlLibrary
{
    public static class WpfUtils
    {
        public static T GetVisualParent<T>(object childObject) where T : Visual
        {
            DependencyObject child = childObject as DependencyObject;
            // The start object is tested too, so it is returned itself when it is already a T. A
            // non-DependencyObject, or a tree with no T ancestor, yields null.
            while (child != null && !(child is T))
                child = VisualTreeHelper.GetParent(child);
            return child as T;
        }


        /// <summary>
        /// p is in the control's coordinates. The result is null when no container of the given
        /// type lies under p; otherwise it is the data item the generator maps to that container.
        /// </summary>
        public static object GetObjectAtPoint<TItemContainer>(this ItemsControl control, System.Windows.Point p)
                    where TItemContainer : DependencyObject
        {
            TItemContainer obj = GetContainerAtPoint<TItemContainer>(control, p);
            if (obj == null) { return null; }

            // Translate the DependencyObject to the data object it is showing..
            return control.ItemContainerGenerator.ItemFromContainer(obj);
        }

        public static TItemContainer GetContainerAtPoint<TItemContainer>(this ItemsControl control, System.Windows.Point p)
                    where TItemContainer : DependencyObject
        {
            // Get the object (the original source of event) 
            // that is at the point that was clicked..
            HitTestResult hitResult = VisualTreeHelper.HitTest(control, p);
            if (hitResult == null) { return null; }
            DependencyObject obj = (DependencyObject)hitResult.VisualHit;

            // Starting with that object, walk up the visual tree..
            while (VisualTreeHelper.GetParent(obj) != null)
            {
                if (obj is TItemContainer)
                {
                    break;
                }

                // "walk up" the visual tree - ultimately until
                // you reach the corresponding container
                // (the visual object that contains the visuals
                // for the data object)..
                obj = VisualTreeHelper.GetParent(obj);
            }

            // Return the object..
            return obj as TItemContainer;
        }

        /// <summary>
        /// Expects a TabItem. The text comes from a TextBlock header's inlines or Text, an Image
        /// header's string ToolTip, or a string header; any other header type gives null.
        /// </summary>
        public static String TabControlSelectedItemToString(object selectedItem)
        {
            if (selectedItem == null)
                return null;
            else
            {
                TabItem tabItem = selectedItem as TabItem;

                if (tabItem.Header is TextBlock)
                {
                    TextBlock textBlock = tabItem.Header as TextBlock;
                    if (textBlock.Inlines != null)
                        return InlinesToText(textBlock.Inlines);
                    else
                        return textBlock.Text;
                }
                else if (tabItem.Header is Image)
                {
                    return (tabItem.Header as Image).ToolTip as String;
                }
                else
                    return tabItem.Header as String;

            }
        }

        /// <summary>
        /// Concatenates the Run text and turns each LineBreak into a space. Other inline kinds,
        /// such as Span or Bold, add nothing, and a null collection gives an empty string.
        /// </summary>
        public static string InlinesToText(InlineCollection inlines)
        {
            StringBuilder stringBuilder = new StringBuilder();

            if (inlines != null)
            {
                foreach (Inline inline in inlines)
                {
                    if (inline is Run)
                        stringBuilder.Append((inline as Run).Text);
                    else if (inline is LineBreak)
                        stringBuilder.Append(' ');
                }
            }

            return stringBuilder.ToString();
        }
    }
}
