/*
 * Base view model for a Halcon view area that exposes display flags, the image path, mouse data
 * and two trigger flags as bindable properties. Most setters raise PropertyChanged only when the
 * value actually changes. MouseArea notifies on almost every assignment, and MouseRegion never
 * notifies. The analysis accessors are empty virtual hooks for derived view models.
 */
using WELRORA.UtilsManaged45;

namespace WELRORA.Halcon.VersionIndependent.ViewModels
{
	public class ViewModelUserControlHalconViewAreaBase : SimpleINotifyPropertyChangedImplementation
	{
		private bool _document;
		/// <summary>
		/// Images are shown by default, while the other flags start out false.
		/// </summary>
		private bool _showImage = true;
		private ENShowStates _showState;
		private string _imageFilePath;
		private object _mouseArea;
		private bool _triggerDown;
		private bool _triggerUp;

		public bool Document
		{
			get => _document;
			set
			{
				if (_document != value)
				{
					_document = value;
					OnPropertyChanged(nameof(Document));
				}
			}
		}

		public bool ShowImage
		{
			get => _showImage;
			set
			{
				if (_showImage != value)
				{
					_showImage = value;
					OnPropertyChanged(nameof(ShowImage));
				}
			}
		}

		public ENShowStates ShowState
		{
			get => _showState;
			set
			{
				if (_showState != value)
				{
					_showState = value;
					OnPropertyChanged(nameof(ShowState));
				}
			}
		}

		public string ImageFilePath
		{
			get => _imageFilePath;
			set
			{
				if (_imageFilePath != value)
				{
					_imageFilePath = value;
					OnPropertyChanged(nameof(ImageFilePath));
				}
			}
		}

		public object MouseArea
		{
			get => _mouseArea; set
			{
				// Only a null-to-null assignment is skipped; any other assignment, even of the
				// same object, raises a change.
				if (_mouseArea == null && value == null) return;
				_mouseArea = value;
				OnPropertyChanged(nameof(MouseArea));
			}
		}
		/// <summary>
		/// Plain auto-property, so changes to it raise no notification.
		/// </summary>
		public object MouseRegion { get; set; }

		public bool TriggerDown
		{
			get => _triggerDown;
			set
			{
				// Unchanged values raise nothing, so a trigger must be reset to false before
				// setting it to true notifies listeners again.
				if (_triggerDown != value) { _triggerDown = value; OnPropertyChanged(nameof(TriggerDown)); }
			}
		}

		public bool TriggerUp
		{
			get => _triggerUp;
			set
			{
				if (_triggerUp != value) { _triggerUp = value; OnPropertyChanged(nameof(TriggerUp)); }
			}
		}

		public ViewModelUserControlHalconViewAreaBase()
		{
		}

		public virtual void SetAnalysis(IIndependentCanAnalyze analysis)
		{
		}

		/// <summary>
		/// The base returns null and SetAnalysis discards its argument, so a base instance never
		/// holds an analysis.
		/// </summary>
		public virtual IIndependentCanAnalyze GetAnalysis()
		{
			return null;
		}
	}
}
