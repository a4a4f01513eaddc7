/*
 * Holds the bindable state of one image-processing test position: whether the test should run,
 * whether detection ran, the measured X and Y distances and hook angle, a status message, a
 * designation and the found position. Each property with a backing field raises a change
 * notification through the base class only when the new value differs, so bound views refresh only
 * on real changes. Dispose clears only the test entry reference.
 */
using AutomationModel.Entries;
using System;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged45;

namespace AutomationModel
{
    public class TestImageProcessingPosition : SimpleINotifyPropertyChangedImplementation, IDisposable
    {
        /// <summary>
        /// Auto-property with no notification, so replacing the entry does not update bindings;
        /// Dispose sets it to null.
        /// </summary>
        public TestImageProcessingEntry TestWithImageProcessing { get; set; }
        public IndexedAutomationEntry IndexedEntry { get; set; }
        private bool _performTest;
        public bool PerformTest
        {
            get { return _performTest; }
            set
            {
                if (_performTest != value)
                {
                    _performTest = value;
                    OnPropertyChanged("PerformTest");
                }
            }
        }
        private bool _performedDetect;
        public bool PerformedDetect
        {
            get { return _performedDetect; }
            set
            {
                if (_performedDetect != value)
                {
                    _performedDetect = value;
                    OnPropertyChanged("PerformedDetect");
                }
            }
        }
        private double _distX;
        public double DistX
        {
            get { return _distX; }
            set
            {
                // Doubles are compared with !=, so any difference, however small, notifies; NaN
                // never equals itself, so assigning NaN notifies every time.
                if (_distX != value)
                {
                    _distX = value;
                    OnPropertyChanged("DistX");
                }
            }
        }
        private double _distY;
        public double DistY
        {
            get { return _distY; }
            set
            {
                if (_distY != value)
                {
                    _distY = value;
                    OnPropertyChanged("DistY");
                }
            }
        }
        private double _hookAngle;
        public double HookAngle
        {
            get { return _hookAngle; }
            set
            {
                if (_hookAngle != value)
                {
                    _hookAngle = value;
                    OnPropertyChanged("HookAngle");
                }
            }
        }
        private string _imageProcessingMessage;
        public string ImageProcessingMessage
        {
            get { return _imageProcessingMessage; }
            set
            {
                // String != compares text, not references, so assigning a different string object
                // with the same text raises no notification.
                if (_imageProcessingMessage != value)
                {
                    _imageProcessingMessage = value;
                    OnPropertyChanged("ImageProcessingMessage");
                }
            }
        }
        private string _designation;
        public string Designation
        {
            get { return _designation; }
            set
            {
                if (_designation != value)
                {
                    _designation = value;
                    OnPropertyChanged("Designation");
                }
            }
        }

        private Position _foundPosition;
        public Position FoundPosition
        {
            get { return _foundPosition; }
            set
            {
                // Compares references, so a distinct Position instance notifies even when it holds
                // equal values, while changes made inside the same instance do not.
                if (!ReferenceEquals(_foundPosition, value))
                {
                    _foundPosition = value;
                    OnPropertyChanged("FoundPosition");
                }
            }
        }

        /// <summary>
        /// Raises no notification, and IndexedEntry and the measured values are left as they are.
        /// </summary>
        public void Dispose()
        {
            TestWithImageProcessing = null;
        }
    }
}
