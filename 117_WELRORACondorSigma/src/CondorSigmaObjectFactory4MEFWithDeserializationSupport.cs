/*
 * Turns a type name, or an XML element naming its type, into a live object of the requested
 * interface. Read asks XmlUtils for the type name, builds the object through Create, then lets it
 * fill itself from the same reader. Create resolves the name through FindType, checks the result
 * against the interface, constructs it and injects MEF imports. FindType searches catalog, loaded
 * and referenced assemblies in that order, and the first match wins.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Extensions;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Creates the program's objects from their type names: the tester and its measurement units by
    /// name, and the objects the database holds as XML (written with their "type" attribute by
    /// <see cref="XmlUtils"/>). Types are looked up in the MEF catalog's assemblies first, then in
    /// the assemblies already loaded, then in those the program references (the tester's assembly
    /// is one); every object gets the imports the MEF container can satisfy.
    /// </summary>
    public class CondorSigmaObjectFactory4MEFWithDeserializationSupport : IObjectFactory, IXmlDeserializationSupport
    {
        /// <summary>
        /// May be null. Lookup and construction still work, but no imports are injected.
        /// </summary>
        private readonly CompositionContainer _compositionContainer;

        public CondorSigmaObjectFactory4MEFWithDeserializationSupport(CompositionContainer compositionContainer)
        {
            _compositionContainer = compositionContainer;
        }

        public ITester CreateTester(string typeName) => Create<ITester>(typeName);

        public IMeasurementUnit CreateMeasurementUnit(string typeName) => Create<IMeasurementUnit>(typeName);

        public ITester ReadTester(XmlReader reader) => Read<ITester>(reader);

        public IMeasurementUnit ReadMeasurementUnit(XmlReader reader) => Read<IMeasurementUnit>(reader);

        public ISensorAssembly ReadSensorAssembly(XmlReader reader) => Read<ISensorAssembly>(reader);

        public IError ReadError(XmlReader reader) => Read<IError>(reader);

        public IMeasurement ReadMeasurement(XmlReader reader) => Read<IMeasurement>(reader);

        public IMethod ReadMethod(XmlReader reader) => Read<IMethod>(reader);

        private T Read<T>(XmlReader reader) where T : class
        {
            T result = Create<T>(XmlUtils.ReadTypeName(reader));
            // Moves the reader from any attribute back to its element, so ReadXml starts on the
            // element node.
            reader.MoveToElement();
            (result as IClient4IXmlDeserializationSupport)?.SetDeserializationSupportServer(this);
            // The object has already been constructed and composed when this check fails, and it
            // is then dropped.
            if (!(result is IXmlSerializable serializable))
            {
                throw new ObjectFactoryException($"Type '{result.GetType().FullName}' cannot be read from XML.",
                    UtilsManagedApplicationErrors.ObjectFactoryCannotConstructType);
            }

            serializable.ReadXml(reader);
            return result;
        }

        private T Create<T>(string typeName) where T : class
        {
            Type type = FindType(typeName);
            // A type that exists but does not implement T gets the same error as a missing type.
            if (type == null || !typeof(T).IsAssignableFrom(type))
            {
                throw new ObjectFactoryException($"No type '{typeName}' that is a {typeof(T).Name} was found.",
                    UtilsManagedApplicationErrors.ObjectFactoryCannotConstructType);
            }

            T result;
            try
            {
                // Passing true allows a non-public parameterless constructor. A type without any
                // parameterless constructor ends in the catch below.
                result = (T)Activator.CreateInstance(type, true);
            }
            catch (Exception ex)
            {
                throw new ObjectFactoryException($"Type '{typeName}' could not be constructed.", ex,
                    UtilsManagedApplicationErrors.ObjectFactoryCannotConstructType);
            }

            // Imports are satisfied without registering the object for recomposition.
            _compositionContainer?.SatisfyImportsOnce(result);
            return result;
        }

        private Type FindType(string typeName)
        {
            var catalogAssemblies = _compositionContainer?.Catalog?.GetAllAssemblies() ?? Enumerable.Empty<Assembly>();
            // The sequence is lazy and FirstOrDefault stops at the first hit, so referenced
            // assemblies are loaded only when earlier sources have no match. The name must include
            // its namespace, and a miss gives null rather than an exception.
            return catalogAssemblies
                .Concat(AppDomain.CurrentDomain.GetAssemblies())
                .Concat(ReferencedAssemblies())
                .Select(assembly => assembly.GetType(typeName, false))
                .FirstOrDefault(type => type != null);
        }

        private static IEnumerable<Assembly> ReferencedAssemblies()
        {
            // Falls back to this assembly when there is no entry assembly.
            foreach (AssemblyName name in (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetReferencedAssemblies())
            {
                Assembly assembly = null;
                try
                {
                    assembly = Assembly.Load(name);
                }
                catch (Exception)
                {
                    // A reference that cannot be loaded holds none of the types asked for.
                }

                // References that fail to load are skipped silently, so the search goes on with
                // the remaining assemblies.
                if (assembly != null)
                {
                    yield return assembly;
                }
            }
        }
    }
}
