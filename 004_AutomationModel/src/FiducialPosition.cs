/*
 * Tracks a fiducial's run-time state: its name, whether it is relative, the SetFiducialEntry
 * holding its parameters, its start position, whether it was found, and the rotation correction
 * used to convert positions.
 */
using System;
using System.Diagnostics;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged45;
using AutomationModel.Entries;

namespace AutomationModel
{
    public class FiducialPosition : SimpleINotifyPropertyChangedImplementation, IDisposable
    {
        public string Name { get; set; }
        public bool IsRelative { get; set; }
        public SetFiducialEntry Parameters { get; set; }
        
        
        Position _startPosition;
        public Position StartPosition
        {
            get { return _startPosition; }
            set
            {
                // A null value notifies only when a position was held. A non-null one notifies
                // only when it differs by Equals from the current one. Repeated assignments of the
                // same position therefore produce no trace line and no notification.
                if (value == null && _startPosition != null)
                {
                    _startPosition = null;
                    Trace.WriteLine("Start position set to null");
                    OnPropertyChanged("StartPosition");
                }
                else if (value != null && !value.Equals(_startPosition))
                {
                    _startPosition = value;
                    Trace.WriteLine($"Start position set to {_startPosition}");
                    OnPropertyChanged("StartPosition");
                }


            }
        }

        ReferenceVector _rotationCorrection = new ReferenceVector();

        public ReferenceVector RotationCorrection
        {
            get
            {
                // Each read recomputes the rotation matrix from the vectors, so the returned
                // correction always matches the vectors it holds.
                _rotationCorrection.Calculate(); 
                return _rotationCorrection;
            }
            set
            {
                // Null is ignored, so the property never returns null.
                if (value != null)
                {
                    _rotationCorrection = value;
                }
            }
        }

        private bool _fiducialOk;
        public bool FiducialOk
        {
            get => _fiducialOk;
            set
            {
                if (_fiducialOk != value)
                {
                    _fiducialOk = value;
                    OnPropertyChanged("FiducialOk");
                }
            }
        }

        public void Dispose()
        {
            Parameters = null;
        }
    }
}
