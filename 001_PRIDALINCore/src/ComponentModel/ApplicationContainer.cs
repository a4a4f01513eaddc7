namespace PRIDALIN.Core.ComponentModel {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Process-wide registry of service instances, keyed by the service type they are registered
    /// under. A later registration of the same type replaces the earlier one.
    /// </summary>
    public sealed class ApplicationContainer {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public static ApplicationContainer RegistryInstance { get; } = new ApplicationContainer();

        public void Register<T>(T instance) where T : class {
            if (instance == null) {
                throw new ArgumentNullException(nameof(instance));
            }
            lock (services) {
                services[typeof(T)] = instance;
            }
        }
    }
}
