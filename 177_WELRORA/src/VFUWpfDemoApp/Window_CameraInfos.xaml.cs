/*
 * Builds an info window owned by a camera window. The constructor reads the camera's name, type,
 * serial number, firmware version and hardware version once and shows them as lines of a single
 * text block.
 */
using System;
using System.Windows;
using VFU;

namespace VFUWpfDemoApp
{
    /// <summary>
    /// What the camera of a camera window tells about itself: name, type, serial number, firmware
    /// and hardware version.
    /// </summary>
    public partial class Window_CameraInfos : Window
    {
        public Window_CameraInfos(CameraWindow cameraWindow)
        {
            InitializeComponent();
            Owner = cameraWindow;
            IVFUCam camera = cameraWindow.m_vfuCameraObject;
            // If any of the five getters throws, the whole text becomes the error message, so no
            // partly filled list is shown, and the window still opens.
            try
            {
                camera.CameraNameGet(out string name);
                camera.CameraInfoCameraTypeGet(out string type);
                camera.CameraInfoSerialNumberGet(out string serialNumber);
                camera.CameraInfoFirmwareVersionGet(out string firmwareVersion);
                camera.CameraInfoHardwareVersionGet(out string hardwareVersion);
                textBlockInfo.Text = $"Name: {name}\nType: {type}\nSerial number: {serialNumber}\n" +
                                     $"Firmware version: {firmwareVersion}\nHardware version: {hardwareVersion}";
            }
            catch (Exception ex)
            {
                textBlockInfo.Text = "Camera Error: " + ex.Message;
            }
        }
    }
}
