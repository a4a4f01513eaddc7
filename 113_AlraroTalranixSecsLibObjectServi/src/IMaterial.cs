/*
 * Defines a contract that only exposes a read-only process material type value.
 */
using Alraro.Talranix.SecsLib.Data;

namespace Alraro.Talranix.SecsLib.ObjectServices
{
    public interface IMaterial
    {
        /// <summary>
        /// Only a getter is declared, so callers cannot change it.
        /// </summary>
        ProcessMaterialType PrMtlType { get; }
    }
}
