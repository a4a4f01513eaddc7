/*
 * Decides whether the named recipe is already the automation held by the model services. A match
 * counts only when selection is by recipe name, and a null name or null services give false.
 */
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.RecipeExecutionEngine.Helpers
{
    internal static class AutomationAlreadySelectedHelper
    {
        internal static bool AutomationAlreadySelected(SelectAutomationRecipyBy selectAutomationRecipyBy, string selectionCriterium, IAutomationModelServices automationModelServices)
        {
            return selectAutomationRecipyBy == SelectAutomationRecipyBy.RecipeName
                && AutomationAlreadySelected(selectionCriterium, automationModelServices);
        }

        internal static bool AutomationAlreadySelected(string automationName, IAutomationModelServices automationModelServices)
        {
            if (automationName == null)
            {
                return false;
            }
            if (automationModelServices == null)
            {
                return false;
            }

            // Plain string equality, so the comparison is case-sensitive and a null current name
            // never matches a non-null name.
            return automationModelServices.GetAutomationName() == automationName;
        }
    }
}
