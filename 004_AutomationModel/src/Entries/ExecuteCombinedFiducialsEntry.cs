using System.Threading.Tasks;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
    /// <summary>
    /// The ExecuteCombinedFiducialsEntry is deprecated! It will always calculate the fiducials on the loaded substrate.
    /// Please use ImageProcessingEntry instead.
    /// </summary>
    [System.Serializable]
    public class ExecuteCombinedFiducialsEntry : AutomationEntry
    {
        /// <summary>
        /// Passed on to the parent's image processing to control whether nested containers are
        /// included.
        /// </summary>
        private bool _includeSubContainers = true;
        /// <summary>
        /// This property overrides the base member, so a call through the base
        /// type returns this value.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        public bool IncludeSubContainers
        {
            get
            {
                return _includeSubContainers;
            }
            set
            {
                if (_includeSubContainers != value)
                {
                    _includeSubContainers = value;
                    OnPropertyChanged("IncludeSubContainers");
                }
            }
        }

        /// <summary>
        /// Executes the fiducials and image processing of the parent container.
        /// </summary>
        public async override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // Matrix parents are flagged so the parent container runs its own image processing in
            // matrix mode.
            await indexedentry.Parent.ExecuteImageProcessingAsync(Parent is MatrixEntry, useSafeZHeight, IncludeSubContainers).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns user friendly description of this object.
        /// </summary>
        public override string ToString()
        {
            return $"Execute combined fiducials and image processing entry. Include sub containers {IncludeSubContainers}";
        }

        public override string TypeName
        {
            get { return Resources.ExecuteCombinedFiducials; }
        }
    }
}
