using System;
using WELRORA.UtilsManaged;

namespace WELRORA.sydatro
{
    /// <summary>
    /// Plays a recorded media file (the viewer WindowMain switches to instead of the camera).
    /// </summary>
    public partial class UserControlMediaPlayer
    {
        public UserControlMediaPlayer()
        {
            InitializeComponent();
        }

        public void PlayMediaFile(string path)
        {
            this.InvokeIfNeeded(() =>
            {
                mediaElement.Source = new Uri(path, UriKind.RelativeOrAbsolute);
                mediaElement.Play();
            });
        }
    }
}
