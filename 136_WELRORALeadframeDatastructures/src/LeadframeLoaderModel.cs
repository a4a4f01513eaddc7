using Newtonsoft.Json;
using System.Collections.ObjectModel;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.SigmaInterfaces;

namespace WELRORA.LeadframeDatastructures
{
    /// <summary>
    /// Container Class for the collection of Leadframe-parameters,
    /// Magazine-parameters and Leadframe-Handling Parameters
    /// </summary>
    public class LeadframeLoaderModel : BindableBase
    {
        private ObservableCollection<LeadframeParameters> _leadframes;
        private ObservableCollection<MagazineParameters> _magazines;
        private LeadframeParameters _leadframeParametersMachineIsSetupFor;
        private MagazineParameters _magazineParametersMachineIsSetupFor;
        /// <summary>
        /// JsonIgnore on the field has no effect by itself, because Newtonsoft.Json serializes
        /// public properties by default; the attribute on the property is what excludes it.
        /// </summary>
        [JsonIgnore]
        private IParametersForHandlingLeadframes _leadframeParametersForHandling;
        /// <summary>
        /// The concrete handling parameters are what get serialized, since the interface-typed
        /// property is excluded from JSON.
        /// </summary>
        private ParametersForHandlingLeadframes _parametersForHandlingLeadframes;
        private string _nameOfLastLeadframeParameters;

        /// <summary>
        /// Leadframes available for this machine
        /// </summary>
        public ObservableCollection<LeadframeParameters> Leadframes 
        { get { return _leadframes; } 
            // SetProperty raises change notification only when the reference changes; adding or
            // removing items is reported by the collection itself.
            set 
            { 
                SetProperty(ref _leadframes, value); 
            } 
        }

        /// <summary>
        /// Magazines available for this machine
        /// </summary>
        public ObservableCollection<MagazineParameters> Magazines 
        { get { return _magazines; }
            set 
            {
                SetProperty(ref _magazines, value);
            }
        }

        /// <summary>
        /// Leadframeparameters of the Leadframe in process
        /// </summary>
        public LeadframeParameters LeadframeParametersMachineIsSetupFor 
        { get { return _leadframeParametersMachineIsSetupFor; }
            set 
            { 
                // Assigning an instance from Leadframes keeps the selection tied to an entry in
                // that list; nothing here enforces that.
                SetProperty(ref _leadframeParametersMachineIsSetupFor, value); 
            }
        }

        /// <summary>
        /// Magazineparameters of the Magazine in process
        /// </summary>
        public MagazineParameters MagazineParametersMachineIsSetupFor 
        { get { return _magazineParametersMachineIsSetupFor; }
            set 
            { 
                SetProperty(ref _magazineParametersMachineIsSetupFor, value); 
            }
        }
        
        /// <summary>
        /// Various Parameters for the Software used to detach and/or push leadframes
        /// </summary>
        [JsonIgnore]
        public IParametersForHandlingLeadframes LeadframeParametersForHandling 
        { get { return _leadframeParametersForHandling; }
            set 
            { 
                // Not persisted; it must be set again after deserialization, so it is null until
                // then.
                SetProperty(ref _leadframeParametersForHandling, value); 
            }
        }

        /// <summary>
        /// Serialized counterpart of LeadframeParametersForHandling; the two are stored separately
        /// and are not kept in sync here.
        /// </summary>
        public ParametersForHandlingLeadframes ParametersForHandlingLeadframes
        {
            get {  return _parametersForHandlingLeadframes; }
            set 
            { 
                SetProperty(ref _parametersForHandlingLeadframes, value);
            }
        }

        /// <summary>
        /// for UI, info that allows changes of Leadframe Parameters to automatically saved
        /// </summary>
        public string NameOfLastLeadframeParameters 
        { get { return _nameOfLastLeadframeParameters; }
            // Only the name is stored, so it must match an entry in Leadframes to be resolved.
            set 
            { 
                SetProperty(ref _nameOfLastLeadframeParameters, value); 
            }
        }
    }
}
