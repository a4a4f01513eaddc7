/*
 * Three ways to open the editor, each given the available services. One takes only camera views
 * and a stage position source; the other two take a program and an image path plus either test
 * offsets and an extra UI element, or camera views and a stage position.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WELRORA.ImageProcessing.Models;
using WELRORA.SigmaInterfaces;

namespace WELRORA.ImageProcessing.Services
{
    /// <summary>Opens the image processing editor modally; true when the user confirmed the edited program.</summary>
    public interface IEditImageProcessingService
    {
        void ImageProcessingEditor(AvailableServices availableServices, IList<UserControl> cameraUIs, IGetStagePosition getStagePosition);
        bool ImageProcessingEditor(AvailableServices availableServices, ImageProcessingProgram program, string imagepath, IImageProsessingTestOffsets testOffsets, UIElement additionalui, Action<bool> onIsAnalyzedChanged = null);
        bool ImageProcessingEditor(AvailableServices availableServices, ImageProcessingProgram program, string imagepath, IList<UserControl> cameraUIs, IGetStagePosition getStagePosition);
    }
}
