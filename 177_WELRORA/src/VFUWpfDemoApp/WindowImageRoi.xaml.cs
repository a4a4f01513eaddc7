using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using VFU;

namespace VFUWpfDemoApp
{
    /// <summary>
    /// The image ROI presets the camera offers. Choosing one sets the camera's image ROI to it.
    /// Like the other settings windows it is only hidden while its camera window lives.
    /// </summary>
    public partial class WindowImageRoi : Window
    {
        private readonly CameraWindow m_cameraWindow;
        private readonly ImageRoiPresets[] m_presets;

        public WindowImageRoi(CameraWindow cameraWindow)
        {
            InitializeComponent();
            m_cameraWindow = cameraWindow;
            m_cameraWindow.m_vfuCameraObject.ImageRoiPresetsGet(out m_presets);
            m_presets = m_presets ?? new ImageRoiPresets[0];
            PresetNames = m_presets.Select(p => p.Name).ToArray();
            listBoxPresets.ItemsSource = PresetNames;
        }

        public string[] PresetNames { get; }

        /// <summary>
        /// Sets the camera's image ROI to the named preset; false when the camera has no such
        /// preset or refuses it.
        /// </summary>
        public bool UpdatePreset(string presetName)
        {
            int index = Array.IndexOf(PresetNames, presetName);
            if (index < 0)
            {
                return false;
            }
            try
            {
                m_cameraWindow.m_vfuCameraObject.ImageRoiSet(m_presets[index].Roi);
                listBoxPresets.SelectedIndex = index;
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Camera Error: " + ex.Message);
                return false;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (m_cameraWindow.m_CloseCameraWindows == false)
            {
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
            }
        }
    }
}
