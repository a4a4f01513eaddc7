namespace Alraro.Talranix.SecsLib.Gem.Behavior.ProcessRecipe
{
    /// <summary>
    /// Defines the type that is being triggered
    /// </summary>
    public enum ProcessRecipeEventType
    {
        /// <summary>
        /// Download a recipe
        /// </summary>
        Download,
        /// <summary>
        /// Delete a recipe
        /// </summary>
        Deletion,
        /// <summary>
        /// Ask for loading recipe
        /// </summary>
        LoadInquire
    }
}
