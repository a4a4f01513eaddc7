using System.Collections.Generic;
using System.Linq;
using Moq;
using WELRORA.SharedClasses;
using WELRORA.SPCModel.ViewModels;
using Xunit;

/// <summary>
/// The methods screen (ViewMethods) through its view model, with the SPC data provider handed to
/// the SPC model as the program hands it (SPCModel.Set). The file and selection dialogs, the
/// methods' settings (IMethod), the data provider's settings and the screen's authorisations carry
/// WPF types, so export, the tester and user group buttons and the user group filter switch do not
/// run under Mono; what runs here is the import of the chosen method files.
/// </summary>
public class MethodsScreenTests
{
    private static ISPCMethods SpcMethod(int nr, string name)
    {
        var method = new Mock<ISPCMethods>();
        method.SetupGet(m => m.MethodNr).Returns(nr);
        method.SetupGet(m => m.MethodName).Returns(name);
        return method.Object;
    }

    [Fact]
    public void ImportedMethodFilesAreStoredAndShownInTheList()
    {
        var provider = new Mock<ISPCDataProviderInterface>();
        WELRORA.SPCModel.SPCModel.Set(null, null, null, null, provider.Object, null, null, null);
        var stored = new List<ISPCMethods> { SpcMethod(1, "Pull 10g") };
        provider.Setup(p => p.GetAllSPCMethods(false, null, false, true)).Returns(() => stored.ToList());
        string[] files = { "/tmp/Shear 5kg.method", "/tmp/Peel.method" };
        provider.Setup(p => p.ImportMethods(files)).Returns(() =>
        {
            var imported = new List<ISPCMethods> { SpcMethod(2, "Shear 5kg"), SpcMethod(3, "Peel") };
            stored.AddRange(imported);
            return imported;
        });
        var viewModel = new ViewModelMethods();

        viewModel.ImportMethods(files);

        provider.Verify(p => p.ImportMethods(files), Times.Once);
        Assert.Equal(new[] { "Pull 10g", "Shear 5kg", "Peel" }, viewModel.AvailableMethods.Select(m => m.MethodName));
    }
}
