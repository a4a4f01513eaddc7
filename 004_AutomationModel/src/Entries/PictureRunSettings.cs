/*
 * Bindable per-run picture options: whether to take a picture before and after a test, plus an
 * offset vector. By default no picture is taken before the test and one is taken after.
 */
using System;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Entries
{
    [Serializable]
    public class PictureRunSettings : SimpleINotifyPropertyChangedImplementation
    {
        private bool _pictureBeforeTest;
        private bool _pictureAfterTest = true;
        
        public bool PictureBeforeTest
        {
            get => _pictureBeforeTest;
            set
            {
                if (_pictureBeforeTest != value)
                {
                    _pictureBeforeTest = value;
                    OnPropertyChanged(nameof(PictureBeforeTest));
                }
            }
        }

        public bool PictureAfterTest
        {
            get => _pictureAfterTest;
            set
            {
                if (_pictureAfterTest != value)
                {
                    _pictureAfterTest = value;
                    OnPropertyChanged(nameof(PictureAfterTest));
                }
            }
        }

		
		private BasePELVILIAVector _offset = new BasePELVILIAVector();
        public BasePELVILIAVector Offset
        {
            get => _offset;
            // The held vector instance is never replaced: a non-null value has its x, y and z
            // copied into it, so references obtained from the getter stay valid. Null is ignored,
            // and any non-null assignment raises PropertyChanged, even when the components are
            // equal.
            set
            {
                if (value != null)
                {
                    _offset.x = value.x;
                    _offset.y = value.y;
                    _offset.z = value.z;

                    OnPropertyChanged(nameof(Offset));
                }
            }
        }
    }
}
