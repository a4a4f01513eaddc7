/*
 * Loads a XAML resource dictionary from a relative or absolute URI and builds a map from the
 * string form of each DataTemplate's DataType to that template.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace WELRORA.ImageProcessing.Helpers
{
    public static class ResourceDictionaryHelper
    {
        public static IDictionary<string, DataTemplate> ResourceDictionaryToTypeBasedDictionary(string location)
        {
            var typeToTemplate = new Dictionary<string, DataTemplate>();

            var resDict = new ResourceDictionary { Source = new Uri(location, UriKind.RelativeOrAbsolute) };

            foreach (var res in resDict)
            {
                if (!(res is DictionaryEntry))
                {
                    continue;
                }

                DictionaryEntry entry = (DictionaryEntry)res;

                // Templates without a DataType have no key to map by, so they are skipped along
                // with non-template values.
                if (entry.Value is DataTemplate template && template.DataType != null)
                {
                    string type = template.DataType.ToString();

                    // On duplicate DataType strings the first template found is kept, and later
                    // ones are ignored, since Add would throw on a repeated key.
                    if (!typeToTemplate.ContainsKey(type))
                    {
                        typeToTemplate.Add(type, template);
                    }
                }
            }

            return typeToTemplate;
        }
    }
}
