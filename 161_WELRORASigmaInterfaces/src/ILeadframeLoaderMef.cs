/*
 * Leadframe loader exported through MEF. It is initialized with a bond tester and a loading
 * algorithm, and separately with a SECS/GEM service. All are passed as object. It also supplies a
 * status bar element.
 */
using System.ComponentModel.Composition;
using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    [InheritedExport(typeof(ILeadframeLoaderMef))]
    public interface ILeadframeLoaderMef : ILeadframeLoader
    {
        void InitializeLeadframeLoader(object bondTester, object leadframeLoadingAlgorithm);
        void InitializeSecsGemUsingFablinkServiceUi(object secsGemUsingFablinkServiceUi);
        UIElement UserControlStatusBar { get; }
    }
}
