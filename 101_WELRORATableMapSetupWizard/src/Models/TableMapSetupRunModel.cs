using WELRORA.MoveApi;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.TableMapSetupWizard.Models
{
    /// <summary>
    /// One point of a table map run, shown as a DataGrid row. Every property is kept in the
    /// BindableBase store under its own name, so the nameof in each getter must stay the property's
    /// name. Nothing here keeps ExpectedPosition and ExpectedPositionX/Y/Z, or FoundPosition and
    /// FoundPositionX/Y/Z, in step. Whoever sets a Position must also set its split values.
    /// </summary>
    public class TableMapSetupRunModel : BindableBase
    {
        /// <summary>
        /// Result or task number 
        /// </summary>
        public int RunNumber
        {
            get { return GetProperty<int>(nameof(RunNumber)); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Number of the row
        /// </summary>
        public int RowNumber
        {
            get { return GetProperty<int>(nameof(RowNumber)); }
            set { SetProperty(value); }
        }
        /// <summary>
        /// Number of the column
        /// </summary>
        public int ColumnNumber
        {
            get { return GetProperty<int>(nameof(ColumnNumber)); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// If the focus has to be skipped at this point
        /// </summary>
        public bool Disabled
        {
            get { return GetProperty<bool>(nameof(Disabled)); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Expected position of the stage, calculated from the corner points and the rows & columns
        /// </summary>
        public Position ExpectedPosition
        {
            get { return GetProperty<Position>(nameof(ExpectedPosition)); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Expected X-Position of the stage, calculated from the corner points and the rows & columns
        /// This is a separate property to be used in the DataGrid.
        /// There the position object would be displayed without the value, just as text "mm",
        /// instead of 0.4276 for example
        /// </summary>
        public double ExpectedPositionX
        {
            get { return GetProperty<double>(nameof(ExpectedPositionX)); }
            set { SetProperty(value); }
        }
        /// <summary>
        /// Expected Y-Position of the stage, calculated from the corner points and the rows & columns
        /// This is a separate property to be used in the DataGrid.
        /// There the position object would be displayed without the value, just as text "mm",
        /// instead of 0.4276 for example
        /// </summary>
        public double ExpectedPositionY
        {
            get { return GetProperty<double>(nameof(ExpectedPositionY)); }
            set { SetProperty(value); }
        }
        /// <summary>
        /// Root position of the stage
        /// </summary>
        public double ExpectedPositionZ
        {
            get { return GetProperty<double>(nameof(ExpectedPositionZ)); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Found position of the stage based upon the taken picture
        /// </summary>
        public Position FoundPosition
        {
            get { return GetProperty<Position>(nameof(FoundPosition)); }
            set { SetProperty(value); }
        }
        /// <summary>
        /// Found X-Position of the stage based upon the taken picture
        /// This is a separate property to be used in the DataGrid.
        /// There the position object would be displayed without the value, just as text "mm",
        /// instead of 0.4276 for example
        /// </summary>
        public double FoundPositionX
        {
            get { return GetProperty<double>(nameof(FoundPositionX)); }
            set { SetProperty(value); }
        }
        /// <summary>
        /// Found Y-Position of the stage based upon the taken picture
        /// This is a separate property to be used in the DataGrid.
        /// There the position object would be displayed without the value, just as text "mm",
        /// instead of 0.4276 for example
        /// </summary>
        public double FoundPositionY
        {
            get { return GetProperty<double>(nameof(FoundPositionY)); }
            set { SetProperty(value); }
        }
        /// <summary>
        /// Found Z-Position of the stage based upon the taken picture
        /// </summary>
        public double FoundPositionZ
        {
            get { return GetProperty<double>(nameof(FoundPositionZ)); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// The difference in distance between the X expected and X found positions
        /// </summary>
        public double DeltaX
        {
            // Stored as given. This class computes no delta from the expected and found values, so
            // a caller that changes either position must also update the deltas.
            get { return GetProperty<double>(nameof(DeltaX)); }
            set { SetProperty(value); }
        }
        /// <summary>
        /// The difference in distance between the Y expected and Y found positions
        /// </summary>
        public double DeltaY
        {
            get { return GetProperty<double>(nameof(DeltaY)); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// The difference in distance between the Z expected and Z found positions
        /// </summary>
        public double DeltaZ
        {
            get { return GetProperty<double>(nameof(DeltaZ)); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Temperature on the table during setup
        /// </summary>
        public double TemperatureX
        {
            // The three temperature and the three humidity values share one summary each; the X, Y
            // and Z suffix is the only difference between them.
            get { return GetProperty<double>(nameof(TemperatureX)); }
            set { SetProperty(value); }
        }
        /// <summary>
        /// Temperature on the table during setup
        /// </summary>
        public double TemperatureY
        {
            get { return GetProperty<double>(nameof(TemperatureY)); }
            set { SetProperty(value); }
        }
        /// <summary>
        /// Temperature on the table during setup
        /// </summary>
        public double TemperatureZ
        {
            get { return GetProperty<double>(nameof(TemperatureZ)); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Humidity on the table during setup
        /// </summary>
        public double HumidityX
        {
            get { return GetProperty<double>(nameof(HumidityX)); }
            set { SetProperty(value); }
        }
        /// <summary>
        /// Humidity on the table during setup
        /// </summary>
        public double HumidityY
        {
            get { return GetProperty<double>(nameof(HumidityY)); }
            set { SetProperty(value); }
        }
        /// <summary>
        /// Humidity on the table during setup
        /// </summary>
        public double HumidityZ
        {
            get { return GetProperty<double>(nameof(HumidityZ)); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Serial number of the camera used
        /// </summary>
        public string CameraSerialNumber
        {
            get { return GetProperty<string>(nameof(CameraSerialNumber)); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Position of the sample stage, this is influenced by the magnification of the setup
        /// </summary>
        public string StagePosition
        {
            // Held as text, unlike the StagePosition enum that keys the entries of XYTableMapping.
            get { return GetProperty<string>(nameof(StagePosition)); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Set from outside; nothing in this class compares DeltaX, DeltaY or DeltaZ with a limit.
        /// Like the other three flags, it stays set until ResetOutOfRangeFlags or a direct
        /// assignment clears it.
        /// </summary>
        public bool IsDeltaXOutOfRange
        {
            get { return GetProperty<bool>(nameof(IsDeltaXOutOfRange)); }
            set { SetProperty(value); }
        }
        public bool IsDeltaYOutOfRange
        {
            get { return GetProperty<bool>(nameof(IsDeltaYOutOfRange)); }
            set { SetProperty(value); }
        }
        public bool IsDeltaZOutOfRange
        {
            get { return GetProperty<bool>(nameof(IsDeltaZOutOfRange)); }
            set { SetProperty(value); }
        }
        /// <summary>
        /// Covers X and Y together; there is no matching flag for Z.
        /// </summary>
        public bool IsDeltaXorYZero
        {
            get { return GetProperty<bool>(nameof(IsDeltaXorYZero)); }
            set { SetProperty(value); }
        }
        /// <summary>
        /// Clears all four flags, including IsDeltaXorYZero; deltas and positions are left as they
        /// are. A new flag must be added here too, or it survives a reset.
        /// </summary>
        public void ResetOutOfRangeFlags()
        {
            IsDeltaXOutOfRange = false;
            IsDeltaYOutOfRange = false;
            IsDeltaZOutOfRange = false;
            IsDeltaXorYZero = false;
        }
    }
}
