using System.ComponentModel;

namespace WELRORA.SigmaInterfaces.Common
{
    /// <summary>
    /// Captions of the measurement fields that screens show (one shared instance, so every screen
    /// bound to it follows a change).
    /// </summary>
    public sealed class FieldCaptions : INotifyPropertyChanged
    {
        public static FieldCaptions Instance { get; } = new FieldCaptions();

        private string _productIdentificationCaption = "Product identification";

        public event PropertyChangedEventHandler PropertyChanged;

        public string ProductIdentificationCaption
        {
            get { return _productIdentificationCaption; }
            set
            {
                if (_productIdentificationCaption != value)
                {
                    _productIdentificationCaption = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProductIdentificationCaption)));
                }
            }
        }
    }
}
