using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using WELRORA.UtilsManaged;

namespace WELRORA.ResultCodesCore
{
    /// <summary>
    /// The result code groups of a machine, kept in one XML file in its result code folder (the
    /// folder that also holds the code images, see ResultCode.ImageDirectory).
    /// </summary>
    public partial class ResultCodeGroup
    {
        private const string ResultCodeGroupsFileName = "ResultCodeGroups.xml";

        /// <summary>
        /// Writes the default groups (ExampleData) into the folder when it holds no groups yet; groups
        /// already there are left as they are.
        /// </summary>
        public static void GenerateResultCodeGroupsIfNeeded(string directory)
        {
            string file = Path.Combine(directory, ResultCodeGroupsFileName);
            if (!File.Exists(file))
            {
                UtilsXmlSerializer.SaveInstance(ExampleData.GenerateSampleResultCodeGroup(), file);
            }
        }

        /// <summary>
        /// Reads the groups of the folder, ordered by group number. IndexResultCodeGroup of each code
        /// is not stored, so it is set again from its group.
        /// </summary>
        public static ObservableCollection<ResultCodeGroup> GetResultCodeGroups(string directory)
        {
            List<ResultCodeGroup> groups = XmlUtils.XmlRead<List<ResultCodeGroup>>(Path.Combine(directory, ResultCodeGroupsFileName));
            foreach (ResultCodeGroup group in groups)
            {
                foreach (ResultCode code in group.ResultCodes ?? new List<ResultCode>())
                {
                    code.IndexResultCodeGroup = group.IndexResultCodeGroup;
                }
            }
            return new ObservableCollection<ResultCodeGroup>(groups.OrderBy(g => g.IndexResultCodeGroup));
        }
    }
}
