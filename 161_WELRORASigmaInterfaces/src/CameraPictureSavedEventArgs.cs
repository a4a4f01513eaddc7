/*
 * Carries a saved camera picture's file name to event handlers. The name is fixed at construction.
 */
namespace WELRORA.SigmaInterfaces
{
    using System;

    public class CameraPictureSavedEventArgs : EventArgs
    {
        public readonly string PictureFileName;
        public CameraPictureSavedEventArgs(string fileName)
        {
            this.PictureFileName = fileName;
        }
    }
}
