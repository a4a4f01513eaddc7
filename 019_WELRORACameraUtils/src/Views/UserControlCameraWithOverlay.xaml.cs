/*
 * Wraps ViewModelCameraWithOverlay as a WPF control. It creates its own view model as DataContext
 * and forwards Initialise, Deinitialise and ContainerSize to it unchanged. Visibility changes and
 * double-clicks on the preview are passed to the view model, which releases or rebuilds the
 * preview and moves the tester.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WELRORA.CameraUtils.ViewModels;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CameraUtils.Views
{
    public partial class UserControlCameraWithOverlay : UserControl
    {

        private readonly ViewModelCameraWithOverlay _viewmodel;

        public UserControlCameraWithOverlay()
        {
            this.InitializeComponent();

            _viewmodel = new ViewModelCameraWithOverlay();
            this.DataContext = _viewmodel;
        }

        public void Initialise(ICameraApi camera, ITester tester, bool moveTesterOnDoubleClick = true, List<UIElement> additionalOverlayUiElements = null, IFiducialRecognitionHostWindow fiducialRecognitionHostWindow = null, IAngleProvider angleProvider = null, Brush toolColor = null)
        {
            _viewmodel.Initialise(camera, tester, moveTesterOnDoubleClick, additionalOverlayUiElements, fiducialRecognitionHostWindow, angleProvider, toolColor);
        }

        public void Deinitialise()
        {
            _viewmodel.Deinitialise();
        }

        public Size? ContainerSize
        {
            get
            {
                return _viewmodel.ContainerSize;
            }
            set
            {
                _viewmodel.ContainerSize = value;
            }
        }

        private void UserControl_IsVisibleChanged(object? sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the control releases the camera preview element, and showing it requests a
            // new one.
            _viewmodel.SetVisibility((bool)e.NewValue);
        }

        private async void CameraPreview_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The position is taken relative to the overlay canvas so it matches the sizes that
            // the offset calculation divides by. MoveTesterToScreenCoordinate handles its own
            // exceptions.
            var p = e.GetPosition(_viewmodel.ToolOverlay);
            await _viewmodel.MoveTesterToScreenCoordinate(p.X, p.Y);
        }
        
    }
}
