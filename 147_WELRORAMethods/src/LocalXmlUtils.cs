using System;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;

using WELRORA.UtilsManaged;

namespace WELRORA.Methods {

  /// <summary>
  /// Extensions to standard framework class  <see cref="XmlUtils"/>.
  /// </summary>
  public static class LocalXmlUtils {

    /// <summary>
    /// Reads from <paramref name="reader"/> (the type name is read, followed by a <see cref="System.Xml.Serialization.IXmlSerializable.ReadXml"/>) and constructs an object
    /// </summary>
    /// <param name="reader">Xml reader. Must have <see cref="XmlReader.ReadState"/> equal to <seealso cref="ReadState.Interactive"/></param>
    /// <returns>Constructed object</returns>
    /// <exception cref="GetTypeException">Thrown if type could not be found</exception>
    public static T Read<T>(XmlReader reader) where T : class {
      // The type name comes first in the stream; the object's own ReadXml then consumes what
      // follows, so the reader must stay positioned right after the name.
      string typeName = XmlUtils.ReadTypeName(reader);
      // Type.GetType without an assembly-qualified name only searches the calling assembly and
      // mscorlib, which is why the error names this assembly.
      Type typeToConstruct = Type.GetType(typeName);
      if (typeToConstruct == null) {
        string assemblyName = Assembly.GetAssembly(typeof(LocalXmlUtils)).FullName;
        throw new GetTypeException($"Cannot create '{typeName}' from '{assemblyName}'");
      }
      // Both checks run before construction, so a type that is not a T or cannot read itself never
      // gets instantiated.
      if (!typeof(T).IsAssignableFrom(typeToConstruct) || !typeof(IXmlSerializable).IsAssignableFrom(typeToConstruct)) {
        throw new GetTypeException($"Type '{typeName}' is not an XML serializable '{typeof(T).FullName}'");
      }

      object retVal = Utils.ConstructObject(typeToConstruct);
      ((IXmlSerializable)retVal).ReadXml(reader);
      // The checks above make this cast succeed for any T the type was assignable to.
      return retVal as T;
    }
  }
}
