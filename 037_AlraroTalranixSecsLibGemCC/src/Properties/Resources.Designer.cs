namespace Alraro.Talranix.SecsLib.GemCC.Properties {
    /// <summary>
    ///   The page and button icons. They are stored as PNG bytes (not Bitmap entries, which need
    ///   System.Resources.Extensions) and turned into bitmaps on each read.
    /// </summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Alraro.Talranix.SecsLib.GemCC.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        private static System.Drawing.Bitmap GetBitmap(string name) {
            object obj = ResourceManager.GetObject(name);
            return obj == null ? null : new System.Drawing.Bitmap(new System.IO.MemoryStream((byte[])obj));
        }

        internal static System.Drawing.Bitmap arrow_refresh_small {
            get { return GetBitmap("arrow_refresh_small"); }
        }

        internal static System.Drawing.Bitmap clock_add {
            get { return GetBitmap("clock_add"); }
        }

        internal static System.Drawing.Bitmap clock_delete {
            get { return GetBitmap("clock_delete"); }
        }

        internal static System.Drawing.Bitmap clock_edit {
            get { return GetBitmap("clock_edit"); }
        }

        internal static System.Drawing.Bitmap cross {
            get { return GetBitmap("cross"); }
        }

        internal static System.Drawing.Bitmap lightning_add {
            get { return GetBitmap("lightning_add"); }
        }

        internal static System.Drawing.Bitmap lightning_delete {
            get { return GetBitmap("lightning_delete"); }
        }

        internal static System.Drawing.Bitmap lightning_go {
            get { return GetBitmap("lightning_go"); }
        }

        internal static System.Drawing.Bitmap page_lightning {
            get { return GetBitmap("page_lightning"); }
        }

        internal static System.Drawing.Bitmap report_add {
            get { return GetBitmap("report_add"); }
        }

        internal static System.Drawing.Bitmap report_delete {
            get { return GetBitmap("report_delete"); }
        }

        internal static System.Drawing.Bitmap report_edit {
            get { return GetBitmap("report_edit"); }
        }

        internal static System.Drawing.Bitmap table_add {
            get { return GetBitmap("table_add"); }
        }

        internal static System.Drawing.Bitmap table_delete {
            get { return GetBitmap("table_delete"); }
        }

        internal static System.Drawing.Bitmap table_edit {
            get { return GetBitmap("table_edit"); }
        }

        internal static System.Drawing.Bitmap tick {
            get { return GetBitmap("tick"); }
        }
    }
}
