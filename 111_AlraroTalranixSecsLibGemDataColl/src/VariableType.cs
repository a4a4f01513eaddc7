namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
	/// <summary>
	/// Classification of a variable item
	/// </summary>
	public enum VariableType : int
	{
        /// <summary>
        /// GEM 5.3 compliant
        /// </summary>
		EquipmentConstant = 1,
        /// <summary>
        /// Gem 5.3 compliant
        /// </summary>
	    StatusVariable,
	    /// <summary>
        /// Gem 5.3 compliant
        /// </summary>
        DataVariableNoLimits,
	    /// <summary>
        /// Gem 5.3 compliant
        /// </summary>
        DataVariableWithLimits
	}    
}
