using System.Collections.Generic;
using System.Linq;
using Autofac;
using Autofac.Core;

namespace WELRORA.NuGet.GenericIocContainer.Helper
{
    internal static class ParameterHelper
    {
        /// <summary>
        /// One named parameter per entry; none for null.
        /// </summary>
        internal static Parameter[] ToNamedParameters(IDictionary<string, object> parameters)
        {
            return parameters?.Select(p => (Parameter)new NamedParameter(p.Key, p.Value)).ToArray() ?? new Parameter[0];
        }
    }
}
