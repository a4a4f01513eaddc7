// Stand-in for WPFMediaKit (DirectShow capture element, device list, sample and image-quality events).
// Only the members sydatro calls. No DirectShow here: the device list is empty and no sample arrives.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using DirectShowLib;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace WPFMediaKit.DirectShow.MediaPlayers
{
    /// <summary>One capture format/quality setting of a device.</summary>
    [Serializable]
    public class ImageQualityParams
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int FramesPerSecond { get; set; }

        public override bool Equals(object obj) =>
            obj is ImageQualityParams p && p.Width == Width && p.Height == Height && p.FramesPerSecond == FramesPerSecond;

        public override int GetHashCode() => (Width * 397 ^ Height) * 397 ^ FramesPerSecond;

        public override string ToString() => $"{Width}x{Height} @ {FramesPerSecond} fps";
    }

    public class VideoSampleArgs : EventArgs
    {
        public Bitmap VideoFrame { get; set; }
    }

    public class MediaFailedEventArgs : EventArgs
    {
        public MediaFailedEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; }
        public Exception Exception { get; }
    }

    public class ImageQualityParametersCollectionChangedEventArgs : EventArgs
    {
        public ImageQualityParametersCollectionChangedEventArgs(IList<ImageQualityParams> collection)
        {
            ImageQualityParametersCollection = collection;
        }

        public IList<ImageQualityParams> ImageQualityParametersCollection { get; }
    }
}

namespace WPFMediaKit.DirectShow.Controls
{
    public static class MultimediaUtil
    {
        /// <summary>The video capture devices of the machine; none without DirectShow.</summary>
        public static DsDevice[] VideoInputDevices => new DsDevice[0];
    }

    public class VideoCaptureElement : FrameworkElement
    {
        public static readonly DependencyProperty VideoCaptureDeviceProperty =
            DependencyProperty.Register(nameof(VideoCaptureDevice), typeof(DsDevice), typeof(VideoCaptureElement));

        public DsDevice VideoCaptureDevice
        {
            get => (DsDevice)GetValue(VideoCaptureDeviceProperty);
            set => SetValue(VideoCaptureDeviceProperty, value);
        }

        /// <summary>File the capture is recorded to; null records nothing.</summary>
        public string OutputFileName { get; set; }

        public event EventHandler<VideoSampleArgs> NewVideoSample;
        public event EventHandler<ImageQualityParametersCollectionChangedEventArgs> NewImageQualityParametersCollection;
        public event EventHandler<MediaFailedEventArgs> MediaFailed;

        public void Stop()
        {
        }
    }
}
