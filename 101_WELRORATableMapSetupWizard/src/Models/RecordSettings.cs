/*
 * Holds the recording options for a table map run and pushes the two focus distances to the camera
 * focus service as they are set. The push needs both a non-empty CameraSerialNumber and a
 * FocusService. The serial number therefore has to be assigned before the distances, or the
 * distances never reach the service.
 */
using Newtonsoft.Json;
using System.Reflection.Emit;
using WELRORA.AutoFocusService.ServiceUI;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.UtilsManaged45;

namespace WELRORA.TableMapSetupWizard.Models
{
    public class RecordSettings : BindableBase
    {
        public string CameraSerialNumber { get { return GetProperty<string>(); } set { SetProperty(value); } }

        /// <summary>
        /// Excluded from Json.NET serialization, so after deserialization it stays null and the
        /// distance setters only store their values.
        /// </summary>
        [JsonIgnore]
        public ICameraFocusServiceUi FocusService { get { return GetProperty<ICameraFocusServiceUi>(); } set { SetProperty(value); } }

        public int WaitTime { get { return GetProperty<int>(); } set { SetProperty(value); } }

        public bool IsAutofocusSelected
        {
            get
            {
                return GetProperty<bool>();
            }
            set
            {
                SetProperty(value);
            }
        }

        public double TravelDistance
        {
            get
            {
                return GetProperty<double>();
            }
            set
            {
                // The value is stored first, so it is kept even when it cannot be forwarded.
                SetProperty(value);

                if (!string.IsNullOrEmpty(CameraSerialNumber))
                    FocusService?.SetMaximumSearchDistance(CameraSerialNumber, value);
            }
        }

        public double FrameDistance
        {
            get
            {
                return GetProperty<double>();
            }
            set
            {
                SetProperty(value);

                if (!string.IsNullOrEmpty(CameraSerialNumber))
                    FocusService?.SetDistanceBetweenConsecutiveFrames(CameraSerialNumber, value);
            }
        }

        public bool ShouldPauseWhenOutOfFocus
        {
            get
            {
                return GetProperty<bool>();
            }
            set
            {
                SetProperty(value);
            }
        }

        public double FlyHeight
        {
            get
            {
                return GetProperty<double>();
            }
            set
            {
                SetProperty(value);
            }
        }

        /// <summary>
        /// Defaults: autofocus on, pausing on lost focus on, and WaitTime 500. The distances stay 0
        /// until a camera is selected.
        /// </summary>
        public RecordSettings()
        {
            IsAutofocusSelected = true;
            ShouldPauseWhenOutOfFocus = true;
            WaitTime = 500;
        }
    }
}
