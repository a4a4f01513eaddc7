using System;
using System.Windows;
using WELRORA.Halcon.VersionIndependent.Views;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon.VersionIndependent
{
    /// <summary>
    /// The meeting point of the version-independent code and a Halcon plug-in: the plug-in
    /// registers its executor, the commands and editors fetch it here. Also the helpers that
    /// need no Halcon (result monitor, names, angle and grid arithmetic).
    /// </summary>
    public static class HalconVersionIndependent
    {
        private static IHalconCommandExecuteSupport _halconVersionDependent;

        /// <summary>Holds the monitor apart, so the registry above loads without WPF.</summary>
        private static class DetectionMonitorHolder
        {
            internal static ViewUserControlDetectionMonitor Monitor;
        }

        public static void SetHalconVersionDependent(IHalconCommandExecuteSupport executeSupport)
        {
            _halconVersionDependent = executeSupport;
        }

        /// <summary>Null until a Halcon plug-in has registered itself.</summary>
        public static IHalconCommandExecuteSupport GetHalconExecuteImageProcessing()
        {
            return _halconVersionDependent;
        }

        /// <summary>A Halcon library of the wrong bitness could not be loaded: reported, not thrown.</summary>
        public static void HandleBadImageFormatException(BadImageFormatException ex)
        {
            Utils.ReportError(new ApplicationException(
                $"The Halcon library could not be loaded: it does not match this {(Environment.Is64BitProcess ? "64" : "32")}-bit process.", ex));
        }

        public static string GetImageProcessingEditorName()
        {
            return Resources.Image_processing_editor;
        }

        /// <summary>The folder name of one documented run, from its time, e.g. 20240131_142501.</summary>
        public static string GetProcessnameFromDateTime(DateTime dateTime)
        {
            return dateTime.ToString("yyyyMMdd_HHmmss");
        }

        /// <summary>The one monitor that shows the result image of the last analysis.</summary>
        public static UIElement GetDetectionMonitor()
        {
            return DetectionMonitorHolder.Monitor ?? (DetectionMonitorHolder.Monitor = new ViewUserControlDetectionMonitor());
        }

        public static void UpdateDetectionMonitor(string imagePath)
        {
            DetectionMonitorHolder.Monitor?.Update(imagePath);
        }

        /// <summary>The angle (radians) brought into (-pi/4, pi/4], a turn of a grid by quarter turns left out.</summary>
        public static double NormalizeAngle(double angle)
        {
            double quarter = Math.PI / 2;
            angle %= quarter;
            if (angle > quarter / 2) angle -= quarter;
            else if (angle <= -quarter / 2) angle += quarter;
            return angle;
        }

        /// <summary>The row of (row, column) after turning back by angle around (centerRow, centerColumn).</summary>
        public static double CorrectRowForRotation(double row, double column, double centerRow, double centerColumn, double angle)
        {
            return centerRow + (row - centerRow) * Math.Cos(angle) + (column - centerColumn) * Math.Sin(angle);
        }

        /// <summary>The column of (row, column) after turning back by angle around (centerRow, centerColumn).</summary>
        public static double CorrectColForRotation(double row, double column, double centerRow, double centerColumn, double angle)
        {
            return centerColumn + (column - centerColumn) * Math.Cos(angle) - (row - centerRow) * Math.Sin(angle);
        }

        /// <summary>The grid row or column that a position falls in, for cells of the given pitch.</summary>
        public static int CalculateRowOrColumn(double position, double pitch)
        {
            return pitch > 0 ? (int)Math.Round(position / pitch) : 0;
        }
    }
}
