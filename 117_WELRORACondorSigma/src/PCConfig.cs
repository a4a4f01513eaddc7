/*
 * Loads, holds and saves PC-level settings as XML: per-sensor and per-camera storages keyed by
 * serial number, four lists of MEF assembly entries, the built-in cleanup actions, a
 * SemiE10-to-stacklight mapper and a byte blob kept as base64. Every load builds a fresh instance
 * whose constructor installs the defaults (empty storages, the six cleanup actions and a mapper
 * set up by InitializeAccordingToSemiE10), and ReadXml then overlays whatever the file holds.
 * Store copies the existing file into the automatic backups directory before WriteXml overwrites
 * it, and ReadFromFile can fall back to the newest such backup. ExecuteActions runs the cleanup
 * actions that have Automatically set, using settings that ReadXml may have merged in. Equality
 * covers the blob, both storages, the actions and the mapper, but not the MEF lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.DatabaseFunctionality;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.MoveApi;
using WELRORA.SemiE10SystemStateManager;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
  /// <summary>
  /// Serialized by hand through IXmlSerializable, so the element names written in WriteXml and the
  /// names matched in ReadXml must be kept in step.
  /// </summary>
  public class PCConfig : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<PCConfig>
  {
    /// <summary>
    /// The order matters: the storages start empty so the setters and ReadXml never meet null, and
    /// Init must fill AutomaticActions before any ReadXml call, because saved "AutomaticAction"
    /// elements only update entries that already exist.
    /// </summary>
    public PCConfig(IDialogService dialogService)
    {
      this.dialogService = dialogService;
      this.SensorSpecificStorages = new SerializableDictionary<string, SensorSpecificStorage>();
      this.CameraSpecificStorages = new SerializableDictionary<string, CameraSpecificStorage>();
      // The mapper is initialized before it is assigned, so a config read from a file without a
      // mapper element keeps this default.
      var mapper = new SemiE10ToStacklightStateMapper(dialogService);
      mapper.InitializeAccordingToSemiE10();
      this.SemiE10ToStacklightStateMapper = mapper;
      this.Init();
    }

    public SerializableDictionary<string, SensorSpecificStorage> SensorSpecificStorages { get; set; }

    public SerializableDictionary<string, CameraSpecificStorage> CameraSpecificStorages { get; set; }

    /// <summary>
    /// Filled by Init with the six built-in actions; ReadXml only updates these entries and never
    /// adds or removes any.
    /// </summary>
    public List<IAutomaticAction> AutomaticActions { get; set; }

    /// <summary>
    /// Null until ReadXml meets a non-empty "MEFAssembliesFixed" element; WriteXml leaves out null
    /// lists, and Equals and GetHashCode ignore all four MEF lists.
    /// </summary>
    public List<MefAssemblyNameAndPath> MEFAssembliesFixed
    {
      get { return this._mefAssembliesFixed; }
      set
      {
        if (this._mefAssembliesFixed != value)
        {
          this._mefAssembliesFixed = value;
          OnPropertyChanged("MEFAssembliesFixed");
        }
      }
    }

    public List<MefAssemblyNameAndPath> MEFAssembliesFixedDeveloperMachine
    {
      get { return this._mefAssembliesFixedDeveloperMachine; }
      set
      {
        if (this._mefAssembliesFixedDeveloperMachine != value)
        {
          this._mefAssembliesFixedDeveloperMachine = value;
          OnPropertyChanged("MEFAssembliesFixedDeveloperMachine");
        }
      }
    }

    public List<SelectableMefAssemblyNameAndPath> MEFAssembliesOptional
    {
      get { return this._mefAssembliesOptional; }
      set
      {
        if (this._mefAssembliesOptional != value)
        {
          this._mefAssembliesOptional = value;
          OnPropertyChanged("MEFAssembliesOptional");
        }
      }
    }

    public List<SelectableMefAssemblyNameAndPath> MEFAssembliesOptionalDeveloperMachine
    {
      get { return this._mefAssembliesOptionalDeveloperMachine; }
      set
      {
        if (this._mefAssembliesOptionalDeveloperMachine != value)
        {
          this._mefAssembliesOptionalDeveloperMachine = value;
          OnPropertyChanged("MEFAssembliesOptionalDeveloperMachine");
        }
      }
    }

    public ISemiE10ToStacklightStateMapper SemiE10ToStacklightStateMapper { get; set; }

    /// <summary>
    /// Written as base64 text; unlike the list properties, the setter raises the change
    /// notification on every assignment, even when the same array is set again.
    /// </summary>
    public byte[] AdditionalPathInformation
    {
      get { return this._additionalPathInformation; }
      set
      {
        this._additionalPathInformation = value;
        OnPropertyChanged("AdditionalPathInformation");
      }
    }


    /// <summary>
    /// Shared by the backup fallback in ReadFromFile and by cleanup action 6, so both find the same
    /// backup files.
    /// </summary>
    private static readonly string patternConfigFileBackups = "Config_*.xml";
    private const string prefixConfigFileBackups = "Config_";

    private IDialogService dialogService;
    private List<MefAssemblyNameAndPath> _mefAssembliesFixed;
    private List<MefAssemblyNameAndPath> _mefAssembliesFixedDeveloperMachine;
    private List<SelectableMefAssemblyNameAndPath> _mefAssembliesOptional;
    private List<SelectableMefAssemblyNameAndPath> _mefAssembliesOptionalDeveloperMachine;
    private byte[] _additionalPathInformation;

    #region Read and Store

    /// <summary>
    /// Any failure is passed to Utils.HandleException and null is returned, so callers must check
    /// for null.
    /// </summary>
    public static PCConfig ReadFromFile(String path, IDialogService dialogService)
    {
      try
      {
        return ReadFromFileRaw(path, dialogService);
      }
      catch (Exception ex)
      {
        Utils.HandleException(ex);
        return null;
      }
    }

    /// <summary>
    /// Has three outcomes: the file is parsed; a missing file yields a default-constructed config;
    /// any other failure reads the most recent file in backupDir that matches Config_*.xml. That
    /// fallback read is not guarded, so its exceptions reach the caller.
    /// </summary>
    public static PCConfig ReadFromFile(String path, String backupDir, IDialogService dialogService)
    {
      try
      {
        return ReadFromFileRaw(path, dialogService);
      }
      catch (FileNotFoundException fnfe)
      {
        Utils.HandleExpectedException(fnfe, true, false);
        return new PCConfig(dialogService);
      }
      catch (Exception ex)
      {
        Utils.HandleException(ex);
        var fromBackup = Utils.GetMostRecent(backupDir, patternConfigFileBackups);
        return ReadFromFileRaw(fromBackup.FullName, dialogService);
      }
    }

    /// <summary>
    /// Builds a default instance first and then overlays the XML, so any element missing from the
    /// file leaves the constructor's default in place.
    /// </summary>
    private static PCConfig ReadFromFileRaw(String path, IDialogService dialogService)
    {
      Trace.WriteLine("Reading '" + path + "'");
      using (XmlReader userStyleXmlReader = XmlReader.Create(path))
      {
        PCConfig configNew = new PCConfig(dialogService);
        configNew.ReadXml(userStyleXmlReader);
        return configNew;
      }
    }

    /// <summary>
    /// Takes the target path from the MachineParameters in Context. If the file already exists, it
    /// is first copied to the automatic backups directory, and then overwritten. Every failure is
    /// handled inside, so the caller is never told whether saving succeeded.
    /// </summary>
    public void Store()
    {
      try
      {
        MachineParameters mp = (MachineParameters)Context.GetInstance().MachineParameters;
        string pathConfigFile = mp.ConfigFile;
        if (File.Exists(pathConfigFile))
        {
          // The backup has its own try, so a failed backup is reported but does not stop the save.
          try
          {
            // provide automatic last saved backup
            string autoBackupDir = mp.AutomaticBackupsDir;
            Utils.CreateDirectories(autoBackupDir);
            // The timestamp goes between the name and the extension. For a file called Config.xml
            // this gives Config_<stamp>.xml, which the Config_*.xml pattern used by the fallback
            // read and by cleanup action 6 will match.
            string autoBackupFileName = String.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(pathConfigFile), Utils.FormatDateTimeForFileName(System.DateTime.Now), Path.GetExtension(pathConfigFile));
            var pathAutoBackup = Path.Combine(autoBackupDir, autoBackupFileName);
            Utils.ReportProgress("Backing up '" + pathConfigFile + "' to '" + pathAutoBackup + "' ...");
            // File.Copy does not overwrite. If a file with the same stamped name already exists,
            // it throws, the inner catch handles it, and saving goes ahead.
            File.Copy(pathConfigFile, pathAutoBackup);
          }
          catch (System.Exception ex)
          {
            Utils.HandleException(ex);
          }
        }

        Utils.ReportProgress("Saving '" + pathConfigFile + "' ...");
        // The writer is disposed before "Saved" is reported, so that message appears only after
        // the output has been flushed without error.
        using (XmlWriter userStyleXmlWriter = XmlWriter.Create(pathConfigFile, Utils.MyXmlWriterSettings))
        {
          this.WriteXml(userStyleXmlWriter);
        }
        Utils.ReportProgress("Saved '" + pathConfigFile + "'");
      }
      catch (Exception ex)
      {
        Utils.HandleException(ex);
      }
    }

    #endregion

    #region Cleanup

    /// <summary>
    /// Called only from the constructor, so each instance gets its own new action objects.
    /// </summary>
    private void Init()
    {
      AutomaticActions = GetAutomaticActions();
    }

    /// <summary>
    /// Builds six actions with Ids 1 to 6. Each delegate computes a cutoff of now minus its
    /// MaxTimeSpan and hands it to a deletion helper. Only actions 1 and 6 are set to run
    /// automatically. ReadXml matches saved settings to these entries by Id or Text, so changing
    /// either value detaches settings saved earlier.
    /// </summary>
    private static List<IAutomaticAction> GetAutomaticActions()
    {
      var list = new List<IAutomaticAction>()
        {
          new AutomaticAction()
          {
            Id = 1,
            Text = "Log files",
            Automatically = true,
            MaxTimeSpan = TimeSpan.FromDays(100),
            Action = (AutomaticAction aa) =>
            {
              // With the default of 100 days, a run at noon on day 200 passes a cutoff of noon on
              // day 100.
              var limit = DateTime.Now - aa.MaxTimeSpan;
              Utils.DeleteOutDatedLogFiles(limit);
            }
          },
          new AutomaticAction()
          {
            Id = 2,
            Text = "Measurement results (both file system and database)",
            Automatically = false,
            MaxTimeSpan = TimeSpan.FromDays(365 * 100),
            Action = (AutomaticAction aa) =>
            {
              ITesterRepository tr = Context.GetInstance().TesterRepository;
              // Without a tester repository the action does nothing and does not throw.
              if (tr != null)
              {
                tr.SampleMaintenance(DateTimeOffset.Now - aa.MaxTimeSpan);
              }
            }
          },
          new AutomaticAction()
          {
            Id = 3,
            Text = "Pictures and movies",
            Automatically = false,
            MaxTimeSpan = TimeSpan.FromDays(365 * 100),
            Action = (AutomaticAction aa) =>
            {
              // Actions 3, 5 and 6 read their directories from MachineParameters at run time and
              // skip the work when it is not available.
              MachineParameters mp = (MachineParameters)Context.GetInstance().MachineParameters;
              if (mp != null)
              {
                var limit = DateTime.Now - aa.MaxTimeSpan;
                Utils.DeleteOutDatedFiles(mp.PictureDir, "*.*", limit);
              }
            }
          },
          new AutomaticAction()
          {
            Id = 4,
            Text = "Content of temporary directory",
            Automatically = false,
            MaxTimeSpan = TimeSpan.FromDays(365 * 100),
            Action = (AutomaticAction aa) =>
            {
              string pathTemp = Utils.GetTempDirectory();
              var limit = DateTime.Now - aa.MaxTimeSpan;
              // Old directories are handled first, then the loose files of the same temporary
              // directory, both with the same cutoff.
              Utils.DeleteOutDatedDirectories(pathTemp, limit);
              Utils.DeleteOutDatedFiles(pathTemp, "*.*", limit);
            }
          },
          new AutomaticAction()
          {
            Id = 5,
            Text = "Clear image processing files",
            Automatically = false,
            MaxTimeSpan = TimeSpan.FromDays(100),
            Action = (AutomaticAction aa) =>
            {
              MachineParameters mp = (MachineParameters)Context.GetInstance().MachineParameters;
              if (mp != null)
              {
                var limit = DateTime.Now - aa.MaxTimeSpan;
                // Gives the pattern "ImageProcess*.zip", so only those archives in HalconDir are
                // considered.
                string searchPattern = String.Format("{0}*.{1}", "ImageProcess", "zip");
                Utils.DeleteOutDatedFiles(mp.HalconDir, searchPattern, limit);
              }
            }
          },
          new AutomaticAction()
          {
            Id = 6,
            Text = "Clean automatic backups",
            Automatically = true,
            MaxTimeSpan = TimeSpan.FromDays(365),
            Action = (AutomaticAction aa) =>
            {
              // Cleans the directory that Store writes into; the third pattern matches the stamped
              // copies Store makes of a config file named Config.xml.
              MachineParameters mp = (MachineParameters)Context.GetInstance().MachineParameters;
              if (mp != null)
              {
                var limit = DateTime.Now - aa.MaxTimeSpan;
                string backupDir = mp.AutomaticBackupsDir;
                Utils.DeleteOutDatedFiles(backupDir, "user_*.config", limit);
                Utils.DeleteOutDatedFiles(backupDir, "CondorSigma_*.sigmaconfig.xml", limit);
                Utils.DeleteOutDatedFiles(backupDir, patternConfigFileBackups, limit);
                Utils.DeleteOutDatedFiles(backupDir, "ralnotor_*.Config", limit);
              }
            }
          }
        };
      return list;
    }

    /// <summary>
    /// Skips every action whose Automatically flag is off. Each action runs in its own try, so one
    /// failure does not stop the remaining actions.
    /// </summary>
    public void ExecuteActions()
    {
      Trace.WriteLine("Cleaning up system ...");
      foreach (var action in this.AutomaticActions)
      {
        if (action.Automatically)
        {
          try
          {
            // we always log as debug and suppress expected exceptions
            // because this is automatic we do not want to confuse users in the SplashWindow
            // which is always visible during this process
            Trace.WriteLine(string.Format("Cleanup('{0}')", action.Text));
            action.Execute();
          }
          catch (Exception e)
          {
            Utils.HandleException(e);
          }
        }
      }
    }

    #endregion Cleanup

    /// <summary>
    /// Produces a text dump of the automatic actions, the sensor storages and the mapper. Camera
    /// storages and MEF lists are left out, and a section is omitted when its value is null, except
    /// the "Automatic actions" heading, which is always written.
    /// </summary>
    internal string GetAppConfig()
    {
      var GetAppConfig = new StringBuilder();

      GetAppConfig.AppendLine("Automatic actions");
      if (AutomaticActions != null)
      {
        foreach (var item in AutomaticActions)
        {
          GetAppConfig.AppendLine(item.ToString());
        }
      }

      if (SensorSpecificStorages != null)
      {
        GetAppConfig.AppendLine("SensorSpecificStorage");
        GetAppConfig.AppendLine(WELRORA.UtilsManaged.SerializableDictionary<string, SensorSpecificStorage>.Dictionary2a(SensorSpecificStorages));

      }


      if (this.SemiE10ToStacklightStateMapper != null)
      {
        // Appended without a trailing newline, so the mapper's text ends the result.
        GetAppConfig.Append(this.SemiE10ToStacklightStateMapper.ToString());
      }


      return GetAppConfig.ToString();
    }


    
    #region Calibration, default values, InitialAndUnloadPosition

    /// <summary>
    /// Moves offsets read from the older layout into SensorSpecificStorages through the public
    /// setters, which create storages for unknown serials. A null dictionary means the file had no
    /// such element.
    /// </summary>
    private void PutCameraOffsetsInSensorSpecificStruct(SerializableDictionary<string, BaseXYZPVector> sensorSpecificOffsetsFromToolToCameraLeft, SerializableDictionary<string, BaseXYZPVector> sensorSpecificOffsetsFromToolToCameraRight)
    {
      if (sensorSpecificOffsetsFromToolToCameraLeft != null)
      {
        foreach (KeyValuePair<string, BaseXYZPVector> kv in sensorSpecificOffsetsFromToolToCameraLeft)
        {
          SetSensorSpecificOffsetsFromToolToCameraLeft(kv.Key, kv.Value);
        }
      }
      if (sensorSpecificOffsetsFromToolToCameraRight != null)
      {
        foreach (KeyValuePair<string, BaseXYZPVector> kv in sensorSpecificOffsetsFromToolToCameraRight)
        {
          SetSensorSpecificOffsetsFromToolToCameraRight(kv.Key, kv.Value);
        }
      }
    }


    /// <summary>
    /// Takes the initial and unload positions from the database for every sensor whose stored positions still have default values
    /// </summary>
    /// <param name="tester"></param>
    internal void GetInitialAndUnloadPositionFromDatabase(ITester tester)
    {
      // A tester without a measurement unit, or a unit without sensor assemblies, leaves the
      // config unchanged.
      IMeasurementUnit munit = tester.MeasurementUnit;
      if (munit != null)
      {
        var sensors = munit.SensorAssemblies;
        if (sensors != null)
        {
          foreach (var sensorAssembly in sensors)
          {
            // Assemblies with no sensor or with an empty serial number are skipped, so no storage
            // is created under an empty key.
            string serialNumber = sensorAssembly?.Sensor?.SerialNumber;
            if (!String.IsNullOrEmpty(serialNumber))
            {
              // A storage is created for every listed sensor, even if it later gets no positions
              // from the database.
              if (!this.SensorSpecificStorages.ContainsKey(serialNumber))
              {
                this.SensorSpecificStorages[serialNumber] = new SensorSpecificStorage();
              }
              SensorSpecificStorage s = this.SensorSpecificStorages[serialNumber]; // renaming alias
              // The repository is only queried while both positions still hold defaults, so values
              // a user has already set are never replaced by database values.
              if (s.InitialAndUnloadPositionHaveDefaultValues())
              {
                ITesterRepository tr = Context.GetInstance().TesterRepository;
                // With no repository, tr is null, the null-conditional call gives a null setting,
                // and the sensor is skipped.
                SSET_SensorSetting sensorSetting = tr?.GetSensorSetting(sensorAssembly); // fetch only if needed
                if (sensorSetting != null)
                {
                  tr.GetPositionsFromSensorSetting(sensorSetting, out BasePELVILIAVector initialValue, out BasePELVILIAVector unloadValue);
                  SensorSpecificPosition initialAndUnloadPosition = s.InitialPosition; // renaming alias
                  // The unload position is only updated inside this check, so a storage without an
                  // initial position gets neither position from the database.
                  if (initialAndUnloadPosition != null)
                  {
                    initialAndUnloadPosition.Vector = initialValue;
                    initialAndUnloadPosition.Enabled = sensorSetting.SSET_UseInitialPosition;
                    initialAndUnloadPosition = s.UnloadPosition; // renaming alias
                    initialAndUnloadPosition.Vector = unloadValue;
                    initialAndUnloadPosition.Enabled = sensorSetting.SSET_UseUnloadPosition;
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns the stored vector object itself and does not create an entry; only the setters add
    /// storages.
    /// </summary>
    public BaseXYZPVector GetSensorSpecificOffsetsFromToolToCameraLeft(string serialNumber)
    {
      return this.SensorSpecificStorages[serialNumber].OffsetFromToolToCameraLeft;
    }

    /// <summary>
    /// For a new serial, a storage is created that holds the passed vector. For a known serial, the
    /// existing vector's Update is called with it, so the stored vector object remains the same
    /// instance.
    /// </summary>
    public void SetSensorSpecificOffsetsFromToolToCameraLeft(string serialNumber, BaseXYZPVector offset)
    {
      if (!this.SensorSpecificStorages.ContainsKey(serialNumber))
      {
        this.SensorSpecificStorages[serialNumber] = new SensorSpecificStorage
        {
          OffsetFromToolToCameraLeft = offset
        };
      }
      else
      {
        this.SensorSpecificStorages[serialNumber].OffsetFromToolToCameraLeft.Update(offset);
      }
    }

    /// <summary>
    /// Same read-only lookup as the left getter, for the right offset.
    /// </summary>
    public BaseXYZPVector GetSensorSpecificOffsetsFromToolToCameraRight(string serialNumber)
    {
      return this.SensorSpecificStorages[serialNumber].OffsetFromToolToCameraRight;
    }

    /// <summary>
    /// Same create-or-Update pattern as the left setter, for the right offset.
    /// </summary>
    public void SetSensorSpecificOffsetsFromToolToCameraRight(string serialNumber, BaseXYZPVector offset)
    {
      if (!this.SensorSpecificStorages.ContainsKey(serialNumber))
      {
        this.SensorSpecificStorages[serialNumber] = new SensorSpecificStorage
        {
          OffsetFromToolToCameraRight = offset
        };
      }
      else
      {
        this.SensorSpecificStorages[serialNumber].OffsetFromToolToCameraRight.Update(offset);
      }
    }

    /// <summary>
    /// Same read-only lookup, for the LeftLeft offset.
    /// </summary>
    public BaseXYZPVector GetSensorSpecificOffsetsFromToolToCameraLeftLeft(string serialNumber)
    {
      return this.SensorSpecificStorages[serialNumber].OffsetFromToolToCameraLeftLeft;
    }

    /// <summary>
    /// Same create-or-Update pattern, for the LeftLeft offset.
    /// </summary>
    public void SetSensorSpecificOffsetsFromToolToCameraLeftLeft(string serialNumber, BaseXYZPVector offset)
    {
      if (!this.SensorSpecificStorages.ContainsKey(serialNumber))
      {
        this.SensorSpecificStorages[serialNumber] = new SensorSpecificStorage
        {
          OffsetFromToolToCameraLeftLeft = offset
        };
      }
      else
      {
        this.SensorSpecificStorages[serialNumber].OffsetFromToolToCameraLeftLeft.Update(offset);
      }
    }

    /// <summary>
    /// Same read-only lookup, for the RightRight offset.
    /// </summary>
    public BaseXYZPVector GetSensorSpecificOffsetsFromToolToCameraRightRight(string serialNumber)
    {
      return this.SensorSpecificStorages[serialNumber].OffsetFromToolToCameraRightRight;
    }

    /// <summary>
    /// Same create-or-Update pattern, for the RightRight offset.
    /// </summary>
    public void SetSensorSpecificOffsetsFromToolToCameraRightRight(string serialNumber, BaseXYZPVector offset)
    {
      if (!this.SensorSpecificStorages.ContainsKey(serialNumber))
      {
        this.SensorSpecificStorages[serialNumber] = new SensorSpecificStorage
        {
          OffsetFromToolToCameraRightRight = offset
        };
      }
      else
      {
        this.SensorSpecificStorages[serialNumber].OffsetFromToolToCameraRightRight.Update(offset);
      }
    }


    /// <summary>
    /// Looks up the camera's storage without creating one; unlike the setter, it does not test for
    /// an empty serial.
    /// </summary>
    public WINDOWPLACEMENT GetCameraSpecificWindowPlacement(string serialNumber)
    {
      return this.CameraSpecificStorages[serialNumber].WindowPlacement;
    }

    /// <summary>
    /// A null or empty serial is ignored. Otherwise the placement is assigned to a new or an
    /// existing camera storage, replacing any earlier value.
    /// </summary>
    public void SetCameraSpecificWindowPlacement(string serialNumber, WINDOWPLACEMENT windowPlacement)
    {
      if (String.IsNullOrEmpty(serialNumber))
      {
        return;
      }

      if (!this.CameraSpecificStorages.ContainsKey(serialNumber))
      {
        this.CameraSpecificStorages[serialNumber] = new CameraSpecificStorage
        {
          WindowPlacement = windowPlacement
        };
      }
      else
      {
        this.CameraSpecificStorages[serialNumber].WindowPlacement = windowPlacement;
      }
    }


    #endregion Calibration, default values, InitialAndUnloadPosition

    #region IXmlSerializable, IEquatable<PCConfig>, Collections

    /// <summary>
    /// Returns null; the XML shape is defined only by ReadXml and WriteXml.
    /// </summary>
    public XmlSchema GetSchema()
    {
      return null;
    }

    /// <summary>
    /// Walks the nodes one by one. Four flags record which MEF container is open, so entries land
    /// in the right list, and offsets in the older layout are collected in locals and moved over
    /// when parsing ends. Elements with no content are skipped, so an empty
    /// &lt;MEFAssembliesFixed/&gt; leaves that list null. Each node is handled inside its own try,
    /// so one bad element is reported and reading continues.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {

      // used in order to be compatible with the version which had these values serialized under an element "SensorSpecificStorages". They (with inner data) are not present anymore
      SerializableDictionary<string, BaseXYZPVector> sensorSpecificOffsetsFromToolToCameraLeft = null;
      SerializableDictionary<string, BaseXYZPVector> sensorSpecificOffsetsFromToolToCameraRight = null;

      bool parsingMEFAssembliesFixed = false;
      bool parsingMEFAssembliesFixedDeveloperMachine = false;
      bool parsingMEFAssembliesOptional = false;
      bool parsingMEFAssembliesOptionalDeveloperMachine = false;

      while (reader.Read())
      {
        try
        {
          switch (reader.NodeType)
          {
            case XmlNodeType.Element:
              if (!reader.IsEmptyElement)
              {
                string elementName = reader.Name;
                switch (elementName)
                {
                  // containers without own attributes
                  case "AutomaticActions":
                    // A container with no data of its own; the loop reaches its "AutomaticAction"
                    // children on the next reads.
                    break;
                  case "PCConfig":
                      // The reader is already on an element, which counts as content, so
                      // MoveToContent does not move it; the next Read enters the children.
                      reader.MoveToContent();
                    break;

                  case "AdditionalPathInformation":
                  {
                    string base64Content = reader.ReadString();
                    // Text that is not valid base64 makes FromBase64String throw; the per-node
                    // catch handles it and the blob keeps its previous value.
                    this.AdditionalPathInformation = Convert.FromBase64String(base64Content);
                    break;
                  }

                  // used in order to be compatible with the version which had these values serialized under an element "SensorSpecificStorages". They are not present anymore
                  case "SensorSpecificOffsetsFromToolToCameraLeft":
                  {
                    // Parsed by the dictionary's own ReadXml and only kept here; the move into
                    // SensorSpecificStorages happens at the end element.
                    sensorSpecificOffsetsFromToolToCameraLeft = new SerializableDictionary<string, BaseXYZPVector>();
                    sensorSpecificOffsetsFromToolToCameraLeft.ReadXml(reader);
                    break;
                  }
                  case "SensorSpecificOffsetsFromToolToCameraRight":
                  {
                    sensorSpecificOffsetsFromToolToCameraRight = new SerializableDictionary<string, BaseXYZPVector>();
                    sensorSpecificOffsetsFromToolToCameraRight.ReadXml(reader);
                    break;
                  }

                  case "SensorSpecificStorages":
                  {
                    // Replaces the constructor's empty dictionary with the stored one.
                    this.SensorSpecificStorages = new SerializableDictionary<string, SensorSpecificStorage>();
                    this.SensorSpecificStorages.ReadXml(reader);
                    break;
                  }

                  case "CameraSpecificStorages":
                  {
                    this.CameraSpecificStorages = new SerializableDictionary<string, CameraSpecificStorage>();
                    this.CameraSpecificStorages.ReadXml(reader);
                    break;
                  }
                  case "AutomaticAction":
                  {
                    // The saved action is merged into every built-in action that has the same Id
                    // or the same Text. A saved action with no match is dropped, so the list
                    // always keeps the six built-in entries and their code-defined delegates.
                    AutomaticAction a = new AutomaticAction();
                    a.ReadXml(reader);
                    foreach (IAutomaticAction aai in this.AutomaticActions)
                    {
                      AutomaticAction aa = aai as AutomaticAction;
                      if (aa != null)
                      {
                        if (aa.Id == a.Id || aa.Text == a.Text)
                        {
                          aa.Copy(a);
                        }
                      }
                    }
                    break;
                  }


                  case "MEFAssembliesFixed":
                    // Each container element starts a fresh list and raises its flag; the flag is
                    // lowered again at the container's end element.
                    this.MEFAssembliesFixed = new List<MefAssemblyNameAndPath>();
                    parsingMEFAssembliesFixed = true;
                    break;
                  case "MEFAssembliesFixedDeveloperMachine":
                    this.MEFAssembliesFixedDeveloperMachine = new List<MefAssemblyNameAndPath>();
                    parsingMEFAssembliesFixedDeveloperMachine = true;
                    break;
                  case "MEFAssembliesOptional":
                    this.MEFAssembliesOptional = new List<SelectableMefAssemblyNameAndPath>();
                    parsingMEFAssembliesOptional = true;
                    break;
                  case "MEFAssembliesOptionalDeveloperMachine":
                    this.MEFAssembliesOptionalDeveloperMachine = new List<SelectableMefAssemblyNameAndPath>();
                    parsingMEFAssembliesOptionalDeveloperMachine = true;
                    break;
                  case "MefAssemblyNameAndPath":
                    {
                      var singleAssembly = new MefAssemblyNameAndPath();
                      singleAssembly.ReadXml(reader);
                      // An entry found while neither fixed-list flag is set, for example inside an
                      // optional container, is parsed and then discarded.
                      if (parsingMEFAssembliesFixed)
                      {
                        this.MEFAssembliesFixed.Add(singleAssembly);
                      }
                      else if (parsingMEFAssembliesFixedDeveloperMachine)
                      {
                        this.MEFAssembliesFixedDeveloperMachine.Add(singleAssembly);
                      }
                      break;
                    }
                  case "SelectableMefAssemblyNameAndPath":
                    {
                      var singleAssembly = new SelectableMefAssemblyNameAndPath();
                      singleAssembly.ReadXml(reader);
                      // Same routing for selectable entries; one found outside both optional
                      // containers is discarded.
                      if (parsingMEFAssembliesOptional)
                      {
                        this.MEFAssembliesOptional.Add(singleAssembly);
                      }
                      else if (parsingMEFAssembliesOptionalDeveloperMachine)
                      {
                        this.MEFAssembliesOptionalDeveloperMachine.Add(singleAssembly);
                      }
                      break;
                    }

                  case "SemiE10ToStacklightStateMapper":
                    {
                      // Replaces the default mapper. InitializeAccordingToSemiE10 is not called
                      // here, so the state comes from the XML alone. A mapper that is not
                      // IXmlSerializable would stay in its newly constructed state.
                      this.SemiE10ToStacklightStateMapper = new SemiE10ToStacklightStateMapper(this.dialogService);
                      IXmlSerializable ixs = this.SemiE10ToStacklightStateMapper as IXmlSerializable;
                      if (ixs != null)
                      {
                        ixs.ReadXml(reader);
                      }
                      break;
                    }
                  default:
                    // Unknown elements go to XmlUtils.HandleUnhandledElement, so newer or foreign
                    // content does not stop the load.
                    XmlUtils.HandleUnhandledElement(reader, elementName, this.GetType(), false);
                    break;
                }
              }
              break;

            case XmlNodeType.EndElement:
              // The names listed here only close containers, so the loop goes on. Any other end
              // element, normally the closing PCConfig, ends parsing.
              switch (reader.Name)
              {
                case "AutomaticActions": // fall through
                case "SemiE10ToStacklightStateMapper":
                  continue;
                case "MEFAssembliesFixed": parsingMEFAssembliesFixed = false; continue;
                case "MEFAssembliesFixedDeveloperMachine": parsingMEFAssembliesFixedDeveloperMachine = false; continue;
                case "MEFAssembliesOptional": parsingMEFAssembliesOptional = false; continue;
                case "MEFAssembliesOptionalDeveloperMachine": parsingMEFAssembliesOptionalDeveloperMachine = false; continue;
                default:
                  // used in order to be compatible with the version which had these values serialized under an element "SensorSpecificStorages". The are not present anymore
                  try
                  {
                    // Runs once, just before returning; with no legacy elements in the file, both
                    // arguments are null and nothing changes.
                    PutCameraOffsetsInSensorSpecificStruct(sensorSpecificOffsetsFromToolToCameraLeft, sensorSpecificOffsetsFromToolToCameraRight);
                  }
                  catch (Exception ex)
                  {
                    Utils.HandleException(ex);
                  }
                  break;
              }

              // Consumes the closing tag, so the caller's reader ends up just past this object's
              // XML.
              reader.ReadEndElement();
              return;
          }
        }
        catch (Exception ex)
        {
          // Catches per node, so the while loop moves on to the next node after an error instead
          // of leaving ReadXml.
          Utils.HandleException(ex);
        }
      }
    }

    /// <summary>
    /// Writes its own PCConfig wrapper element, which ReadXml expects to find. Null members are
    /// left out. The older offset elements are never written, so loading and then storing an old
    /// file converts it to the current layout.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
      writer.WriteStartElement("PCConfig");
      if (this.AdditionalPathInformation != null)
      {
        writer.WriteElementString("AdditionalPathInformation", Convert.ToBase64String(this.AdditionalPathInformation));
      }
      if (this.SensorSpecificStorages != null)
      {
        writer.WriteStartElement("SensorSpecificStorages");
        this.SensorSpecificStorages.WriteXml(writer);
        writer.WriteEndElement();
      }
      if (this.CameraSpecificStorages != null)
      {
        writer.WriteStartElement("CameraSpecificStorages");
        this.CameraSpecificStorages.WriteXml(writer);
        writer.WriteEndElement();
      }
      if (this.AutomaticActions != null)
      {
        writer.WriteStartElement("AutomaticActions");
        foreach (IAutomaticAction aai in this.AutomaticActions)
        {
          // Only actions that are IXmlSerializable are written, each inside an "AutomaticAction"
          // element, the name ReadXml dispatches on.
          IXmlSerializable ixs = aai as IXmlSerializable;
          if (ixs != null)
          {
            writer.WriteStartElement("AutomaticAction");
            ixs.WriteXml(writer);
            writer.WriteEndElement();
          }
        }
        writer.WriteEndElement();
      }
      if (this.MEFAssembliesFixed != null)
      {
        writer.WriteStartElement("MEFAssembliesFixed");
        foreach (MefAssemblyNameAndPath s in this.MEFAssembliesFixed)
        {
          writer.WriteStartElement("MefAssemblyNameAndPath");
          s.WriteXml(writer);
          writer.WriteEndElement();
        }
        writer.WriteEndElement();
      }
      if (this.MEFAssembliesFixedDeveloperMachine != null)
      {
        writer.WriteStartElement("MEFAssembliesFixedDeveloperMachine");
        foreach (MefAssemblyNameAndPath s in this.MEFAssembliesFixedDeveloperMachine)
        {
          writer.WriteStartElement("MefAssemblyNameAndPath");
          s.WriteXml(writer);
          writer.WriteEndElement();
        }
        writer.WriteEndElement();
      }
      if (this.MEFAssembliesOptional != null)
      {
        writer.WriteStartElement("MEFAssembliesOptional");
        foreach (SelectableMefAssemblyNameAndPath s in this.MEFAssembliesOptional)
        {
          writer.WriteStartElement("SelectableMefAssemblyNameAndPath");
          s.WriteXml(writer);
          writer.WriteEndElement();
        }
        writer.WriteEndElement();
      }
      if (this.MEFAssembliesOptionalDeveloperMachine != null)
      {
        writer.WriteStartElement("MEFAssembliesOptionalDeveloperMachine");
        foreach (SelectableMefAssemblyNameAndPath s in this.MEFAssembliesOptionalDeveloperMachine)
        {
          writer.WriteStartElement("SelectableMefAssemblyNameAndPath");
          s.WriteXml(writer);
          writer.WriteEndElement();
        }
        writer.WriteEndElement();
      }
      // The mapper is written only if it implements IXmlSerializable, which matches the cast
      // ReadXml uses when reading it back.
      IXmlSerializable ss = this.SemiE10ToStacklightStateMapper as IXmlSerializable;
      if (ss != null)
      {
        writer.WriteStartElement("SemiE10ToStacklightStateMapper");
        ss.WriteXml(writer);
        writer.WriteEndElement();
      }



      writer.WriteEndElement();
    }

    #endregion IXmlSerializable, Collections

    #region IEquatable<PCConfig>

    /// <summary>
    /// Compares the blob byte by byte, the two storage dictionaries through Utils.Equals, the
    /// action lists through Utils.CompareLists and then the mapper, returning at the first
    /// difference. The MEF lists do not take part.
    /// </summary>
    public bool Equals(PCConfig other)
    {
      if (other == null)
      {
        return false;
      }
      // Together with the next block, two null blobs count as equal and a null blob never equals a
      // non-null one.
      if (this.AdditionalPathInformation == null && other.AdditionalPathInformation != null)
      {
        return false;
      }
      if (this.AdditionalPathInformation != null)
      {
        if (other.AdditionalPathInformation == null)
        {
          return false;
        }
        else if (!Enumerable.SequenceEqual(this.AdditionalPathInformation, other.AdditionalPathInformation))
        {
          return false;
        }
      }
      if (!Utils.Equals(this.SensorSpecificStorages, other.SensorSpecificStorages))
      {
        return false;
      }
      if (!Utils.Equals(this.CameraSpecificStorages, other.CameraSpecificStorages))
      {
        return false;
      }
      if (!Utils.CompareLists(this.AutomaticActions, other.AutomaticActions))
      {
        return false;
      }
      if (!Utils.Equals(this.SemiE10ToStacklightStateMapper, other.SemiE10ToStacklightStateMapper))
      {
        return false;
      }
      return true;
    }

    #endregion IEquatable<PCConfig>

    #region Overridden methods

    /// <summary>
    /// The is check also returns false for null, so the typed overload is only called with a
    /// PCConfig.
    /// </summary>
    public override bool Equals(object other)
    {
      if (!(other is PCConfig))
      {
        return false;
      }
      else
      {
        return this.Equals((PCConfig)other);
      }
    }

    /// <summary>
    /// Uses only the AutomaticActions list's hash, and 0 when that list is null. List&lt;T&gt; does
    /// not override GetHashCode, so the value follows the list instance rather than its contents.
    /// </summary>
    public override int GetHashCode()
    {
      int hashCode = 0;
      if (this.AutomaticActions != null)
      {
        hashCode ^= this.AutomaticActions.GetHashCode();
      }
      return hashCode;
    }

    /// <summary>
    /// Joins the actions' texts with ", ". The counter adds the separator before every item except
    /// the first, so three actions give "a, b, c".
    /// </summary>
    public override string ToString()
    {
      StringBuilder result = new StringBuilder();
      int i = 0;
      foreach (var aa in this.AutomaticActions)
      {
        if (i++ != 0)
        {
          result.Append(", ");
        }
        result.Append(aa.ToString());
      }
      return result.ToString();
    }

    #endregion Overridden methods

  }
}
