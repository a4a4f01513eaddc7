/*
 * Provides barcodes typed by hand instead of read by a device. StartScanning opens an entry window
 * and, when it closes with OK, passes the text kept in ScannedBarcode to the barcode host.
 * ScanAndWait adds a one-shot timer that closes the window after the given time, then returns
 * ScannedBarcode, which stays null unless OK was pressed. Connected always reports true.
 */
using System;
using System.Windows;

using WELRORA.SigmaInterfaces;
using System.Xml;
using System.Threading;
using System.Timers;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SharedClasses.ExternalBarcodeScanner
{
    public class ExternalBarcodeScanner : IBarcodeScanner
    {
        #region properties
        public  bool Connected
        {
            get { return true; }
        }
        
        public string Name
        {
            get
            {
                return GetType().Name;
            }
        }

        public string ScannedBarcode
        {
            get;
            set;
        }

        #endregion
        private IBarcodeHost _barcodeHost;
        ViewWindowManualBarcodeScan _view;

        #region Methods
        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            return null;
         }

        public UIElement GetUIElementManualControl()
        {
            return null;
  
        }

        public void Initialize(CancellationToken cancellationToken)
        {
        }

        public UIElement UserControl
        {
            get { throw new NotImplementedException(); }
        }

        public void ReportConfiguration(System.Xml.XmlWriter writer)
        {
        }

        public void SanityCheck()
        {
        }

         #endregion

        public string ScanAndWait(double maxWaitTime)
        {
            bool scanFinished = false;
            // AutoReset false makes the timer fire at most once, maxWaitTime milliseconds after
            // Start.
            System.Timers.Timer timer = new System.Timers.Timer(maxWaitTime) { AutoReset = false };
            timer.Elapsed += (s, e) =>
            {
                // Elapsed runs off the UI thread, so closing the window is handed over through
                // WpfControlExtensions.Invoke.
                WpfControlExtensions.Invoke(new Action(() =>
                {
                    try
                    {
                        if (!scanFinished)
                            StopScanning();
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }));
            };
            timer.Start();
            try
            {
                StartScanning(_barcodeHost);
            }
            finally
            {
                // Runs even if StartScanning throws; the flag and disposal keep a pending timer
                // from closing a window after this scan is over.
                scanFinished = true;
                timer.Stop();
                timer.Dispose();
            }
            return ScannedBarcode;
       }

        public void StartScanning(IBarcodeHost barcodeHost)
        {
            _barcodeHost = barcodeHost;
            // Cleared before the window opens so a cancelled or timed-out entry cannot return the
            // previous barcode.
            ScannedBarcode = null;
            _view = new ViewWindowManualBarcodeScan(this);
            if ( _view.WrapAroundShowDialogWindow() == true)
            {
                // The host is told only when the dialog result is true, which the OK button sets;
                // a null host is skipped.
                if (_barcodeHost != null) 
                    _barcodeHost.Scanned(this.ScannedBarcode);
            }
        }

        public void StopScanning()
        {
            // Does nothing when no window has been opened yet.
            if (_view != null)
                _view.Close();
        }

    }
}
