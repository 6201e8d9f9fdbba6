/*
 * Holds the shared page state of a multi-page slide set: the zero-based current page, the page
 * reached by the advance sequence, a thumbnail array whose length defines the page count, and a
 * full-size image array indexed by the same page numbers. Subclasses fill the thumbnail array
 * first. getPageNumbersToLoad then picks the pages to decode around the current one, and roomUp
 * releases the full images outside that window. Each page exists as a cache file named
 * "<index>.png", which SaveAsFreezer, loadThumbnail and createBlackPng read or write.
 */
using Microsoft.Office.Interop.PowerPoint;
using PdfiumLight;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Visibility = System.Windows.Visibility;

namespace SolreTro
{
    public abstract class MultiPageFoil : ElementBasic
    {
        /// <summary>
        /// Zero-based current page. The setter does no range check, so callers must keep it below
        /// Seitenanzahl.
        /// </summary>
        protected int seite; //die Zählung der Seite beginnt bei der 1te Seite = 0
        public int Seite
        {
            get
            {
                return seite;
            }

            set
            {
                seite = value;
            }
        }
        /// <summary>
        /// -1 means no page of the advance sequence is prepared yet, so the first increment in a
        /// subclass lands on page 0.
        /// </summary>
        protected int avSeite = -1; //die Zählung der Seite beginnt bei der 1te Seite = 0
        public int AvSeite
        {
            get
            {
                return avSeite;
            }
        }

        public void ResetAvSeite()
        {
            avSeite = -1;
        }

        /// <summary>
        /// Percent from 0 to 100. ThumbnailLoadingProgress turns it into a fraction, for example 40
        /// becomes 0.4.
        /// </summary>
        protected int thumbnailLProgress = 0;
        /// <summary>
        /// Aktueller Fortschritt beim Laden der Vorschaubilder (Thumbnails): 0 = Laden hat noch nicht begonnen, 1 = Laden erfolgreich abgeschlossen
        /// </summary>
        public double ThumbnailLoadingProgress
        {
            get
            {
                return Convert.ToDouble(thumbnailLProgress) / 100;
            }
        }

        /// <summary>
        /// Its length is the page count used by Seitenanzahl. It stays null until thumbnails are
        /// loaded, so Seitenanzahl is 0 until then.
        /// </summary>
        protected BitmapImage[] foilThumbnails;
        /// <summary>
        /// Entries stay null until a page is decoded, and roomUp sets them back to null. Null is
        /// what the loaders treat as "not loaded".
        /// </summary>
        protected BitmapImage[] foilImgs = null;
        /// <summary>
        /// Anzahl der Seiten im Foliensatz, gibt auch 0 zurück, wenn LoadThumbnailsAsync vorher nicht aufgerufen wurde
        /// </summary>
        public int Seitenanzahl
        {
            get
            {
                if (foilThumbnails != null)
                    return foilThumbnails.Length;
                else
                    return 0;
            }
        }
        /// <summary>
        /// Gibt an ob der Foliensatz mehrere Seiten besitzt
        /// </summary>
        public bool HasMultiplePages
        {
            get
            {
                return Seitenanzahl > 1;
            }
        }

        public MultiPageFoil(string Path, int PrevImgIndex) : base(Path, "Foliensatz: XPS, PDF oder PPT(X)", PrevImgIndex) { }
        public MultiPageFoil(string Path, string Bezeichnung, bool Markiert, int PrevImgIndex) : base(Path, Bezeichnung, "Foliensatz: XPS, PDF oder PPT(X)", Markiert, PrevImgIndex) { }

        public abstract Task LoadPagesAroundAsync(bool overwrite, int additionalPageNumber);
        public abstract void SetNextAvImg(int page);
        public abstract Task<bool> PrepareNextAvImg();
        public abstract Task LoadThumbnailsAsync(bool overwrite);
        public BitmapImage GetFoilImg(int pageNumber)
        {
            // A missing array or a page at or past the count both give null, which
            // getPageNumbersToLoad reads as "needs loading".
            if (foilImgs == null || pageNumber >= Seitenanzahl)
                return null;
            else
                return foilImgs[pageNumber];
        }
        public BitmapImage GetFoilThumbnail(int pageNumber)
        {
            if (foilThumbnails == null || pageNumber >= Seitenanzahl)
                return null;
            else
                return foilThumbnails[pageNumber];
        }

        /// <summary>
        /// Zählung beginnt bei 0, gibt die Seiten zurück, die in den Arbeitsspeicher geladen werden können bzw. sollten
        /// </summary>
        /// <returns></returns>
        protected List<int> getPageNumbersToLoad(bool overwrite, int additionalPageNumber)
        {
            // Capacity 4 covers the three-page window plus the optional extra page.
            List<int> pagesToLoad = new List<int>(4);
            // The window is seite-1 to seite+1, clipped to the valid pages. For example, with
            // seite 0, 5 pages and nothing loaded, this yields 0 and 1; passing
            // additionalPageNumber 4 adds 4.
            for (int i = seite - 1; i <= seite + 1; i++)
            {
                if (i >= 0 && i < this.Seitenanzahl && (this.GetFoilImg(i) == null || overwrite))
                    pagesToLoad.Add(i);
            }
            // The extra page is added whether or not it is already loaded and regardless of
            // overwrite. A negative value disables it.
            if (additionalPageNumber >= 0 && additionalPageNumber < this.Seitenanzahl)
                pagesToLoad.Add(additionalPageNumber);
            return pagesToLoad;
        }

        protected void roomUp()
        {
            if (foilImgs != null)
            {
                for (int i = 0; i < foilImgs.Length; i++)
                {
                    // Keeps the window and the advance page. For example, with seite 5 and avSeite
                    // 9, only entries 4, 5, 6 and 9 survive.
                    if (i != avSeite && (i < seite - 1 || i > seite + 1))
                    {
                        foilImgs[i] = null;
                    }
                }
            }
        }

        public override Task<ElementBasic> SaveAsFreezer(int frzIndex)
        {
            // Copies the cached PNG of the current page, which depends on the "<index>.png" naming
            // used when pages were rendered.
            return copyToFreezer(CachePfad + @"\" + seite + ".png", ".png", frzIndex);
        }

        /// <summary>
        /// The thumbnail of a cached page PNG, decoded at the preview height and frozen so that it
        /// can be made on a worker thread.
        /// </summary>
        protected static BitmapImage loadThumbnail(string pngPath)
        {
            var vorschau = new BitmapImage();
            vorschau.BeginInit();
            vorschau.CacheOption = BitmapCacheOption.OnLoad;
            vorschau.DecodePixelHeight = Einstellungen.PreviewDecodeHeight;
            vorschau.UriSource = new Uri(pngPath);
            vorschau.EndInit();
            vorschau.Freeze();
            return vorschau;
        }

        /// <summary>
        /// Draws a width×height black rectangle at 96 dpi and writes it as a PNG. FileMode.Create
        /// overwrites any existing file at that path.
        /// </summary>
        protected void createBlackPng(string destinationPath, int width, int height)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            drawingContext.DrawRectangle(Brushes.Black, null, new System.Windows.Rect(new System.Windows.Point(0, 0), new System.Windows.Point(width, height)));
            drawingContext.Close();

            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Default);
            bitmap.Render(drawingVisual);
            bitmap.Freeze();

            PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
            pngBitmapEncoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmap));

            using (FileStream fs = new FileStream(destinationPath, FileMode.Create))
                pngBitmapEncoder.Save(fs);
        }
    }
}
