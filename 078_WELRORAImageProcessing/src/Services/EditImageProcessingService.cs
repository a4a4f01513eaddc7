/*
 * Shows the modal image processing editor over a view model built from the given services and
 * waits until the dialog closes. The overload without a program only lets the user edit and
 * returns nothing. The two program overloads copy the edited command list into the caller's
 * program only when the view model reports Confirmed, and return that flag. The window and then
 * the view model are disposed once the dialog returns.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.ViewModels;
using WELRORA.Wpf.MVVM;
using WELRORA.ImageProcessing.Views;
using WELRORA.SigmaInterfaces;
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.ImageProcessing.Services
{
    public class EditImageProcessingService : IEditImageProcessingService
    {
        /// <summary>
        /// In case you want to modify Emagefilter but you discard these results in the end because you clicked "Cancel"
        /// </summary>
        public void ImageProcessingEditor(AvailableServices availableServices, IList<UserControl> cameraUIs, IGetStagePosition getStagePosition)
        {
            using (var viewmodelimageprocessingeditor = new ViewModelImageProcessingEditor(availableServices, cameraUIs, getStagePosition))
            {
                using (var pw = new ViewImageProcessingEditor() { DataContext = viewmodelimageprocessingeditor })
                {
                    UtilsParentWindowTracking.WrapAroundShowDialogWindow(pw);
                }
            }
        }

        /// <summary>
        /// In case you want to modify the existing program and you discard these result if you clicked "Cancel"
        /// </summary>
        public bool ImageProcessingEditor(AvailableServices availableServices, ImageProcessingProgram program, string imagepath, IImageProsessingTestOffsets testOffsets, UIElement additionalui, Action<bool> onIsAnalyzedChanged = null)
        {
            bool confirmed = false;
            using (var viewmodelimageprocessingeditor = new ViewModelImageProcessingEditor(availableServices, program, imagepath, testOffsets, additionalui, onIsAnalyzedChanged))
            {
                using (var pw = new ViewImageProcessingEditor() { DataContext = viewmodelimageprocessingeditor })
                {
                    UtilsParentWindowTracking.WrapAroundShowDialogWindow(pw);
                    // On cancel the caller's program is left untouched.
                    if (viewmodelimageprocessingeditor.Confirmed)
                    {
                        // ToList copies the commands into a new list, so the program does not keep
                        // the view model's collection after the view model is disposed.
                        program.ImageProcessingCommandList = viewmodelimageprocessingeditor.ImageProcessingCommandList.ToList();
                        confirmed = true;
                    }
                }
            }
            return confirmed;
        }

        /// <summary>
        /// In case you want to modify the existing program and you discard these result if you clicked "Cancel"
        /// </summary>
        public bool ImageProcessingEditor(AvailableServices availableServices, ImageProcessingProgram program, string imagepath, IList<UserControl> cameraUIs, IGetStagePosition getStagePosition)
        {
            bool confirmed = false;
            using (var viewmodelimageprocessingeditor = new ViewModelImageProcessingEditor(availableServices, program, imagepath, cameraUIs, getStagePosition))
            {
                using (var pw = new ViewImageProcessingEditor() { DataContext = viewmodelimageprocessingeditor })
                {
                    UtilsParentWindowTracking.WrapAroundShowDialogWindow(pw);
                    if (viewmodelimageprocessingeditor.Confirmed)
                    {
                        // Same copy-on-confirm step as the other program overload. A cancel leaves
                        // confirmed false.
                        program.ImageProcessingCommandList = viewmodelimageprocessingeditor.ImageProcessingCommandList.ToList();
                        confirmed = true;
                    }
                }
            }
            return confirmed;
        }
    }
}
