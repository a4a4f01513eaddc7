/*
 * Holds the workholder's digital input and output handles plus bool copies of the input states.
 * The service switches outputs through these handles, but for its waits and state checks it reads
 * only the bools, so it sees a sensor change only once those bools are updated.
 */
namespace WELRORA.WorkholderForLeadframesAutoAdjustable.Models
{
    using WELRORA.SigmaInterfaces;

    /// <summary>
    /// Digital IO of the Workholder
    /// </summary>
    public class DigitalIoModel
    {
        #region Digital Inputs

        public IDigitalInput InputAdjustingCylinderUp { get; set; } // PDZA
        public IDigitalInput InputAdjustingCylinderDown { get; set; } // PDZE
        
        public IDigitalInput InputMaskAdjustingPosOK { get; set; } // PGZH
        
        public IDigitalInput InputVacuumStrip { get; set; } // PVWEE
        public IDigitalInput InputStripPresent { get; set; } // XBUH

        public IDigitalInput InputXCylinderOut { get; set; } // PWUPP
        public IDigitalInput InputGripperOpen { get; set; } // PAGPP
        public IDigitalInput InputPositionCylinderOpen { get; set; } // PSVEO

        #endregion

        #region Digital Outputs

        public IDigitalOutput OutputVacuumStrip { get; set; } // PV4AV

        public IDigitalOutput OutputVacuumFoil { get; set; } // PV4EV
        /// <summary>
        /// One output drives both directions: the service sets it true to lower the adjusting
        /// cylinder and false to raise it.
        /// </summary>
        public IDigitalOutput OutputFoilHomeCylinder { get; set; } // PDZAZE
        public IDigitalOutput OutputMoveAdjustingCylinderDown { get; set; } // PDZBZ
        /// <summary>
        /// Open and close have separate outputs, and the service switches the opposite one off
        /// before switching the requested one on.
        /// </summary>
        public IDigitalOutput OutputPositionCylinderOpen { get; set; } // PSVBO
        public IDigitalOutput OutputPositionCylinderClose { get; set; } // PSVZS
        public IDigitalOutput OutputGripperCylinder { get; set; } // PAGA
        public IDigitalOutput OutputXCylinderIn { get; set; } // PWUA
        public IDigitalOutput OutputXCylinderOut { get; set; } // PWUR
        #endregion

        #region Properties for the UI

        /// <summary>
        /// The service reads these in its state checks and polls them in its sensor waits, but
        /// never writes them.
        /// </summary>
        public bool AdjustingCylinderUp { get; set; } // PDZA
        public bool AdjustingCylinderDown { get; set; } // PDZE
        public bool LeadframeDetected { get; set; }
        public bool MaskAdjustingPosOK { get; set; } // PGZH
        public bool VacuumStripOn { get; set; } // PVWEE
        public bool XCylinderOut { get; set; } // PWUPP
        public bool GripperOpen { get; set; } // PAGPP
        public bool PositionCylinderOpen { get; set; } // PSVEO
        #endregion
    }
}
