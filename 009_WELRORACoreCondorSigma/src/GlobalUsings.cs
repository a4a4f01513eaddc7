// The files of this part name the shared types (160, 161, 016, MoveApi, 119, 174) without always
// importing their namespaces (in the build several of them live in other namespaces than the files
// expect, e.g. the WELRORA.CondorSigma twins are built in WELRORA.SharedClasses); every file sees them.
global using WELRORA.SharedClasses;
global using WELRORA.CondorSigma;
global using WELRORA.MoveApi;
global using WELRORA.BaseClasses;
global using WELRORA.SigmaInterfaces;
global using WELRORA.UtilsManaged;
global using WELRORA.UtilsManaged45;
global using WELRORA.TesterInterface;
global using ApplicationId = WELRORA.TesterInterface.ApplicationId;
global using MessageTypes = WELRORA.TesterInterface.MessageTypes;
global using MustBeHomedException = WELRORA.CondorSigma.MustBeHomedException;
global using WELRORA.CoreCondorSigma.Properties;
global using WELRORA.CameraService.UI.BackwardsCompatibility;
