/*
 * Turns a PowerPoint file into page images for the MultiPageFoil base. LoadThumbnailsAsync opens
 * the presentation read-only through PowerPoint automation, exports each visible slide (plus an
 * optional black last page) as a numbered PNG in the cache folder, and reads them back as
 * thumbnails. The other loaders then read full page images from those same PNG files into foilImgs
 * by page number, loading thumbnails first when none exist. refresh drops both arrays and rebuilds
 * them from a fresh export. avSeite is a separate page cursor moved by PrepareNextAvImg and
 * SetNextAvImg.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using PdfiumLight;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Visibility = System.Windows.Visibility;

namespace SolreTro
{
    public class PptFoils : MultiPageFoil
    {
        /// <summary>
        /// PowerPoint instance of a running slideshow; the slideshow-end handler sets it back to
        /// null.
        /// </summary>
        private Microsoft.Office.Interop.PowerPoint.Application pptPresentApp;
        /// <summary>
        /// Backing flag for PresentingInPowerpoint; it is set back to false when a slideshow ends
        /// and on refresh.
        /// </summary>
        private bool presentingInPowerpoint;
        public bool PresentingInPowerpoint
        {
            get
            {
                return presentingInPowerpoint;
            }
        }

        public PptFoils(string Path) : base(Path, 2) { }
        public PptFoils(string Path, string Bezeichnung, bool Markiert) : base(Path, Bezeichnung, Markiert, 2) { }

        /// <summary>
        /// Width that keeps the slide aspect ratio at the wished height, e.g. 720 by 960 at 1080
        /// gives 1440.
        /// </summary>
        private int sizeScale(float inHeight, float inWidth, int inWishedHeight)
        {
            // Convert.ToInt32 rounds to the nearest integer rather than truncating.
            float heightShrink = Convert.ToSingle(inWishedHeight) / inHeight;
            return Convert.ToInt32(inWidth * heightShrink);
        }

        /// <summary>
        /// After the slideshow ends, PowerPoint windows are minimized and the presentation closed.
        /// </summary>
        private void pptPresentApp_SlideShowEnd(Presentation Pres)
        {
            foreach (DocumentWindow opendWindow in Pres.Application.Windows)
            {
                opendWindow.WindowState = PpWindowState.ppWindowMinimized;
            }
            Pres.Close();
            // Clearing the reference and the flag makes PresentingInPowerpoint read false once the
            // show has ended.
            pptPresentApp = null;
            presentingInPowerpoint = false;
        }
        public override async Task LoadThumbnailsAsync(bool overwrite)
        {
            // Loads when forced or when no thumbnails exist yet; otherwise only the progress steps
            // after the block are skipped too.
            if (overwrite || (!overwrite && foilThumbnails == null))
            {
                await Task.Run(() =>
                {
                    this.thumbnailLProgress = 0;

                    Presentation pptPresent = null;
                    try
                    {
                        if (!System.IO.Directory.Exists(this.CachePfad))
                            System.IO.Directory.CreateDirectory(this.CachePfad);

                        // A new PowerPoint automation instance is created on every load, on the
                        // worker thread.
                        Microsoft.Office.Interop.PowerPoint.Application pptApplication = new Microsoft.Office.Interop.PowerPoint.Application();
                        // Opens read-only and without a window.
                        pptPresent = pptApplication.Presentations.Open2007(this.path, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoFalse);
                        // Exports use a fixed height and a width derived from the slide
                        // proportions, so every PNG has the same size.
                        int imgHeight = Bildschirme.ImgDecodeHeight;
                        int imgWidth = sizeScale(pptPresent.PageSetup.SlideHeight, pptPresent.PageSetup.SlideWidth, imgHeight);

                        // The array may be larger than needed; hidden slides are skipped and it is
                        // trimmed afterwards.
                        if (Einstellungen.PptLastFoilBlack)
                            foilThumbnails = new BitmapImage[pptPresent.Slides.Count + 1];
                        else
                            foilThumbnails = new BitmapImage[pptPresent.Slides.Count];
                        // vorschauIndex counts only exported slides, so cached file names and
                        // thumbnails stay dense while i walks all slides.
                        int vorschauIndex = 0;
                        for (int i = 0; i < Seitenanzahl; i++)
                        {
                            // The black page goes after all visible slides, at the next free
                            // index, sized like the first thumbnail.
                            if (Einstellungen.PptLastFoilBlack && i == Seitenanzahl - 1)
                            {
                                createBlackPng(this.CachePfad + @"\" + vorschauIndex.ToString() + ".png", foilThumbnails[0].PixelWidth, foilThumbnails[0].PixelHeight);
                            }
                            else
                            {
                                // PowerPoint's Slides collection is 1-based, hence i + 1.
                                Slide slide = pptPresent.Slides[i + 1];
                                // Hidden slides leave no file or thumbnail, so page numbers differ
                                // from slide numbers.
                                if (slide.SlideShowTransition.Hidden == MsoTriState.msoTrue)
                                    continue;
                                slide.Export(this.CachePfad + @"\" + vorschauIndex.ToString() + ".png", "PNG", imgWidth, imgHeight);
                            }

                            // Both exported slides and the black page are read back from disk, so
                            // a thumbnail exists exactly for each PNG written.
                            foilThumbnails[vorschauIndex] = loadThumbnail(this.CachePfad + @"\" + vorschauIndex.ToString() + ".png");
                            // Percent of pages walked so far, e.g. i = 5 of 10 gives 50; the value
                            // 100 is only set after the whole load.
                            this.thumbnailLProgress = HelperMethods.NumberClipping((Convert.ToInt32((Convert.ToDouble(i) / Convert.ToDouble(this.Seitenanzahl)) * 100)), 99);
                            vorschauIndex++;
                        }
                        // Shrinks the array when hidden slides left trailing empty slots, e.g. 10
                        // slides with 2 hidden give 8 entries.
                        if (vorschauIndex - 1 < Seitenanzahl - 1)//Versteckte Folien wurden übersprungen
                            Array.Resize(ref foilThumbnails, vorschauIndex);
                        // An empty error text marks a successful load.
                        this.Fehlertext = "";
                    }
                    catch (Exception ex)
                    {
                        // Null thumbnails make pagesAsImgsToArray skip loading full images.
                        foilThumbnails = null;
                        this.Fehlertext = ex.Message + " Überprüfen Sie, ob Powerpoint korrekt installiert ist.";
                    }
                    finally
                    {
                        try
                        {
                            // The presentation is closed even after an error; a failure when
                            // closing is ignored.
                            if (pptPresent != null)
                                pptPresent.Close();
                        }
                        catch { }
                    }

                });
                // Allocating the full-image array here drops any full images loaded before; it
                // holds one slot per page.
                if (Seitenanzahl > 0)
                    foilImgs = new BitmapImage[this.Seitenanzahl];
                // Progress reaches 100 only after a short pause.
                await Task.Delay(200);
                this.thumbnailLProgress = 100;
            }
        }

        public override async Task LoadContentAsync(bool overwrite)
        {
            // Loads the current page only when no image for it is held or when forced; roomUp runs
            // in both cases.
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
                // Thumbnails are loaded first because that step writes the PNG files read below;
                // if it fails, nothing is loaded.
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
                                var fullImg = new BitmapImage();
                                fullImg.BeginInit();
                                // OnLoad reads the whole file during EndInit, so the PNG is not
                                // kept open afterwards.
                                fullImg.CacheOption = BitmapCacheOption.OnLoad;
                                fullImg.UriSource = new Uri(this.CachePfad + @"\" + pageNumbers[i] + ".png");
                                fullImg.EndInit();
                                // Freezing lets the image, created on a worker thread, be used
                                // from the UI thread.
                                fullImg.Freeze();
                                // Page numbers index both the file names and foilImgs, so they
                                // count visible pages, not slide numbers.
                                foilImgs[pageNumbers[i]] = fullImg;
                            }
                            this.Fehlertext = "";
                        }
                        catch (Exception ex)
                        {
                            // An exception on one page stops the remaining pages; only its message
                            // is kept.
                            this.Fehlertext = ex.Message;
                        }
                    });
                }
            }
        }

        public override async Task LoadPagesAroundAsync(bool overwrite, int additionalPageNumber)
        {
            // The page list comes from the base class and may be empty, in which case nothing is
            // read.
            var pagesToLoad = this.getPageNumbersToLoad(overwrite, additionalPageNumber);
            await pagesAsImgsToArray(pagesToLoad);
            roomUp();
        }

        public override async Task<bool> PrepareNextAvImg()
        {
            // Advances only while a later page exists; on the last page avSeite stays put.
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
            // True once the cursor is on the last page, e.g. with 5 pages, avSeite 3 becomes 4 and
            // the result is true.
            return avSeite == Seitenanzahl - 1;
        }
        public override void SetNextAvImg(int page)
        {
            // Sets the cursor one before the page, so the next PrepareNextAvImg moves onto it,
            // e.g. page 3 sets 2 and the next call loads 3.
            if (page < Seitenanzahl)
                avSeite = page - 1;
        }

        protected override async Task refresh()
        {
            //Lösche alten Cache
            HelperMethods.TryDeleteDirectory(this.OldCachePfad);
            // Both arrays are cleared so the forced reload below exports fresh images.
            foilImgs = null;
            foilThumbnails = null;
            await this.LoadThumbnailsAsync(true);
            // The page count can shrink after a reload, so an out-of-range current page falls back
            // to the first.
            if (seite >= Seitenanzahl)
                seite = 0;
            this.ResetAvSeite();
            // After a refresh no PowerPoint slideshow counts as running.
            presentingInPowerpoint = false;
        }

        public override void DestroyContent()
        {
            // Clears the entries but keeps the array, so its length still matches the page count.
            if (foilImgs != null)
                for (int i = 0; i < foilImgs.Length; i++)
                {
                    foilImgs[i] = null;
                }
        }

        public sealed override void Dispose()
        {
            // The isDisposed check makes repeated calls do nothing.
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
