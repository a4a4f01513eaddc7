/*
 * Carries the PLC project revision number and derives feature flags from it by comparing it with
 * fixed revision thresholds. A revision of 514 or higher enables slow-speed door open, and 521 or
 * higher also enables joystick reference voltage, so revision 514 gets only the first.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using WELRORA.SigmaTek.Base;
using WELRORA.SigmaTek.ControlHighForceEngine;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    public class SigmaTecServerConfigurationInfoEMPv2: SigmaTecServerConfigurationInfoBase
    {
        /// <summary>
        /// 高速化に伴うPLCプロジェクト4.6リビジョンでサポートが追加された（4.6リビジョン以上のPLCプロジェクトかどうか）
        /// 回路図変更に伴い、新リビジョン（5.1）が追加
        /// </summary>
        const uint revSlowSpeedSupport = 514u;  //5.2
        
        /// <summary>
        /// JoystickVoltageReference サポートのため、リビジョン５.9 に追加
        /// </summary>
        const UInt32 revJoystickReferenceVoltageSupport = 521u; //5.9
        public UInt32 ProjectRevisionNumber { get; set; }

        public Boolean SupportsSlowSpeedDoorOpen => ProjectRevisionNumber >= revSlowSpeedSupport;

        public Boolean SupportsJoystickReferenceVoltage => ProjectRevisionNumber >= revJoystickReferenceVoltageSupport;
    }
}
