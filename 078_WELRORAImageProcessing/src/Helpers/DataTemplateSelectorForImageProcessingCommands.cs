/*
 * Picks a WPF DataTemplate for a command view by the runtime type of the presented content. It
 * loads a type-keyed template table once, then falls back to the default selection.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.ImageProcessing.Models;

namespace WELRORA.ImageProcessing.Helpers
{
    public class DataTemplateSelectorForImageProcessingCommands : DataTemplateSelector
    {
        private IDictionary<string, DataTemplate> _resourcetemplates;

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Loaded lazily on the first call and then cached for this selector's lifetime.
            if (_resourcetemplates == null)
            {
                var assemblylocation = Utils.TypeToResourceDirectoryInPackNotation(typeof(BaseImageProcessingCommand));
                var resourcelocation = assemblylocation + "Views/ImageProcessingCommandResources.xaml";
                _resourcetemplates = ResourceDictionaryHelper.ResourceDictionaryToTypeBasedDictionary(resourcelocation);
            }

            if(container is ContentPresenter cp)
            {
                // Uses the presenter's Content type, not the item argument, as the key, matched by
                // full type name.
                var currtype = cp.Content?.GetType();
                if (currtype != null && _resourcetemplates.TryGetValue(currtype.FullName, out DataTemplate dt))
                {
                    return dt;
                }
            }

            // Reached for non-ContentPresenter containers, null content or unmapped types.
            return base.SelectTemplate(item, container);
        }
    }
}
