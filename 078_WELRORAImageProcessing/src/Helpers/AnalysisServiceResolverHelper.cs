/*
 * Builds and narrows lookup tables that pair each analysis kind with a resource string and a
 * service instance taken from the IoC container. ResolveAnalysisServices resolves every service up
 * front into one dictionary. FilterAnalysisServices then cuts such a dictionary down to a single
 * entry, or returns null. Callers are expected to resolve first and filter the result.
 */
using System;
using System.Collections.Generic;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.AnalysisServices;
using WELRORA.NuGet.GenericIocContainer;

namespace WELRORA.ImageProcessing.Helpers
{
    public static class AnalysisServiceResolverHelper
    {
        /// <summary>
        /// Each Resolve call runs here, when the dictionary is built, so any service whose
        /// registration is missing fails this whole method rather than a later lookup.
        /// </summary>
        public static Dictionary<ENAnalysisServices, Tuple<string, IAnalysisService>> ResolveAnalysisServices(GenericContainerBuilder container)
        {
            // The collection initializer calls Add, so a repeated enum key would throw
            // ArgumentException; every key here is a distinct enum value.
            return new Dictionary<ENAnalysisServices, Tuple<string, IAnalysisService>>() {
                { ENAnalysisServices.wiredetection, new Tuple<string, IAnalysisService>(Resources.Analysis_WireDetect, container.Resolve<IWireDetectionAnalysis>()) },
                { ENAnalysisServices.fiducialdetection, new Tuple<string, IAnalysisService>(Resources.Analysis_FiducialRecognition, container.Resolve<IFiducialRecognitionAnalysis>()) },
                { ENAnalysisServices.scannedtext, new Tuple<string, IAnalysisService>(Resources.Analysis_ScannedText, container.Resolve<IScannedTextAnalysisService>()) },
                { ENAnalysisServices.aoimeasurements, new Tuple<string, IAnalysisService>(Resources.Analysis_AOI, container.Resolve<IAOIAnalysisSerivce>()) },
                { ENAnalysisServices.toolinspection, new Tuple<string, IAnalysisService>(Resources.Analysis_ToolInspection, container.Resolve<IToolInspectionAnalysisService>()) },
            };
        }

        /// <summary>
        /// Returns a new one-entry dictionary, or null when the input is null or lacks the key, so
        /// callers must null-check the result rather than test for an empty one.
        /// </summary>
        public static IDictionary<ENAnalysisServices, Tuple<string, IAnalysisService>> FilterAnalysisServices(IDictionary<ENAnalysisServices, Tuple<string, IAnalysisService>> analysisservices, ENAnalysisServices analysisservice)
        {
            if (analysisservices != null && analysisservices.TryGetValue(analysisservice, out Tuple<string, IAnalysisService> analis))
            {
                // The tuple is a reference type, so the filtered entry holds the same service
                // object as the source dictionary, e.g. filtering for scannedtext shares that
                // instance.
                return new Dictionary<ENAnalysisServices, Tuple<string, IAnalysisService>>() { { analysisservice, analis } };
            }
            return null;
        }
    }
}
