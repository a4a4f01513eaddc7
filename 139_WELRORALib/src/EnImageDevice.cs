using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// The interface which must be implemented by the imagestorageprovider classes
    /// </summary>
    [ComVisible(false)]
	public interface IImageStorageProvider
	{
        /// <summary>
        /// Occurs when the progress of the action (Camera capture) has changed.
        /// </summary>
		event ProgressChangedEventHandler ProgressChanged;
        /// <summary>
        /// store a verify image of an object
        /// </summary>
        /// <param name="image">zipped image of an object</param>
        void StoreVerifyImage(byte[] image);

        /// <summary>
        /// Retrieve a verify image of an object
        /// </summary>
        /// <returns>zipped image of an object</returns>
		byte[] RetrieveImage();
	}

    /// <summary>
    /// The interface which must be implemented by the imagestorageprovider classes
    /// </summary>
    [ComVisible(false)]
    public interface IImageStorageProviderMultipleDevices
    {
        /// <summary>
        /// store a verify image of an object
        /// </summary>
        /// <param name="index">zero based index the storeprovider object</param>
        /// <param name="image">zipped image of an object</param>
        void StoreVerifyImage(int index, byte[] image);

        /// <summary>
        /// Retrieve a verify image of an object
        /// </summary>
        /// <param name="index">zero based index the storeprovider object</param>
        /// <returns>zipped image of an object</returns>
        byte[] RetrieveImage(int index);
    }

}
