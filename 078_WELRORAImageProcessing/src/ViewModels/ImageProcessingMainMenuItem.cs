/*
 * Holds a main menu entry: an image resource name and a tooltip, with no command.
 */
using System;
using System.Windows;
using WELRORA.ImageProcessing.Models;

namespace WELRORA.ImageProcessing.ViewModels
{
    public struct ImageProcessingMainMenuItem
    {
        public string ImageResourceName { get; set; }
        public String CommandTooltip { get; set; }
    }
}
