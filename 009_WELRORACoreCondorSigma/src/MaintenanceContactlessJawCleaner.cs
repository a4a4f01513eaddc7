/*
 * Maintenance task that supplies only a description text. Execute and Save have empty bodies, and
 * GetUIElement returns null. Running this task therefore moves nothing and stores nothing.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SharedClasses;

using WELRORA.BaseClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CoreCondorSigma {
    public class MaintenanceContactlessJawCleaner : MaintenanceTaskWithDuration {
        /// <summary>Describes what this activity is about.</summary>
        public override String Description {
            get {
                return "Contactless jaw cleaner (cleans tweezer tip cavity, (F.K.A. Contactless cavity cleaner or CCC)";
            }
        }

        /// <summary>Executes this activity.</summary>
        public override void Execute(ISensorController sensorControllerDummy, IMoveZWithTDDetection moveZWithTDDetectionDummy, CancellationToken cancellationToken) {
        }

        /// <summary>
        /// Callers receive null, so whatever hosts the task's UI must cope with having no element
        /// to show.
        /// </summary>
        public override UIElement GetUIElement() {
            return null;
        }

        public override void Save() {
        }
    }
}
