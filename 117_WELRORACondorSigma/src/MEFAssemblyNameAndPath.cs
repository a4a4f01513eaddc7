/*
 * Turns MEF catalogs found at absolute paths into name-and-relative-path records, and compares,
 * filters and serializes those records. GetSelectableMEFAssemblies builds the candidate list from
 * the catalogs plus a fixed set of hard-referenced optional items. The Substract overloads then
 * remove entries already present in another list, or referenced by the entry assembly, matching on
 * Name only. Equality and hashing, by contrast, use both Name and RelativePath and ignore New.
 * ReadXml and WriteXml form the IXmlSerializable pair; ReadXMLElement and WriteXml are virtual so
 * a subclass can add its own elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SharedClasses.Extensions;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged.Wrappers;

namespace WELRORA.CondorSigma
{
    public class MEFAssemblyNameAndPath : IXmlSerializable, IEquatable<MEFAssemblyNameAndPath>
    {
        #region Properties
        private string _relativePath;
        public string Name { get; set; }

        public string RelativePath
        {
            get => _relativePath;
            set
            {
                if (_relativePath != value)
                {
                    _relativePath = value;
                }
            }
        }

        /// <summary>
        /// Set only by the copy constructor and by Substract with markNew. It is neither written to
        /// XML nor part of equality, so it does not survive a save and load.
        /// </summary>
        public bool New { get; private set; }
        #endregion

        #region Construction / Destruction
        public MEFAssemblyNameAndPath()
        {
        }

        public MEFAssemblyNameAndPath(MEFAssemblyNameAndPath other)
        {
            Name = other.Name;
            RelativePath = other.RelativePath;
            New = other.New;
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// For each absolute path, loads a catalog, converts its assemblies to paths relative to
        /// absUri and wraps each one as a selectable entry; e.g. "Mods\Foo.Bar.dll" gets Name
        /// "Foo.Bar". A failure on one path is reported and the loop goes on with the next path, so
        /// the result holds whatever the other paths yielded.
        /// </summary>
        internal static List<MEFAssemblyNameAndPath> GetSelectableMEFAssemblies(
            IEnumerable<string> assemblyPaths, Uri absUri)
        {
            List<MEFAssemblyNameAndPath> result = new List<MEFAssemblyNameAndPath>();
            foreach (string absPath in assemblyPaths)
            {
                try
                {
                    // The using block disposes the catalog once its assembly list has been turned
                    // into paths, including when an exception leaves the block.
                    using (AggregateCatalog catalog = LocalMEFUtils.GetCatalog(absPath))
                    {
                        var mefAssemblies = catalog.GetAllAssemblies();
                        if (mefAssemblies != null)
                        {
                            foreach (string relativePath in Utils.AssembliesToRelativePaths(mefAssemblies, absUri))
                            {
                                result.Add(new SelectableMEFAssemblyNameAndPath
                                {
                                    Name = Path.GetFileNameWithoutExtension(relativePath),
                                    RelativePath = relativePath
                                });
                            }
                        }
                    }
                }
                catch (BadImageFormatException exception) when (Path.GetFileName(exception.FileName) == "WELRORA.Communications.dll")
                {
                    // communications happen to be implemented with managed/unmanaged C++ code which is not anycpu, but platform specific
                }
                catch (Exception ex)
                {
                    Utils.ReportError(new CondorSigmaException("Cannot get selectable MEF assembly from '" + absPath + "'", ApplicationErrors.FailedToGetSelectableMEFAssemblies, ex));
                }
            }
            // These entries are appended after the catalog results, whatever the catalogs yielded.
            // Each gets a RelativePath of its name plus ".dll", with no directory.
            foreach (string mefAssemblyName in LocalMEFUtils.optionalItemsWithHardReference)
            {
                result.Add(new SelectableMEFAssemblyNameAndPath
                {
                    Name = mefAssemblyName,
                    RelativePath = mefAssemblyName + ".dll"
                });
            }
            return result;
        }

        public override bool Equals(object other)
        {
            if (!(other is MEFAssemblyNameAndPath castedOther))
                return false;

            return Equals(castedOther);
        }

        /// <summary>
        /// XOR of the two string hashes, where a null part contributes nothing; records that are
        /// Equal share Name and RelativePath and so get the same value.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 0;
            if (Name != null)
            {
                result ^= Name.GetHashCode();
            }
            if (RelativePath != null)
            {
                result ^= RelativePath.GetHashCode();
            }
            return result;
        }

        public override string ToString()
        {
            return RelativePath ?? "";
        }
        /// <summary>
        /// A null argument throws on other.Name; the object overload filters null out through its
        /// type pattern before calling this.
        /// </summary>
        public bool Equals(MEFAssemblyNameAndPath other)
        {
            if (this.Name != other.Name)
                return false;

            if (this.RelativePath != other.RelativePath)
                return false;

            // 'New' flag itself does not influence equality, since it is just a marker
            return true;
        }

        internal static List<MEFAssemblyNameAndPath> FromRelativePaths(IEnumerable<string> relativePaths)
        {
            List<MEFAssemblyNameAndPath> mefAssemblies = new List<MEFAssemblyNameAndPath>();
            foreach (string relativePath in relativePaths)
            {
                mefAssemblies.Add(new MEFAssemblyNameAndPath
                {
                    Name = Path.GetFileNameWithoutExtension(relativePath),
                    RelativePath = relativePath
                });
            }
            return mefAssemblies;
        }

        /// <summary>
        /// Keeps each item of mefAssemblies whose Name is absent from mefAssembliesToSubstract,
        /// preserving order. A null subtraction list only logs a trace line; Contains then treats
        /// it as empty, so every item is kept. With markNew, the kept items themselves get New set,
        /// so the caller's objects change too.
        /// </summary>
        internal static List<T> Substract<T>(IEnumerable<T> mefAssemblies,
            IEnumerable<MEFAssemblyNameAndPath> mefAssembliesToSubstract, bool markNew)
            where T : MEFAssemblyNameAndPath
        {
            if (mefAssembliesToSubstract == null)
                Trace.WriteLine("  Nothing to substract");

            List<T> result = new List<T>();
            foreach (T mefAssemblyNameAndPath in mefAssemblies)
            {
                if (!Contains(mefAssembliesToSubstract, mefAssemblyNameAndPath))
                {
                    if (markNew)
                        mefAssemblyNameAndPath.New = true;

                    result.Add(mefAssemblyNameAndPath);
                }
            }
            return result;
        }

        /// <summary>
        /// Drops items whose Name matches an assembly referenced by the entry assembly. When
        /// GetEntryAssembly returns null, a plain copy of the input list is returned instead.
        /// </summary>
        internal static List<T> SubstractReferencedAssemblies<T>(IEnumerable<T> mefAssemblies)
            where T : MEFAssemblyNameAndPath
        {
            Assembly application = Assembly.GetEntryAssembly();
            if (application != null)
                return MEFAssemblyNameAndPath.Substract(mefAssemblies, application.GetReferencedAssemblies());

            return new List<T>(mefAssemblies);
        }

        internal static List<T> Substract<T>(IEnumerable<T> mefAssemblies, IEnumerable<AssemblyName> assembliesToSubstract)
            where T : MEFAssemblyNameAndPath
        {
            List<T> result = new List<T>();
            foreach (var mefAssemblyNameAndPath in mefAssemblies)
            {
                // Matching is by name only, through Utils.ContainsByName.
                if (!Utils.ContainsByName(assembliesToSubstract, mefAssemblyNameAndPath.Name))
                    result.Add(mefAssemblyNameAndPath);
            }
            return result;
        }
        
        internal static List<string> GetAllRelativePaths(IEnumerable<MEFAssemblyNameAndPath> mefAssemblies)
        {
            List<string> relativePaths = new List<string>();
            foreach (MEFAssemblyNameAndPath mefAssembly in mefAssemblies)
            {
                relativePaths.Add(mefAssembly.RelativePath);
            }
            return relativePaths;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Compares Name only, so two records with the same Name but different RelativePath count
        /// as contained even though Equals treats them as different. A null list yields false.
        /// </summary>
        protected static bool Contains<T>(IEnumerable<T> mefAssemblies, T mefAssembly)
            where T : MEFAssemblyNameAndPath
        {
            if (mefAssemblies is null)
                return false;

            foreach (T mefAssemblyCompare in mefAssemblies)
            {
                if (mefAssemblyCompare.Name == mefAssembly.Name)
                    return true;
            }
            return false;
        }
        #endregion

        #region Implementation of IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Returns true when the element was consumed; any other name goes to
        /// XmlUtils.HandleUnhandledElement and returns false. Overrides handle their own names
        /// first and fall back here.
        /// </summary>
        protected virtual bool ReadXMLElement(string elementName, XmlReader reader)
        {
            switch (elementName)
            {
                case nameof(Name):
                    Name = reader.ReadString();
                    return true;

                case nameof(RelativePath):
                    RelativePath = reader.ReadString();
                    return true;

                default:
                    XmlUtils.HandleUnhandledElement(reader, elementName, GetType());
                    return false;
            }
        }

        /// <summary>
        /// Read.
        /// </summary>
        /// <param name="reader">XML reader.</param>
        public void ReadXml(XmlReader reader)
        {
            // Dispatches each child element by name. It returns at the first EndElement node the
            // loop reaches, after consuming it with ReadEndElement; if the reader runs out first,
            // the loop simply ends.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        ReadXMLElement(reader.Name, reader);
                        break;

                    case XmlNodeType.EndElement:
                        reader.ReadEndElement();
                        return;
                }
            }
        }

        /// <summary>
        /// Write.
        /// </summary>
        /// <param name="writer">XML Writer.</param>
        public virtual void WriteXml(XmlWriter writer)
        {
            // Null properties are skipped rather than written empty, so after a round trip they
            // stay null instead of becoming "".
            if (Name != null)
            {
                writer.WriteElementString(nameof(Name), Name);
            }
            if (RelativePath != null)
            {
                writer.WriteElementString(nameof(RelativePath), RelativePath);
            }
        }
        #endregion
    }
}
