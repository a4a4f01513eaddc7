/*
 * Carries an application error with the fixed category ExternalMotionPlatformGen2. Both
 * constructors take the category from the shared constant and store the ApplicationErrors value as
 * an integer; the second also keeps an inner exception.
 */
using System;

using WELRORA.UtilsManaged;


namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    /// <summary>
    /// Exception-typ der bei diversen Fehlern aus dem Mmc.TestDeviceHighForceEngine.Server geworfen wird
    /// </summary>
    [Serializable]
    public class ExternalMotionPlatformGen2Exception : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.ExternalMotionPlatformGen2;
        public ExternalMotionPlatformGen2Exception(string message, ApplicationErrors applicationError) : base(message) {
            this.ErrorCategory = errorCategory;
            // The cast stores the enum member's underlying number in ErrorNumber.
            this.ErrorNumber = (int)applicationError;
        }

        public ExternalMotionPlatformGen2Exception(string message, ApplicationErrors applicationError, Exception inner) : base(message, inner) {
            this.ErrorCategory = errorCategory;
            this.ErrorNumber = (int)applicationError;
        }
    }
}
