/*
 * Adds to ITester the members the main program uses during start-up and administration: two
 * initialization steps, further injections, the peripheral configuration, IO connection rule
 * queries, configuration backup and user controls with authorisations. Unlike the injection
 * methods declared with in parameters, the injections here take plain parameters.
 * InjectAutoClamper takes its argument by ref, so the implementation can replace the caller's
 * variable.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using WELRORA.AutoClamper.ServiceUI;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses
{
    // Members of 009's CoreCondorSigma (and its Motherboard base) that the main program (117) calls through ITester.
    public partial interface ITester
    {
        double AbsPositionParkZ { get; }
        bool MinimizeMessageBoxes { get; }
        /// <summary>
        /// Each peripheral's configuration is kept as a byte array under a string key.
        /// </summary>
        SerializableDictionary<string, byte[]> ConfigurationPeripherals { get; }
        /// <summary>
        /// Both initialization steps take the parent window and a cancellation token. The bool
        /// tells the first step whether the peripheral configuration may have to be rebuilt from
        /// the IO connection rules.
        /// </summary>
        void InitializeAfterInjection(Window parentWindow, bool configurationOfPeripheralsMayHaveToBeReconstructedFromIOConnectionRules, CancellationToken cancellationToken);
        void InitializeAfterInitializationOfPeripherals(Window parentWindow, CancellationToken cancellationToken);
        void SetAutomationExecutionEngine(IRecipeExecutionEngine automationExecutionEngine);
        void InjectLeadframeLoader(ILeadframeLoader leadframeLoader, IWorkholderForLeadframes workholderForLeadframes, ILoadport loadport);
        /// <summary>
        /// Lists the names of the digital IO consumers that appear in the IO connection rules.
        /// ClearConnectionsOfDigitalIOConsumer takes one such name.
        /// </summary>
        IEnumerable<string> GetNamesDigitalIOConsumersFromIOConnectionRules();
        void ClearConnectionsOfDigitalIOConsumer(string digitalIoPortConsumerName);
        void CompleteConfigurationBackup(string destinationDirectory);
        UIElement GetUserControllMoveToRelativePositions(IAuthorizableUserControlFinder userauthorisations);
        List<IUserControlWithAuthorisations> GetUserControlsWithAuthorisations();
        void TestAlreadyRunning();
        void Inject(IWaferTable waferTable, ICleanDebris cleanDebris, IHeatedCleaner heatedCleaner, IWaferTableCleaner waferTableCleaner);
        void Inject(IWaferPusher waferPusher, IAirValve airValve);
        /// <summary>
        /// Because of ref, the caller's autoClamper variable may hold a different object when the
        /// call returns.
        /// </summary>
        void InjectAutoClamper(ref IAutoClamperServiceUi autoClamper);
        void EnableExternalTouchdownIfConfigured();
    }
}
