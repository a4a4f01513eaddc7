/*
 * Loads a XAML resource dictionary from a relative or absolute URI and returns its DataTemplates
 * keyed by the string form of their DataType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace AutomationModel.Helpers
{
    public static class ResourceDictionaryHelper
    {
        /// <summary>
        /// Returns a target type based dictionary of data templates from the resource file passed in via the location parameter.
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public static IDictionary<string, DataTemplate> ResourceDictionaryToTypeBasedDictionary(string location)
        {
            var result = new Dictionary<string, DataTemplate>();

            ResourceDictionary sourcedictionary = new ResourceDictionary();
            // Assigning Source loads the dictionary at once, so a location that cannot be resolved
            // throws here rather than later.
            sourcedictionary.Source = new Uri(location, UriKind.RelativeOrAbsolute);

            foreach (var entry in sourcedictionary)
            {
                if (entry is DictionaryEntry)
                {
                    DictionaryEntry dictionaryentry = (DictionaryEntry)entry;

                    // Resources that are not DataTemplates, and templates with no DataType, are
                    // skipped. When two templates give the same DataType string, the first one
                    // enumerated is kept and later ones are ignored.
                    if (dictionaryentry.Value is DataTemplate datatemplate && datatemplate.DataType != null)
                    {
                        string targettype = datatemplate.DataType.ToString();
                        if (!result.ContainsKey(targettype))
                        {
                            result.Add(targettype, datatemplate);
                        }
                    }
                }
            }

            return result;
        }
    }
}
