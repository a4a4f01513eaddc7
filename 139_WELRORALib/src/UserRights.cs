/*
 * Holds six permission flags for a user and reports each change through INotifyPropertyChanged, so
 * bound UI can update. Each setter writes the field, traces the new value and raises
 * PropertyChanged, but only when the value actually differs. Change copies all six flags from
 * another instance, and SetAll derives them from an operator level; both go through the setters,
 * so only flags that change raise events.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;

namespace WELRORA.Lib
{
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
    [Serializable()]
    public class UserRights : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The backing fields default to false, so a new instance grants nothing until its flags
        /// are set.
        /// </summary>
        bool _mayAddChangeDeleteMethod;
        bool _mayModifyMeasurementRangeUnits;
        bool _mayChangeUserAuthorizations;
        bool _mayManuallyControlMeasurementUnits;
        bool _mayManuallyControlADC;
        bool _mayEditCalibrationData;

        public bool MayAddChangeDeleteMethod
        {
            get { return _mayAddChangeDeleteMethod; }
            set
            {
                // Skipping equal values keeps repeated assignments, such as SetAll with an
                // unchanged level, from producing trace output or PropertyChanged notifications.
                if ( _mayAddChangeDeleteMethod != value )
                {
                    _mayAddChangeDeleteMethod = value;
                    Trace.WriteLine( string.Format( "MayAddChangeDeleteMethod = {0}", value ) );
                    // The name passed must match the property name exactly, because listeners
                    // match notifications by that string.
                    OnPropertyChanged( "MayAddChangeDeleteMethod" );
                }
            }
        }

        public bool MayModifyMeasurementRangeUnits
        {
            get { return _mayModifyMeasurementRangeUnits; }
            set
            {
                if ( _mayModifyMeasurementRangeUnits != value )
                {
                    _mayModifyMeasurementRangeUnits = value;
                    Trace.WriteLine( string.Format( "MayModifyMeasurementRangeUnits = {0}", value ) );
                    OnPropertyChanged( "MayModifyMeasurementRangeUnits" );
                }
            }
        }

        public bool MayChangeUserAuthorizations
        {
            get { return _mayChangeUserAuthorizations; }
            set
            {
                if ( _mayChangeUserAuthorizations != value )
                {
                    _mayChangeUserAuthorizations = value;
                    Trace.WriteLine( string.Format( "MayChangeUserAuthorizations = {0}", value ) );
                    OnPropertyChanged( "MayChangeUserAuthorizations" );
                }
            }
        }

        public bool MayManuallyControlMeasurementUnits
        {
            get { return _mayManuallyControlMeasurementUnits; }
            set
            {
                if ( _mayManuallyControlMeasurementUnits != value )
                {
                    _mayManuallyControlMeasurementUnits = value;
                    Trace.WriteLine( string.Format( "MayManuallyControlMeasurementUnits = {0}", value ) );
                    OnPropertyChanged( "MayManuallyControlMeasurementUnits" );
                }
            }
        }

        public bool MayManuallyControlADC
        {
            get { return _mayManuallyControlADC; }
            set
            {
                if ( _mayManuallyControlADC != value )
                {
                    _mayManuallyControlADC = value;
                    Trace.WriteLine( string.Format( "MayManuallyControlADC = {0}", value ) );
                    OnPropertyChanged( "MayManuallyControlADC" );
                }
            }
        }

        public bool MayEditCalibrationData
        {
            get { return _mayEditCalibrationData; }
            set
            {
                if ( _mayEditCalibrationData != value )
                {
                    _mayEditCalibrationData = value;
                    Trace.WriteLine( string.Format( "MayEditCalibrationData = {0}", value ) );
                    OnPropertyChanged( "MayEditCalibrationData" );
                }
            }
        }

        /// <summary>
        /// Copies each flag through its setter, so listeners get one notification, in this order,
        /// for each flag that differs. newRights must not be null; the first read would throw
        /// NullReferenceException.
        /// </summary>
        public void Change( UserRights newRights )
        {
            MayAddChangeDeleteMethod = newRights.MayAddChangeDeleteMethod;
            MayModifyMeasurementRangeUnits = newRights.MayModifyMeasurementRangeUnits;
            MayChangeUserAuthorizations = newRights.MayChangeUserAuthorizations;
            MayManuallyControlMeasurementUnits = newRights.MayManuallyControlMeasurementUnits;
            MayManuallyControlADC = newRights.MayManuallyControlADC;
            MayEditCalibrationData = newRights.MayEditCalibrationData;
        }

        public void SetAll( EnOperatorLevel level )
        {
            // Compares the underlying enum values: the first four rights need at least SuperVisor,
            // the last two at least WelroraService. Reordering EnOperatorLevel changes who gets which
            // rights.
            bool maylevels = (level >= EnOperatorLevel.SuperVisor);
            MayAddChangeDeleteMethod = maylevels;
            MayModifyMeasurementRangeUnits = maylevels;
            MayChangeUserAuthorizations = maylevels;
            MayManuallyControlMeasurementUnits = maylevels;

            maylevels = (level >= EnOperatorLevel.WelroraService);
            MayManuallyControlADC = maylevels;
            MayEditCalibrationData = maylevels;
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// With no subscribers the event is null and nothing is raised; subclasses may override
        /// this method to act around the notification.
        /// </summary>
        protected virtual void OnPropertyChanged( string name )
        {
            if ( null != PropertyChanged )
                PropertyChanged( this, new PropertyChangedEventArgs( name ) );
        }
        /// <summary>
        /// Raised once per changed flag, carrying that flag's property name.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion INotifyPropertyChanged Members
    }
}
