/*
 * Holds the display state of a Halcon image view: the grabbed and processed images, a selection
 * region, drawing and text overlay items, and view settings such as pixel size. Each HObject
 * setter disposes the object it held and stores a clone of the new value. The view model therefore
 * owns its copies, and the caller still owns what it passed in. Image picks the grabbed or
 * processed image according to ViewGrabbedImage, and each setter that can change that pick also
 * raises Image's notification.
 */
using System;
using System.Collections.ObjectModel;
using HalconDotNet;
using WELRORA.ImageProcessing.Generics;
using WELRORA.ImageProcessing.Models;
using WELRORA.UtilsManaged45;

namespace WELRORA.ImageProcessing.ViewModels
{
    public class ViewModelDrawingItems : SimpleINotifyPropertyChangedImplementation, IDisposable
    {
        /// <summary>
        /// Defaults to 1. The setter compares doubles exactly, so any different value notifies.
        /// </summary>
        private double _pixelSize = 1;
        private bool _viewGrabbedImage = true;
        private bool _addMultiple;
        private string _imageFilePath;
        private HObject _grabbedImage;
        private HObject _processedImage;
        private HObject _selection;

        public double PixelSize
        {
            get { return _pixelSize; }
            set
            {
                if (_pixelSize != value)
                {
                    _pixelSize = value;
                    OnPropertyChanged(nameof(PixelSize));
                }
            }
        }

        public bool ViewGrabbedImage
        {
            get { return _viewGrabbedImage; }
            set
            {
                if (_viewGrabbedImage != value)
                {
                    _viewGrabbedImage = value;
                    OnPropertyChanged(nameof(ViewGrabbedImage));
                    // Flipping the flag switches which stored image Image returns.
                    OnPropertyChanged(nameof(Image));
                }
            }
        }

        public bool AddMultiple
        {
            get { return _addMultiple; }
            set
            {
                if (_addMultiple != value)
                {
                    _addMultiple = value;
                    OnPropertyChanged(nameof(AddMultiple));
                }
            }
        }

        public string ImageFilePath
        {
            get { return _imageFilePath; }
            set
            {
                if (_imageFilePath != value)
                {
                    _imageFilePath = value;
                    OnPropertyChanged(nameof(ImageFilePath));
                }
            }
        }

        public HObject GrabbedImage
        {
            get { return _grabbedImage; }
            set
            {
                // The old clone is released before the new one replaces it. Assigning null only
                // releases it and leaves the property null.
                _grabbedImage?.Dispose();
                _grabbedImage = value?.Clone();
                // There is no equality check, so every assignment notifies, even when the image is
                // the same.
                OnPropertyChanged(nameof(GrabbedImage));
                OnPropertyChanged(nameof(Image));
            }
        }

        public HObject ProcessedImage
        {
            get { return _processedImage; }
            set
            {
                _processedImage?.Dispose();
                _processedImage = value?.Clone();
                OnPropertyChanged(nameof(ProcessedImage));
                OnPropertyChanged(nameof(Image));
            }
        }

        public HObject Selection
        {
            get { return _selection; }
            set
            {
                _selection?.Dispose();
                _selection = value?.Clone();
                // Selection is not part of Image, so only its own change is raised.
                OnPropertyChanged(nameof(Selection));
            }
        }

        public HObject Image => ViewGrabbedImage ? GrabbedImage : ProcessedImage;

        public DisposableObservableCollection<HalconDrawingData> DrawingItems { get; } = new DisposableObservableCollection<HalconDrawingData>();

        public ObservableCollection<HalconTextData> TextItems {get;} = new ObservableCollection<HalconTextData>();

        public void Dispose()
        {
            // Disposes the held objects directly rather than through the setters, so no change
            // notifications are raised here.
            GrabbedImage?.Dispose();
            ProcessedImage?.Dispose();
            Selection?.Dispose();
            // Dispose is called while the collection still holds its items, and Clear then empties
            // it. TextItems is only cleared.
            DrawingItems?.Dispose();
            DrawingItems?.Clear();
            TextItems.Clear();
        }
    }
}
