/*
 * Builds objects of type T from XML by looking up a MEF export factory keyed by the full runtime
 * type name that the XML names. The constructor runs MEF composition once and creates one instance
 * from each exported factory to learn its concrete type. It keeps the first factory seen for each
 * type. Every Component… entry point turns its input (a gzip file, a plain file, a byte array or a
 * string) into an XmlReader and ends in ComponentFromXmlReader. That method creates a fresh export
 * and lets it read its own state through IXmlSerializable.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace WELRORA.UtilsManaged45
{
    public class MefBasedComponentFactory<T>
    {
        [ImportMany]
        IEnumerable<ExportFactory<T>> componentFactories { get; set; }

        /// <summary>
        /// Maps a full type name to its factory. It is filled only by the constructor.
        /// </summary>
        private IDictionary<string, ExportFactory<T>> 
            componentFactoriesByType = new Dictionary<string /* type */, ExportFactory<T>>();

        public MefBasedComponentFactory(ICompositionService compositionService)
        {
            Utils45.LogFunctionCall(String.Format("{0}",
                typeof (T)), GetType());

            AttributedModelServices.SatisfyImportsOnce(compositionService, this);

            if (componentFactories == null)
                throw new ObjectFactoryException("no componentFactories",
                    UtilsManagedApplicationErrors.ObjectFactoryNoComponentFactories);

            foreach (ExportFactory<T> componentfactory in componentFactories)
            {
                // This instance is created only to read its concrete type and is not handed to
                // callers.
                T componentinstance = componentfactory.CreateExport().Value;

                var type = componentinstance.GetType().FullName;

                // When two exports produce the same type, the first one wins and later ones are
                // skipped without a log line.
                if (!componentFactoriesByType.ContainsKey(type))
                {
                    // log sucessful find
                    Trace.WriteLine("  "
                        + componentinstance.GetType().Name);
                    componentFactoriesByType[type] =
                        componentfactory;
                }

            }
        }

        public T ComponentFromCompressedFile(string path)
        {
                    // The extension check ignores case, so ".GZ" is accepted. A path with no
                    // extension fails the check.
                    if (Path.GetExtension(path).ToLower() != ".gz")
                        throw new ObjectFactoryException(
                            "'.gz' file extension expected for '" + path + "'",
                            UtilsManagedApplicationErrors.ObjectFactoryInvalidFileExtension);
            FileInfo file = new FileInfo(path);
                    using (FileStream filestream = file.OpenRead())
                    {
                        using (GZipStream gzipstream = new GZipStream(filestream,
                            CompressionMode.Decompress))
                        {
                            using (XmlReader reader =
                                    XmlReader.Create(gzipstream))
                            {
                                return ComponentFromXmlReader(reader);
                            }
                        }
                    }
        }

        public T ComponentFromFile(string path)
        {
            // Existence is checked first, so a missing file produces the ObjectFactoryFileNotFound
            // error rather than the reader's own exception.
            if (!File.Exists(path))
                throw new ObjectFactoryException(
                    "'" + path + "' does not exist", UtilsManagedApplicationErrors.ObjectFactoryFileNotFound);

            using (XmlReader reader = XmlReader.Create(path))
            {
                return ComponentFromXmlReader(reader);
            }
        }

        public T ComponentFromByteArray(byte[] bytes)
        {
            var objectxmlstring = Utils.ByteArrayToString(bytes);
            return ComponentFromXmlString(objectxmlstring);
        }

        public T ComponentFromXmlString(String objectxmlstring)
        {
            using (StringReader stringReader = new StringReader(objectxmlstring))
            {
                using (XmlReader reader = XmlReader.Create(stringReader))
                {
                    return ComponentFromXmlReader(reader);
                }
            }
        }

        public T ComponentFromXmlReader(XmlReader reader)
        {
            string type = XmlUtils.ReadTypeName(reader);
            try
            {
                // A type name with no registered factory raises KeyNotFoundException, and a
                // component that does not implement IXmlSerializable raises InvalidCastException.
                // Both, like failures inside ReadXml, are rethrown wrapped with the type name.
                T newcomponent = componentFactoriesByType[type].CreateExport().Value;
                ((IXmlSerializable) newcomponent).ReadXml(reader);
                return newcomponent;
            }
            catch (Exception e)
            {
                throw new ObjectFactoryException(
                    "Cannot construct type '" + type + "'",
                    e, UtilsManagedApplicationErrors.ObjectFactoryCannotConstructType);
            }
        }


    }
}
