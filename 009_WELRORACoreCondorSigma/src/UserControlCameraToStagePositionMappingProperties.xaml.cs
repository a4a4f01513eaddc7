/*
 * Shows the properties of one camera-to-stage position mapping and lets the operator re-derive
 * them from the current stage position. The mapping becomes the DataContext, so the XAML bindings
 * read and write it directly. Both handlers log the operator action, call into the mapping and
 * pass any exception to Utils.HandleException with false.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.CoreCondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    public partial class UserControlCameraToStagePositionMappingProperties : UserControl
    {
        /// <summary>
        /// Null when the parameterless constructor is used; every call below is null-conditional,
        /// so the handlers then only log.
        /// </summary>
        private readonly CameraToStagePositionMapping cameraToStagePositionMapping;

        public UserControlCameraToStagePositionMappingProperties() => InitializeComponent();

        public UserControlCameraToStagePositionMappingProperties(CameraToStagePositionMapping cameraToStagePositionMapping)
            : this() => DataContext = this.cameraToStagePositionMapping = cameraToStagePositionMapping;

        private void btnSuggestBasedOnPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, MethodBase.GetCurrentMethod().Name);
            try
            {
                cameraToStagePositionMapping?.SuggestPropertiesFromStagePosition();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void StagePosition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this, MethodBase.GetCurrentMethod().Name);
            try
            {
                // On every selection change, properties are suggested first and the stage position
                // is updated after that.
                cameraToStagePositionMapping?.SuggestPropertiesFromStagePosition();
                cameraToStagePositionMapping?.UpdateStagePosition();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
