using WELRORA.UtilsManaged45;

namespace WELRORA.GraphEngineSyncfusion.ViewModels
{
   /// <summary>
   /// The force graph settings that all graph views share: whether the overlay check box is
   /// offered and whether the graphs are drawn over each other.
   /// </summary>
   public class ViewModelForceGraphSettingsSingleton : SimpleINotifyPropertyChangedImplementation
   {
      public static ViewModelForceGraphSettingsSingleton Instance { get; } = new ViewModelForceGraphSettingsSingleton();

      private ViewModelForceGraphSettingsSingleton()
      {
      }

      private bool _showOverlayCheckBox;
      public bool ShowOverlayCheckBox
      {
         get { return _showOverlayCheckBox; }
         set
         {
            if (_showOverlayCheckBox != value)
            {
               _showOverlayCheckBox = value;
               OnPropertyChanged();
            }
         }
      }

      private bool _overlay;
      public bool Overlay
      {
         get { return _overlay; }
         set
         {
            if (_overlay != value)
            {
               _overlay = value;
               OnPropertyChanged();
            }
         }
      }
   }
}
