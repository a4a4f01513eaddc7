/*
 * Copies the contents of the connectionStrings element from one XML configuration file into the
 * same element of another, overwriting the target file in place. Main requires two arguments, then
 * MergeXml reads the source fragment and writes it into the target, tracing the element before and
 * after. Any exception, including one from a missing element, is passed to Utils.HandleException.
 */
using System;
using System.Diagnostics;
using System.Xml;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace MergeAppConfig
{
  [Serializable]
  public class MergeAppConfigException : WELRORAApplicationException
  {
    public MergeAppConfigException(string message)
      : base(message)
    {
    }

    public MergeAppConfigException(string message, Exception inner)
      : base(message, inner)
    {
    }
  }

  #region Program
  class Program
  {
    #region Main
    static void Main(string[] args)
    {
      Utils.SetupLoggingWithCleaning();
      try
      {
        string exeName = System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);

        // Arguments past the second are ignored; with fewer than two, the usage text reaches the
        // user through the catch below.
        if (args.Length < 2)
        {
          throw new MergeAppConfigException("Usage: " + exeName + " <sourceFile> <targetFile>");
        }

        string sourceFile = args[0];
        string targetFile = args[1];

        MergeXml(sourceFile, targetFile);

        Trace.Flush();
      }
      catch (Exception e)
      {
        Utils.HandleException(e, false);
      }
    }
    #endregion

    #region MergeXml
    private static void MergeXml(string sourceFile, string targetFile)
    {
      Utils45.LogFunctionCall("sourceFile: '" + sourceFile + "', targetFile: '" + targetFile + "'");

      // Only the matched element's children are copied; the target element's own attributes stay
      // as they were.
      string xPath = @"//configuration/connectionStrings";

      string newValue = ReadXPath(sourceFile, xPath);
      WriteXPath(targetFile, xPath, newValue);
    }
    #endregion

    #region ReadXPath
    private static string ReadXPath(string fileName, string xPath)
    {
      XmlDocument doc = new XmlDocument();

      doc.Load(fileName);
      return doc.SelectSingleNode(xPath).InnerXml;
    }
    #endregion

    #region WriteXPath
    private static void WriteXPath(string fileName, string xPath, string newValue)
    {
      XmlDocument doc = new XmlDocument();

      doc.Load(fileName);

      Trace.WriteLine("Before: '" + xPath + @"' = '" + doc.SelectSingleNode(xPath).InnerXml + @"'");

      // InnerXml parses newValue as a fragment and replaces every child; nothing reaches disk
      // until Save.
      doc.SelectSingleNode(xPath).InnerXml = newValue;

      Trace.WriteLine("After : '" + xPath + @"' = '" + doc.SelectSingleNode(xPath).InnerXml + @"'");

      doc.Save(fileName);
    }
    #endregion
  }
  #endregion
}
