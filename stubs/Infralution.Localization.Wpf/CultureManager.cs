// Stand-in for Infralution's WPF localization library (Infralution.Localization.Wpf), which no
// package registry here serves: only the members the program calls. It keeps the application's
// UI culture and, when asked to, sets the current thread's culture along with it.
using System;
using System.Globalization;
using System.Threading;

namespace Infralution.Localization.Wpf
{
    public static class CultureManager
    {
        private static CultureInfo uiCulture;

        /// <summary>
        /// When true, setting <see cref="UICulture"/> also sets the current thread's culture.
        /// </summary>
        public static bool SynchronizeThreadCulture { get; set; } = true;

        public static event EventHandler UICultureChanged;

        public static CultureInfo UICulture
        {
            get { return uiCulture ?? Thread.CurrentThread.CurrentUICulture; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                uiCulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
                if (SynchronizeThreadCulture)
                    Thread.CurrentThread.CurrentCulture = value.IsNeutralCulture ? CultureInfo.CreateSpecificCulture(value.Name) : value;
                UICultureChanged?.Invoke(null, EventArgs.Empty);
            }
        }
    }
}
