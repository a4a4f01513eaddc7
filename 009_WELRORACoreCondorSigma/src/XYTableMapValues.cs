/*
 * Holds an XY-table map: a grid size plus a list of PositionOffset entries, each recording where
 * the camera was and the fiducial offset measured there. RunXyTableMapRecorderAsync stores the
 * grid size and passes the observable entry list to FindOffsetsAsync. That method visits every
 * grid point row by row, moves the tool and/or the camera, takes a picture and appends one entry
 * per point. The whole map is saved and loaded with XmlSerializer, can be exported as CSV, and is
 * compared by value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Xml.Serialization;
using WELRORA.AutoFocus.Models;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using Utils = WELRORA.UtilsManaged.Utils;
using Utils45 = WELRORA.UtilsManaged45.Utils45;

namespace WELRORA.CoreCondorSigma
{
    [Serializable]
    public class XYTableMapValues : SimpleINotifyPropertyChangedImplementation, IEquatable<XYTableMapValues>
    {
        /// <summary>
        /// Private lock shared by the collection synchronization and every add in FindOffsetsAsync.
        /// This lets WPF views read PositionOffsets while it grows on a thread-pool thread after
        /// ConfigureAwait(false).
        /// </summary>
        readonly object syncObject = new LockClass();
        private class LockClass { }

        #region Constructors

        public XYTableMapValues()
        {
            this.PositionOffsets = new ObservableCollection<PositionOffset>();
            BindingOperations.EnableCollectionSynchronization(this.PositionOffsets, this.syncObject);
        }

        #endregion

        #region Static Load constructor (from file)

        /// <summary>
        /// Deserializes a complete map from the XML file at path. File and XML errors propagate to
        /// the caller.
        /// </summary>
        public static XYTableMapValues FromFile(string path)
        {
            Trace.WriteLine($"{typeof(XYTableMapValues).Name}.{Utils45.GetNameOfCallingFunction()}('{path}')");

            var xmlSerializer = new XmlSerializer(typeof(XYTableMapValues));
            using (var fs = File.OpenRead(path))
            {
                return xmlSerializer.Deserialize(fs) as XYTableMapValues;
            }
        }

        #endregion

        #region Write to file function

        /// <summary>
        /// File.Create truncates any existing file, so this overwrites an earlier save at path.
        /// Progress is reported only after the stream has been closed.
        /// </summary>
        public void WriteFile(string path)
        {
            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}('{path}')");

            using (var fs = File.Create(path))
            {
                var xmlSerializer = new XmlSerializer(this.GetType());
                xmlSerializer.Serialize(fs, this);
            }

            Utils.ReportProgress($"Saved xy table map in '{path}'");
        }

        /// <summary>
        /// Writes the GetCSV text as UTF-8 and replaces the file. GetCSV output already ends with a
        /// line break, so WriteLine adds one empty line at the end.
        /// </summary>
        public void WriteFileAsCsv(string path)
        {
            using (TextWriter tw = new StreamWriter(path, append: false, encoding: Encoding.UTF8))
            {
                var str = this.GetCSV();
                tw.WriteLine(str);
            }
        }

        #endregion

        #region Properties (DaTa)

        int _columns;
        public int Columns
        {
            get { return this._columns; }
            set { if (this._columns != value) { this._columns = value; this.OnPropertyChanged(nameof(this.Columns)); } }
        }

        int _rows;
        public int Rows
        {
            get { return this._rows; }
            set { if (this._rows != value) { this._rows = value; this.OnPropertyChanged(nameof(this.Rows)); } }
        }

        ObservableCollection<PositionOffset> _positionOffsets;
        public ObservableCollection<PositionOffset> PositionOffsets
        {
            get { return this._positionOffsets; }
            // A list assigned through this internal setter is not registered with
            // EnableCollectionSynchronization. Only the list created in the constructor is.
            internal set { if (this._positionOffsets != value) { this._positionOffsets = value; this.OnPropertyChanged(nameof(this.PositionOffsets)); } }
        }

        #endregion  // Properties

        /// <summary>
        /// Sets the grid size first and then returns the running measurement task without awaiting
        /// it, so errors surface when the caller awaits. Entries are appended and the list is not
        /// cleared, so two runs on the same instance leave both sets of entries.
        /// </summary>
        internal Task RunXyTableMapRecorderAsync(
            Window             owner,
            ITester            tester,
            ICameraServiceUi   camera,
            byte[]             exposureParameters,
            byte[]             fiducialParameters,
            byte[]             fiducialImage,
            Position[,]        positions,
            int                nrOfColumns,
            int                nrOfRows,
            double             flyHeight,
            bool               singleStep,
            bool               assumeAtCameraPosition,
            bool               firstToolThenCamera,
            BasePELVILIAVector      offsetCamera,
            CancellationToken  cancellationToken)
        {
            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}(assumeAtCameraPosition: {assumeAtCameraPosition})");

            this.Columns = nrOfColumns;
            this.Rows    = nrOfRows;

            return FindOffsetsAsync(
                owner,
                this.PositionOffsets,
                tester,
                camera,
                exposureParameters,
                fiducialParameters,
                fiducialImage,
                positions,
                nrOfColumns,
                nrOfRows,
                flyHeight,
                singleStep,
                assumeAtCameraPosition,
                firstToolThenCamera,
                offsetCamera,
                cancellationToken);
        }

        /// <summary>
        /// positions is indexed [column, row] and must cover nrOfColumns by nrOfRows. The outer
        /// loop runs over rows, so a 3 by 2 grid is visited in the order (0,0), (1,0), (2,0),
        /// (0,1), (1,1), (2,1).
        /// </summary>
        async Task FindOffsetsAsync(
            Window             owner,
            IList<PositionOffset> positionOffsets,
            ITester            tester,
            ICameraServiceUi   camera,
            byte[]             exposureParameters,
            byte[]             fiducialParameters,
            byte[]             fiducialImage,
            Position[,]        positions,
            int                nrOfColumns,
            int                nrOfRows,
            double             flyHeight,
            bool               singleStep,
            bool               assumeAtCameraPosition,
            bool               firstToolThenCamera,
            BasePELVILIAVector      offsetCamera,
            CancellationToken  cancellationToken)
        {
            Utils45.LogFunctionCall(this);

            // Camera parameters are applied once before the loop, so every picture in the run uses
            // the same exposure and fiducial settings.
            tester.ApplyCameraParameters(
                camera,
                exposureParameters,
                fiducialImage,
                fiducialParameters);

            // Start recording the XY-table map.
            for (int row = 0; row < nrOfRows; row++)
            {
                for (int col = 0; col < nrOfColumns; col++)
                {
                    var position = positions[col, row];

                    Position toolPosition;
                    Position cameraPosition;

                    // offsetCamera links the tool point and the camera point. When
                    // assumeAtCameraPosition is true, the grid gives the camera point and the tool
                    // point is derived by subtracting the offset. Otherwise the grid gives the
                    // tool point and the camera point adds the offset. The entry always stores the
                    // camera point.
                    if (assumeAtCameraPosition)
                    {
                        cameraPosition = position;
                        toolPosition   = Position.SubtractOffset(cameraPosition, offsetCamera);
                    }
                    else
                    {
                        toolPosition   = position;
                        cameraPosition = Position.AddOffset(toolPosition, offsetCamera);
                    }

                    Utils.ReportProgress($"== Find offsets - " + $"Moving to next position (x = {col}, y = {row})");

                    // When set, the tool visits the point before the camera does. In single-step
                    // mode, Cancel throws AbortedException, which ends the run and keeps the
                    // entries already recorded.
                    if (firstToolThenCamera)
                    {
                        // Move Touch Down Tool first.
                        tester.GotoPositionWithFlyHeight(toolPosition, flyHeight, null);

                        if (singleStep)
                        {
                            if (Utils.MessageBoxImpl.MessageBoxShow(owner, $"Tool at x = {col}, y = {row}. Press OK to continue", MessageBoxButton.OKCancel, MessageBoxImage.Information, MessageBoxResult.Yes) == MessageBoxResult.Cancel)
                            {
                                throw new AbortedException("Manually aborted", SharedClassesApplicationErrors.ABORTED_BY_APPLICATION);
                            }
                        }
                    }

                    // Move camera
                    tester.GotoPositionWithFlyHeight(cameraPosition, flyHeight, null);

                    // Relative positions are reset only at the first grid point, after the camera
                    // has arrived there and before the first picture is taken.
                    if (col == 0 && row == 0)
                    {
                        tester.ResetRelativePositions();
                    }

                    // A FindFiducialException does not stop the run. The point is still recorded,
                    // with Disabled set and no offset, so the list keeps one entry per visited
                    // point. Any other exception propagates and ends the loop.
                    try
                    {
                        // Take image, locate fiducial, get offset.
                        var offset = await tester
                            .TakePictureGetOffsetOfFiducialInInMetersAsync(cancellationToken, camera)
                            .ConfigureAwait(false);
                        // Offsets arrive in meters and are traced in micrometers rounded to whole
                        // numbers; for example, 0.000012 m is logged as 12.
                        Trace.WriteLine(FormattableString.Invariant($"Offset = {offset.Item1 * 1000000.0:F0}, {offset.Item2 * 1000000.0:F0} [µm]"));

                        var poffset = new PositionOffset()
                        {
                            Column   = col,
                            Row      = row,
                            Position = cameraPosition,
                            Offset   = new Point()
                            {
                                X = offset.Item1,
                                Y = offset.Item2,
                            },
                        };
                        lock (this.syncObject)
                            positionOffsets.Add(poffset);
                    }
                    catch (FindFiducialException ex)
                    {
                        Utils.HandleException(ex);

                        var poffset = new PositionOffset()
                        {
                            Column   = col,
                            Row      = row,
                            Position = cameraPosition,
                            Disabled = true,
                        };
                        lock (this.syncObject)
                            positionOffsets.Add(poffset);
                    }

                    // The camera confirmation comes after this point's entry is stored, so
                    // cancelling here keeps that result.
                    if (singleStep)
                    {
                        if (Utils.MessageBoxImpl.MessageBoxShow(owner, $"Camera at x = {col}, y = {row}. Press OK to continue", MessageBoxButton.OKCancel, MessageBoxImage.Information, MessageBoxResult.Yes) == MessageBoxResult.Cancel)
                        {
                            throw new AbortedException("Manually aborted", SharedClassesApplicationErrors.ABORTED_BY_APPLICATION);
                        }
                    }
                }
            }
        }

        #region Help Functions and Operators

        /// <summary>
        /// CSV text made of a Columns line, a Rows line, and then the text
        /// PositionOffset.PositionOffsets2CSV produces for the entries.
        /// </summary>
        string GetCSV()
        {
            var str = new StringBuilder();
            str.AppendLine($"Columns, {this.Columns}");
            str.AppendLine($"Rows, {this.Rows}");
            str.AppendLine($"{PositionOffset.PositionOffsets2CSV(this.PositionOffsets)}");

            return str.ToString();
        }

        #endregion Help Functions and Operators

        #region IEquatable<XYTableMapValues> Members

        /// <summary>
        /// Returns sign if equal.
        /// </summary>
        /// <param name="other">Other object.</param>
        /// <returns>If equal.</returns>
        public bool Equals(XYTableMapValues other)
        {
            if (other is null)
                return false;

            if (this.Columns != other.Columns)
                return false;
            if (this.Rows    != other.Rows   )
                return false;
            // The grid size is checked first as a quick exit; the entries themselves are then
            // compared with Utils.CompareLists.
            if (!Utils.CompareLists(this.PositionOffsets, other.PositionOffsets))
                return false;

            return true;
        }

        /// <summary>
        /// Compares to other Objects.
        /// </summary>
        /// <param name="other">Other Object</param>
        /// <returns></returns>
        public override bool Equals(object other)
        {
            if (!(other is XYTableMapValues right))
                return false;

            return this.Equals(right);
        }

        /// <summary>
        /// Gets Hash Code.
        /// </summary>
        /// <returns>Hash Code</returns>
        public override int GetHashCode()
        {
            // The hash mixes only the grid size and the entry count. For example, Columns 3 and
            // Rows 2 give 3 ^ 2 = 1, and with 6 entries 1 ^ 6 = 7.
            int hash = 0;
            hash ^= this.Columns.GetHashCode();
            hash ^= this.Rows   .GetHashCode();
            if (this.PositionOffsets != null)
                hash ^= this.PositionOffsets.Count;
            return hash;
        }

        /// <summary>
        /// // Get Data as String.
        /// </summary>
        /// <returns>All Data</returns>
        public override string ToString()
        {
            // Includes only the grid size, for example "Columns = 3;Rows = 2;".
            var str = new StringBuilder();
            str.Append($"{nameof(this.Columns)} = {this.Columns};");
            str.Append($"{nameof(this.Rows)} = {this.Rows};");
            return str.ToString();
        }
		#endregion // IEquatable<XYTableMapValues> Members
	}
}
