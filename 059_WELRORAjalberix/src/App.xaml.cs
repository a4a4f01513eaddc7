/*
 * Sets up the WPF application and picks its mode from the arguments passed at startup. With more
 * than one argument it runs headless: it reads MGXP_ XML measurement files, renders them into a
 * force graph bitmap through ForceGraphWorkerCode, saves the image and shuts down with an exit
 * code. With fewer arguments it opens WindowMain. Size and threshold defaults come from the stored
 * user settings, which are saved again when the application exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WELRORA.UtilsManaged;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.IO;

namespace WELRORA.jalberix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // Setting Handled keeps the dispatcher running, so an exception on the UI thread is
            // logged and shown without ending the process.
            this.DispatcherUnhandledException += (s, e) =>
            {
                Trace.WriteLine(Utils.DescribeException(e.Exception));
                Trace.Flush();
                MessageBox.Show(e.Exception.ToString());
                e.Handled = true;
            };
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Saving here writes back any settings changed during the session, such as culture or
            // bitmap size, before the trace output is flushed.
            WELRORA.jalberix.Properties.Settings.Default.Save();
            Trace.Flush();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Utils.SetupLoggingWithCleaning();

            // Numbers and dates are formatted with the invariant culture, while the configured
            // culture below changes only the UI culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var settings = WELRORA.jalberix.Properties.Settings.Default;
                if (!string.IsNullOrEmpty(settings.CultureInfoName))
                {
                    Trace.WriteLine("Changing culture to '" + settings.CultureInfoName + "'");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(settings.CultureInfoName);
                }

                // A single argument is not enough for command-line mode and falls through to
                // opening the main window.
                if (e.Args.Length > 1)
                {
                    int width = settings.BitmapSize.Width;
                    int height = settings.BitmapSize.Height;
                    double threshold = settings.LastThreshold;
                    string filesIn = null;
                    string bmpfileOut = null;

                    Trace.WriteLine("e.Args.Length = " + e.Args.Length.ToString());
                    for (int i = 0; i < e.Args.Length; i++)
                    {
                        // Each argument is upper-cased, so prefixes match in any case, but the
                        // paths taken from them are upper-cased too.
                        var a = e.Args[i].ToUpperInvariant();
                        Trace.WriteLine(i.ToString() + ": " + a);
                        if (a.StartsWith("-IN=", StringComparison.Ordinal))
                        {
                            // Each Substring length equals its prefix length, here 4 for "-IN=",
                            // so only the value after "=" is kept.
                            filesIn = a.Substring(4);
                        }
                        else if (a.StartsWith("-OUT=", StringComparison.Ordinal))
                        {
                            bmpfileOut = a.Substring(5);
                        }
                        else if (a.StartsWith("-WIDTH=", StringComparison.Ordinal))
                        {
                            // If parsing fails, TryParse sets width to 0 rather than keeping the
                            // value from settings; the same holds for height and threshold.
                            int.TryParse(a.Substring(7), out width);
                        }
                        else if (a.StartsWith("-HEIGHT=", StringComparison.Ordinal))
                        {
                            int.TryParse(a.Substring(8), out height);
                        }
                        else if (a.StartsWith("-THRESHOLD=", StringComparison.Ordinal))
                        {
                            // The threshold is parsed with the invariant culture, so "0.5" is read
                            // the same on every machine.
                            double.TryParse(a.Substring(11), NumberStyles.Float, CultureInfo.InvariantCulture, out threshold);
                        }
                    }

                    if (filesIn != null && bmpfileOut != null)
                    {
                        Console.WriteLine("jalberix");
                        Console.WriteLine("  filesIn=" + filesIn);
                        Console.WriteLine("  bmpfileOut=" + bmpfileOut);
                        Console.WriteLine("  width=" + width);
                        Console.WriteLine("  height=" + height);
                        Console.WriteLine("  threshold=" + threshold);
                        var fileName = System.IO.Path.GetFileName(filesIn);
                        // The prefix check runs on the file name alone, not on the directory part
                        // of the path.
                        if (fileName.ToUpperInvariant().StartsWith("MGXP_", StringComparison.Ordinal))
                        {
                            double cnvGrForceToNewton = settings.cnvGrForceToNewton;

                            string guideOrVisible = filesIn;
                            List<MeasurementsFromOneFile> sampleList = null; ;

                            // A wildcard path selects one sample from a set of files; without one,
                            // the single named file is read.
                            if (filesIn.Contains("*"))
                            {
                                // See if the correct sample (number) is included in the filename
                                if (fileName.Length > 24)
                                {
                                    // The first 19 characters are "MGXP_" plus a 14-digit sample
                                    // number. For example, MGXP_00000000000004_*.XML gives the
                                    // filter MGXP_00000000000004*.xml for sample 4.
                                    var trimmedName = fileName.Substring(0, 19);

                                    var filterSpec = string.Format(CultureInfo.InvariantCulture, "{0}*.xml", trimmedName);
                                    var dirName = System.IO.Path.GetDirectoryName(filesIn);

                                    // The true argument tells UpdateSample that the path holds a
                                    // filter pattern, not a single file name.
                                    sampleList = ForceGraphWorkerCode.UpdateSample(
                                        System.IO.Path.Combine(dirName, filterSpec), true, cnvGrForceToNewton);
                                }
                                else
                                {
                                    Console.WriteLine("MGXP_*.xml files do not contain enough characters to indicate what sample to use. Use for example MGXP_00000000000004_*.xml for sample no 4");
                                }
                            }
                            else
                            {
                                sampleList = ForceGraphWorkerCode.UpdateSample(filesIn, false, cnvGrForceToNewton);
                            }

                            // The graph uses the width, height and threshold from the arguments or
                            // settings, and the input path is passed on as guideOrVisible.
                            var bmp = ForceGraphWorkerCode.GraphToBitmap(width, height, sampleList, threshold, guideOrVisible);
                            Utils.SaveToBitmap(bmpfileOut, bmp);
                        }
                        else
                        {
                            Console.WriteLine("MGXP_*.xml files expected");
                        }
                        // Shutdown follows the run when both paths are given; otherwise the usage
                        // text is printed and the application shuts down as well.
                        App.Current.Shutdown(0);
                    }
                    else
                    {
                        // Printed when -in or -out is missing; exit code 1 signals the error to
                        // the caller.
                        string[] usage = { "Usage:", "jalberix.exe", "-in=mgxp_00000000000004_*.xml", @"-out=c:\tmp\graph.png" };
                        foreach (var use in usage)
                        {
                            Console.WriteLine(use);
                        }
                        App.Current.Shutdown(1);
                    }
                }
                else
                {
                    try
                    {
                        var window = new WindowMain();
                        window.Show();
                    }
                    catch(Exception other)
                    {
                        // An error while building the main window is only logged, and the
                        // application is not shut down here.
                        Trace.WriteLine(Utils.DescribeException(other));
                        Trace.Flush();
                    }
                }
            }
            catch (Exception all)
            {
                // Any failure in either mode is logged, its message is written to the console, and
                // the application ends with exit code 1.
                Trace.Write(Utils.DescribeException(all));
                Trace.Flush();
                Console.WriteLine(all.Message);
                App.Current.Shutdown(1);
            }
        }
    }
}
