/*
 * Identifies an inspection station by manufacturer, model and unique equipment ID. It raises a
 * change notification only when a property gets a new value, and compares and hashes instances by
 * all three fields.
 */
using System;
using WELRORA.UtilsManaged45;

namespace WELRORA.WaferMapImportKlarf
  {
  public class InspectionStationID : SimpleINotifyPropertyChangedImplementation, IEquatable<InspectionStationID>
    {
    private string _equipmentManufacturer;
    public string EquipmentManufacturer
      {
      get
        {
        return _equipmentManufacturer;
        }
      set
        {
        if (_equipmentManufacturer != value)
          {
          _equipmentManufacturer = value;
          OnPropertyChanged("EquipmentManufacturer");
          }
        }
      }
    private string _model;
    public string Model
      {
      get
        {
        return _model;
        }
      set
        {
        if (_model != value)
          {
          _model = value;
          OnPropertyChanged("Model");
          }
        }
      }

    private string _uniqueEquipmentId;
    public string UniqueEquipmentId
      {
      get
        {
        return _uniqueEquipmentId;
        }
      set
        {
        if (_uniqueEquipmentId != value)
          {
          _uniqueEquipmentId = value;
          OnPropertyChanged("UniqueEquipmentId");
          }
        }
      }

    /// <summary>
    /// Ordinal comparison of all three strings; two null values count as equal.
    /// </summary>
    public bool Equals(InspectionStationID other)
      {
      if (EquipmentManufacturer != other.EquipmentManufacturer)
        return false;
      if (Model != other.Model)
        return false;
      if (UniqueEquipmentId != other.UniqueEquipmentId)
        return false;
      return true;
      }

    public override bool Equals(object other)
      {
      if (!(other is InspectionStationID))
        return false;
      return Equals((InspectionStationID)other);
      }

    /// <summary>
    /// XORs the hashes of the non-null fields, so a null field contributes nothing. Fields that are
    /// equal by Equals give equal hashes, which keeps the two methods consistent.
    /// </summary>
    public override int GetHashCode()
      {
      int hash = 0;
      if (EquipmentManufacturer != null)
        {
        hash ^= EquipmentManufacturer.GetHashCode();
        }
      if (Model != null)
        {
        hash ^= Model.GetHashCode();
        }
      if (UniqueEquipmentId != null)
        {
        hash ^= UniqueEquipmentId.GetHashCode();
        }

      return hash;
      }

    }
  }
