/*
 * Reads values through WPF bindings by reflection. Both public methods get the binding expression
 * of a dependency property on an element. They stop quietly if there is no binding expression, or
 * if it has no resolved source object or property name. ResolveDependencyPropertyValue returns the
 * source property's current value. DependencyPropertyUpdater copies that value onto the target's
 * CLR property of the same name and, for INotifyPropertyChanged sources, copies it again whenever
 * that source property changes.
 */
using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace WELRORA.Wpf.MVVM
{
    public static class DependencyPropertiesUtility
    {
        public static object ResolveDependencyPropertyValue(FrameworkElement frameworkelement, DependencyProperty dep)
        {
            var bindingExpression = frameworkelement.GetBindingExpression(dep);
            // ResolvedSource and ResolvedSourcePropertyName stay null until the binding resolves
            // its source; the callers shown here run on Loaded.
            var resolvedresource = bindingExpression?.ResolvedSource;
            var resolvedpropertyname = bindingExpression?.ResolvedSourcePropertyName;

            if (bindingExpression != null && resolvedresource != null && resolvedpropertyname != null)
            {
                return GetPropValue(resolvedresource, resolvedpropertyname);
            }

            return null;
        }

        private static object GetPropValue(object src, string propName)
        {
            // Looks up a public property by name on the runtime type; an unknown name makes
            // GetProperty return null, and the GetValue call then throws NullReferenceException.
            return src.GetType().GetProperty(propName).GetValue(src, null);
        }

        public static void DependencyPropertyUpdater(FrameworkElement frameworkelement, DependencyProperty dep)
        {
            var bindingExpression = frameworkelement.GetBindingExpression(dep);
            var resolvedresource = bindingExpression?.ResolvedSource;
            var resolvedpropertyname = bindingExpression?.ResolvedSourcePropertyName;
            var targetresource = bindingExpression?.Target;
            var targetpropertydp = bindingExpression?.TargetProperty;

            if (bindingExpression != null &&
                resolvedresource != null &&
                resolvedpropertyname != null &&
                targetresource != null &&
                targetpropertydp != null)
            {
                var propertyvalue = GetPropValue(resolvedresource, resolvedpropertyname);

                var _type = targetresource.GetType();
                // The target is written through its CLR wrapper, found by the dependency
                // property's Name (for example ItemControlWidth), so any logic in that setter
                // runs.
                var targetpropinfo = _type.GetProperty(targetpropertydp.Name);

                if (targetpropinfo != null)
                {
                    targetpropinfo.SetValue(targetresource, propertyvalue);

                    if (resolvedresource is INotifyPropertyChanged)
                    {
                        (resolvedresource as INotifyPropertyChanged).PropertyChanged += (s, e) =>
                        {
                            // Filters the source's change notifications down to the one bound
                            // property and reapplies the fresh value to the target.
                            if (e.PropertyName == resolvedpropertyname)
                            {
                                var newvalue = GetPropValue(resolvedresource, resolvedpropertyname);
                                targetpropinfo.SetValue(targetresource, newvalue);
                            }
                        };
                    }
                }
            }
        }
    }
}
