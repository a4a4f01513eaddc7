/*
 * A WPF window that loads its markup on construction and implements IDisposable to release the
 * halconDrawingWindow field. Disposing and closing are separate: closing the window does not call
 * Dispose here, so the owner must call it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using HalconDotNet;
using Microsoft.Win32;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Models.HalconDrawingWindow;
using WELRORA.ImageProcessing.ViewModels;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using Cursors = System.Windows.Input.Cursors;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;


namespace WELRORA.ImageProcessing.Views
{
    /// <summary>
    /// Interaction logic for ViewShapeModel.xaml
    /// </summary>
    public partial class ViewShapeModel : Window, IDisposable
    {
        public ViewShapeModel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each call is passed straight on to the field, so what a repeated Dispose does depends on
        /// that field's type.
        /// </summary>
        public void Dispose()
        {
            // Does nothing when the field is null.
            halconDrawingWindow?.Dispose();
        }
    }
}
