using System;
using System.Collections.Generic;

namespace WELRORA.NuGet.GenICam
{
    /// <summary>
    /// A camera parameter in GenICam terms: its name, how it is shown and whether it can be read
    /// or written. The value itself sits in <see cref="GenICamParameter{T}"/>, reached through
    /// <see cref="GetSpecific{T}"/>.
    /// </summary>
    public abstract class GenICamParameter
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public GenICamParameterType GenICamParameterType { get; set; }
        public GenICamVisibility Visibility { get; set; }
        public GenICamAccessType Access { get; set; }

        /// <summary>
        /// Whether the value belongs in a stored camera configuration.
        /// </summary>
        public bool IsStreamable { get; set; }

        /// <summary>
        /// The typed view of this parameter. T must be the type the parameter was created with
        /// (long for integers, double for floats, bool, string for strings and enumerations).
        /// </summary>
        public GenICamParameter<T> GetSpecific<T>()
        {
            if (this is GenICamParameter<T> specific)
            {
                return specific;
            }

            throw new InvalidCastException($"Parameter {Name} holds {GetType().GetGenericArguments()[0].Name}, not {typeof(T).Name}.");
        }
    }

    /// <summary>
    /// A parameter with its current value, the allowed range and, for enumerations and pick
    /// lists, the allowed values.
    /// </summary>
    public class GenICamParameter<T> : GenICamParameter
    {
        public T Value { get; set; }
        public GenICamRange<T> Range { get; set; } = new GenICamRange<T>();
        public List<T> Values { get; set; } = new List<T>();
    }

    public class GenICamRange<T>
    {
        public T Current { get; set; }
        public T Minimum { get; set; }
        public T Maximum { get; set; }
        public T StepSize { get; set; }
    }
}
