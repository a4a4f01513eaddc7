namespace WELRORA.CondorSigma
{
    using System.Collections.Generic;

    /// <summary>
    /// Information for a set of MEF subassemblies, for if they are selected or not and under which path they all reside
    /// </summary>
    internal class MEFOptionalComponentLocation
    {
        /// <summary>
        /// True if the set is selected
        /// </summary>
        public bool IsSelected;
        /// <summary>
        /// Directory (absolute path) under which all files in <see cref="Names"/> reside.
        /// </summary>
        public string Directory;
        /// <summary>
        /// List of assembly names in that directory that all reside under <see cref="Directory"/>
        /// </summary>
        public List<string> Names;

        /// <summary>
        /// Check if assembly was selected in a list
        /// </summary>
        /// <param name="mefAssembly"></param>
        /// <param name="previousSelections">The list of selections</param>
        /// <returns>True if was selected</returns>
        private static bool WasAssemblySelected(MEFAssemblyNameAndPath mefAssembly, IEnumerable<MEFOptionalComponentLocation> previousSelections)
        {
            // The first set listing the name decides, even if later sets list it too. An assembly
            // found in no set counts as not selected. Every set must have non-null Names.
            foreach (MEFOptionalComponentLocation omefSection in previousSelections)
            {
                if (omefSection.Names.Contains(mefAssembly.Name))
                {
                    return omefSection.IsSelected;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes a list of assemblies and details on which assemblies are selected and returns a list of booleans for which assemblies are selected and which not
        /// </summary>
        /// <param name="mefAssemblies">The list of assemblies</param>
        /// <param name="previousSelections">Details on the set of selections of all assemblies</param>
        /// <returns>List of booleans in order of <paramref name="mefAssemblies"/>, for if they were selected or not</returns>
        internal static List<SelectableMEFAssemblyNameAndPath> TakePreviousSelectionIntoAccount(IEnumerable<MEFAssemblyNameAndPath> mefAssemblies, IEnumerable<MEFOptionalComponentLocation> previousSelections)
        {
            // The result has one entry per input assembly, duplicates included, in input order.
            var ret = new List<SelectableMEFAssemblyNameAndPath>();
            foreach (MEFAssemblyNameAndPath mefAssembly in mefAssemblies)
            {
                ret.Add(new SelectableMEFAssemblyNameAndPath(mefAssembly) { IsSelected = WasAssemblySelected(mefAssembly, previousSelections) });
            }
            return ret;
        }

        public override string ToString()
        {
            // The width of 5 right-aligns the flag, so True and False line up in logs.
            return $"{nameof(IsSelected)}: {IsSelected,5}, {nameof(Directory)}: '{Directory}'";
        }
    }
}
