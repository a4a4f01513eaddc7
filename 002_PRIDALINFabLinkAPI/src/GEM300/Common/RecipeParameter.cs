using System;

namespace PRIDALIN.FabLink.API.GEM300.Common
{
    ///<summary>Implements the PRAM structure from E157, with its two elements: new name and parameter value.</summary>
    public class RecipeParameter
    {
        /// <summary>
        /// Creates a new instance of a <see cref="RecipeParameter"/>.
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="value">The value for the parameter.</param>
        public RecipeParameter(string name, object value)
        {
            // Only the name is checked for whitespace; the value may be any object other than
            // null.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(name));
            }

            Name = name;
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// Returns the paramter name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Returns the paramter value.
        /// </summary>
        public object Value { get; }
    }
}
