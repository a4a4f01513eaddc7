namespace WELRORA.SensorAssemblies.Views {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class WindowSetConcentricityCorrectionResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal WindowSetConcentricityCorrectionResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WELRORA.SensorAssemblies.Views.WindowSetConcentricityCorrectionResources", typeof(WindowSetConcentricityCorrectionResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Back.
        /// </summary>
        internal static string Back {
            get {
                return ResourceManager.GetString("Back", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        internal static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Done.
        /// </summary>
        internal static string Done {
            get {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Next.
        /// </summary>
        internal static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rotate the tool to 0°, move it onto the reference point and press Next..
        /// </summary>
        internal static string ConcentricityCorrectionHelp0Degrees {
            get {
                return ResourceManager.GetString("ConcentricityCorrectionHelp0Degrees", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rotate the tool to 90°, move it onto the same reference point and press Done..
        /// </summary>
        internal static string ConcentricityCorrectionHelp90Degrees {
            get {
                return ResourceManager.GetString("ConcentricityCorrectionHelp90Degrees", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rotate to 0°.
        /// </summary>
        internal static string SetRotation0 {
            get {
                return ResourceManager.GetString("SetRotation0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rotate to 90°.
        /// </summary>
        internal static string SetRotation90 {
            get {
                return ResourceManager.GetString("SetRotation90", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The rotation is not at 0° (more than 1° off). Rotate to 0° and try again..
        /// </summary>
        internal static string ErrorReference0 {
            get {
                return ResourceManager.GetString("ErrorReference0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The rotation is not at 90° (more than 1° off). Rotate to 90° and try again..
        /// </summary>
        internal static string ErrorReference90 {
            get {
                return ResourceManager.GetString("ErrorReference90", resourceCulture);
            }
        }
    }
}
