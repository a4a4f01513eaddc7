/*
 * Keeps one method type's class, name, help text, gray and white pictures and method object for
 * display. Instances sort by MethodTypeName.
 */
using System;
using System.Windows.Media.Imaging;
using WELRORA.CondorSigma;

namespace WELRORA.SPCModel.ViewModels
{
    public class MethodTypeCache : IComparable
    {
        public string MethodTypeClass { get; set; }

        public string MethodTypeName { get; set; }

        public string MethodTypeHelp { get; set; }

        public BitmapImage MethodTypePictGray { get; set; }

        public BitmapImage MethodTypePictWhite { get; set; }

        public IMethod MethodType { get; set; }

        public int CompareTo(object obj)
        {
            // If obj is null or not a MethodTypeCache, null is passed to string.CompareTo, which
            // places this instance after it. A null MethodTypeName on this instance throws.
            return MethodTypeName.CompareTo((obj as MethodTypeCache)?.MethodTypeName);
        }
    }
}
