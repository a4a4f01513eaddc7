/*
 * Builds, filters, compares and XML-serialises lists of MEF assembly entries, each a Name plus a
 * path relative to the application. GetSelectableMefAssemblies scans catalog locations into
 * entries, Subtract and Contains filter them by Name, TakePreviousSelectionIntoAccount carries
 * IsSelected flags over from an earlier list, and GetSelectedRelativePaths turns the selected
 * entries back into paths. For XML, ReadXml hands each child element to the virtual
 * ReadXMLElement, and the selectable subclass handles its own elements before deferring to the
 * base. A backward-compatibility block maps lower-case digital IO consumer names to file-name
 * suffixes and switches the matching entries on in the list passed in.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ComponentModel.Composition.Hosting;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.CoreCondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Extensions;
using System.ComponentModel.Composition.Primitives;

using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
	#region ------------------------------MEF Assembly System----------------------------

	/// <summary>
	/// Used for representing what assemblies are to be loaded
	/// </summary>
	public class MefAssemblyNameAndPath : IXmlSerializable, IEquatable<MefAssemblyNameAndPath>
	{
        public string Name { get; set; }

        private string _relativePath;
        public string RelativePath
        {
            get { return _relativePath; }
            set
            {
                if (_relativePath != value)
                {
                    _relativePath = value;
                }
            }
        }
        /// <summary>
        /// Set to true only by Subtract with markNew. Neither WriteXml writes it, so it is lost on
        /// an XML round trip.
        /// </summary>
        public bool New { get; private set; }

        #region  Constructors

        public MefAssemblyNameAndPath() { }

		/// <summary>
		/// Copies only the three base fields. A SelectableMefAssemblyNameAndPath passed here keeps
		/// neither its IsSelected, GroupName nor Description, which is why
		/// TakePreviousSelectionIntoAccount sets IsSelected again afterwards.
		/// </summary>
		public MefAssemblyNameAndPath(MefAssemblyNameAndPath other)
		{
			Name = other.Name;
			RelativePath = other.RelativePath;
            this.New = other.New;
        }

        #endregion

        /// <summary>
        /// Each path in assemblyPaths is opened as its own catalog, and every assembly it holds
        /// becomes an entry with a path relative to absUri. A failing path is reported and skipped,
        /// so the result can be partial or empty. Duplicates across paths are not removed.
        /// </summary>
        internal static List<MefAssemblyNameAndPath> GetSelectableMefAssemblies(IEnumerable<string> assemblyPaths, Uri absUri)
        {
            List<MefAssemblyNameAndPath> mefAssemblies = new List<MefAssemblyNameAndPath>();

            foreach (string mefAssemblyPath in assemblyPaths)
            {
                try
                {
                    using (AggregateCatalog mefCatalog = LocalMefUtils.GetCatalog(mefAssemblyPath))
                    {
                        List<Assembly> catalogAssemblies =
                            mefCatalog.GetAllAssemblies();



                        // A null assembly list adds nothing for this path.
                        if (catalogAssemblies != null)
                        {
                            foreach (string mefAssemblyRelPath in catalogAssemblies.AssembliesToRelativePaths(absUri))
                            {
                                // Entries are created as the selectable subtype but typed as the
                                // base, so callers can later downcast them. Name is the file name
                                // without its last extension, e.g. "Modules\A.B.dll" gives "A.B".
                                mefAssemblies.Add(
                                (MefAssemblyNameAndPath)new SelectableMefAssemblyNameAndPath()
                                {
                                    Name = Path.GetFileNameWithoutExtension(mefAssemblyRelPath),
                                    RelativePath = mefAssemblyRelPath,
                                });
                            }
                        }
                    }
                }
                catch (BadImageFormatException exceptionCaught)
                when (Path.GetFileName(exceptionCaught.FileName) == "WELRORA.Communications.dll")
                {
                    // ignore this
                    // seems to occur from time to time
                }
                catch (Exception exception)
                {
                    // Any other failure is reported with the offending path, and the loop
                    // continues with the next path.
                    Utils.ReportError((ApplicationException)new CondorSigmaException(
                        "Cannot get selectable MEF assembly from '" + mefAssemblyPath + "'",
                        ApplicationErrors.Unknown, exception));
                }
            }
            return mefAssemblies;
        }
        /// <summary>
        /// Any object that is not a MefAssemblyNameAndPath gives false, and so does null. Subtypes
        /// compare only by the two base fields.
        /// </summary>
        public override bool Equals(object other)
		{   
			if (!(other is MefAssemblyNameAndPath))
			{
				return false;
			}

			return this.Equals((MefAssemblyNameAndPath)other);
		}

		/// <summary>
		/// Hashes the same two fields that Equals compares, so equal entries hash alike. A null
		/// field adds nothing to the XOR.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = 0;
			if (Name != null)
			{
				hashCode ^= Name.GetHashCode();
			}
			if (RelativePath != null)
			{
				hashCode ^= RelativePath.GetHashCode();
			}

			return hashCode;
		}

		public override string ToString()
		{
            return RelativePath ?? "";
		}

		#region IEquatable implementation
		/// <summary>
		/// Both Name and RelativePath must match with ordinal string equality. This is stricter
		/// than Contains, which matches on Name alone.
		/// </summary>
		public bool Equals(MefAssemblyNameAndPath other)
		{
			if (Name != other.Name)
			{
				return false;
			}

			if (RelativePath != other.RelativePath)
			{
				return false;
			}

			return true;
		}
		#endregion

		/// <summary>
		/// Wraps plain relative paths into unselected entries, deriving Name the same way as
		/// GetSelectableMefAssemblies.
		/// </summary>
		internal static List<MefAssemblyNameAndPath> FromRelativePaths(IEnumerable<string> relativePaths)
		{
			List<MefAssemblyNameAndPath> returnValue = new List<MefAssemblyNameAndPath>();
			foreach (string relativePath in relativePaths)
			{
				returnValue.Add(new MefAssemblyNameAndPath()
				{
					Name = Path.GetFileNameWithoutExtension(relativePath),
					RelativePath = relativePath
				});
			}
			return returnValue;
		}

		/// <summary>
		/// Keeps the items whose Name is absent from mefAssembliesToSubtract. With a null list
		/// nothing is removed, because Contains returns false, and only a trace line notes it.
		/// </summary>
		internal static List<T> Subtract<T>(IEnumerable<T> mefAssemblies,
            IEnumerable<MefAssemblyNameAndPath> mefAssembliesToSubtract, bool markNew)
			where T : MefAssemblyNameAndPath
		{
			if (mefAssembliesToSubtract == null)
			{
				Trace.WriteLine("  " + "Nothing to subtract");
			}

			List<T> returnValue = new List<T>();

			foreach (T item in mefAssemblies)
			{
                if (!Contains(mefAssembliesToSubtract, item))
                {
                    // markNew changes the caller's own instances, since the returned list holds
                    // the same references.
                    if (markNew)
                        item.New = true;
					returnValue.Add(item);
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Same filter as above, but against loaded AssemblyName values through ContainsByName, and
		/// without any New marking.
		/// </summary>
		internal static List<T> Subtract<T>(IEnumerable<T> mefAssemblies, IEnumerable<AssemblyName> assembliesToSubtract)
			where T : MefAssemblyNameAndPath
		{
			List<T> returnValue = new List<T>();

			foreach (T item in mefAssemblies)
			{
                if (!assembliesToSubtract.ContainsByName(item.Name))
                {
					returnValue.Add(item);
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Keeps the input order and includes null RelativePath values as they are.
		/// </summary>
		internal static List<string> GetAllRelativePaths(IEnumerable<MefAssemblyNameAndPath> mefAssemblies)
		{
			List<string> paths = new List<string>();
			foreach (MefAssemblyNameAndPath item in mefAssemblies)
			{
				paths.Add(item.RelativePath);
			}
			return paths;
		}

        /// <summary>
        /// Name-only match; a null collection counts as containing nothing.
        /// </summary>
        protected static bool Contains<T>(IEnumerable<T> mefAssemblies, T mefAssembly) 
            where T : MefAssemblyNameAndPath
        {
            if (mefAssemblies == null) { return false; }

            foreach (T selectable in mefAssemblies)
			{
				if (selectable.Name == mefAssembly.Name)
                {
					return true;
				}
			}
			return false;
		}


		#region IXmlSerializable implementation

		/// <summary>
		/// Returning null is the usual IXmlSerializable answer when no schema is supplied.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}

        /// <summary>
        /// Reads one known element into a property and returns true. Subclasses override it to add
        /// their own elements and fall back to this method.
        /// </summary>
        protected virtual bool ReadXMLElement(string elementName, XmlReader reader)
        {
            switch (elementName)
            {
                case "Name":
                    this.Name = reader.ReadString();
                    return true;

                case "RelativePath":
                    this.RelativePath = reader.ReadString();
                    return true;
                default:
                    // we don't know that element but the lower class may handle it
                    XmlUtils.HandleUnhandledElement(reader, elementName, this.GetType(), false, true);
                    return false;
            }
        }

        /// <summary>
        /// Reads child elements until the first end element, consumes that end element and returns.
        /// Elements nested deeper than one level are still each passed to ReadXMLElement.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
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
        /// Null properties are skipped, so such a field reads back as null.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            if (Name != null)
            {
                writer.WriteElementString("Name", Name);
            }
            if (RelativePath != null)
            {
                writer.WriteElementString("RelativePath", RelativePath);
            }
        }
		#endregion
	}

	public class SelectableMefAssemblyNameAndPath : MefAssemblyNameAndPath
	{
        public bool IsSelected { get; set; }
		public string GroupName { get; set; }
		public string Description { get; set; }

        public SelectableMefAssemblyNameAndPath() { }
        public SelectableMefAssemblyNameAndPath(MefAssemblyNameAndPath other) : base(other) { }

        /// <summary>
        /// Resolves each RelativePath against the calling application's directory, e.g.
        /// "C:\App\app.exe" with "Modules\A.dll" gives "C:\App\Modules\A.dll", then loads that file
        /// and copies its attributes.
        /// </summary>
        internal static void FillOutDescriptionAndGroupName(
            string pathToCallingApplication,
            IEnumerable<SelectableMefAssemblyNameAndPath> selectableMefAssemblies)
        {
            string dir = Path.GetDirectoryName(pathToCallingApplication);

            foreach (SelectableMefAssemblyNameAndPath selectable in selectableMefAssemblies)
            {
                string assemblyFilePath = Path.GetFullPath(Path.Combine(dir, selectable.RelativePath));

                try
                {
                    Assembly assembly = Assembly.LoadFile(assemblyFilePath);

                    AssemblyDescriptionAttribute attribute =
                        Attribute.GetCustomAttribute(assembly, typeof(AssemblyDescriptionAttribute), false) as AssemblyDescriptionAttribute;

                    // A missing description attribute clears Description to null.
                    selectable.Description = attribute?.Description;

                    AssemblyGroupNameAttribute groupNameAttribute =
                        Attribute.GetCustomAttribute(assembly, typeof(AssemblyGroupNameAttribute), false) as AssemblyGroupNameAttribute;

                    // GroupName is only overwritten when the attribute exists, so an earlier value
                    // survives otherwise.
                    if (groupNameAttribute != null)
                    {
                        selectable.GroupName = groupNameAttribute.GroupName;
                    }

                }
                catch (FileNotFoundException fileNotFoundException)
                {
                    // Only a missing file is caught here; other load errors propagate to the
                    // caller.
                    Utils.HandleException(new CoreCondorSigmaException("Cannot open '" + assemblyFilePath + "'",
                        default(WELRORA.CoreCondorSigma.ApplicationErrors), fileNotFoundException), false);
                }
            }
        }

        /// <summary>
        /// The first previous entry with the same Name decides, and an unknown name counts as not
        /// selected.
        /// </summary>
        private static bool GetSelected(string assemblyName, IEnumerable<SelectableMefAssemblyNameAndPath> selectableMEFAssembliesNameAndPath)
        {
            foreach (SelectableMefAssemblyNameAndPath previousSelection in selectableMEFAssembliesNameAndPath)
            {
                if (assemblyName == previousSelection.Name)
                {
                    return previousSelection.IsSelected;
                }
            }
            return false;  
        }

        /// <summary>
        /// Returns new copies rather than changing the inputs. GroupName and Description are not
        /// carried over and must be filled in again.
        /// </summary>
        internal static List<SelectableMefAssemblyNameAndPath> TakePreviousSelectionIntoAccount(IEnumerable<MefAssemblyNameAndPath> mefAssemblies,
                                                                                       IEnumerable<SelectableMefAssemblyNameAndPath> previousSelections)
        {
            List<SelectableMefAssemblyNameAndPath> selectableAssemblies = new List<SelectableMefAssemblyNameAndPath>();
            foreach (MefAssemblyNameAndPath mefAssembly in mefAssemblies)
            {                    
                selectableAssemblies.Add(new SelectableMefAssemblyNameAndPath(mefAssembly)
                {
                    IsSelected = GetSelected(mefAssembly.Name, previousSelections),
                });
            }
            return selectableAssemblies;
        }

        /// <summary>
        /// Keeps the input order of the selected entries.
        /// </summary>
        public static List<string> GetSelectedRelativePaths(IEnumerable<SelectableMefAssemblyNameAndPath> mefAssemblies)
        {
			var paths = new List<string>();
			foreach (SelectableMefAssemblyNameAndPath item in mefAssemblies)
			{
                if (item.IsSelected)
                {
					paths.Add(item.RelativePath);
				}
			}
			return paths;
		}

        /// <summary>
        /// The {1,5} alignment pads the flag to five characters, e.g. " True" and "False", so lines
        /// stay aligned in traces.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}: {1,5}, {2}: '{3}', {4}: '{5}', {6}",
                nameof(IsSelected), IsSelected,
                nameof(GroupName), GroupName,
                nameof(Description), Description,
                base.ToString());
        }

        /// <summary>
        /// Element names match the property names through nameof, which mirrors how WriteXml writes
        /// them.
        /// </summary>
        protected override bool ReadXMLElement(string elementName, XmlReader reader)
        {
            switch (elementName)
            {
                case nameof(IsSelected):
                    // Boolean.Parse accepts "True" or "False" in any case and throws on other
                    // text.
                    this.IsSelected = Boolean.Parse(reader.ReadString());
                    return true;

                case nameof(GroupName):
                    this.GroupName = reader.ReadString();
                    return true;

                case nameof(Description):
                    this.Description = reader.ReadString();
                    return true;
                default:
                    // this element was not specified here, but MayBe in the lowwr class
                    return base.ReadXMLElement(elementName, reader);
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
			// IsSelected is always written, while the optional strings are written only when
			// non-null.
			writer.WriteElementString(nameof(IsSelected), IsSelected.ToString());
            if (this.GroupName != null)
				writer.WriteElementString(nameof(GroupName), this.GroupName);
            if (this.Description != null)
				writer.WriteElementString(nameof(Description), this.Description);

			// write out the elements from the base class
			base.WriteXml(writer);
        }

        // ----- BACKWARDS COMPATIBILTY METHODS
        #region BackwardsCompliance

        /// <summary>
        /// This maps the variable nameDigitalIOComponent, which is defined in the Sigma.DeviceCooperation.ini
        /// The mapping links these components with the name-Subdirectories of the asseblies,
        /// </summary>
        /// <returns>TRUE, if backwards compatibilty needed includes a MEF assembly</returns>
        private static bool NameDigitalIoConsumerToComponentSubdir(string lowerCaseNameDigitalIoConsumer, out string lowerCaseComponentSubDir)
        {
            // Returns true when the consumer needs a MEF assembly switched on; the out value is
            // the lower-case file-name suffix to look for. For example, "vacuumimpl" gives
            // "vacuumondigitalio" and true, while "controlbuzzer" gives "buzzer" and false.
            switch (lowerCaseNameDigitalIoConsumer)
            {
                case "controlbuzzer":
                    lowerCaseComponentSubDir = "Buzzer".ToLower();
                    return false;
                case "triggerbydigitalinput":
                    lowerCaseComponentSubDir = lowerCaseNameDigitalIoConsumer;
                    return false;
                case "triggerdigitaloutputimpl":
                    lowerCaseComponentSubDir = "TriggerDigitalOutput".ToLower();
                    return false;
				case "leadframehandlingmoduleimpl":
					lowerCaseComponentSubDir = "LeadframeHandlingModuleAdjustable".ToLower();
					return false;
                case "cleantoolwithairimpl":
                    lowerCaseComponentSubDir = "CleanToolWithAir".ToLower();
                    return true;
                case "contactlessjawcleanerimpl":
                    lowerCaseComponentSubDir = "ContactLessCavityCleaner".ToLower();
                    return true;
                case "vacuumimpl":
                case "airvalveimpl":
                    lowerCaseComponentSubDir = "VacuumOnDigitalIO".ToLower();
                    return true;
                case "wafercleaner":
                case "wafertablemarki":
                case "wafertablemarkii":
                case "simplestacklight":
                case "waferpusher":
                    lowerCaseComponentSubDir = lowerCaseNameDigitalIoConsumer;
                    return true;
                default:
                    // Any unknown consumer name throws, and the message contains that name;
                    // GetCorrespondingMEFAssembliesNameAndPathNotYetSelected relies on this when
                    // filtering.
                    throw new BackwardCompatibiltyDigitalIoException(
                              "No digitalIOConsumer named '" + lowerCaseNameDigitalIoConsumer + "' found in lookup table",
                              ApplicationErrors.BackwardCompatibiltyDigitalIoException);
            }
        }

        /// <summary>
        /// Looks within the MefAssemblies for the one that ends e.g. with "wafertable". Then ensures that this MefAssembly
        /// is selected and returns the updated MefAssembly
        /// </summary>
        /// <exception cref="BackwardCompatibiltyDigitalIoException">Cannot find directory with '" + lowerCaseComponentSubDir + "' in path in directories with MEF modules</exception>
        private static SelectableMefAssemblyNameAndPath GetCorrespondingMEFAssemblyNameAndPathIfNotYetSelected(
            IEnumerable<SelectableMefAssemblyNameAndPath> mefAssemblies,
            string lowerCaseComponentSubDir)
        {
            // Only the first entry whose file name ends with the suffix is considered. The match
            // uses the file name without extension, lower-cased.
            foreach (SelectableMefAssemblyNameAndPath selectableMefAssembly in mefAssemblies)
            {
                if (Path.GetFileNameWithoutExtension(selectableMefAssembly.RelativePath).ToLower().EndsWith(lowerCaseComponentSubDir))
                {
                    // Selecting changes the caller's entry in place. The same entry is also
                    // returned so it can be collected as newly selected.
                    if (!selectableMefAssembly.IsSelected)
                    {
                        selectableMefAssembly.IsSelected = true;
                        Trace.WriteLine("  " + "Activating '" + selectableMefAssembly.RelativePath + "'");
                        return selectableMefAssembly;
                    }
                    // An already selected match returns null, so it is not counted as newly
                    // selected.
                    return null;
                }
            }
                // Reached when no entry matches the suffix at all.
                throw new BackwardCompatibiltyDigitalIoException(
                    "Cannot find directory with '" + lowerCaseComponentSubDir + "'" + " in path in directories with MEF modules",
                    ApplicationErrors.BackwardCompatibiltyDigitalIoException);      
        }

        /// <summary>
        /// Mapping from names of DigitalIoConsumers onto the directory substring where the Mef Assembly are loc
        /// The the MefAssemblies are selected accordingly
        /// </summary>
        internal static List<SelectableMefAssemblyNameAndPath> GetCorrespondingMEFAssembliesNameAndPathNotYetSelected(
            IEnumerable<SelectableMefAssemblyNameAndPath> mefAssembliesOptional,
            IEnumerable<string> lowerCaseNamesDigitalIOConsumers)
        {
            Utils45.LogFunctionCall("", nameof(GetCorrespondingMEFAssembliesNameAndPathNotYetSelected));

            List<SelectableMefAssemblyNameAndPath> newlySelectedMefAssemblies = new List<SelectableMefAssemblyNameAndPath>();
            // determine whether we have a configuration from an earlier version, which does not consider MEF directories
            foreach (string lowerCaseNameDigitalIOConsumer in lowerCaseNamesDigitalIOConsumers)
            {
                // Each consumer is handled on its own, so one failing name does not stop the
                // others. Exceptions of other types still propagate.
                try
				{
					// When the mapping returns false, nothing is selected for that consumer.
					if (NameDigitalIoConsumerToComponentSubdir(lowerCaseNameDigitalIOConsumer, out string lowerCaseComponentSubDir))
					{
						SelectableMefAssemblyNameAndPath newlySelectedModule = 
                            GetCorrespondingMEFAssemblyNameAndPathIfNotYetSelected(mefAssembliesOptional, lowerCaseComponentSubDir);

                        if (newlySelectedModule != null) 
                            newlySelectedMefAssemblies.Add(newlySelectedModule);
					}
				}
				catch (BackwardCompatibiltyDigitalIoException e) when (e.Message.Contains("workholderforleadframesautoadjustable"))
				{
				}
                catch (BackwardCompatibiltyDigitalIoException e)
                {
                    // Any other mapping or lookup failure is passed on as an exception, and the
                    // loop goes on with the next consumer.
                    Utils.HandleException(e, false);
                }
            }
                
            // Holds only entries this call switched on. Every switch also shows in
            // mefAssembliesOptional itself.
            return newlySelectedMefAssemblies;
        }

        #endregion
    }

	#endregion
}
