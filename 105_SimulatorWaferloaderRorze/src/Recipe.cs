/*
 * Holds a recipe's index and name, as selected in the simulator UI.
 */
namespace SimulatorWaferloaderRorze
{
    public class Recipe
    {
        public int Index { get; set; }

        public string Name { get; set; }
    }
}
