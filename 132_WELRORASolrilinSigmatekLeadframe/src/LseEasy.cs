/*
 * Declares the state and error code sets of an LSE server and seventeen named channel objects,
 * each created by its field initializer with a fixed ObjectName. The constructor keeps the base
 * reference it is given. It then registers every one of these objects in the inherited
 * allServerObjects list, in the order they are declared.
 */
using System;
using System.Collections.Generic;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
    public class LseEasy : SigmaTekServer
    {
        #region Class type definitions
        /// <summary>
        /// Each member has an explicit uint value, so its number stays fixed even if members are
        /// reordered or inserted; StateSvr carries this enum as its Type.
        /// </summary>
        public enum TStateSvrAtLseEasy : uint
        {
            TStart = 0,
            TUpLoad = 1,
            TRun = 2,
            TError = 3,
            TFirmwareUpdate = 4,
            TSleep = 5,
            TChkCrc = 6,
            TGetScreenShot = 7,
            TReboot = 8,
            TBootLoaderUpdate = 9,
            TCheckUpdateBootloader = 10,
            TCheckUpdateFirmware = 11
        }

        /// <summary>
        /// ErrNone is zero and therefore the default of this enum; ErrorSvr carries this enum as
        /// its Type.
        /// </summary>
        public enum TErrorSvrAtLseEasy : uint
        {
            ErrNone = 0,
            ErrCreateHmiProject = 1,
            ErrLseCompilerVersion = 2,
            ErrLoadLseProject = 3,
            ErrSizeLseProject = 4,
            ErrUploadHmiProject = 5,
            ErrHmiCommunication = 6
        }
        #endregion Class type definitions

        #region Objects

        /// <summary>
        /// State and error channels use the base SigmaTekObject with Type set to an enum, while the
        /// channels below use the Int or UInt subclasses.
        /// </summary>
        public SigmaTekObject StateSvr { get; private set; } = new SigmaTekObject { ObjectName = "StateSvr", Type= typeof(TStateSvrAtLseEasy) };

        public SigmaTekObject ErrorSvr { get; private set; } = new SigmaTekObject { ObjectName = "ErrorSvr", Type = typeof(TErrorSvrAtLseEasy) };

        /// <summary>
        /// Each property gets its instance from the initializer, and the private setter is not used
        /// in this class, so the instance registered in allServerObjects is the one callers read.
        /// </summary>
        public SigmaTekObject HmiOnline { get; private set; } = new SigmaTekObjectInt { ObjectName = "HmiOnline"  };

        public SigmaTekObject ActTemperature { get; private set; } = new SigmaTekObjectInt { ObjectName = "ActTemperature" };

        public SigmaTekObject ActLanguage { get; private set; } = new SigmaTekObjectInt { ObjectName = "ActLanguage" };

        public SigmaTekObject ActionStep { get; private set; } = new SigmaTekObjectInt { ObjectName = "ActionStep" };

        public SigmaTekObject ActScreen { get; private set; } = new SigmaTekObjectInt { ObjectName = "ActScreen" };

        public SigmaTekObject BacklightDim { get; private set; } = new SigmaTekObjectInt { ObjectName = "BacklightDim" };

        public SigmaTekObject TrendVal0 { get; private set; } = new SigmaTekObjectInt { ObjectName = "TrendVal0" };

        public SigmaTekObject TrendVal1 { get; private set; } = new SigmaTekObjectInt { ObjectName = "TrendVal1" };

        /// <summary>
        /// The two version channels and the two list values use the unsigned object type; the
        /// remaining numeric channels use the signed one.
        /// </summary>
        public SigmaTekObject HmiSwVersion { get; private set; } = new SigmaTekObjectUInt { ObjectName = "HmiSwVersion" };

        public SigmaTekObject HmiHwVersion { get; private set; } = new SigmaTekObjectUInt { ObjectName = "HmiHwVersion" };

        public SigmaTekObject AccessLevel { get; private set; } = new SigmaTekObjectInt { ObjectName = "AccessLevel" };

        public SigmaTekObject ListVal0 { get; private set; } = new SigmaTekObjectUInt { ObjectName = "ListVal0" };

        public SigmaTekObject ListVal1 { get; private set; } = new SigmaTekObjectUInt { ObjectName = "ListVal1" };

        public SigmaTekObject PixMap { get; private set; } = new SigmaTekObjectInt { ObjectName = "PixMap" };

        public SigmaTekObject LseProjectRevision { get; private set; } = new SigmaTekObjectInt { ObjectName = "LseProjectRevision" };

        #endregion Objects

        private readonly SigmaTekBase sigmaTek;

        public LseEasy(in SigmaTekBase sigmaTek)
        {
            this.sigmaTek = sigmaTek;
            // Field initializers run before the constructor body, so every object named here
            // already exists; a new channel property is registered only if it is also added to
            // this list.
            allServerObjects = new List<SigmaTekObject>
            {
                StateSvr,
                ErrorSvr,
                HmiOnline,
                ActTemperature,
                ActLanguage,
                ActionStep,
                ActScreen,
                BacklightDim,
                TrendVal0,
                TrendVal1,
                HmiSwVersion,
                HmiHwVersion,
                AccessLevel,
                ListVal0,
                ListVal1,
                PixMap,
                LseProjectRevision
            };
        }


        public override void Parse(string format, string variableName, string objectName, uint value)
        {
        }
    }
}
