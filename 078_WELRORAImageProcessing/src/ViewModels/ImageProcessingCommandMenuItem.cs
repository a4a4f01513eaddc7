/*
 * Holds one menu entry: an image resource name, its tooltip text and the image processing command
 * it triggers.
 */
using System;
using System.Windows;
using WELRORA.ImageProcessing.Models;

namespace WELRORA.ImageProcessing.ViewModels
{
    public struct ImageProcessingCommandMenuItem
    {
        public string ImageResourceName { get; set; }
        public String CommandTooltip { get; set; }
        public BaseImageProcessingCommand Command { get; set; }
    }
}
