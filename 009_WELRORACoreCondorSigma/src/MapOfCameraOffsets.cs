using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// A leadframe has several positions where the camera has to correct its input movement. 
    /// This class keeps track of the pixeloffset for the different positions, and reads and writes them from and to MapOfCameraOffsets.xml.
    /// </summary>
    [Serializable]
    public class MapOfCameraOffsets : WELRORA.UtilsManaged45.SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// The four BasicPositionOffsetVectors of the segment nearest to the Y position where the trim lies. X position = 11 mm.
        /// </summary>
        private ObservableCollection<BasicPositionOffsetVector> _toolToCameraOffsetsLeftLeft;

        /// <summary>
        /// The four BasicPositionOffsetVectors of the segment nearest to the Y position where the trim stops. X position = 36 mm.
        /// </summary>
        private ObservableCollection<BasicPositionOffsetVector> _toolToCameraOffsetsLeft;

        /// <summary>
        /// The four BasicPositionOffsetVectors of the segment nearest to the Y position where the form stops. X position = 36 mm.
        /// </summary>
        private ObservableCollection<BasicPositionOffsetVector> _toolToCameraOffsetsRight;

        /// <summary>
        /// The four BasicPositionOffsetVectors of the segment nearest to the Y position where the form begins. X position = 11 mm.
        /// </summary>
        private ObservableCollection<BasicPositionOffsetVector> _toolToCameraOffsetsRightRight;

        /// <summary>
        /// The four BasicPositionOffsetVectors of the segment nearest to the Y position where the trim lies. X position = 11 mm.
        /// </summary>
        public ObservableCollection<BasicPositionOffsetVector> ToolToCameraOffsetsLeftLeft
        {
            // Returns the live collection, so callers that add or remove items change this map
            // without raising PropertyChanged for this property.
            get { return _toolToCameraOffsetsLeftLeft; }
            set
            {
                // Compares by reference: assigning the same collection instance raises no
                // PropertyChanged, even if its contents were changed.
                if (_toolToCameraOffsetsLeftLeft != value)
                {
                    _toolToCameraOffsetsLeftLeft = value;
                    OnPropertyChanged("ToolToCameraOffsetsLeftLeft");
                }   
            }
        }

        /// <summary>
        /// The four BasicPositionOffsetVectors of the segment nearest to the Y position where the trim stops. X position = 36 mm.
        /// </summary>
        public ObservableCollection<BasicPositionOffsetVector> ToolToCameraOffsetsLeft
        {
            get { return _toolToCameraOffsetsLeft; }
            set
            {
                if (_toolToCameraOffsetsLeft != value)
                {
                    _toolToCameraOffsetsLeft = value;
                    OnPropertyChanged("ToolToCameraOffsetsLeft");
                }
            }
        }

        /// <summary>
        /// The four BasicPositionOffsetVectors of the segment nearest to the Y position where the form stops. X position = 36 mm.
        /// </summary>
        public ObservableCollection<BasicPositionOffsetVector> ToolToCameraOffsetsRight
        {
            get { return _toolToCameraOffsetsRight; }
            set
            {
                if (_toolToCameraOffsetsRight != value)
                {
                    _toolToCameraOffsetsRight = value;
                    OnPropertyChanged("ToolToCameraOffsetsRight");
                }
            }
        }

        /// <summary>
        /// The four BasicPositionOffsetVectors of the segment nearest to the Y position where the form begins. X position = 11 mm.
        /// </summary>
        public ObservableCollection<BasicPositionOffsetVector> ToolToCameraOffsetsRightRight
        {
            get { return _toolToCameraOffsetsRightRight; }
            set
            {
                if (_toolToCameraOffsetsRightRight != value)
                {
                    _toolToCameraOffsetsRightRight = value;
                    OnPropertyChanged("ToolToCameraOffsetsRightRight");
                }
            }
        }

        /// <summary>
        /// Initialise the four four-vector arrays
        /// </summary>
        public void InitDataStructs()
        {
            // Only null slots get a fresh set of four; an existing collection of any length is
            // kept as it is, so a short list still fails later in ToSegment.
            if (ToolToCameraOffsetsLeft == null)
            {
                ToolToCameraOffsetsLeft = BasicPositionOffsetVector.Get4();
            }

            if (ToolToCameraOffsetsRight == null)
            {
                ToolToCameraOffsetsRight = BasicPositionOffsetVector.Get4();
            }

            if (ToolToCameraOffsetsLeftLeft == null)
            {
                ToolToCameraOffsetsLeftLeft = BasicPositionOffsetVector.Get4();
            }

            if (ToolToCameraOffsetsRightRight == null)
            {
                ToolToCameraOffsetsRightRight = BasicPositionOffsetVector.Get4();
            }
        }

        /// <summary>
        /// Fill MapOfCameraOffsets with the contents of the mapfile MapOfCameraOffsets.xml
        /// </summary>
        public static MapOfCameraOffsets FromFile(string path)
        {
            // Logs the path before loading, so a failing read still leaves a trace of which file
            // was tried.
            Trace.WriteLine(string.Format("{0}.{1}('{2}')",
                nameof(MapOfCameraOffsets),
                WELRORA.UtilsManaged45.Utils45.GetNameOfCallingFunction("FromFile"),
                path));

            // The result is dereferenced right away; if Utils.FromFile can return null, this
            // method fails on the next trace line.
            MapOfCameraOffsets mapOfCameraOffsets = Utils.FromFile<MapOfCameraOffsets>(path);

            Trace.WriteLine(mapOfCameraOffsets.ToString());

            // A collection missing from the file arrives as null, so it is replaced by an empty
            // one before Sanitize is called on it.
            if (mapOfCameraOffsets.ToolToCameraOffsetsLeft == null)
            {
                mapOfCameraOffsets.ToolToCameraOffsetsLeft = new ObservableCollection<BasicPositionOffsetVector>();
            }
            // Sanitize is applied to all four collections after loading, so a map read from disk
            // has been through the same cleanup whether its lists were present or missing.
            BasicPositionOffsetVector.Sanitize(mapOfCameraOffsets.ToolToCameraOffsetsLeft);

            if (mapOfCameraOffsets.ToolToCameraOffsetsRight == null)
            {
                mapOfCameraOffsets.ToolToCameraOffsetsRight = new ObservableCollection<BasicPositionOffsetVector>();
            }
            BasicPositionOffsetVector.Sanitize(mapOfCameraOffsets.ToolToCameraOffsetsRight);

            if (mapOfCameraOffsets.ToolToCameraOffsetsLeftLeft == null)
            {
                mapOfCameraOffsets.ToolToCameraOffsetsLeftLeft = new ObservableCollection<BasicPositionOffsetVector>();
            }
            BasicPositionOffsetVector.Sanitize(mapOfCameraOffsets.ToolToCameraOffsetsLeftLeft);

            if (mapOfCameraOffsets.ToolToCameraOffsetsRightRight == null)
            {
                mapOfCameraOffsets.ToolToCameraOffsetsRightRight = new ObservableCollection<BasicPositionOffsetVector>();
            }
            BasicPositionOffsetVector.Sanitize(mapOfCameraOffsets.ToolToCameraOffsetsRightRight);

            return mapOfCameraOffsets;
        }

        /// <summary>
        /// Save MapOfCameraOffsets to the mapfile MapOfCameraOffsets.xml
        /// </summary>
        public void ToFile(string path)
        {
            // Saves the collections exactly as they stand; nothing checks that each one holds four
            // vectors.
            Utils.ToFile(path, this);
        }

        /// <summary>
        /// Convert BasicPositionOffsetVector to PosCorrMeasPoint
        /// </summary>
        internal PosCorrMeasPoint BasicPositionOffsetVectorToPosCorrMeasPoint(BasicPositionOffsetVector basicPositionOffsetVector)
        {
            // The stored offset is planar; Z of the correction is always set to 0 below.
            MoveApi.BaseXYVector offset = basicPositionOffsetVector.Offset;

            return new PosCorrMeasPoint
            {
                m_measurementPosition = basicPositionOffsetVector.Position,
                m_correction = new MoveApi.BasePELVILIAVector { x = offset.x, y = offset.y, z = 0 }
            };
        }

        /// <summary>
        /// Convert four BasicPositionOffsetVectors to a Segment
        /// </summary>
        internal Segment ToSegment(IList<BasicPositionOffsetVector> toolToCameraOffsets)
        {
            // A missing collection is reported as ToolToCameraOffsetsZero, while a short one gets
            // a separate error code.
            if (toolToCameraOffsets == null) { throw new CoreCondorSigmaException("toolToCameraOffsets == null", ApplicationErrors.ToolToCameraOffsetsZero); }
            // More than four vectors are accepted; only indices 0 to 3 are used and the rest are
            // ignored.
            if (toolToCameraOffsets.Count < 4) 
            { 
                throw new CoreCondorSigmaException($"{nameof(toolToCameraOffsets)}.Count == {toolToCameraOffsets.Count}", ApplicationErrors.ToolToCameraOffsetsMustHaveFourVectors); 
            }

            // The list order decides the corners: index 0 becomes m_corner1 and so on up to index
            // 3. Segment.Initialise relies on corner 1 holding the maximum X and Y and corner 4
            // the minimum.
            return new Segment
            {
                m_corner1 = BasicPositionOffsetVectorToPosCorrMeasPoint(toolToCameraOffsets[0]),
                m_corner2 = BasicPositionOffsetVectorToPosCorrMeasPoint(toolToCameraOffsets[1]),
                m_corner3 = BasicPositionOffsetVectorToPosCorrMeasPoint(toolToCameraOffsets[2]),
                m_corner4 = BasicPositionOffsetVectorToPosCorrMeasPoint(toolToCameraOffsets[3])
            };
        }

        /// <summary>
        /// CAll the ToString() of all four BasicPositionOffsetVectors
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            
            // Insertion order here fixes the output order, LeftLeft to RightRight. A Dictionary
            // without removals enumerates in insertion order in practice, but this is not
            // guaranteed.
            Dictionary<string, ObservableCollection<BasicPositionOffsetVector>> dictionary = new Dictionary<string, ObservableCollection<BasicPositionOffsetVector>>();

            dictionary.Add(nameof(ToolToCameraOffsetsLeftLeft), ToolToCameraOffsetsLeftLeft);
            dictionary.Add(nameof(ToolToCameraOffsetsLeft), ToolToCameraOffsetsLeft);
            dictionary.Add(nameof(ToolToCameraOffsetsRight), ToolToCameraOffsetsRight);
            dictionary.Add(nameof(ToolToCameraOffsetsRightRight), ToolToCameraOffsetsRightRight);

            foreach (KeyValuePair<string, ObservableCollection<BasicPositionOffsetVector>> pair in dictionary)
            {
                // A null collection is skipped completely, name included, so the output shows no
                // line for an uninitialised map.
                if (pair.Value != null)
                {
                    sb.Append(pair.Key);
                    sb.AppendLine(": ");
                    foreach (BasicPositionOffsetVector bpov in pair.Value)
                    {
                        sb.Append("  ");
                        sb.AppendLine(bpov.ToString());
                    }
                }
            }

            return sb.ToString();
        }
    }
}
