using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;

namespace SolreTro
{
    /// <summary>
    /// An XPS slide deck. Only the rendering of its pages differs from PdfDoc: WPF renders them,
    /// so LoadThumbnailsAsync runs on the UI thread. The cached PNG files of the pages are then
    /// read, shown and freed by the members it shares with PdfDoc.
    /// </summary>
    public class XpsDoc : PdfDoc
    {
        public XpsDoc(string Path) : base(Path) { }
        public XpsDoc(string Path, string Bezeichnung, bool Markiert) : base(Path, Bezeichnung, Markiert) { }

        public override async Task LoadThumbnailsAsync(bool overwrite)
        {
            if (overwrite || (!overwrite && foilThumbnails == null))
            {
                this.thumbnailLProgress = 0;
                try
                {
                    if (!Directory.Exists(this.CachePfad))
                        Directory.CreateDirectory(this.CachePfad);
                    using (XpsDocument xpsDoc = new XpsDocument(this.path, FileAccess.Read))
                    {
                        DocumentPaginator paginator = xpsDoc.GetFixedDocumentSequence().DocumentPaginator;
                        paginator.ComputePageCount();
                        int pageCount = paginator.PageCount;
                        // With the setting on, one black page is appended after the last real page.
                        if (Einstellungen.XpsLastFoilBlack)
                            pageCount++;
                        foilThumbnails = new BitmapImage[pageCount];

                        for (int i = 0; i < pageCount; i++)
                        {
                            string pngPath = this.CachePfad + @"\" + i.ToString() + ".png";
                            if (Einstellungen.XpsLastFoilBlack && i == pageCount - 1)
                                createBlackPng(pngPath, foilThumbnails[0].PixelWidth, foilThumbnails[0].PixelHeight);
                            else
                                renderPageToPng(paginator.GetPage(i), Bildschirme.ImgDecodeHeight, pngPath);

                            foilThumbnails[i] = loadThumbnail(pngPath);
                            this.thumbnailLProgress = HelperMethods.NumberClipping((Convert.ToInt32((Convert.ToDouble(i) / Convert.ToDouble(this.Seitenanzahl)) * 100)), 99);
                            // Lets the window redraw between two pages.
                            await Dispatcher.Yield(DispatcherPriority.Background);
                        }
                    }
                    this.Fehlertext = "";
                }
                catch (Exception ex)
                {
                    foilThumbnails = null;
                    this.Fehlertext = ex.Message;
                }
                if (Seitenanzahl > 0)
                    foilImgs = new BitmapImage[this.Seitenanzahl];
                this.thumbnailLProgress = 100;
            }
        }

        /// <summary>
        /// Renders the page on white at the given pixel height, keeping its aspect ratio.
        /// </summary>
        private static void renderPageToPng(DocumentPage page, int height, string pngPath)
        {
            double scale = height / page.Size.Height;
            int width = Convert.ToInt32(page.Size.Width * scale);

            DrawingVisual background = new DrawingVisual();
            using (DrawingContext dc = background.RenderOpen())
                dc.DrawRectangle(Brushes.White, null, new Rect(page.Size));

            // The dpi carries the scale, so one device-independent unit of the page becomes scale
            // pixels.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96 * scale, 96 * scale, PixelFormats.Pbgra32);
            bitmap.Render(background);
            bitmap.Render(page.Visual);
            bitmap.Freeze();

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream fs = new FileStream(pngPath, FileMode.Create))
                encoder.Save(fs);
        }
    }
}
