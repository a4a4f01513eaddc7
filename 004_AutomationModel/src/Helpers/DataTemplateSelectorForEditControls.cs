/*
 * WPF template selector that picks an edit-control DataTemplate by the full type name of the
 * ContentPresenter's content, falling back to the base selection.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;

namespace AutomationModel.Helpers
{
    public class DataTemplateSelectorForEditControls : DataTemplateSelector
    {
        private IDictionary<string, DataTemplate> _resourcetemplates;

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The resource dictionary is loaded on the first selection and then reused by this
            // selector instance.
            if (_resourcetemplates is null)
            {
                var dic = Utils.TypeToResourceDirectoryInPackNotation(typeof(Model))+ "Views/EditControlsResourceDictionary.xaml";
                _resourcetemplates = ResourceDictionaryHelper.ResourceDictionaryToTypeBasedDictionary(dic);
            }

            if(container is ContentPresenter cp)
            {
                // The lookup uses the presenter's Content, not item; other containers and
                // unmatched types fall back to the base.
                var t = cp.Content?.GetType();

                if(t != null && _resourcetemplates.TryGetValue(t.FullName, out var tout))
                {
                    return tout as DataTemplate;
                }
            }
            return base.SelectTemplate(item, container);
        }
    }
}
