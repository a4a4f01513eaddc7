/*
 * Lists the assemblies behind a MEF catalog's parts: each part's lazy type is resolved through
 * ReflectionModelServices, and Distinct keeps an assembly with several parts only once.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition.ReflectionModel;
using System.Linq;
using System.Reflection;

namespace WELRORA.SharedClasses.Extensions
{
    public static class ComposablePartCatalogExtensions
    {
        public static List<Assembly> GetAllAssemblies(this ComposablePartCatalog catalog)
        {
            return catalog
                   .Parts
                   .Select(part => ReflectionModelServices.GetPartType(part).Value.Assembly)
                   .Distinct()
                   .ToList();
        }
    }
}
