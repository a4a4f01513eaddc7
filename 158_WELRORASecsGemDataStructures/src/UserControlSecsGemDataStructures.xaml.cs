/*
 * Runs a round-trip check on the sample E142-1 substrate map. On a button click, each listed XML
 * file is deserialized into MapDataType, written back to a temporary file, and then diffed against
 * its source. Errors are handled for each file and again around the whole loop, and the temporary
 * file is deleted whether the step succeeds or fails.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SecsGemDataStructures
{
    /// <summary>
    /// Interaction logic for UserControlSecsGemDataStructures.xaml
    /// </summary>
    public partial class UserControlSecsGemDataStructures : UserControl
    {
        public UserControlSecsGemDataStructures()
        {
            InitializeComponent();
        }

        private void btnTestReadingStripInfo_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Resolved against the process's working directory.
                const string testpathfolder = @"..\..\..\..\..\Test\WELRORA.TestWaferMapImport\Resources";

                var files = new[]
                {
                    @"SEMI E142-1-V0211-SubstratemapExample.xml",
                };

                foreach (string file in files)
                {
                    // GetTempFileName creates an empty file on disk, which is why the finally
                    // block deletes it.
                    string tempfilename = Path.GetTempFileName();
                    try
                    {
                        var filepath = Path.Combine(testpathfolder, file);

                        var mapData = Utils.FromFile<E142_1_V0211_Schema.MapDataType>(filepath);
                        Utils.ToFile(tempfilename, mapData);

                        Utils.Windiff(filepath, tempfilename);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                    finally
                    {
                        File.Delete(tempfilename);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
