/*
 * Collects the full paths of the files in the application's picture folder that match each given
 * measurement's picture pattern, and preselects the first one found. Only the constructor fills
 * the list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// The pictures stored for a set of measurements (ViewMeasurementImages): the files in the
    /// picture folder that match each measurement's picture pattern.
    /// </summary>
    public class ViewModelMeasurementPictures : SimpleINotifyPropertyChangedImplementation
    {
        private string _selectedPicture;

        public ObservableCollection<string> Pictures { get; } = new ObservableCollection<string>();

        public string SelectedPicture
        {
            get { return _selectedPicture; }
            set
            {
                if (_selectedPicture != value)
                {
                    _selectedPicture = value;
                    OnPropertyChanged(nameof(SelectedPicture));
                }
            }
        }

        public ViewModelMeasurementPictures(IList<ISPCMeasurement> measurements)
        {
            string pictureDir = SPCModel.GetApplicationDirectories()?.PictureDir;
            // No measurements, no configured folder or a folder that does not exist leaves the
            // list empty and nothing selected.
            if (measurements == null || string.IsNullOrEmpty(pictureDir) || !Directory.Exists(pictureDir))
            {
                return;
            }
            foreach (ISPCMeasurement measurement in measurements)
            {
                // Searches the folder itself only; a file matching the patterns of two
                // measurements is added twice.
                foreach (string file in Directory.GetFiles(pictureDir, measurement.MeasurementPicturePattern))
                {
                    Pictures.Add(file);
                }
            }
            if (Pictures.Count > 0)
            {
                // The first file of the first matching measurement.
                SelectedPicture = Pictures[0];
            }
        }
    }
}
