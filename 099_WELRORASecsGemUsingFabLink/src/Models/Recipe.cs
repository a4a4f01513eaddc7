/*
 * A recipe, described by an index and an optional name.
 */
using System;

namespace WELRORA.SecsGemUsingFabLink.Models
{
    public class Recipe
    {
        public int Index { get; set; }
        public string? Name { get; set; }
    }
}
