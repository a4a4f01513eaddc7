using WELRORA.CondorSigma.ViewModels;
using WELRORA.CondorSigma.ViewModels.Maintenance;

namespace WELRORA.CondorSigma.Bootstrapper
{
    /// <summary>
    /// Contract for building the application container; callers get a builder back and are expected
    /// to build it themselves before resolving.
    /// </summary>
    internal interface ISigmaApplicationContainer
    {
        /// <summary>
        /// This method will bootstrap all needed services that are 
        /// required to satisfy the correct functionality of the condorsigma
        /// application.
        /// </summary>
        WELRORA.NuGet.GenericIocContainer.GenericContainerBuilder Bootstrap();
    }

    /// <summary>
    /// Registers the main module, the application resolver and every maintenance view model in one
    /// container that the resolver later resolves from.
    /// </summary>
    public class SigmaApplicationContainer : ISigmaApplicationContainer
    {
        /// <summary>
        /// Returns the builder unbuilt, so further registrations can still be added before Build is
        /// called.
        /// </summary>
        public NuGet.GenericIocContainer.GenericContainerBuilder Bootstrap()
        {
            //Create Container
            var genericiocContainer =
                new NuGet.GenericIocContainer.GenericContainerBuilder();

            //Register Instances or MainModule
            genericiocContainer
                .RegisterEnabledClassInterceptorForSingleInstanceService
                <WELRORA.MainContainer.Bootstrap.SigmaMainModule
                , WELRORA.MainContainer.Bootstrap.ISigmaMainModule>();

            //Register Instance of ApplicationResolvers
            genericiocContainer
                .RegisterEnabledClassInterceptorForSingleInstanceService
                <SigmaApplicationResolver
                , WELRORA.CondorSigma.ISigmaApplicationResolver>();

            //Register Instance of CondorSigmaSoftwareSettings
            genericiocContainer
                .RegisterEnabledClassInterceptorForSingleInstanceClass
                <UserControlSoftwareSettings>();

            //Register and enable Instances of BarcodeScannerViewmodels
            genericiocContainer
                .RegisterEnabledClassInterceptorForPerLifeTimeInstanceClass
                <ViewModelBarcodeScannerModule>();

            //Register and enable Instances of LoadingportModule Viewmodels
            genericiocContainer
                .RegisterEnabledClassInterceptorForSingleInstanceClass
                <ViewModelLoadportModule>();

            //Register and enable Instances of SecsGemImplUsinFbLink Viewmodels
            genericiocContainer
                .RegisterEnabledClassInterceptorForSingleInstanceClass
                <ViewModelSecsGemImplUsingFabLinkModule>();

            //Register and enable Instances of SystemSafeWizard Viewmodels
            genericiocContainer
                .RegisterEnabledClassInterceptorForSingleInstanceClass
                <ViewModelSystemSafeWizard>();

            //Register and enable Instances of TableMap Viewmodels
            genericiocContainer
                .RegisterEnabledClassInterceptorForSingleInstanceClass
                <ViewModelTableMapModule>();

            //Register and enable Instances of TouchdownPositionSensor Viewmodels
            genericiocContainer
                .RegisterEnabledClassInterceptorForSingleInstanceClass
                <ViewModelTouchdownPositionSensorModule>();

            //Register and enable Instances of LightCurtain Viewmodels
            genericiocContainer
                .RegisterEnabledClassInterceptorForSingleInstanceClass
                <ViewModelMockLightCurtainModule>();


            //Register and enable Instances of AutoAdjustableWorkholder Viewmodels
            genericiocContainer
                .RegisterEnabledClassInterceptorForSingleInstanceClass
                <ViewModelAutoAdjustableWorkholder>();

            //Register and enable Instances of LeadframeWorkholder Viewmodels
            genericiocContainer
                .RegisterEnabledClassInterceptorForSingleInstanceClass
                <ViewModelMockLeadframeWorkholderModule>();

            //Register and enable Instances of Smema Viewmodels
            genericiocContainer
                .RegisterEnabledClassInterceptorForSingleInstanceClass
                <ViewModelMockSmemaModule>();

            //Register and enable Instances of DigitalIo Viewmodels
            genericiocContainer
                .RegisterEnabledClassInterceptorForSingleInstanceClass
                <ViewModelMockDigitalIoModule>();

            //Register and enable Instances of ViewModelAutoClamper
            genericiocContainer
                .RegisterEnabledClassInterceptorForSingleInstanceClass
                <ViewModelAutoClamper>();

            //Return container
            return genericiocContainer;
        }
    }
}
