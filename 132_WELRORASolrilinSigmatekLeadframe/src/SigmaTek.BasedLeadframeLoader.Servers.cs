/*
 * Builds the loader's whole set of PLC servers. Each server is stored in its own field and also
 * collected into one list, so a field and its list entry are the same instance. Most servers get
 * the loader itself as their owner. Access1 and the six ST011 terminals are built without one. A
 * second call creates fresh instances and overwrites every field.
 */
using System.Collections.Generic;
using WELRORA.SigmaTek.Base;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    public partial class SigmaTekBasedLeadframeLoader
    {
        /// <summary>
        /// Creates every server of the loader PLC, named as the PLC names it (the names that
        /// ParseIncomingmessage dispatches on), and returns them in one list.
        /// </summary>
        private List<SigmaTekServer> GetAllServers()
        {
            // The fields are set here before the list is built, so they are already filled when
            // the list is returned.
            PLC_Info = new PLC_Info(this) { ServerName = "PLC_Info" };
            SystemMaster = new SystemMaster(this) { ServerName = "SystemMaster" };
            // The field name differs from the PLC name: messages for "LeadframeLoader" belong to
            // PlcLeadframeLoader.
            PlcLeadframeLoader = new PLCLeadframeLoader(this) { ServerName = "LeadframeLoader" };
            // Access takes no reference to the loader.
            Access1 = new Access { ServerName = "Access1" };
            Adjust_LeadframeWidth = new AdjustMotor(this) { ServerName = "Adjust_LeadframeWidth" };
            Adjust_MagazineLength = new AdjustMotor(this) { ServerName = "Adjust_MagazineLength" };
            Adjust_MagazineWidth = new AdjustMotor(this) { ServerName = "Adjust_MagazineWidth" };
            Ac_Injector = new AirCylinder(this) { ServerName = "Ac_Injector" };
            Ac_MagStopper = new AirCylinder(this) { ServerName = "Ac_MagStopper" };
            Ac_Pusher = new AirCylinder(this) { ServerName = "Ac_Pusher" };
            M2Q_MagazineBelts = new Motor2Q(this) { ServerName = "M2Q_MagazineBelts" };
            FilterInGap = new InputFilter(this) { ServerName = "FilterInGap" };
            FilterOutGap = new InputFilter(this) { ServerName = "FilterOutGap" };
            FilterPositionInject = new InputFilter(this) { ServerName = "FilterPositionInject" };
            StepperController_Belt = new StepperController(this) { ServerName = "StepperController_Belt" };
            StepperController_Ejector = new StepperController(this) { ServerName = "StepperController_Ejector" };
            StepperController_Zaxis = new StepperController(this) { ServerName = "StepperController_Zaxis" };
            StepperController_LeadframeWidth = new StepperController(this) { ServerName = "StepperController_LeadframeWidth" };
            StepperController_MagazineLength = new StepperController(this) { ServerName = "StepperController_MagazineLength" };
            StepperController_MagazineWidth = new StepperController(this) { ServerName = "StepperController_MagazineWidth" };
            // The ST011 terminals are created only so that every PLC server name has an object;
            // their Parse discards all incoming values.
            ST011_IO1 = new ST011 { ServerName = "ST011_IO1" };
            ST011_IO2 = new ST011 { ServerName = "ST011_IO2" };
            ST011_IO3 = new ST011 { ServerName = "ST011_IO3" };
            ST011_IO4 = new ST011 { ServerName = "ST011_IO4" };
            ST011_IO5 = new ST011 { ServerName = "ST011_IO5" };
            ST011_IO6 = new ST011 { ServerName = "ST011_IO6" };
            RecipeExternal = new RecipeLoader(this) { ServerName = "RecipeExternal" };
            RecipeTeachIn = new RecipeLoader(this) { ServerName = "RecipeTeachIn" };
            ToolCatalogue1 = new ToolCatalogue(this) { ServerName = "ToolCatalogue1" };

            // The list holds 29 servers, in the same order in which they were created above.
            return new List<SigmaTekServer>
            {
                PLC_Info, SystemMaster, PlcLeadframeLoader, Access1,
                Adjust_LeadframeWidth, Adjust_MagazineLength, Adjust_MagazineWidth,
                Ac_Injector, Ac_MagStopper, Ac_Pusher, M2Q_MagazineBelts,
                FilterInGap, FilterOutGap, FilterPositionInject,
                StepperController_Belt, StepperController_Ejector, StepperController_Zaxis,
                StepperController_LeadframeWidth, StepperController_MagazineLength, StepperController_MagazineWidth,
                ST011_IO1, ST011_IO2, ST011_IO3, ST011_IO4, ST011_IO5, ST011_IO6,
                RecipeExternal, RecipeTeachIn, ToolCatalogue1,
            };
        }
    }
}
