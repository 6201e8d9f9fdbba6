/*
 * Renders a PDF page by page with PdfiumLight into numbered PNG files in the cache folder, builds
 * thumbnails from those files and decodes full-size page images from them on demand.
 * LoadThumbnailsAsync must run first: it creates the cache, fixes the page count and allocates
 * foilImgs, and pagesAsImgsToArray calls it itself when thumbnails are missing. LoadContentAsync,
 * LoadPagesAroundAsync and PrepareNextAvImg then decode the chosen PNGs into foilImgs and call
 * roomUp. Errors inside the background work are stored in Fehlertext rather than thrown.
 */
using PdfiumLight;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace SolreTro
{
    public class PdfDoc : MultiPageFoil
    {
        public PdfDoc(string Path) : base(Path, 2) { }
        public PdfDoc(string Path, string Bezeichnung, bool Markiert) : base(Path, Bezeichnung, Markiert, 2) { }

        public override async Task LoadThumbnailsAsync(bool overwrite)
        {
            // Renders again when forced or when no thumbnails exist yet.
            if (overwrite || (!overwrite && foilThumbnails == null))
            {
                await Task.Run(() =>
                {
                    this.thumbnailLProgress = 0;
                    try
                    {
                        if (!System.IO.Directory.Exists(this.CachePfad))
                            System.IO.Directory.CreateDirectory(this.CachePfad);
                        using (PdfDocument pdfDoc = new PdfDocument(this.path, null))
                        {
                            int pageCount = pdfDoc.PageCount();
                            // An optional black page is appended after the last PDF page. With 5
                            // PDF pages, indexes 0–4 are rendered and index 5 is black.
                            if (Einstellungen.PdfLastFoilBlack)
                                pageCount++;
                            foilThumbnails = new BitmapImage[pageCount];

                            for (int i = 0; i < pageCount; i++)
                            {
                                if (Einstellungen.PdfLastFoilBlack && i == pageCount - 1)
                                {
                                    // The black page takes the pixel size of the first page's
                                    // thumbnail, which was decoded at preview height.
                                    createBlackPng(this.CachePfad + @"\" + i.ToString() + ".png", foilThumbnails[0].PixelWidth, foilThumbnails[0].PixelHeight);
                                }
                                else
                                {
                                    using (PdfPage pdfPage = pdfDoc.GetPage(i))
                                    {
                                        // Each page is written to "<index>.png" at
                                        // Bildschirme.ImgDecodeHeight. A failed render throws with
                                        // the library's error text, and the catch below handles
                                        // it.
                                        bool rendered = pdfPage.RenderToPng(0, Bildschirme.ImgDecodeHeight, PdfRotation.Rotate0, PdfRenderFlags.None, this.CachePfad + @"\" + i.ToString() + ".png");
                                        if (!rendered)
                                            throw new Exception(pdfPage.LastPngRenderError);
                                    }
                                }

                                foilThumbnails[i] = loadThumbnail(this.CachePfad + @"\" + i.ToString() + ".png");
                                // The divisor is foilThumbnails.Length. With 10 pages, i = 4 gives
                                // 40; the loop never reaches 100 on its own.
                                this.thumbnailLProgress = HelperMethods.NumberClipping((Convert.ToInt32((Convert.ToDouble(i) / Convert.ToDouble(this.Seitenanzahl)) * 100)), 99);
                            }
                        }
                        this.Fehlertext = "";
                    }
                    catch (Exception ex)
                    {
                        // Clearing the thumbnails makes Seitenanzahl 0, so the full-image array is
                        // not reallocated below.
                        foilThumbnails = null;
                        this.Fehlertext = ex.Message;
                    }
                });
                if (Seitenanzahl > 0)
                    foilImgs = new BitmapImage[this.Seitenanzahl];
                // Set to 100 after the worker ends, even when rendering failed.
                this.thumbnailLProgress = 100;
            }
        }

        public override async Task LoadContentAsync(bool overwrite)
        {
            // Only the current page is decoded here; its neighbours come from
            // LoadPagesAroundAsync.
            if (this.GetFoilImg(seite) == null || overwrite)
            {
                var pagesToLoad = new List<int>() { this.seite };
                await pagesAsImgsToArray(pagesToLoad);
            }
            roomUp();
        }

        private async Task pagesAsImgsToArray(List<int> pageNumbers)
        {
            if (pageNumbers.Count > 0)
            {
                // Renders the document first if needed. If that fails, the thumbnails stay null
                // and nothing is decoded.
                if (foilThumbnails == null)
                    await LoadThumbnailsAsync(true);
                if (foilThumbnails != null)
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            for (int i = 0; i < pageNumbers.Count; i++)
                            {
                                // No DecodePixelHeight is set, so the image keeps the full height
                                // the PNG was rendered at.
                                var fullImg = new BitmapImage();
                                fullImg.BeginInit();
                                fullImg.CacheOption = BitmapCacheOption.OnLoad;
                                fullImg.UriSource = new Uri(this.CachePfad + @"\" + pageNumbers[i] + ".png");
                                fullImg.EndInit();
                                // Frozen so the image decoded on the worker thread can be used by
                                // the UI thread.
                                fullImg.Freeze();
                                foilImgs[pageNumbers[i]] = fullImg;
                            }
                            this.Fehlertext = "";
                        }
                        catch (Exception ex)
                        {
                            this.Fehlertext = ex.Message;
                        }
                    });
                }
            }
        }

        public override async Task LoadPagesAroundAsync(bool overwrite, int additionalPageNumber)
        {
            var pagesToLoad = this.getPageNumbersToLoad(overwrite, additionalPageNumber);
            await pagesAsImgsToArray(pagesToLoad);
            roomUp();
        }

        public override async Task<bool> PrepareNextAvImg()
        {
            // Advances by one page until the last page. With 3 pages and avSeite -1, the calls
            // give 0 (false), 1 (false) and 2 (true); later calls keep 2 and return true.
            if (avSeite + 1 < Seitenanzahl)
            {
                avSeite++;
                if (this.GetFoilImg(avSeite) == null)
                {
                    var pagesToLoad = new List<int>() { avSeite };
                    await pagesAsImgsToArray(pagesToLoad);
                }
                roomUp();
            }
            return avSeite == Seitenanzahl - 1;
        }
        public override void SetNextAvImg(int page)
        {
            // Stores page - 1 so that the next PrepareNextAvImg increments onto page itself.
            if (page < Seitenanzahl)
                avSeite = page - 1;
        }

        /// <summary>
        /// Renders everything again. The current page falls back to 0 when the document now has
        /// fewer pages, and the advance sequence starts over.
        /// </summary>
        protected override async Task refresh()
        {
            //Lösche alten Cache
            HelperMethods.TryDeleteDirectory(this.OldCachePfad);
            foilImgs = null;
            foilThumbnails = null;
            await this.LoadThumbnailsAsync(true);
            if (seite >= Seitenanzahl)
                seite = 0;
            this.ResetAvSeite();
        }

        /// <summary>
        /// Releases the full-size images but keeps the array and the thumbnails, so pages can be
        /// decoded again without re-rendering.
        /// </summary>
        public override void DestroyContent()
        {
            if (foilImgs != null)
                for (int i = 0; i < foilImgs.Length; i++)
                {
                    foilImgs[i] = null;
                }
        }

        /// <summary>
        /// The isDisposed flag makes repeated calls do nothing.
        /// </summary>
        public sealed override void Dispose()
        {
            if (!isDisposed)
            {
                foilThumbnails = null;
                foilImgs = null;
                clearFileInfo();
                GC.SuppressFinalize(this);
                isDisposed = true;
            }
        }
    }
}
