/*
 * Describes a tweezer tip with an order code, name, type, dimensions in meters, pinch force in
 * newtons and two images held as byte arrays, and loads or saves it as XML through one shared
 * XmlSerializer. The byte arrays are what gets serialized. Picture and PictureCloseUp decode them
 * lazily into ImageSource objects with a shared ImageSourceConverter and cache the result until
 * the bytes are replaced, which clears the cache and raises PropertyChanged. PathName records
 * where the tip was loaded from or saved to and is kept out of the XML.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.solbenix
{
  [Serializable]

  public class TweezerTip : INotifyPropertyChanged
  {
    public string OrderCode { get; set; }
    public string Name { get; set; }
    public TweezerTipType TipType { get; set; } 
    public double MaxOpenDistance { get; set; } // [meter]
    public double TipLength { get; set; }// [meter]
    public double MaxPinchForce { get; set; }// [N]

    [XmlIgnore]
    public string PathName;

    [XmlIgnore]
    public ImageSource Picture
    {
      // Decodes only when nothing is cached and bytes are present. An IOException is traced and
      // null is returned, and decoding is tried again on the next read.
      get
      {
        if (_picture == null && ImageOfTweezerTip != null && ImageOfTweezerTip.Length > 0)
        {
          try
          {
            _picture = imgSrcConverter.ConvertFrom(ImageOfTweezerTip) as ImageSource;
          }
          catch (IOException ex)
          {
            Trace.WriteLine(Utils.DescribeException(ex));
          }
        }
        return _picture;
      }
    }

    [XmlIgnore]
    public ImageSource PictureCloseUp
    {
      // Same lazy decode and cache as Picture, applied to the close-up bytes.
      get
      {
        if (_pictureCloseUp == null && ImageOfTweezerTipCloseUp != null && ImageOfTweezerTipCloseUp.Length > 0)
        {
          try
          {
            _pictureCloseUp = imgSrcConverter.ConvertFrom(ImageOfTweezerTipCloseUp) as ImageSource;
          }
          catch (IOException ex)
          {
            Trace.WriteLine(Utils.DescribeException(ex));
          }
        }
        return _pictureCloseUp;
      }
    }

    ImageSource _picture;
    ImageSource _pictureCloseUp;

    private byte[] _imageOfTweezerTip;
    public byte[] ImageOfTweezerTip
    {
      get { return _imageOfTweezerTip; }
      // Compares array references, not contents. Any new array clears the cached picture and
      // raises a change for Picture rather than for this property.
      set { if (_imageOfTweezerTip != value) { _imageOfTweezerTip = value; _picture = null; OnPropertyChanged("Picture"); } }
    }

    private byte[] _imageOfTweezerTipCloseUp;
    public byte[] ImageOfTweezerTipCloseUp
    {
      get { return _imageOfTweezerTipCloseUp; }
      // Same reference check as ImageOfTweezerTip; it clears the close-up cache and notifies
      // PictureCloseUp.
      set { if (_imageOfTweezerTipCloseUp != value) { _imageOfTweezerTipCloseUp = value; _pictureCloseUp = null; OnPropertyChanged("PictureCloseUp"); } }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public TweezerTip()
    {
      TipType = TweezerTipType.None;      
      Name = "-";
      OrderCode="-";
      // Defaults are a 1 mm opening, a 30 mm tip and 50 N force, also returned by LoadFromFile
      // when it cannot load a tip.
      MaxOpenDistance = 0.001;
      MaxPinchForce = 50.0;
      TipLength = 0.030;
    }

    private string SuggestFileName()
    {
      return OrderCode + ".xml";
    }

    /// <summary>
    /// A missing file, or a root that does not cast to TweezerTip, yields a default tip whose
    /// PathName stays null.
    /// </summary>
    public static TweezerTip LoadFromFile(string file)
    {
      Trace.WriteLine(string.Format("TweezerTip.LoadFromFile('{0}')", file));
      if (File.Exists(file))
      {
        var xmlSerializer = GetXmlSerializer();
        using (var r = new XmlTextReader(file))
        {
          // With no resolver, external resources referenced from the XML are not fetched.
          r.XmlResolver = null;
          var t = xmlSerializer.Deserialize(r) as TweezerTip;
          if (t != null)
          {
            t.PathName = file;
            return t;
          }
            
        }
      }

      // Return defaults
      return new TweezerTip();
    }

    public void Save(string directory)
    {
      // The file name is OrderCode plus .xml, so tips sharing an order code are written to the
      // same file; PathName is set before writing.
      PathName = Path.Combine(directory, SuggestFileName());
      var xmlSerializer = GetXmlSerializer();
      Utils.XmlWrite(xmlSerializer, PathName, this);
    }

    static private XmlSerializer GetXmlSerializer()
    {
      // Created on first use and reused for every later load and save.
      if (_xmlSerializer == null){
        _xmlSerializer = new XmlSerializer(typeof(TweezerTip), (XmlAttributeOverrides)null);
      }
      return _xmlSerializer; 
    }

    static XmlSerializer _xmlSerializer;

    #region Implementation of INotifyPropertyChanged

    static ImageSourceConverter imgSrcConverter = new ImageSourceConverter();

    /// <summary> Handlers. </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string name)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(name));
      }
    }

    #endregion

  }
}
