using System;
using System.Windows;
using System.Windows.Controls;

using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Represents base measurement unit class exceptions category
    /// </summary>
    [Serializable]
    public class BaseMuException : WELRORAApplicationException
    {
        // error category of all exceptions
        private const UtilsManaged.ErrorCategory errorCategory = UtilsManaged.ErrorCategory.MeasurementUnit;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseMuException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="applicationError">The application error for this category.</param>
        public BaseMuException(String message, BaseMuApplicationErrors applicationError)
            : base(message, BaseMuException.errorCategory, (Int32)applicationError)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseMuException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="applicationError">The application error for this category.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public BaseMuException(String message, BaseMuApplicationErrors applicationError, Exception inner)
            : base(message, BaseMuException.errorCategory, (Int32)applicationError, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseMuException"/> class
        /// with serialized data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        protected BaseMuException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Base class of measurement units.
    /// </summary>
    public abstract class BaseMU : BaseMUWithEeproms
    {
        #region Constructors

        //
        // Constructors
        //
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseMU"/> class.
        /// </summary>
        public BaseMU()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseMU"/> class.
        /// </summary>
        /// <param name="dataSender">A 'data sender' object that sends data to portal.</param>
        public BaseMU(IDataSender dataSender)
            :base(dataSender)
        {
        }
        #endregion

        /// <summary>
        /// Builds a fresh WPF Image on each call, so the result can be placed in only one visual
        /// tree at a time; a caller showing the same unit twice must call this twice. It needs no
        /// instance, so a picture can be made before any unit object exists. Because the method is
        /// static and returns the base UIElement type, callers cannot rely on getting an Image
        /// back.
        /// </summary>
        public static UIElement GetUIElementRepresentingMU(string resourceDir, string pictureLocation, double imagewidth, double imageheight)
        {
            // Width and height are set explicitly so the picture keeps the requested size instead
            // of the bitmap's natural size, and centred alignment keeps it in the middle when the
            // parent slot is larger. With the default Stretch, the bitmap is scaled uniformly
            // inside that box, so for example a 200 by 100 bitmap in a 100 by 100 box is drawn at
            // 100 by 50 and centred. Both sizes must be non-negative or NaN, otherwise WPF rejects
            // the value.
            return
            new Image()
            {
                Source = Utils.ResourceToBitmapImage(resourceDir, pictureLocation),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Width = imagewidth,
                Height = imageheight
            };
        }
    }    
}
