/*
 * A value type that pairs a name string with a description string.
 */
namespace AutomationModel.ViewModels
{
    public struct NameAndDescription
    {
        public string Name { get; set; }

        public string Description { get; set; }
    }
}
