/*
 * Wraps one SPC method record for editing in the user interface and keeps a working copy of its
 * editable values in private fields that raise change notifications. The constructor stores the
 * record, copies its values through Set and decides whether a form list is offered. Save later
 * writes the copy back, so edits stay local until it is called. Creation and modification stamps
 * and the filter flags are read live from the record, and the record's own change events are
 * forwarded under this class's property names. A duplicate-name warning is recomputed from the
 * data provider on Set, on Save and on request.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using WELRORA.Wpf.MVVM;
using WELRORA.SPCModel;
using WELRORA.SharedClasses;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// Interface to SPC paramters of a method that are exposed in the user interface
    /// </summary>
    public class ViewModelSPCMethod : WELRORA.UtilsManaged45.SimpleINotifyPropertyChangedImplementation
    {
        #region Fields
        private int _methodNr;
        private int _orderNr;
        private string _methodName;
        private bool _methodNameWarning;
        private bool _destructive;
        private string _resultcodeGroupName;
        private bool _autoResultCode;
        private string _resultcodeDescription;
        /// <summary>
        /// Zero here stands for no result code group. Set maps a null group number to 0, and Save
        /// maps 0 back to null.
        /// </summary>
        private int _resultGroupNr;
        private long? _resultcodeIndex;
        private byte? _resultcodeNr;
        private double? _forceRange;
        private bool _showFormSelection;
        private int _formNr;


        #endregion

        #region Properties
        /// <summary>
        /// Assigned once in the constructor and never replaced. It stays null when the constructor
        /// receives null, and the read-only date, time and filter properties read straight through
        /// it.
        /// </summary>
        private ISPCMethods SPCMethod
        {
            get;
            set;
        }

        public int MethodNr
        {
            get
            {
                return _methodNr;
            }
            set
            {
                if (_methodNr != value)
                {
                    _methodNr = value;
                }
            }
        }


        /// <summary>
        /// Like the other editable properties, the setter raises PropertyChanged only when the
        /// value differs, so Set can run repeatedly without notifying bindings of unchanged values.
        /// </summary>
        public int OrderNr
        {
            get
            {
                return _orderNr;
            }
            set
            {
                if (_orderNr != value)
                {
                    _orderNr = value;

                    OnPropertyChanged("OrderNr");
                }
            }
        }

        /// <summary>
        /// Looks up the cached entry whose MethodTypeClass matches the record's MethodType. It
        /// falls back to the shared flyweight entry when there is no record or the cache is empty.
        /// With a non-empty cache and no match, FirstOrDefault yields null.
        /// </summary>
        public MethodTypeCache MethodType
        {
            get
            {
                var methodTypesCache = ViewModelMethodTypeCache.ViewModelMethodTypesCache.MethodTypesCache;
                if (SPCMethod != null && methodTypesCache.Count > 0)
                {
                    return methodTypesCache.FirstOrDefault(m => m.MethodTypeClass == SPCMethod.MethodType);
                }

                return ViewModelMethodTypeCache.ViewModelMethodTypesCache.FlyWeight_MethodTypeCache;
            }
        }

        public string MethodName
        {
            get
            {
                return _methodName;
            }
            set
            {
                if (_methodName != value)
                {
                    _methodName = value;
                    OnPropertyChanged("MethodName");
                }
            }
        }

        public bool MethodNameWarning
        {
            get
            {
                return _methodNameWarning;
            }
            set
            {
                if (_methodNameWarning != value)
                {
                    _methodNameWarning = value;
                    OnPropertyChanged("MethodNameWarning");
                }
            }
        }

        public bool Destructive
        {
            get
            {
                return _destructive;
            }
            set
            {
                if (_destructive != value)
                {
                    _destructive = value;
                    OnPropertyChanged("Destructive");
                }
            }
        }

        public string ResultcodeGroupName
        {
            get
            {
                return _resultcodeGroupName;
            }
            set
            {
                if (_resultcodeGroupName != value)
                {
                    _resultcodeGroupName = value;
                    OnPropertyChanged("ResultcodeGroupName");
                }
            }
        }


        public bool AutoResultcode
        {
            get
            {
                return _autoResultCode;
            }
            set
            {
                if (_autoResultCode != value)
                {
                    _autoResultCode = value;
                    OnPropertyChanged("AutoResultcode");
                }
            }
        }


        public string ResultcodeDestription
        {
            get
            {
                return _resultcodeDescription;
            }
            set
            {
                if (_resultcodeDescription != value)
                {
                    _resultcodeDescription = value;
                    OnPropertyChanged("ResultcodeDestription");
                }
            }
        }

        public int ResultGroupNr
        {
            get
            {
                return _resultGroupNr;
            }
            set
            {
                if (_resultGroupNr != value)
                {
                    _resultGroupNr = value;
                    OnPropertyChanged("ResultGroupNr");
                }
            }
        }

        public long? ResultcodeIndex
        {
            get
            {
                return _resultcodeIndex;
            }
            set
            {
                if (_resultcodeIndex != value)
                {
                    _resultcodeIndex = value;
                    OnPropertyChanged("ResultcodeIndex");
                }
            }
        }
        public byte? ResultcodeNr
        {
            get
            {
                return _resultcodeNr;
            }
            set
            {
                // Comparing as nullable ints treats null and null as equal and null against any
                // number as different, which is the same outcome as comparing the byte? values
                // directly.
                if ((int?)_resultcodeNr != (int?)value)
                {
                    _resultcodeNr = value;
                    OnPropertyChanged("ResultcodeNr");
                }
            }
        }

        /// <summary>
        /// CreationDate and CreationTime split one stored DateTime: a stamp at 14:30 gives midnight
        /// of that day and a TimeSpan of 14:30:00. TriggerReadOnlyProperties raises both together.
        /// </summary>
        public DateTime CreationDate
        {
            get
            {
                return SPCMethod.CreationDateTime.Date;
            }
        }
        public TimeSpan CreationTime
        {
            get
            {
                return SPCMethod.CreationDateTime.TimeOfDay;
            }

        }

        public DateTime ModificationDate
        {
            get
            {
                return SPCMethod.ModificationDateTime.Date;
            }
        }

        public TimeSpan ModificationTime
        {
            get
            {
                return SPCMethod.ModificationDateTime.TimeOfDay;
            }
        }

        public bool FilteredForTester
        {
            get
            {
                return SPCMethod.FilteredForTester;
            }
        }

        public bool FilteredForUserGroup
        {
            get
            {
                return SPCMethod.FilteredForUserGroup;
            }
        }

        public double? ForceRange
        {
            get
            {
                return _forceRange;
            }
            set
            {
                if (_forceRange != value)
                {
                    _forceRange = value;
                    OnPropertyChanged("ForceRange");
                }
            }
        }

        public bool ShowFormSelection
        {
            get
            {
                return _showFormSelection;
            }
            private set
            {
                if (_showFormSelection != value)
                {
                    _showFormSelection = value;
                    OnPropertyChanged("ShowFormSelection");
                }
            }
        }

        /// <summary>
        /// Stays null when the data provider settings say the form selects the method, because only
        /// the other constructor branch fills it.
        /// </summary>
        public IList<ISPCForms> AvailableFormsWithNone { get; private set; }

        public int FormNr
        {
            get
            {
                return _formNr;
            }
            set
            {
                if (_formNr != value)
                {
                    _formNr = value;
                    OnPropertyChanged("FormNr");
                }
            }
        }
        #endregion

        #region Constructor
        public ViewModelSPCMethod(ISPCMethods spcmethod)
        {
            // With a null record the constructor stops here. Every field keeps its default, there
            // is no form list and no event subscription.
            if (spcmethod == null) return;

            SPCMethod = spcmethod;

            // MethodName is assigned here because Set does not copy it.
            MethodName = SPCMethod.MethodName;
            Set();
            
            ISPCDataProviderSettings spcdataprovider = SPCModel.GetSPCDataProviderSettings();
            // A null settings object falls into the else branch, so the form selection is shown by
            // default.
            if (spcdataprovider != null && spcdataprovider.FormSelectsMethod)
            {
                ShowFormSelection = false;
            }
            else
            {
                ShowFormSelection = true;
                var tester = SPCModel.GetTester();

                ISPCDataProviderInterface spcdataproviderinterface = SPCModel.GetSPCDataProviderInterface();
                // Both the provider and the tester may be null. The null-conditional calls then
                // leave AvailableFormsWithNone null or pass a null serial number.
                AvailableFormsWithNone = spcdataproviderinterface?.GetAllSPCForms(tester?.SerialNumber, true, true);                
            }

            // The lambda holds a reference to this view model, so it stays reachable for as long
            // as the record does.
            SPCMethod.PropertyChanged += (s, e) => TriggerReadOnlyProperties(e.PropertyName);  
        }

        #endregion

        #region Methods
        /// <summary>
        /// Copies each editable value except MethodName from the record into this view model
        /// through the property setters, so bindings receive a change event for every value that
        /// differs.
        /// </summary>
        public void Set()
        {
            this.MethodNr = SPCMethod.MethodNr;
            this.OrderNr = SPCMethod.OrderNr;
            this.FormNr = SPCMethod.FormNr;
            this.Destructive = SPCMethod.Destructive;
            this.AutoResultcode = SPCMethod.AutoResultcode;
            this.ForceRange = SPCMethod.MaxForceRange;
            // A null group number becomes 0, matching the no-group convention of ResultGroupNr.
            this.ResultGroupNr = SPCMethod.ResultcodeGroupNr == null ? 0 : (int)SPCMethod.ResultcodeGroupNr;
            this.ResultcodeGroupName = SPCMethod.ResultcodeGroupName;
            this.ResultcodeIndex = SPCMethod.ResultcodeIndex;
            this.ResultcodeNr = SPCMethod.ResultcodeNr;
            this.ResultcodeDestription = SPCMethod.ResultcodeDestription;
            // The lifted comparison yields false when the provider is null, because null > 1 is
            // false. A count of 2 or more means the name is used by more than one method.
            this.MethodNameWarning = SPCModel.GetSPCDataProviderInterface()?.CountMethodNameOccurence(SPCMethod.MethodName) > 1;
        }

        /// <summary>
        /// Writes the working copy back to the record, the reverse of Set. MethodName, the stamps
        /// and the filter flags are not written.
        /// </summary>
        public void Save()
        {
            SPCMethod.MethodNr = this.MethodNr;
            SPCMethod.OrderNr = this.OrderNr;
            SPCMethod.FormNr = this.FormNr;
            SPCMethod.Destructive = this.Destructive;
            SPCMethod.AutoResultcode = this.AutoResultcode;          
            SPCMethod.MaxForceRange = this.ForceRange;
            // Example: a record read with a null group number holds 0 here and is saved as null
            // again. A group number of 0 is likewise saved as null.
            SPCMethod.ResultcodeGroupNr = this.ResultGroupNr == 0 ? (int?)null : this.ResultGroupNr;
            SPCMethod.ResultcodeGroupName = this.ResultcodeGroupName;
            SPCMethod.ResultcodeIndex = this.ResultcodeIndex;
            SPCMethod.ResultcodeDestription = this.ResultcodeDestription;
            SPCMethod.ResultcodeNr = this.ResultcodeNr;
            this.MethodNameWarning = SPCModel.GetSPCDataProviderInterface()?.CountMethodNameOccurence(SPCMethod.MethodName) > 1;
    }

        /// <summary>
        /// Lets callers refresh the warning after a name change without copying or saving any other
        /// value.
        /// </summary>
        public void TriggerMethodNameWarning()
        {
            this.MethodNameWarning = SPCModel.GetSPCDataProviderInterface()?.CountMethodNameOccurence(SPCMethod.MethodName) > 1;
        }

        /// <summary>
        /// Returns the wrapped record itself. Changes made through it reach this view model only
        /// through the forwarded events or the next call to Set.
        /// </summary>
        public ISPCMethods GetSPCMethod()
        {
            return SPCMethod;
        }

        /// <summary>
        /// Translates the record's property names into the names this view model exposes. A change
        /// to a stamp raises both its date and its time property, and unlisted names are ignored.
        /// </summary>
        public void TriggerReadOnlyProperties(string property)
        {
            switch (property)
            {
                case "CreationDateTime":
                    OnPropertyChanged("CreationDate");
                    OnPropertyChanged("CreationTime");
                    break;

                case "ModificationDateTime":
                    OnPropertyChanged("ModificationDate");
                    OnPropertyChanged("ModificationTime");
                    break;

                case "MethodType":
                    OnPropertyChanged("MethodType");
                    break;

                case "MethodName":
                    OnPropertyChanged("MethodName");
                    break;

                case "FilteredForTester":
                    OnPropertyChanged("FilteredForTester");
                    break;

                case "FilteredForUserGroup":
                    OnPropertyChanged("FilteredForUserGroup");
                    break;
            }
        }
        #endregion
    }
}
