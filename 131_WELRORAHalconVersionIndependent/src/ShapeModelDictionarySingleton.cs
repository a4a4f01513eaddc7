namespace WELRORA.Halcon.VersionIndependent
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.ComponentModel;
    using WELRORA.UtilsManaged45;
    using System.Windows.Input;
    using WELRORA.Wpf.MVVM;

    /// <summary>
    /// Singleton
    /// </summary>
    public sealed class ShapeModelDictionarySingleton : SimpleINotifyPropertyChangedImplementation, IDataErrorInfo
    {
        /// <summary>
        /// ShapemodelDictionary
        /// </summary>
        public IDictionary<string, byte[]> ShapeModelDictionary { get; set; }

        /// <summary>
        /// Backing list for the picker; rebuilt by SetDictionary and kept in step with
        /// ShapeModelDictionary by AddShapeModel and the delete command, so a key added to the
        /// dictionary by other means does not show up here until SetDictionary runs again.
        /// </summary>
        private ObservableCollection<string> _teachedShapeModelsNameCollection;

        /// <summary>
        /// names of the teached shapemodels
        /// </summary>
        public ObservableCollection<string> TeachedShapeModelsNameCollection
        {
            get
            {
                return _teachedShapeModelsNameCollection;
            }

            set
            {
                if (_teachedShapeModelsNameCollection != value)
                {
                    _teachedShapeModelsNameCollection = value;
                    OnPropertyChanged("TeachedShapeModelsNameCollection");
                }
            }
        }

        private string _selectedName;
        /// <summary>
        /// name which is chosen
        /// </summary>
        public string SelectedName
        {
            get
            {
                return _selectedName;
            }

            set
            {
                if (_selectedName != value)
                {
                    _selectedName = value;
                    OnPropertyChanged("SelectedName");
                }
            }
        }


        private string _name;

        /// <summary>
        /// Name 
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private bool _okEnabled;

        /// <summary>
        /// for  Error handling 
        /// </summary>
        public bool OkEnabled
        {
            get { return _okEnabled; }
            set
            {
                if (_okEnabled != value)
                {
                    _okEnabled = value;
                    OnPropertyChanged("OkEnabled");
                }
            }
        }

        /// <summary>
        /// the single instance
        /// </summary>
        private static readonly ShapeModelDictionarySingleton _instance = new ShapeModelDictionarySingleton();

        /// <summary>
        /// flag whether the name changed
        /// </summary>
        private bool _nameChanged;

        /// <summary>
        /// flag whether the name changed
        /// </summary>
        public bool NameChanged
        {
            get
            {
                return _nameChanged;
            }

            set
            {
                _nameChanged = value;
                OnPropertyChanged("NameChanged");
            }
        }

        /// <summary>
        /// Command for deleting the selected shapemodel name with from the dictionay with checking before if it exists
        /// </summary>
        public ICommand DeleteSelectedShapeModelCommand { get; private set; }

        /// <summary>
        /// Private so that Instance is the only way in; every screen then shares one catalogue, one
        /// selection and one name check.
        /// </summary>
        private ShapeModelDictionarySingleton()
        {
            // The delete command is wired once here, so it acts on whatever SelectedName holds at
            // the moment it runs.
            DeleteSelectedShapeModelCommand = new RelayCommand(DeleteSelectedShapeModelFromDictiomary, "ShapeModelDictionarySingleton.DeleteSelectedShapeModelFromDictiomary", true);
        }

        /// <summary>
        /// Get ShapemodelDictionary with sharedshapemodels
        /// </summary>
        public static ShapeModelDictionarySingleton Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Error Message
        /// </summary>
        public string Error
        {
            // This fixed text is returned whatever the state; the per-field check goes through the
            // indexer.
            get { return "....."; }
        }

        /// <summary>
        /// for  errorhandling the name for shapemodel
        /// </summary>
        /// <param name="columnName"> columnName</param>
        /// <returns>message if the name is already taken</returns>
        public string this[string columnName]
        {
            get { return Validate(columnName); }
        }

        /// <summary>
        /// to check whether the  entered name is valid or not
        /// </summary>
        /// <param name="propertyName"> propertyName</param>
        /// <returns>message if the name is already taken</returns>
        private string Validate(string propertyName)
        {
            string message = string.Empty;
            // Only Name is checked; every other property always counts as valid.
            if (propertyName == "Name")
            {
                // A name is rejected only when it is already a key, so with no dictionary set
                // every name passes. A null Name is not looked up and also passes.
                if (this.ShapeModelDictionary != null && this.Name != null && this.ShapeModelDictionary.ContainsKey(this.Name))
                {
                    message = "Error";
                    // Validation also drives OkEnabled, so the OK button follows the last check of
                    // Name.
                    this.OkEnabled = false;
                }
                else
                {
                    this.OkEnabled = true;
                }
            }

            return message;
        }

        /// <summary>
        /// SetDictionary
        /// </summary>
        /// <param name="dictionary">passzive dictionary with shapemodells</param>
        public void SetDictionary(IDictionary<string, byte[]> dictionary)
        {
            // A null input gets an empty dictionary, so the catalogue and the name list are never
            // null after this call.
            if (dictionary == null)
            {
                dictionary = new Dictionary<string, byte[]>();
            }

            // The given dictionary is kept by reference, so later adds and removes change the
            // caller's dictionary too.
            this.ShapeModelDictionary = dictionary;
            this.TeachedShapeModelsNameCollection = new ObservableCollection<string>();
            foreach (KeyValuePair<string, byte[]> kvp in dictionary)
            {
                this.TeachedShapeModelsNameCollection.Add(kvp.Key);
            }

            // The first name is picked as the default; on an empty catalogue SelectedName keeps
            // its old value.
            if (this.TeachedShapeModelsNameCollection.Count >= 1)
            {
                this.SelectedName = this.TeachedShapeModelsNameCollection[0];
            }
        }

        /// <summary>
        /// Determine the name of the shapemodel
        /// </summary> 
        /// <param name="shapemodel">shapemodel</param>
        /// <param name="name">shapemodel name</param>
        public void DetermineSetShapeModel(byte[] shapemodel, string name)
        {
            if (shapemodel != null)
            {
                // Rebuilds the name list from the current dictionary first, so the selection below
                // points at an entry that really is in the list.
                this.SetDictionary(this.ShapeModelDictionary);
                bool matchFound = false;

                // Matching is by byte content, not reference. When several entries hold the same
                // bytes, the last one found stays selected.
                foreach (KeyValuePair<string, byte[]> kvp in this.ShapeModelDictionary)
                {
                    if (kvp.Value != null && kvp.Value.SequenceEqual(shapemodel))
                    {
                        this.SelectedName = this.TeachedShapeModelsNameCollection.Where(n => n == kvp.Key).FirstOrDefault();
                        matchFound = true;
                    }
                }

                // When no stored model has these bytes, the given name is selected even though it
                // may not be in the list.
                if (!matchFound)
                {
                    this.SelectedName = name;
                }
            }
        }

        /// <summary>
        /// adding the selected shapemodel with the name to the dictionary
        /// </summary>
        /// <param name="Name">shapemodel name</param>
        /// <param name="ShapeModel">Shapemodel</param>
        public void AddShapeModel(string Name, byte[] ShapeModel)
        {
            if (ShapeModel == null)
            {
                return;
            }

            // An empty name gets a numbered default from the current count; with 2 entries that is
            // "Shapemodel 3". If that name already exists, the number is raised until it is free.
            if (Name == null || Name == string.Empty)
            {
                // Throws if no dictionary has been set, because only SetDictionary creates one.
                int countdicionary = this.ShapeModelDictionary.Count;
                do
                {
                    countdicionary++;
                    Name = string.Format("Shapemodel {0}", countdicionary);
                }
                while (this.ShapeModelDictionary.ContainsKey(Name));
            }

            // An existing name has its bytes replaced in place; the list already holds that name
            // and the selection is left unchanged.
            if (this.ShapeModelDictionary.ContainsKey(Name))
            {
                this.ShapeModelDictionary[Name] = ShapeModel;
                return;
            }

            this.ShapeModelDictionary.Add(Name, ShapeModel);
            this.TeachedShapeModelsNameCollection.Add(Name);
            this.SelectedName = Name;
        }

        /// <summary>
        /// Secect the shapemodel to safe
        /// </summary>
        /// <param name="name">name of shapemodel</param>
        /// <returns>selected shapemodel</returns>
        public byte[] SelectedShapemodel(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            byte[] result;
            // Returns null both for an empty name and for an unknown name, so callers cannot tell
            // the two apart.
            if (this.ShapeModelDictionary != null && this.ShapeModelDictionary.TryGetValue(name, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Clear dictionary
        /// </summary>
        public void ClearDictionary()
        {
            // Both are set to null rather than emptied; AddShapeModel throws until SetDictionary
            // is called again.
            this.ShapeModelDictionary = null;
            this.TeachedShapeModelsNameCollection = null;
        }

        /// <summary>
        /// Delete the selection if the the item is present in the dictionary
        /// </summary> 
        public void DeleteSelectedShapeModelFromDictiomary()
        {
            // Does nothing without a dictionary, without a selection, or for a name that is not
            // stored. SelectedName still holds the removed name afterwards.
            if (this.ShapeModelDictionary != null && this.SelectedName != null && this.ShapeModelDictionary.ContainsKey(this.SelectedName))
            {
                this.ShapeModelDictionary.Remove(this.SelectedName);
                this.TeachedShapeModelsNameCollection.Remove(this.SelectedName);
            }
        }
    }
}
