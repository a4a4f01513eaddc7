namespace WELRORA.QueryModel.Models
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// A stored SPC query (QUER_Queries) without its settings blobs. Dates and times are the
    /// database's integer date and time.
    /// </summary>
    public class ModelQueryEntity : INotifyPropertyChanged
    {
        private string _name;
        private string _reportName;
        private bool _userUnitSettings;

        public int QueryNr { get; set; }

        public string Name
        {
            get { return _name; }
            set { if (_name != value) { _name = value; OnPropertyChanged(); } }
        }

        public int? CreationDate { get; set; }
        public int? CreationTime { get; set; }
        public int? ModificationDate { get; set; }
        public int? ModificationTime { get; set; }

        /// <summary>True: the query keeps its own units; false: it uses the user's units.</summary>
        public bool UserUnitSettings
        {
            get { return _userUnitSettings; }
            set { if (_userUnitSettings != value) { _userUnitSettings = value; OnPropertyChanged(); } }
        }

        public string ReportName
        {
            get { return _reportName; }
            set { if (_reportName != value) { _reportName = value; OnPropertyChanged(); } }
        }

        /// <summary>Copies every value of source into target.</summary>
        public static void Clone(ModelQueryEntity source, ModelQueryEntity target)
        {
            target.QueryNr = source.QueryNr;
            target.Name = source.Name;
            target.CreationDate = source.CreationDate;
            target.CreationTime = source.CreationTime;
            target.ModificationDate = source.ModificationDate;
            target.ModificationTime = source.ModificationTime;
            target.UserUnitSettings = source.UserUnitSettings;
            target.ReportName = source.ReportName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>The settings of a stored query: the serialized prefilter items and unit settings.</summary>
    public class ModelQueryEntitySettings
    {
        public int QueryNr { get; set; }
        public byte[] QuerySettings { get; set; }
        public byte[] UnitSettings { get; set; }
    }

    /// <summary>A stored query with its settings, as exported to and imported from an XML file.</summary>
    [Serializable]
    public class ModelQueryEntityFull
    {
        public int QueryNr { get; set; }
        public string Name { get; set; }
        public int? CreationDate { get; set; }
        public int? CreationTime { get; set; }
        public int? ModificationDate { get; set; }
        public int? ModificationTime { get; set; }
        public byte[] Query { get; set; }
        public bool UserUnitSettings { get; set; }
        public byte[] UnitSettings { get; set; }
        public string ReportName { get; set; }
    }
}
