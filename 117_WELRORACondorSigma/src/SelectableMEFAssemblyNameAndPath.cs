/*
 * Extends the module record with a selection flag, a group name and a description, and provides
 * helpers that fill and use them. Descriptions and group names come from assembly attributes, read
 * by loading each module file relative to the calling application's directory.
 * TakePreviousSelectionIntoAccount carries IsSelected over from an earlier list by Name, and
 * GetSelectedRelativePaths returns the paths that ended up selected. A lookup table maps lowercase
 * digital IO consumer names to component name suffixes; the matching optional modules are switched
 * on in place and returned. XML reading and writing add the three new elements to the base ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public class SelectableMEFAssemblyNameAndPath : MEFAssemblyNameAndPath
    {
        #region Properties
        public bool IsSelected { get; set; }
        public string GroupName { get; set; }
        public string Description { get; set; }
        #endregion

        #region Construction / Destruction
        public SelectableMEFAssemblyNameAndPath()
        {
        }

        /// <summary>
        /// Copies Name, RelativePath and New only; IsSelected, GroupName and Description start at
        /// their defaults.
        /// </summary>
        public SelectableMEFAssemblyNameAndPath(MEFAssemblyNameAndPath other)
            : base(other)
        {
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Loads each module from the directory of pathToCallingApplication plus its RelativePath;
        /// e.g. "C:\App\app.exe" with "Mods\Foo.dll" gives "C:\App\Mods\Foo.dll". Load errors are
        /// not caught here and stop the loop for the remaining entries. Description becomes "" when
        /// its attribute is missing, whereas GroupName is left unchanged in that case.
        /// </summary>
        internal static void FillOutDescriptionAndGroupName(string pathToCallingApplication, IEnumerable<SelectableMEFAssemblyNameAndPath> selectableMefAssemblies)
        {
            foreach (SelectableMEFAssemblyNameAndPath selectableMefAssembly in selectableMefAssemblies)
            {
                string pathToGetAttributedDescription = Path.GetDirectoryName(pathToCallingApplication);
                Assembly mefModuleAsAssembly 
                    = Assembly.LoadFile(
                        Path.GetFullPath(
                            Path.Combine(pathToGetAttributedDescription, selectableMefAssembly.RelativePath)));

                AssemblyDescriptionAttribute descriptionAttribute = Attribute.GetCustomAttribute(
                    mefModuleAsAssembly, typeof(AssemblyDescriptionAttribute)) as AssemblyDescriptionAttribute;
                selectableMefAssembly.Description = descriptionAttribute?.Description ?? "";

                AssemblyGroupNameAttribute groupNameAttribute = Attribute.GetCustomAttribute(mefModuleAsAssembly, typeof(AssemblyGroupNameAttribute)) as AssemblyGroupNameAttribute;
                if (groupNameAttribute != null)
                    selectableMefAssembly.GroupName = groupNameAttribute.GroupName;
            }
        }

        /// <summary>
        /// The first entry with a matching Name decides. A name missing from the list yields false,
        /// so a module without a previous entry starts unselected.
        /// </summary>
        private static bool GetSelected(string assemblyName, IEnumerable<SelectableMEFAssemblyNameAndPath> selectableMEFAssembliesNameAndPath)
        {
            foreach (SelectableMEFAssemblyNameAndPath selectableMEFAssemblyNameAndPath in selectableMEFAssembliesNameAndPath)
            {
                if (assemblyName == selectableMEFAssemblyNameAndPath.Name)
                {
                    return selectableMEFAssemblyNameAndPath.IsSelected;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds new objects, one per mefAssemblies item in order, rather than changing the input.
        /// GroupName and Description are not carried over and stay null here.
        /// </summary>
        internal static List<SelectableMEFAssemblyNameAndPath> TakePreviousSelectionIntoAccount(
            IEnumerable<MEFAssemblyNameAndPath> mefAssemblies, IEnumerable<SelectableMEFAssemblyNameAndPath> previousSelections)
        {
            List<SelectableMEFAssemblyNameAndPath> result = new List<SelectableMEFAssemblyNameAndPath>();
            foreach (MEFAssemblyNameAndPath assemblyNameAndPath in mefAssemblies)
            {
                SelectableMEFAssemblyNameAndPath newSelectableAssemblyNameAndPath
                    = new SelectableMEFAssemblyNameAndPath(assemblyNameAndPath)
                    {
                        IsSelected = GetSelected(assemblyNameAndPath.Name, previousSelections),
                    };
                result.Add(newSelectableAssemblyNameAndPath);
            }
            return result;
        }

        public static List<string> GetSelectedRelativePaths(IEnumerable<SelectableMEFAssemblyNameAndPath> mefAssemblies)
        {
            List<string> relativePaths = new List<string>();
            foreach (SelectableMEFAssemblyNameAndPath mefAssembly in mefAssemblies)
            {
                if (mefAssembly.IsSelected)
                    relativePaths.Add(mefAssembly.RelativePath);
            }
            return relativePaths;
        }
        #endregion

        #region Overrides of Object
        /// <summary>
        /// The ",5" alignment pads the flag to width five, e.g. "IsSelected:  True, GroupName: 'G',
        /// Description: '', Mods\Foo.dll".
        /// </summary>
        public override string ToString()
        {
            string additionalToString =
                $"{nameof(IsSelected)}: {IsSelected,5}, " +
                $"{nameof(GroupName)}: '{GroupName}', " +
                $"{nameof(Description)}: '{Description}', " +
                $"{base.ToString()}";

            return additionalToString;
        }
        #endregion

        #region Overrides of MEFAssemblyNameAndPath

        protected override bool ReadXMLElement(string elementName, XmlReader reader)
        {
            switch (elementName)
            {
                case nameof(IsSelected):
                    // bool.Parse accepts "True" or "False" in any case and throws FormatException
                    // for any other text; WriteXml produces this text through bool.ToString.
                    IsSelected = bool.Parse(reader.ReadString());
                    return true;

                case nameof(GroupName):
                    GroupName = reader.ReadString();
                    return true;

                case nameof(Description):
                    Description = reader.ReadString();
                    return true;

                default:
                    return base.ReadXMLElement(elementName, reader);
            }
        }

        /// <summary>
        /// IsSelected is always written, while a null GroupName or Description is skipped. The
        /// derived elements come before the base ones, which ReadXml accepts because it dispatches
        /// by element name, not by position.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString(nameof(IsSelected), IsSelected.ToString());
            if (GroupName != null)
            {
                writer.WriteElementString(nameof(GroupName), GroupName);
            }
            if (Description != null)
            {
                writer.WriteElementString(nameof(Description), Description);
            }
            // this base class writes out the XML of all common properties
            base.WriteXml(writer);
        }

        /// <summary>
        /// Returns whether the consumer maps to a MEF component that should be activated, and sets
        /// the out value on every non-throwing branch. The case labels are lowercase, so callers
        /// must pass lowercase names. Unknown names throw BackwardCompatibiltyDigitalIoException,
        /// which GetCorrespondingMEFAssembliesNameAndPathNotYetSelected catches per name.
        /// </summary>
        private static bool NameDigitalIoConsumerToComponentSubdir(string lowerCaseNameDigitalIoConsumer, out string lowerCaseComponentSubDir)
        {
            switch (lowerCaseNameDigitalIoConsumer)
            {
                case "controlbuzzer":
                    lowerCaseComponentSubDir = "Buzzer".ToLower();
                    return false; // Buzzer is not a MEF component. We can ignore this.

                case "triggerbydigitalinput":
                    lowerCaseComponentSubDir = lowerCaseNameDigitalIoConsumer;
                    return false; // this is no mef component but a trigger type

                case "triggerdigitaloutputimpl":
                    lowerCaseComponentSubDir = "TriggerDigitalOutput".ToLower();
                    return false; // according to UseTriggerDigitalOutput and digitalIOConsumers this does not becomes activated

                case "leadframehandlingmoduleimpl":
                    lowerCaseComponentSubDir = "LeadframeHandlingModuleAdjustable".ToLower();
                    return false; // according to UseTriggerDigitalOutput and digitalIOConsumers this does not becomes activated
                    
                case "cleantoolwithairimpl":
                    lowerCaseComponentSubDir = "CleanToolWithAir".ToLower();
                    return true; 
                    
                case "contactlessjawcleanerimpl":
                    lowerCaseComponentSubDir = "ContactLessCavityCleaner".ToLower();
                    return true;

                // Both consumers share one suffix, so whichever comes second in a request finds
                // that module already selected and adds nothing.
                case "vacuumimpl":
                case "airvalveimpl":
                    lowerCaseComponentSubDir = "vacuumondigitalio".ToLower();
                    return true; 

                case "wafercleaner":
                case "wafertablemarki":
                case "wafertablemarkii":
                case "simplestacklight":
                case "waferpusher":
                    lowerCaseComponentSubDir = lowerCaseNameDigitalIoConsumer;
                    return true;

                default:
                    throw new BackwardCompatibiltyDigitalIoException("No digitalIOConsumer named '" + lowerCaseNameDigitalIoConsumer + "' found in lookup table", ApplicationErrors.FailedToDetermineDigitalIOConsumerName);
            }
        }

        /// <summary>
        /// Uses only the first module whose file name, lowercased and without extension, ends with
        /// the suffix; e.g. "Mods\Foo.CleanToolWithAir.dll" becomes "foo.cleantoolwithair" and
        /// matches "cleantoolwithair". That module is marked selected in the caller's list and
        /// returned. If it was already selected, the result is null, even when a later entry would
        /// also match. No match at all throws.
        /// </summary>
        private static SelectableMEFAssemblyNameAndPath GetCorrespondingMEFAssemblyNameAndPathIfNotYetSelected(IEnumerable<SelectableMEFAssemblyNameAndPath> mefAssemblies, string lowerCaseComponentSubDir)
        {
            foreach (SelectableMEFAssemblyNameAndPath mefAssembly in mefAssemblies)
            {
                if (Path.GetFileNameWithoutExtension(mefAssembly.RelativePath).ToLower().EndsWith(lowerCaseComponentSubDir))
                {
                    if (!mefAssembly.IsSelected)
                    {
                        mefAssembly.IsSelected = true;
                        Trace.WriteLine("  Activating '" + mefAssembly.RelativePath + "'");
                        return mefAssembly;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            throw new BackwardCompatibiltyDigitalIoException("Cannot find directory with '" + lowerCaseComponentSubDir + "' in path in directories with MEF modules", ApplicationErrors.FailedToDetermineDigitalIOConsumerName);
        }

        /// <summary>
        /// Collects only the modules newly switched on by this call, in the order of the consumer
        /// names; modules that were already selected are left out but stay selected. A lookup or
        /// match failure for one name is passed to Utils.HandleException, and the remaining names
        /// are still processed. Other exception types propagate.
        /// </summary>
        internal static List<SelectableMEFAssemblyNameAndPath> GetCorrespondingMEFAssembliesNameAndPathNotYetSelected(IEnumerable<SelectableMEFAssemblyNameAndPath> mefAssembliesOptional, IEnumerable<string> lowerCaseNamesDigitalIOConsumers)
        {
            Utils45.LogFunctionCall("");
            List<SelectableMEFAssemblyNameAndPath> selectableMEFAssembliesNameAndPathsToBeActivated = new List<SelectableMEFAssemblyNameAndPath>();
            foreach (string lowerCaseNameDigitalIoConsumer in lowerCaseNamesDigitalIOConsumers)
            {
                try
                {
                    string lowerCaseComponentSubDir;
                    if (NameDigitalIoConsumerToComponentSubdir(lowerCaseNameDigitalIoConsumer, out lowerCaseComponentSubDir))
                    {
                        SelectableMEFAssemblyNameAndPath selectableMEFAssembliesNameAndPathActivate = GetCorrespondingMEFAssemblyNameAndPathIfNotYetSelected(mefAssembliesOptional, lowerCaseComponentSubDir);
                        if (selectableMEFAssembliesNameAndPathActivate != null)
                        {
                            selectableMEFAssembliesNameAndPathsToBeActivated.Add(selectableMEFAssembliesNameAndPathActivate);
                        }
                    }
                }
                catch (BackwardCompatibiltyDigitalIoException exception)
                {
                    Utils.HandleException(exception, false);
                }
            }
            return selectableMEFAssembliesNameAndPathsToBeActivated;
        }
        #endregion
    }
}
