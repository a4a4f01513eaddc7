using System;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement
{
    /// <summary>
    /// Represents a carrier manager variable name-value pair
    /// </summary>
    /// <remarks>
    /// This must be used when reporting equipment variables for alarms or PRM.
    /// </remarks>
    public class Variable
    {
        /// <summary>
        /// Creates a new instance of <see cref="Variable"/>
        /// </summary>
        /// <param name="name">Name of the variable as configured and agreed upon with the host.</param>
        /// <param name="value">Value of the variable.</param>
        public Variable(string name, string value)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(name));
            }

            Name = name;
            // Value is not checked and may be null or empty.
            Value = value;
        }

        /// <summary>
        /// Variable name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Variable value
        /// </summary>
        public string Value { get; }
    }
}
