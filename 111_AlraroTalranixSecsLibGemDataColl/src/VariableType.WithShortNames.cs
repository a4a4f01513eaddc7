/*
 * Names the kinds of data collection variable, with short aliases that share the full names'
 * values.
 */
namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
    /// <summary>
    /// Variable Types.
    /// </summary>
    public enum VariableType
    {
        StatusVariable  ,
        DynamicVariable ,
        EquipmentConstant  ,
        Unknown  ,
        /// <summary>
        /// Aliases add no new values, so Status, SV and StatusVariable all equal 0.
        /// </summary>
        Status = StatusVariable,
        SV = StatusVariable,
        DV = DynamicVariable,
        EC = EquipmentConstant,
    }
}
