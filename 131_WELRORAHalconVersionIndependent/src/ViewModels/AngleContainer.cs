/*
 * Holds one angle value; the angle wizard fills a list of these, one per line it draws.
 */
using WELRORA.BridgeInterfaces;
using System.Xml.Serialization;
using WELRORA.Wpf.MVVM;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using System.Reactive.Linq;
using WELRORA.Halcon.VersionIndependent.ViewModel;
using WELRORA.Halcon.VersionIndependent.Views;


namespace WELRORA.Halcon.VersionIndependent.ViewModels
{
    public class AngleContainer
    {
        public double Angle { get; set; }
    }
}
