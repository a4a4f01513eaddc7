/*
 * Links an automation definition to an optional form and method.
 */
namespace WELRORA.SharedClasses
{
    public interface ISPCSampleDefinition
    {
        int AutomationNr { get; }

        int DefinitionNr { get; }

        int? FormNr { get; }

        int? MethodNr { get; }
    }
}
