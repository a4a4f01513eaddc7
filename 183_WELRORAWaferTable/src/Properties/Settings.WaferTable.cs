/*
 * Adds the wafer table's per-user switches to the settings class; each defaults to False and is
 * stored under its property name through the ApplicationSettingsBase indexer, so a key that does
 * not match the name makes the lookup throw.
 */
namespace WELRORA.WaferTable.Properties {
    // The settings the WaferTable base class reads (184's Settings.Designer.cs holds MarkI's).
    internal sealed partial class Settings {

        /// <summary>
        /// When true, WaitVacuum1 returns at once, so holding on the workholder or on the pins
        /// never waits on the vacuum sensor.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ByPassVacuum1Detection {
            get => (bool)this["ByPassVacuum1Detection"];
            set => this["ByPassVacuum1Detection"] = value;
        }

        /// <summary>
        /// When true, AnyWaferOnWorkholder always reports a wafer and AssertNoWaferOnWorkholder
        /// never throws.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ByPass12InchWaferDetectedOnWorkholder {
            get => (bool)this["ByPass12InchWaferDetectedOnWorkholder"];
            set => this["ByPass12InchWaferDetectedOnWorkholder"] = value;
        }

        /// <summary>
        /// When true, HoldWaferToPins skips its vacuum wait even with check set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SkipVacuumDetectionLiftingPins {
            get => (bool)this["SkipVacuumDetectionLiftingPins"];
            set => this["SkipVacuumDetectionLiftingPins"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CleanWaferTableBeforeLoad {
            get => (bool)this["CleanWaferTableBeforeLoad"];
            set => this["CleanWaferTableBeforeLoad"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool VacuumOutputInverted {
            get => (bool)this["VacuumOutputInverted"];
            set => this["VacuumOutputInverted"] = value;
        }
    }
}
