using System;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement
{
    /// <summary>
    /// Specifies a job command parameter value.
    /// </summary>
    public sealed class JobCommandParameter
    {
        /// <summary>
        /// Constructs a parameter.
        /// </summary>
        /// <param name="name">The parameter name.</param>
        /// <param name="value">The parameter value.</param>
        /// <exception cref="ArgumentException"><paramref name="name"/> is null or whitespace.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is not specified.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
        public JobCommandParameter(string name, object value)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(name));
            }
            this.Name = name;
            // Null is rejected, but any non-null object is accepted with no type check.
            this.Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// The parameter name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The parameter value.
        /// </summary>
        public object Value { get; }
    }
}
