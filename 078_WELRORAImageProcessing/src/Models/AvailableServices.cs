using System;
using System.Collections.Generic;
using WELRORA.ImageProcessing.Services.AnalysisServices;
using WELRORA.ImageProcessing.Services.ICommandServices;

namespace WELRORA.ImageProcessing.Models
{
    /// <summary>The services an editor or a run works with: the program service, the command services by command type name, and the analyses offered.</summary>
    public class AvailableServices
    {
        public IImageProcessingProgramService ImageprocessingProgramService { get; set; }
        public Dictionary<string, IImageProcessingCommandService> ImageProcessCommandServiceDictionary { get; set; }
        public IDictionary<ENAnalysisServices, Tuple<string, IAnalysisService>> AnalysisServices { get; set; }
    }
}
