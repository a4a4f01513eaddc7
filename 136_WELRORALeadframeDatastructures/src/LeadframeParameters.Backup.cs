using System.ComponentModel;
using Newtonsoft.Json;
using WELRORA.SigmaInterfaces;

namespace WELRORA.LeadframeDatastructures
{
    /// <summary>
    /// Export and import of one recipe as a file of its own (JSON, named after the recipe), and
    /// change notification for the views that show it.
    /// </summary>
    public partial class LeadframeParameters : IBackupWithFileNames, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore]
        public string DefaultExtension => ".lfp";

        [JsonIgnore]
        public string BackupFileName => Name + DefaultExtension;

        public byte[] GetConfiguration()
        {
            return PeripheralJson.GetBytes(this);
        }

        /// <summary>
        /// Takes all values from the file's contents; lists are replaced, not added to.
        /// </summary>
        public void SetConfiguration(byte[] configuration)
        {
            JsonConvert.PopulateObject(System.Text.Encoding.UTF8.GetString(configuration), this,
                new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
