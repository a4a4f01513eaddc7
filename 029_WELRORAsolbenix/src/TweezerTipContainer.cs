/*
 * Builds a collection of TweezerTip objects, one per .xml file directly inside a given directory,
 * each read by TweezerTip.LoadFromFile. An IOException stops loading and is traced, so the
 * container keeps the tips loaded so far. A missing directory raises DirectoryNotFoundException,
 * an IOException, and so yields an empty container.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.ObjectModel;

namespace WELRORA.solbenix
{
    [Serializable]
    public class TweezerTipContainer
    {
        private const string searchPattern = "*.xml";

        public ObservableCollection<TweezerTip> tweezerTips;

        public TweezerTipContainer()
        {
            this.tweezerTips = new ObservableCollection<TweezerTip>();
        }

        public static TweezerTipContainer LoadFromFiles(string directory)
        {
            TweezerTipContainer container = new TweezerTipContainer();
            try
            {
                string[] files = Directory.GetFiles(directory, searchPattern);
                if (files != null)
                {
                    foreach (string file in files)
                    {
                        container.tweezerTips.Add(TweezerTip.LoadFromFile(file));
                    }
                }
            }
            catch(IOException e)
            {
                // Other exception types, such as UnauthorizedAccessException for a denied
                // directory, are not caught and reach the caller.
                Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(e));
            }
            return container;
        }
    }
}
