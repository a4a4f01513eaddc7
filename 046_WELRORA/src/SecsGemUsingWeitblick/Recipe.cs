/*
 * Holds a recipe's position and name as a plain data pair.
 */
namespace WELRORA.SecsGemUsingWeitblick
{
	public class Recipe
	{
		public int Index { get; set; }
		public string Name { get; set; }
	}
}
