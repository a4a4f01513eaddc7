/*
 * Typed wrapper over application configuration, reached through the shared Default instance. Each
 * property reads or writes a string key in the ApplicationSettingsBase indexer. The key must match
 * the property name exactly, or the lookup fails at run time. When no stored value exists, the
 * value in DefaultSettingValueAttribute is used. Application-scoped settings have only a getter.
 * User-scoped settings also have a setter, and changes last only after Save is called on the
 * instance.
 */
using System.Configuration;

namespace WELRORA.SharedClasses
{
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.2.0.0")]
	internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		/// <summary>
		/// Synchronized wraps the instance so that concurrent access to the settings collection is
		/// serialized. Every caller shares this one object.
		/// </summary>
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

		public static Settings Default
		{
			get
			{
				return defaultInstance;
			}
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool UseHoldTimeForCreepTest
		{
			get
			{
				// Application-scoped, so it is read-only here and defaults to false.
				return ((bool)(this["UseHoldTimeForCreepTest"]));
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		public bool UpgradeSettings {
			get {
				// Defaults to true until a stored user value overrides it.
				return ((bool)(this["UpgradeSettings"]));
			}
			set {
				this["UpgradeSettings"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool EnableMoveToolUpAfterTest {
			get {
				return ((bool)(this["EnableMoveToolUpAfterTest"]));
			}
			set {
				this["EnableMoveToolUpAfterTest"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool EnableCustomMeasurement {
			get {
				return ((bool)(this["EnableCustomMeasurement"]));
			}
			set {
				this["EnableCustomMeasurement"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool EnableEditSamplerateInMethods {
			get {
				return ((bool)(this["EnableEditSamplerateInMethods"]));
			}
			set {
				this["EnableEditSamplerateInMethods"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool EnableTriggerOptionsInMethods {
			get {
				return ((bool)(this["EnableTriggerOptionsInMethods"]));
			}
			set {
				this["EnableTriggerOptionsInMethods"] = value;
			}
		}
	}
}
