/*
 * Builds the list of method types offered when a new method chain is created. A fixed "<all>"
 * entry always comes first, followed by one MethodTypeCache per given IMethod in list order,
 * copying its type name, help text, display name and pictograms.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Media.Imaging;
using MvvmFoundation.Wpf;
using WELRORA.BaseClasses;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Class used to create list of all types of methods. This list shall be used to create new method chain
    /// </summary>
    public class MethodTypesCache
    {
        /// <summary>
        /// A null list gives a one-element result holding only the "&lt;all&gt;" entry.
        /// </summary>
        public static List<MethodTypeCache> GetCachedMethodTypesPlusAll(List<IMethod> typeslist)
        {
            var retList = new List<MethodTypeCache>();

            // The "<all>" entry has an empty class name and no pictograms, which sets it apart
            // from real method types.
            var oAll = new MethodTypeCache
            {
                MethodTypeClass = "",
                MethodTypeHelp = "All method types.",
                MethodTypeName = "<all>",
                MethodTypePictGray = null,
                MethodTypePictWhite = null
            };
            retList.Add(oAll);

            if (typeslist != null)
            {
                StringBuilder loadedMethod = new StringBuilder();

                foreach (var mt in typeslist)
                {
                    // Collects runtime type names for the trace line below, for example "A, B, ".
                    loadedMethod.Append(mt.GetType().Name);
                    loadedMethod.Append(", ");
                    // An empty or null Name falls back to MethodType.Name. A pictogram that is not
                    // a BitmapImage becomes null through the "as" cast.
                    var oMethod = new MethodTypeCache
                    {
                        MethodTypeClass = mt.MethodType.Name,
                        MethodTypeHelp = mt.HelpText,
                        MethodTypeName = string.IsNullOrEmpty(mt.Name) ? mt.MethodType.Name : mt.Name,
                        MethodTypePictGray = mt.Pictogram as BitmapImage,
                        MethodTypePictWhite = mt.PictogramForLightBackground as BitmapImage
                    };
                    retList.Add(oMethod);
                }

                Trace.WriteLine(string.Format("Available methods: " + loadedMethod.ToString()));
            }

            return retList;
        }
    }

    /// <summary>
    /// Class representing cached method type with its basic info. This info is displayed
    /// by an analogue of <see cref="MethodTypeViewModel"/>
    /// </summary>
    public class MethodTypeCache
    {
        /// <summary>
        /// Holds MethodType.Name, or an empty string for "&lt;all&gt;".
        /// </summary>
        public string MethodTypeClass { get; set; }

        public string MethodTypeName { get; set; }

        public string MethodTypeHelp { get; set; }

        public BitmapImage MethodTypePictGray { get; set; }

        public BitmapImage MethodTypePictWhite { get; set; }
    }
}
