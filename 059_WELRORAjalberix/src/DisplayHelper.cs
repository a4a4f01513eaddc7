/*
 * Each helper adapts one kind of analysis result to the DisplayHelper base. Its constructor passes
 * the company string and logo location to the base, stores the data it was given, and sets Title,
 * and in some cases FileName. The control is built only when GetUIElementToPrint is called, and
 * each call builds a fresh one from the stored data. Only the force-graph helper forwards the
 * print flag; the others ignore it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using WELRORA.Lib;
using WELRORA.UtilsManaged;

namespace WELRORA.jalberix
{
    class DisplayHelperMultipleForceGraph : DisplayHelper
    {
        private string filePath;
        public DisplayHelperMultipleForceGraph(string filePath, string companyString, string companyLogoLocation)
            : base(companyString, companyLogoLocation)
        {
            this.filePath = filePath;
            // Directory and extension are stripped, so "C:\data\run7.csv" gives "run7", and that
            // value also becomes the Title.
            FileName = Path.GetFileNameWithoutExtension(filePath);
            Title = FileName;
        }

        public override UIElement GetUIElementToPrint(bool print)
        {
            return new UserControlMultipleForceGraphs(filePath, print);
        }
    }



    class DisplayHelperAnalyzeMeasurement : DisplayHelper
    {
        private SampleWithStatistics sample;

        public DisplayHelperAnalyzeMeasurement(SampleWithStatistics sample, string companyString, string companyLogoLocation)
            : base(companyString, companyLogoLocation)
        {
            this.sample = sample;
            // The sample must really be a V3xSample, or this cast throws InvalidCastException
            // while the helper is being constructed.
            Title = ("WELRORA Analyze Measurements of Sample No " + ((V3xSample)sample).Number.ToString());
        }

        public override UIElement GetUIElementToPrint(bool print)
        {
            // The measurements are turned into a new array on every call, so each control gets its
            // own array of the sample's current measurements.
            return new UserControlAnalyzeMeasurement(sample, ((V3xSample)sample).measurements.ToArray(),
                                                            ((V3xSample)sample).Unit);
        }
    }



    class DisplayHelperBoxAndWhiskerAnalysis : DisplayHelper
    {
        private ICollection<V3xSample> samplesFiltered;

        public DisplayHelperBoxAndWhiskerAnalysis(ICollection<V3xSample> samplesFiltered, string companyString, string companyLogoLocation, string title)
            : base(companyString, companyLogoLocation)
        {
            this.samplesFiltered = samplesFiltered;
            Title = title;
        }

        public override UIElement GetUIElementToPrint(bool print)
        {
            // The stored Title goes to the control as well, so the caller's title string is what
            // the control receives.
            return new UserControlBoxAndWhiskerAnalysis(samplesFiltered, Title);
        }
    }



    class DisplayHelperAnalyzeXAvgWithAVgMinus4S : DisplayHelper
    {
        private List<V3xSample> samplesFiltered;

        public DisplayHelperAnalyzeXAvgWithAVgMinus4S(List<V3xSample> samplesFiltered, string companyString, string companyLogoLocation, string title)
            : base(companyString, companyLogoLocation)
        {
            this.samplesFiltered = samplesFiltered;
            Title = title;
        }

        public override UIElement GetUIElementToPrint(bool print)
        {
            return new UserControlAnalyzeXAvgWithAVgMinus4S(samplesFiltered);
        }
    }

    
    class DisplayHelperAnalyzeSamples : DisplayHelper
    {
        private List<V3xSample> samplesFiltered;

        public DisplayHelperAnalyzeSamples(List<V3xSample> samplesFiltered, string filePath, string companyString, string companyLogoLocation, string title)
            : base(companyString, companyLogoLocation)
        {
            this.samplesFiltered = samplesFiltered;
            Title = title;
            // Unlike the force-graph helper, this keeps the extension: "C:\data\run7.csv" gives
            // "run7.csv".
            FileName = System.IO.Path.GetFileName(filePath);
        }

        public override UIElement GetUIElementToPrint(bool print)
        {
            // The company string and logo location come from the base properties set in the
            // constructor, so this control can show them itself.
            return new UserControlAnalyzeSamples(samplesFiltered, Title, FileName, CompanyString, CompanyLogoLocation);
        }
    }
}
