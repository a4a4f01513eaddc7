/*
 * Reads a focus value from a picture of the camera's focus area, retrying when the read fails with
 * an argument or temporary image-processing error. Each attempt takes a new picture and passes it
 * to the focus API, and cancellation is checked before every attempt.
 */
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using System;
using System.Drawing;
using System.Threading;
using WELRORA.BridgeInterfaces;

namespace WELRORA.FocusHelper
{
    public static class FindFocusHelper
    {
        /// <summary>
        /// In taki sposób będziemy iterować i będziemy próbować zaciągnąć ponownie.
        /// </summary>
        public static double GetFocusValue(ICameraApi cameraApi, IFocusApi focusApi, CancellationToken cancellationToken)
        {
            int retryCount = 0;
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {

                    using (Bitmap bitmap = cameraApi.TakePictureFocusArea())
                    {
                        return focusApi.GetFocusValue(bitmap);
                    }

                }
                catch (ArgumentException e)
                {
                    // The counter is raised before the test, so the first three failures are
                    // handled and retried and the fourth is rethrown. Both exception kinds share
                    // this count, giving four attempts at most.
                    if (++retryCount > 3)
                    {
                        throw;
                    }
                    Utils.HandleExpectedException(e, true, false);
                }
                catch (TemporarilyImageProcessingException e)
                {
                    if (++retryCount > 3)
                    {
                        throw;
                    }
                    Utils.HandleExpectedException(e, true, false);
                }
            }
        }
    }
}
