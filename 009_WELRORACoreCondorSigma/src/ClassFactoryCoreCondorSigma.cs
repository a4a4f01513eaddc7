/*
 * Rebuilds an object from XML: it reads a type name from the reader, resolves it with
 * Type.GetType, constructs it through Utils.ConstructObject and lets its ReadXml consume the rest.
 * An unresolvable name throws GetTypeException, and a result that is not a T comes back as null
 * from the as cast.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    public class ClassFactoryCoreCondorSigma : IClassFactory
    {
        public T Read<T>(XmlReader reader) where T : class
        {
            var typeName = XmlUtils.ReadTypeName(reader);
            var type = Type.GetType(typeName);
            if (type == null)
            {
                throw new GetTypeException(string.Format("Cannot create '{0}' from '{1}'", typeName, Assembly.GetAssembly(typeof(CoreCondorSigma)).FullName));
            }
            var result = Utils.ConstructObject(type);
            ((IXmlSerializable)result).ReadXml(reader);
            return result as T;
        }
    }
}
