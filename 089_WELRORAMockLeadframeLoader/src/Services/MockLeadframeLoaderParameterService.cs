namespace WELRORA.Mock.LeadframeLoader.Services
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using CoreCondorSigma;
    using LeadframeDatastructures;
    using NuGet.MainLogger.Services;
    using Mock.LeadframeLoader.Interfaces;
    using SecsGemUsingFabLink;
    using NuGet.SerializationService.ServiceUI;
    using SigmaInterfaces;
    using UtilsManaged;

    internal class MockLeadframeLoaderParameterService : IMockLeadframeLoaderParameterService, IStoreFiles
    {
        private const string DeviceDescription = "MockLeadframeLoaderServiceUi";
        private const string SettingsFileName = "settings.json";
        /// <summary>
        /// All peripheral files and settings.json live under this one folder, named after
        /// DeviceDescription inside Utils.BaseDir.
        /// </summary>
        private readonly string _directoryOnPlc = Path.Combine(Utils.BaseDir, DeviceDescription);
        private IMainLoggerInterceptor _logger;
        private ISerializationServiceUi _serializer;
        private LeadframeLoaderModel _model;
        private event EventHandler DataChangedHandler;

        /// <summary>
        /// Must run before any other member. Until then _model, _logger and _serializer are null
        /// and every other call throws a NullReferenceException.
        /// </summary>
        public void Initialize(LeadframeLoaderModel model, IMainLoggerInterceptor logger, ISerializationServiceUi serializer)
        {
            _model = model;
            _logger = logger;
            _serializer = serializer;
        }

        public void AddOnDataChangedHandler(EventHandler onDataChangedHandler)
        {
            DataChangedHandler += onDataChangedHandler;
        }

        public void RemoveOnDataChangedHandler(EventHandler onDataChangedHandler)
        {
            DataChangedHandler -= onDataChangedHandler;
        }

        private void OnDataChanged(bool shouldSave = true)
        {
            // Listeners are told before the settings are written, so they have already been
            // notified if saving then throws.
            DataChangedHandler?.Invoke(this, EventArgs.Empty);

            // With shouldSave false the change stays in memory only; settings.json is not written.
            if (shouldSave)
            {
                SaveSettings();
            }
        }

        public void SaveSettings()
        {
            if (!Directory.Exists(_directoryOnPlc))
            {
                Directory.CreateDirectory(_directoryOnPlc);
            }

            var path = Path.Combine(_directoryOnPlc, SettingsFileName);
            // The whole model is written to settings.json, replacing any earlier copy.
            _serializer.Serialize(path, _model);
        }

        public LeadframeLoaderModel GetModel()
        {
            return this._model;
        }

        public void WriteAllBytes(string key, byte[] bytes)
        {
            // The file is stored under the lowercased key, while ReadAllBytes builds its path from
            // the key unchanged.
            string str = key.ToLower();

            Utils.ReportProgress("Saving '" + key + "' on " + DeviceDescription);

            // CreateDirectory does nothing when the folder already exists, so no existence check
            // is needed here.
            Directory.CreateDirectory(_directoryOnPlc);


            File.WriteAllBytes(Path.Combine(_directoryOnPlc, str), bytes);

            Utils.ReportProgress("Saved '" + key + "' on " + DeviceDescription);
        }

        public byte[] ReadAllBytes(string key)
        {
            Utils.ReportProgress("Loading '" + key + "' from " + DeviceDescription);
            string localFileName = key;
            string path = Path.Combine(_directoryOnPlc, localFileName);
            // A missing file yields built-in defaults, which are not written to disk here. Only
            // the three peripheral file names have defaults; any other key throws
            // NotImplementedException.
            if (!File.Exists(path))
            {
                return GenerateDefaultByteArray(localFileName);
            }

            byte[] fileData = File.ReadAllBytes(path);
            Utils.ReportProgress("Loaded '" + key + "' from " + DeviceDescription);
            return fileData;
        }

        /// <summary>
        /// Each of the three loads has its own try block, so a failure in one still lets the others
        /// load. A failed load leaves that model property as it was, and the null checks below
        /// replace only null values.
        /// </summary>
        public void InitLeadframeDataStructures()
        {
            try
            {
                this._model.Magazines = new ObservableCollection<MagazineParameters>(MultipleMagazines.FromPeripheral(this));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }


            try
            {
                this._model.Leadframes = new ObservableCollection<LeadframeParameters>(MultipleLeadframes.FromPeripheral(this));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }


            try
            {
                this._model.ParametersForHandlingLeadframes = ParametersForHandlingLeadframes.FromPeripheral(this);
                // Both model properties are kept pointing at the same instance; every place that
                // sets one also sets the other.
                this._model.LeadframeParametersForHandling = this._model.ParametersForHandlingLeadframes;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            if (_model.Magazines == null)
            {
                _logger.Logger.Information("Creating empty list of magazine parameters");
                _model.Magazines = new ObservableCollection<MagazineParameters>();
            }
            if (_model.Leadframes == null)
            {
                _logger.Logger.Information("Creating empty list of leadframe parameters");
                _model.Leadframes = new ObservableCollection<LeadframeParameters>();
            }
            if (_model.ParametersForHandlingLeadframes == null)
            {
                _logger.Logger.Information("Creating default parameters for handling leadframes");
                _model.ParametersForHandlingLeadframes = ParametersForHandlingLeadframes.GetDefault();
                _model.LeadframeParametersForHandling = _model.ParametersForHandlingLeadframes;
            }

            // Listeners are notified and settings.json is written even when every load above
            // failed and only defaults are in use.
            OnDataChanged();
        }

        /// <summary>
        /// The old set is removed and the edited one appended, so the edited set moves to the end
        /// of the collection. Remove returns false without throwing when the old set is absent, and
        /// the edited set is then simply added. A set that is not a LeadframeParameters fails the
        /// cast with an InvalidCastException before anything changes.
        /// </summary>
        public void EditLeadframeParameter(ILeadframeParameters removedLeadframeParameters, ILeadframeParameters editedLeadframeParameters)
        {
            _model.Leadframes.Remove((LeadframeParameters)removedLeadframeParameters);
            _model.Leadframes.Add((LeadframeParameters)editedLeadframeParameters);
            // The strip list file is written before the selection changes and before settings.json
            // is saved.
            MultipleLeadframes.SaveToPeripheral(this, _model.Leadframes);
            _model.LeadframeParametersMachineIsSetupFor = (LeadframeParameters)editedLeadframeParameters;
            OnDataChanged();
        }

        public void EditMagazineParameter(IMagazineParameters removedMagazineParameters, IMagazineParameters editedMagazineParameters)
        {
            // Same remove-then-append order as for strips; the edited magazine ends up last in the
            // collection.
            _model.Magazines.Remove((MagazineParameters)removedMagazineParameters);
            _model.Magazines.Add((MagazineParameters)editedMagazineParameters);
            MultipleMagazines.SaveToPeripheral(this, _model.Magazines);
            _model.MagazineParametersMachineIsSetupFor = (MagazineParameters)editedMagazineParameters;
            OnDataChanged();
        }

        public void EditParametersForHandlingLeadframes(IParametersForHandlingLeadframes parametersForHandlingLeadframes)
        {
            // The cast value is stored first, so SaveToPeripheral writes the new instance.
            _model.ParametersForHandlingLeadframes = (ParametersForHandlingLeadframes)parametersForHandlingLeadframes;
            _model.ParametersForHandlingLeadframes.SaveToPeripheral(this);
            _model.LeadframeParametersForHandling = _model.ParametersForHandlingLeadframes;
            OnDataChanged();
        }

        /// <summary>
        /// Returns the list of the configuration files used in <see cref="LeadframeLoader"/>.
        /// </summary>
        public IEnumerable<string> GetConfigFilesLeadFrameLoader()
        {
            // These are the same three names GenerateDefaultByteArray supplies defaults for.
            return new[]
                   {
                       ParametersForHandlingLeadframes.PeripheralFilename,
                       MultipleLeadframes.PeripheralFilename,
                       MultipleMagazines.PeripheralFilename
                   };
        }

        /// <summary>
        /// Returns a list of leadframes parameters names.
        /// </summary>
        public List<string> GetNamesOfLeadframes()
        {
            if (_model.Leadframes == null)
            {
                throw new LeadframeLoaderException("No leadframes defined", ApplicationErrors.NoLeadframesDefined);
            }

            var leadframesList = new List<string>();
            // Names come back in collection order, which after an edit has the edited set last.
            foreach (LeadframeParameters lp in this._model.Leadframes)
            {
                leadframesList.Add(lp.Name);
            }
            return leadframesList;
        }

        /// <summary>
        /// Returns the previously selected <see cref="ILeadframeParameters"/>, <see langword="null"/> if they could not be looked up.
        /// </summary>
        /// <returns>The previously selected <see cref="ILeadframeParameters"/>, <see langword="null"/> if they could not be looked up.</returns>
        /// <exception cref="NoLeadframeTypeSelectedException">Thrown if no parameter set was previously selected.</exception>
        public ILeadframeParameters GetLastLeadframeParameters()
        {
            // An empty name throws here, before any lookup.
            if (string.IsNullOrEmpty(_model.NameOfLastLeadframeParameters))
            {
                throw new NoLeadframeTypeSelectedException();
            }

            // Lookup failures such as an unknown name are handled here and turn into a null return
            // rather than an exception.
            try
            {
                return LookupLeadframeParameters(_model.NameOfLastLeadframeParameters);
            }
            catch (NoLeadframeTypeSelectedException ex)
            {
                Utils.HandleExpectedException(ex);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the leadframe parameters for <paramref name="name"/> if they exist.
        /// </summary>
        /// <param name="name">The name of the leadframe parameters.</param>
        /// <returns>The leadframe parameters for <paramref name="name"/>.</returns>
        /// <exception cref="ArgumentException">Thrown if the leadframes list is <see langword="null"/>.</exception>
        /// <exception cref="NoLeadframeTypeSelectedException">Thrown if the value of <paramref name="name"/> is <see langword="null"/> or empty.</exception>
        /// <exception cref="LeadframeLoaderException">No leadframe parameters were found for <paramref name="name"/>.</exception>
        public ILeadframeParameters LookupLeadframeParameters(string name)
        {
            if (_model.Leadframes == null)
            {
                throw new ArgumentException($"{nameof(_model.Leadframes)}");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new NoLeadframeTypeSelectedException("No leadframe selected");
            }

            // Matching ignores case, and the first match wins when two names differ only in case.
            foreach (LeadframeParameters lp in _model.Leadframes)
            {
                if (string.Compare(lp.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return lp;
                }
            }

            throw new LeadframeLoaderException($"Leadframe named '{name}' not found", ApplicationErrors.NoLeadframeWithThisName);
        }

        /// <summary>
        /// Returns the magazine parameters with the specified name.
        /// </summary>
        /// <param name="name">The name of the magazine.</param>
        /// <exception cref="ArgumentException">Thrown if the magazines list is null.</exception>
        /// <exception cref="LeadframeLoaderException">Thrown if no name is given or magazine parameters are not found.</exception>
        public MagazineParameters LookupMagazineParameters(string name)
        {
            if (_model.Magazines == null)
            {
                throw new ArgumentException($"{nameof(_model.Magazines)}");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new LeadframeLoaderException("No magazine name specified", ApplicationErrors.MagazineNameNotSpecified);
            }

            // Matching ignores case, and the first match wins when two names differ only in case.
            foreach (MagazineParameters mp in _model.Magazines)
            {
                if (string.Compare(mp.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return mp;
                }
            }

            throw new LeadframeLoaderException($"Magazine named '{name}' not found", ApplicationErrors.MagazineParametersNotFound);
        }

        /// <summary>
        /// Returns a collection of all leadframe parameters.
        /// </summary>
        /// <returns>Collection of all leadframe parameters.</returns>
        public IEnumerable<ILeadframeParameters> GetLeadframeParameters()
        {
            // The live model collection is returned, so callers see later adds, edits and
            // removals. It is null before InitLeadframeDataStructures has run.
            return _model.Leadframes;
        }

        /// <summary>
        /// Returns a collection of all magazine parameters.
        /// </summary>
        /// <returns>Collection of all magazine parameters.</returns>
        public IEnumerable<IMagazineParameters> GetMagazineParameters()
        {
            return _model.Magazines;
        }

        /// <summary>
        /// Adds the given leadframe parameters to the collection of leadframe parameters and makes them the selected/setup leadframe parameters.
        /// </summary>
        /// <param name="leadframeParameters">The leadframe parameters to add.</param>
        public void AddLeadframeParameter(ILeadframeParameters leadframeParameters)
        {
            _model.Leadframes.Add((LeadframeParameters)leadframeParameters);
            MultipleLeadframes.SaveToPeripheral(this, _model.Leadframes);
            _model.LeadframeParametersMachineIsSetupFor = (LeadframeParameters)leadframeParameters;
            OnDataChanged();
        }

        /// <summary>
        /// Adds the given magazine parameters to the collection of magazine parameters and makes them the selected/setup magazine parameters.
        /// </summary>
        /// <param name="magazineParameters">The magazine parameters to add.</param>
        public void AddMagazineParameter(IMagazineParameters magazineParameters)
        {
            _model.Magazines.Add((MagazineParameters)magazineParameters);
            MultipleMagazines.SaveToPeripheral(this, _model.Magazines);
            _model.MagazineParametersMachineIsSetupFor = (MagazineParameters)magazineParameters; 
            OnDataChanged();
        }

        /// <summary>
        /// Removes the specified leadframe parameter.
        /// </summary>
        /// <param name="leadframeParameters">The leadframe parameters to remove.</param>
        public void RemoveLeadframeParameter(ILeadframeParameters leadframeParameters)
        {
            // The setup selection is left as it is, even when it is the removed set.
            _model.Leadframes.Remove((LeadframeParameters)leadframeParameters);
            MultipleLeadframes.SaveToPeripheral(this, _model.Leadframes);
            OnDataChanged();
        }

        /// <summary>
        /// Removes the specified magazine parameter.
        /// </summary>
        /// <param name="magazineParameters">The magazine parameters to remove.</param>
        public void RemoveMagazineParameter(IMagazineParameters magazineParameters)
        {
            _model.Magazines.Remove((MagazineParameters)magazineParameters);
            MultipleMagazines.SaveToPeripheral(this, _model.Magazines);
            OnDataChanged();
        }

        /// <summary>
        /// Makes the given leadframe parameters the selected leadframe parameters.
        /// </summary>
        /// <param name="leadframeParameters">The leadframe parameters to make the selected leadframe parameters.</param>
        public void SetLeadframeParameters(ILeadframeParameters leadframeParameters)
        {
            // Only settings.json is written; the strip list file is not touched.
            _model.LeadframeParametersMachineIsSetupFor = (LeadframeParameters)leadframeParameters;
            OnDataChanged();
        }

        /// <summary>
        /// Makes the given magazine parameters the selected magazine parameters.
        /// </summary>
        /// <param name="magazineParameters">The magazine parameters to make the selected magazine parameters.</param>
        /// <param name="shouldSave">Indicates whether magazine parameters should be saved.</param>
        public void SetMagazineParameters(IMagazineParameters magazineParameters, bool shouldSave = true)
        {
            _model.MagazineParametersMachineIsSetupFor = (MagazineParameters)magazineParameters;
            OnDataChanged(shouldSave);
        }

        /// <summary>
        /// Sets the name of the last selected <see cref="ILeadframeParameters"/>.
        /// </summary>
        /// <param name="name">The name to set.</param>
        /// <param name="shouldSave">Indicates whether new name should be saved.</param>
        public void SetNameOfLastLeadframeParameters(string name, bool shouldSave = true)
        {
            _model.NameOfLastLeadframeParameters = name;
            OnDataChanged(shouldSave);
        }

        /// <summary>
        /// Returns numbers of leadframes in magazine.
        /// </summary>
        /// <returns>Numbers of leadframes in magazine.</returns>
        /// <exception cref="NoLeadframeTypeSelectedException">Thrown if no <see cref="LeadframeParameters"/> are setup.</exception>
        public int GetNumberOfLeadframesInMagazine()
        {
            if (_model.LeadframeParametersMachineIsSetupFor == null)
            {
                throw new NoLeadframeTypeSelectedException();
            }

            // The strip set names its magazine, and that magazine's slot count is returned. An
            // unknown magazine name throws LeadframeLoaderException. With the defaults, STRIP0001
            // names MAGAZINE001, which gives 20.
            return (int)LookupMagazineParameters(_model.LeadframeParametersMachineIsSetupFor.NameAssociatedMagazineParameters).NrOfSlots;
        }

        /// <summary>
        /// Returns the number of elements in a row.
        /// </summary>
        /// <returns>The number of elements in a row.</returns>
        /// <exception cref="NoLeadframeTypeSelectedException">Thrown if no <see cref="LeadframeParameters"/> are setup.</exception>
        public int GetNumberOfElementsInARow()
        {
            if (_model.LeadframeParametersMachineIsSetupFor == null)
            {
                throw new NoLeadframeTypeSelectedException();
            }

            // The count is the number of positions listed, with a null list giving 0. With the
            // defaults, STRIP0002 lists 0.0, 0.08 and 0.16, which gives 3.
            return _model.LeadframeParametersMachineIsSetupFor.PositionsOfElementsInARow?.Count ?? 0;
        }

        /// <summary>
        /// Generates a default byte array for a specific config file.
        /// </summary>
        /// <param name="fileName">File name of config file.</param>
        /// <returns>A default byte array for a specific config file.</returns>
        private static byte[] GenerateDefaultByteArray(string fileName)
        {
            // The case labels must be constants, so each PeripheralFilename is a const.
            switch (fileName)
            {
                case MultipleMagazines.PeripheralFilename:
                    return MultipleMagazines.GetBytes(new List<MagazineParameters>
                                                      {
                                                          new MagazineParameters() { Name = "MAGAZINE001", Description = "J56L", StackedMagazineHeight = 0.124, DistanceOuterSlots = 0.0964, OffsetBottomMostSlot = 0.015, NrOfSlots = 20, MagazineLength = 0.247, MagazineWidth = 0.083 },
                                                          new MagazineParameters() { Name = "MAGAZINE002", Description = "64dp", StackedMagazineHeight = 0.124, DistanceOuterSlots = 0.0964, OffsetBottomMostSlot = 0.015, NrOfSlots = 20, MagazineLength = 0.189, MagazineWidth = 0.040 }
                                                      });

                case MultipleLeadframes.PeripheralFilename:
                    // Each default strip set names a default magazine above; these names must
                    // match for LookupMagazineParameters to find them.
                    return MultipleLeadframes.GetBytes(new List<LeadframeParameters>
                                                       {
                                                           new LeadframeParameters() { Name = "STRIP0001", Description = "Beautiful big strips", NameAssociatedMagazineParameters = "MAGAZINE001", LeadframeWidth = 0.077, LeadframeLength = 0.24, WidthSingleElement = 0.24, UseRollersUp = false, PositionsOfElementsInARow = new List<double> { 0.0 } },
                                                           new LeadframeParameters() { Name = "STRIP0002", Description = "Beautiful small strips", NameAssociatedMagazineParameters  = "MAGAZINE002", LeadframeWidth = 0.032, LeadframeLength = 0.18, WidthSingleElement = 0.18, UseRollersUp = false, PositionsOfElementsInARow = new List<double> { 0.0, 0.08, 0.16 } }
                                                       });

                case ParametersForHandlingLeadframes.PeripheralFilename:
                    return ParametersForHandlingLeadframes.GetDefault().GetBytes();
            }

            throw new NotImplementedException("Cannot generate byte array for '" + fileName + "'");
        }
    }
}
