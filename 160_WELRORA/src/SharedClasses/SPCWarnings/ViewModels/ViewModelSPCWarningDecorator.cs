/*
 * Wraps one SPCWarning for an editing view. Most properties pass straight through to the warning,
 * while a unit label and a value converter are kept in step with its test result type and
 * statistics type. The constructor and the TestResultType setter rebuild the converter and the
 * unit through UpdateConverter; the StatisticsType setter refreshes only the unit. ValueDecorator
 * shows and parses the limit as a plain integer for the Fails and Pass statistics and through the
 * converter otherwise. Two decorators are equal when their wrapped warnings are equal, and the
 * list view model relies on this when it selects and removes entries.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses.SPCWarnings.ViewModels
{
    /// <summary>
    /// Decorator class for SPCWarning.
    /// Represents a simple menu to edit only one SPCWarning.
    /// Logic is inside here to synchronize units with type, etc, for one user friendly interface.    
    /// </summary>
    public class ViewModelSPCWarningDecorator : SimpleINotifyPropertyChangedImplementation, IEquatable<ViewModelSPCWarningDecorator>
    {
        #region members

        /// <summary>
        /// Wrapped warning; every edit is written straight into this instance, and
        /// GetSPCWarningFromDecorator hands it back.
        /// </summary>
        SPCWarning _spcwarning;

        /// <summary>
        /// Converter chosen from the unit type of the current test result type; it is replaced
        /// whenever that type changes.
        /// </summary>
        IValueConverter _converter;

        /// <summary>
        /// Culture used by the converter in both directions; it falls back to the invariant culture
        /// when null is passed.
        /// </summary>
        CultureInfo _culture;

        /// <summary>
        /// Cached unit label; it is set only through Unit so that its change notifications fire.
        /// </summary>
        string _unit;
        #endregion

        #region public properties for edit

        public ENActions Action
        {
            get { return _spcwarning.Action; }
            set
            {
                if (_spcwarning.Action != value)
                    _spcwarning.Action = value;
            }
        }


        public StatisticsType StatisticsType
        {
            get { return _spcwarning.StatisticsType; }
            set
            {
                if (_spcwarning.StatisticsType != value)
                {
                    // The unit label depends on the statistics type, because Fails and Pass have
                    // their own labels. The value text also switches between integer and converted
                    // form, so both are refreshed after the change.
                    _spcwarning.StatisticsType = value;

                    // Keep visual and logic simple.
                    UpdateUnit(TestResultType);
                    OnPropertyChanged("ValueDecorator");
                }
            }
        }


        public TestResultType TestResultType
        {
            get { return _spcwarning.TestResultType; }
            set
            {
                if (_spcwarning.TestResultType != value)
                {
                    _spcwarning.TestResultType = value;
                    // Reloads the converter and the unit for the new type before ValueDecorator is
                    // read again.
                    UpdateConverter(value);
                    OnPropertyChanged("ValueDecorator");
                }
            }
        }

        // Not in base class so needs OnPropertyChanged
        public string ValueDecorator
        {
            get
            {

                // Count statistics skip the converter: a Fails limit of 3 is shown as "3", with no
                // unit formatting.
                if (StatisticsType == StatisticsType.Fails || StatisticsType == StatisticsType.Pass)                
                {
                    return _spcwarning.Value.ToString();
                }

                return _converter.Convert(_spcwarning.Value, typeof(string), null, _culture).ToString();
            }
            set
            {    
                if (value != null)
                {
                    string cleanedvalue = (string)value;
                    if (StatisticsType == StatisticsType.Fails || StatisticsType == StatisticsType.Pass)                    
                    {
                        int val;
                        // Text that does not parse as an integer, such as "2.5", is ignored and
                        // the stored value stays as it was.
                        bool success = int.TryParse(cleanedvalue, out val);
                        if (success && _spcwarning.Value != val)
                        {
                            _spcwarning.Value = val;
                        }
                    }
                    else
                    {
                        // Other statistics are parsed through the converter with the stored
                        // culture, and the result is unboxed as a double.
                        double val = (double)_converter.ConvertBack(cleanedvalue, typeof(double), null, _culture);

                       if (_spcwarning.Value != val)
                       {
                            _spcwarning.Value = val;
                       }
                    }
                }
            }
        }


        public ENComparers ValueComparer
        {
            get { return _spcwarning.ValueComparer; }
            set
            {
                if (_spcwarning.ValueComparer != value)
                    _spcwarning.ValueComparer = value;
            }
        }


        public string WarningName
        {
            get { return _spcwarning.WarningName; }
            set
            {
                if (_spcwarning.WarningName != value)
                    _spcwarning.WarningName = value;
            }
        }


        public string Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                if (_unit != value)
                {
                    _unit = value;
                    // UnitInBrackets is computed from Unit, so it is announced together with it.
                    OnPropertyChanged("Unit");
                    OnPropertyChanged("UnitInBrackets");
                }
            }
        }

        // Not in base class so needs OnPropertyChanged
        public string UnitInBrackets
        {
            get
            {
                return "[" + Unit + "]";
            }
        }

        #endregion Public properties        

        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="spcwarning">spcwarning, a mandatory argument.</param>
        /// <param name="culture">culture, a mandatory argument. if null is passed, than for simplicity we will try use Invariant!</param>
        public ViewModelSPCWarningDecorator(SPCWarning spcwarning, CultureInfo culture)
        {
            _spcwarning = spcwarning ?? throw new ArgumentException("Argument spcwarning cannot be null");
            _culture = culture ?? CultureInfo.InvariantCulture;

            // Must run here so that _converter is set before ValueDecorator is first read, and so
            // that the first unit label is filled in.
            UpdateConverter(_spcwarning.TestResultType);
        }

        void UpdateConverter(TestResultType testresulttype)  
        {   
            UnitType unitType = TestResultUtils.TestResultType2UnitType(testresulttype);
            _converter = TestResultUtils.TestUnitTypeToConverter(unitType);
            UpdateUnit(testresulttype);           
        }       

        void UpdateUnit(TestResultType testresulttype)
        {
            UnitType unitType = TestResultUtils.TestResultType2UnitType(testresulttype);

            // Fails and Pass take fixed labels from resources whatever the test result type is;
            // all other statistics take the label of the unit type.
            if (StatisticsType == StatisticsType.Fails)
                Unit = Resources.ViewModelSPCWarningDecorator_UnitFail;
            else if (StatisticsType == StatisticsType.Pass)
                Unit = Resources.ViewModelSPCWarningDecorator_UnitPass;
            else
                Unit = TestResultUtils.TestUnitTypeToUnit(unitType);
        }        

        public SPCWarning GetSPCWarningFromDecorator()
        {
            return _spcwarning;
        }

        /// <summary>
        /// ObservableCollection.Remove and IndexOf go through this IEquatable implementation, so
        /// they match decorators by their warning, not by instance.
        /// </summary>
        public bool Equals(ViewModelSPCWarningDecorator other)
        {
            if (other == null)
                return false;

            return _spcwarning.Equals(other.GetSPCWarningFromDecorator());
        }
    }
}
