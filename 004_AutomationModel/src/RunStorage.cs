/*
 * Stores the serializable results and toggles of a run (run number, measurement counts, abort flag
 * and monitor switches) with change notifications, plus the per-matrix storage lists. The list
 * setters ignore null, so both lists always exist. A plain matrix is only looked up by name, while
 * a nested matrix storage is created and added the first time its name is asked for.
 */
using System.Linq;
using System.Collections.Generic;
using AutomationModel.Matrices;
using WELRORA.UtilsManaged45;

namespace AutomationModel
{

    [System.Serializable]
    public class RunStorage :
        SimpleINotifyPropertyChangedImplementation
    {
        private int _runNr;
        private int _totalNrMeasurements;
        private int _totalNrFailedMeasLastRun;
        private bool _automationAborted;
        /// <summary>
        /// Both monitor switches start on; RunSettings skips showing a monitor when the matching
        /// switch is off.
        /// </summary>
        private bool _showFiducialMonitor = true;
        private bool _showTestImageProcessingMonitor = true;

        public int RunNr
        {
            get
            {
                return _runNr;
            }
            set
            {
                if (_runNr != value)
                {
                    _runNr = value;
                    OnPropertyChanged("RunNr");
                }
            }
        }

        public int TotalNrMeasurements
        {
            get
            {
                return _totalNrMeasurements;
            }
            set
            {
                if (_totalNrMeasurements != value)
                {
                    _totalNrMeasurements = value;
                    OnPropertyChanged("TotalNrMeasurements");
                }
            }
        }

        public int TotalNrFailedMeasLastRun
        {
            get
            {
                return _totalNrFailedMeasLastRun;
            }
            set
            {
                if (_totalNrFailedMeasLastRun != value)
                {
                    _totalNrFailedMeasLastRun = value;
                    OnPropertyChanged("TotalNrFailedMeasLastRun");
                }
            }
        }

        public bool ShowFiducialMonitor
        {
            get
            {
                return _showFiducialMonitor;
            }
            set
            {
                if (_showFiducialMonitor != value)
                {
                    _showFiducialMonitor = value;
                    OnPropertyChanged("ShowFiducialMonitor");
                }
            }
        }
        public bool ShowTestImageProcessingMonitor
        {
            get
            {
                return _showTestImageProcessingMonitor;
            }
            set
            {
                if (_showTestImageProcessingMonitor != value)
                {
                    _showTestImageProcessingMonitor = value;
                    OnPropertyChanged("ShowTestImageProcessingMonitor");
                }
            }
        }


        public bool AutomationAborted
        {
            get
            {
                return _automationAborted;
            }
            set
            {
                if (_automationAborted != value)
                {
                    _automationAborted = value;
                    OnPropertyChanged("AutomationAborted");
                }
            }
        }

        List<MatrixStorage> _matrixStorage = new List<MatrixStorage>();

        public List<MatrixStorage> MatrixStorage
        {
            get
            {
                return _matrixStorage;
            }
            set
            {
                // A null assignment is ignored and keeps the current list, for example when
                // deserialized data has no list.
                if (value != null)
                {
                    _matrixStorage = value;
                }
            }
        }

        public MatrixStorage GetStorageForMatrix(string name)
        {
            // Returns the first entry with that name, or null when there is none; nothing is
            // created.
            return MatrixStorage?.Find(m => m.MatrixName == name);
        }


        List<NestedMatrixStorage> _nestedMatrixStorage = new List<NestedMatrixStorage>();
        public List<NestedMatrixStorage> NestedMatrixStorage
        {
            get
            {
                return _nestedMatrixStorage;
            }
            set
            {
                if (value != null)
                {
                    _nestedMatrixStorage = value;
                }
            }
        }

        /// <summary>
        /// Never returns null: a missing name gets a new entry that is added to the list, so the
        /// next call with that name returns the same instance.
        /// </summary>
        public NestedMatrixStorage GetStorageForNestedMatrices(string name)
        {
            NestedMatrixStorage found = NestedMatrixStorage.FirstOrDefault(m => m.MatrixName == name);
            if (found == null)
            {
                found = new NestedMatrixStorage { MatrixName = name };
                NestedMatrixStorage.Add(found);
            }
            return found;
        }
    }
}
