/*
 * Starts the Windows Forms application on the main form's shared instance, setting a read-only
 * flag from the first argument. Any exception thrown during startup or while the form runs is
 * shown in a message box.
 */
using System;
using System.Windows.Forms;
using System.Resources;


namespace Alraro.Talranix.SecsLib.GemCC
{
    internal static class Program
    {
        public static bool ReadOnly { get; private set; }
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Only the first argument is checked, and case does not matter, so "/READONLY"
                // also turns read-only mode on.
                ReadOnly = args.Length > 0 && args[0].ToLower() == "/readonly";
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(MainForm.GetInstace());
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
            }
        }
    }
}
