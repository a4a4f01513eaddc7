using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SPCTokenExportFormatter
{
    /// <summary>
    /// One piece of an SPC export line: a data token or a separator. Export is its text for the
    /// current data of its Parent.
    /// </summary>
    public interface ISPCToken
    {
        int ListPos { get; set; }

        string Name { get; set; }

        ISPCDataDictionary Parent { get; set; }

        string Export { get; }

        ISPCToken Clone();

        UIElement GetUIElement();
    }

    /// <summary>The data (name → value) the tokens of an export are filled from.</summary>
    public interface ISPCDataDictionary : IEnvironmentForExpressionEvaluators
    {
        new IDictionary<string, object> Data { get; set; }
    }

    /// <summary>The tokens and separators an export format is put together from.</summary>
    public interface ISPCChoices
    {
        BindingList<Separator> CustomizedSeparators { get; set; }

        List<Separator> PredefinedSeparators { get; }
    }
}
