using System;

namespace WELRORA.NuGet.GenericIocContainer
{
    /// <summary>
    /// How long a registered implementation lives: one instance for the container, or a new one
    /// per resolve.
    /// </summary>
    public enum Lifetime
    {
        SingleInstance,
        InstancePerDependency,
    }

    /// <summary>
    /// Marks a class as the implementation that a module's container registers for the service,
    /// with the lifetime it is registered with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AutomaticallyRegisteredImplementationAttribute : Attribute
    {
        public AutomaticallyRegisteredImplementationAttribute(Lifetime lifetime)
        {
            Lifetime = lifetime;
        }

        public Lifetime Lifetime { get; }
    }
}
