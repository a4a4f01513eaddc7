/*
 * Holds a saved selection state for a group of MEF assemblies, identified by directory and
 * assembly names, and uses those groups to turn a plain assembly list into selectable entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


using WELRORA.SharedClasses;

using WELRORA.SharedClasses.Extensions;
using WELRORA.CoreCondorSigma;
using System.Xml.Schema;
using WELRORA.UtilsManaged;
using System.Xml.Serialization;
using System.ComponentModel.Composition.Primitives;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    internal class MefOptionalComponentLocation
    {
        public bool IsSelected;
        public string Directory;
        public List<string> Names;

        /// <summary>
        /// The first location whose Names contains the assembly's Name decides the result; an
        /// assembly found in no location is unselected.
        /// </summary>
        private static bool WasAssemblySelected(MefAssemblyNameAndPath mefAssembly,
                                                  IEnumerable<MefOptionalComponentLocation> previousSelections)
        {
            foreach (MefOptionalComponentLocation previousSelection in previousSelections)
            {
                if (previousSelection.Names.Contains(mefAssembly.Name))
                {
                    return previousSelection.IsSelected;
                }
            }
            return false;
        }

        /// <summary>
        /// Does the same job as SelectableMefAssemblyNameAndPath.TakePreviousSelectionIntoAccount,
        /// but looks up by location groups instead of per assembly, and returns new copies.
        /// </summary>
        internal static List<SelectableMefAssemblyNameAndPath> TakePreviousSelectionIntoAccount(IEnumerable<MefAssemblyNameAndPath> mefAssemblies,
                                                                                                    IEnumerable<MefOptionalComponentLocation> previousSelections)
        {
            List<SelectableMefAssemblyNameAndPath> selectableAssemblies = new List<SelectableMefAssemblyNameAndPath>();
            foreach (MefAssemblyNameAndPath mefAssembly in mefAssemblies)
            {
                selectableAssemblies.Add(new SelectableMefAssemblyNameAndPath(mefAssembly)
                {
                    IsSelected = WasAssemblySelected(mefAssembly, previousSelections),
                });
            }
            return selectableAssemblies;
        }

        /// <summary>
        /// Names is left out, so two locations in one directory print alike.
        /// </summary>
        public override string ToString()
        {
            return
                       $"{nameof(IsSelected)}: {IsSelected,5}, " +
                       $"{nameof(Directory)}: '{Directory}'";
        }
	}
}
