/*
 * Two recipe methods: 1 is recipe only and 2 is recipe with variable tuning.
 */
namespace Alraro.Talranix.SecsLib.Data
{
    public enum ProcessRecipeMethod
    {
        RecipeOnly=1,
        RecipeWithVariableTuning=2
    }
}
