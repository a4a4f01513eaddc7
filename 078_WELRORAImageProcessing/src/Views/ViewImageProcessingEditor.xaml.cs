/*
 * A WPF window that loads its markup on construction. It implements IDisposable so its owner can
 * release the halconDrawingWindow field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Models.HalconDrawingWindow;
using WELRORA.ImageProcessing.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using System;
using Microsoft.Win32;

namespace WELRORA.ImageProcessing.Views
{
    /// <summary>
    /// Interaction logic for ViewImageProcessingEditor.xaml
    /// </summary>
    public partial class ViewImageProcessingEditor : Window, IDisposable
    {
        public ViewImageProcessingEditor()
        {
            InitializeComponent();
        }

        public void Dispose()
        {
            // The null-conditional call does nothing when the field was never assigned. Dispose
            // does not close the window, so the owner still closes it separately.
            halconDrawingWindow?.Dispose();
        }
    }
}
