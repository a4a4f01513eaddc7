/*
 * Prints or previews a WPF UserControl as a single-page FixedDocument. GetDoc sizes the document,
 * and CreatePageContent places the control on one page with half-inch margins and forces layout.
 * Print takes its writer and paper size from PrintQueue.CreateXpsDocumentWriter, which shows a
 * print dialog. PrintPreview uses the PrintDialog's printable area, writes the document to a
 * temporary XPS file, opens it with Utils.LaunchUrl and then deletes it. TestPrintPreview2 holds
 * internal helpers for printing scaled visuals, flow documents and fixed documents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace WELRORA.UtilsManaged {
    public static class UtilsPrint {
        /// <summary>
        /// WPF layout units are 1/96 inch, and fromInch and fromCm convert into them: fromInch(0.5)
        /// = 48 and fromCm(2.54) = 96.
        /// </summary>
        public const int dpi = 96;
        public const double cmperinch = 2.54;

        public static double fromInch(double inch) {
            return inch * 96;
        }

        public static double fromCm(double cm) {
            return (cm / cmperinch) * 96;
        }

        public static void LaunchXpsAsXpsDoc(FixedDocument doc)
        {
            string fileName = Utils.GetTempFileName(".xps");
            // The using block closes the package before the file is launched, so every page has
            // been written to disk by then.
            using (XpsDocument xpsDoc = new XpsDocument(fileName, FileAccess.Write))
            {
                PackageProperties docProps = xpsDoc.CoreDocumentProperties;
                docProps.Creator = Environment.UserDomainName + "\\" + Environment.UserName;
                docProps.Title = "WELRORA report";
                docProps.Description = " ... ";
                docProps.Category = "WELRORA report";
                docProps.ContentStatus = "Final";
                docProps.Keywords = "WELRORA; report";

                XpsDocumentWriter docWriter = XpsDocument.CreateXpsDocumentWriter(xpsDoc);
                if (docWriter != null)
                {
                    docWriter.Write(doc);
                }
            }

            // The temporary file is deleted as soon as LaunchUrl returns.
            Utils.LaunchUrl(fileName, true);
            File.Delete(fileName);
        }

        public static void Print(UserControl el, bool setWidth)
        {
            //http://msdn.microsoft.com/en-us/library/system.printing.printqueue.createxpsdocumentwriter.aspx
            PrintDocumentImageableArea ia = null;
            // This overload shows a print dialog and returns null if the user cancels; otherwise
            // it fills ia with the chosen printer's page and imageable area.
            XpsDocumentWriter xpsdw = PrintQueue.CreateXpsDocumentWriter(ref ia);
            if (xpsdw != null)
            {
                // The full media size is used, not the imageable extents; margins come only from
                // CreatePageContent.
                FixedDocument doc = GetDoc(ia.MediaSizeWidth, ia.MediaSizeHeight, el, setWidth);
                xpsdw.Write(doc);
            }
        }

        public static void PrintPreview(UserControl el, bool setWidth)
        {
            PrintDialog pd = new PrintDialog();
            // The dialog is never shown here, so these sizes come from its default print queue and
            // ticket.
            FixedDocument doc = GetDoc(pd.PrintableAreaWidth, pd.PrintableAreaHeight, el, setWidth);
            if (doc != null)
            {
                LaunchXpsAsXpsDoc(doc);
            }
        }

        private static FixedDocument GetDoc(double width, double height, UserControl el, bool setWidth)
        {
            // The paginator's PageSize is set to the same size as the single FixedPage, so the
            // page is not rescaled or split.
            FixedDocument doc = new FixedDocument
                                    {
                                        DocumentPaginator =
                                            {
                                                PageSize = new Size(width, height)
                                            }
                                    };
            PageContent pageContent = CreatePageContent(width, height, el, setWidth);
            doc.Pages.Add(pageContent);
            return doc;
        }

        /// <summary>
        /// Example: with setWidth on an 816 x 1056 page, each 48-unit margin is subtracted twice,
        /// so the control becomes 720 x 960 at offset (48, 48).
        /// </summary>
        private static PageContent CreatePageContent(double width, double height, UserControl el, bool setWidth)
        {
            double left = fromInch(0.5);    // 0.5 inch
            double top = fromInch(0.5);
            double right = fromInch(0.5);
            double bottom = fromInch(0.5);

            FixedPage fp = new FixedPage();
            fp.Background = Brushes.White;
            fp.Width = width;
            fp.Height = height;

            PageContent pageContent = new PageContent();
            ((IAddChild)pageContent).AddChild(fp);
            FixedPage.SetLeft(el, left);
            FixedPage.SetTop(el, top);
            if (setWidth) {
                el.Width = width - left - right;
                el.Height = height - top - bottom;
            }
            // A WPF element can have only one logical parent, so Children.Add throws if the
            // control already belongs to another container.
            fp.Children.Add(el);

            Size canvasSize = new Size(width, height);
            // Measure, Arrange and UpdateLayout size the control before the writer renders the
            // page; without them it may still have no layout.
            fp.Measure(canvasSize);
            fp.Arrange(new Rect(0, 0, canvasSize.Width, canvasSize.Height));
            fp.UpdateLayout();
            return pageContent;
        }
    }

    //http://social.msdn.microsoft.com/Forums/en-US/wpf/thread/e441db01-dc38-44bd-8c3f-68db5de0f599
    // XpsDocumentWriter.Write(Visual v) can be used to print a visual. 
    // Use XpsDocumentWriter.CreateVisualsCollator() to print multiple pages. 
    // Use VisualsToXpsDocument.BeginBatchWrite and EndBatchWrite to start and stop job.
    internal static class TestPrintPreview2
    {
        public static void PrintVisual(Visual visual)
        {
            PrintDialog dlg = new PrintDialog();
            // Returns without printing if the dialog is cancelled or closed.
            if (!dlg.ShowDialog().GetValueOrDefault())
                return;

            PrintQueue pq = dlg.PrintQueue;
            Visual scaledVisual = ScaleVisual(visual, pq);

            XpsDocumentWriter xpsdw = PrintQueue.CreateXpsDocumentWriter(pq);
            xpsdw.Write(scaledVisual);
        }

        public static void PrintVisuals(List<Visual> visuals)
        {
            PrintDialog dlg = new PrintDialog();
            if (!dlg.ShowDialog().GetValueOrDefault())
                return;

            PrintQueue pq = dlg.PrintQueue;
            XpsDocumentWriter xpsdw = PrintQueue.CreateXpsDocumentWriter(pq);
            // The collator groups all visuals into one print job, with each Write adding a page,
            // until EndBatchWrite completes the job.
            VisualsToXpsDocument vtxd = (VisualsToXpsDocument)xpsdw.CreateVisualsCollator();
            vtxd.BeginBatchWrite();
            visuals.ForEach(v =>
                                {
                                    Visual scaledVisual = ScaleVisual(v, pq);
                                    vtxd.Write(scaledVisual);
                                });
            vtxd.EndBatchWrite();
        }

        private static Visual ScaleVisual(Visual v, PrintQueue pq)
        {
            ContainerVisual wrapper = new ContainerVisual();
            // The margins are 120 x 96 units (1.25 x 1 inch). For a 794 x 1123 page, scaleX =
            // 554/794 ≈ 0.70 and scaleY = 931/1123 ≈ 0.83. Scaling is relative to the page size,
            // not to the visual's own size, so the two axes can shrink by different amounts.
            double maxMarginX = 120;
            double maxMarginY = 96;
            PrintTicket pt = pq.UserPrintTicket;
            double w = (double)pt.PageMediaSize.Width;
            double h = (double)pt.PageMediaSize.Height;
            double availableWidth = w - maxMarginX - maxMarginX;
            double availableHeight = h - maxMarginY - maxMarginY;
            double scaleX = availableWidth / w;
            double scaleY = availableHeight / h;
            // A Visual can have only one visual parent, so this throws if v is already attached
            // elsewhere.
            wrapper.Children.Add(v);
            wrapper.Transform = new MatrixTransform(scaleX, 0, 0, scaleY, maxMarginX, maxMarginY);
            return wrapper;
        }

        public static void PrintFlowDocument(PrintQueue printQueue, FlowDocument flowDocument)
        {
            // The FlowDocument's own paginator splits the content into pages, which the writer
            // then sends to the queue without showing a dialog.
            DocumentPaginator paginator = ((IDocumentPaginatorSource)flowDocument).DocumentPaginator;
            XpsDocumentWriter xpsDocumentWriter = PrintQueue.CreateXpsDocumentWriter(printQueue);
            xpsDocumentWriter.Write(paginator);
        }

        public static void PrintFixedDocument(PrintQueue printQueue, FixedDocument fixedDocument)
        {
            XpsDocumentWriter xpsDocumentWriter = PrintQueue.CreateXpsDocumentWriter(printQueue);
            xpsDocumentWriter.Write(fixedDocument);
        }
    }
}
