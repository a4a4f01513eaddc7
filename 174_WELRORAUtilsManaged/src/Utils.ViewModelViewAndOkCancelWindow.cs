using System;
using System.Windows;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// The view for <paramref name="viewModel"/>: the content of the DataTemplate that
        /// <paramref name="resourceDictionary"/> holds for the view model's type (or a base type).
        /// Null when there is no such template.
        /// </summary>
        public static UIElement GetUIElementAssociatedWithViewModel(ResourceDictionary resourceDictionary, object viewModel)
        {
            for (Type type = viewModel?.GetType(); type != null; type = type.BaseType)
            {
                if (resourceDictionary[new DataTemplateKey(type)] is DataTemplate dataTemplate)
                {
                    return dataTemplate.LoadContent() as UIElement;
                }
            }
            return null;
        }

        /// <summary>
        /// A dialog titled <paramref name="title"/> that shows <paramref name="content"/> above OK and
        /// Cancel, styled (and owned, once it is loaded) by <paramref name="owner"/>. ShowDialog gives true
        /// for OK.
        /// </summary>
        public static Window GetSimpleWindowOkCancel(string title, UIElement content, Window owner)
        {
            var window = new WindowGenericUserControlContainerWithOkCancel(owner, MessageBoxButton.OKCancel)
            {
                Title = title,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            };
            window.AddUIElement(content);
            return window;
        }
    }
}
