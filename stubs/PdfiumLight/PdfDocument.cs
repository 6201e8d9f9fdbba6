// Stand-in for PdfiumLight, which no registry serves. It holds only what the program calls,
// reads and renders the pages with Docnet.Core (pdfium) and writes PNG through System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Converters;
using Docnet.Core.Models;
using Docnet.Core.Readers;

namespace PdfiumLight
{
    public enum PdfRotation { Rotate0, Rotate90, Rotate180, Rotate270 }

    [Flags]
    public enum PdfRenderFlags
    {
        None = 0,
        Annotations = RenderFlags.RenderAnnotations,
        LcdText = RenderFlags.OptimizeTextForLcd,
        NoNativeText = RenderFlags.NoNativeText,
        Grayscale = RenderFlags.Grayscale,
        LimitImageCacheSize = RenderFlags.LimitImageCacheSize,
        ForceHalftone = RenderFlags.ForceHalftone,
        Printing = RenderFlags.RenderForPrinting,
        NoTextAntialiasing = RenderFlags.DisableTextAntialiasing,
        NoImageAntialiasing = RenderFlags.DisableImageAntialiasing,
        NoPathAntialiasing = RenderFlags.DisablePathAntialiasing
    }

    /// <summary>
    /// An opened PDF file. Its pages are measured in points (scaling factor 1).
    /// </summary>
    public class PdfDocument : IDisposable
    {
        private readonly string path;
        private readonly string password;
        private IDocReader reader;

        public PdfDocument(string path, string password)
        {
            this.path = path;
            this.password = password;
            reader = DocLib.Instance.GetDocReader(path, password, new PageDimensions(1.0));
        }

        public int PageCount()
        {
            return reader.GetPageCount();
        }

        /// <summary>
        /// Zero-based, as in PDF files.
        /// </summary>
        public PdfPage GetPage(int index)
        {
            using (IPageReader page = reader.GetPageReader(index))
            {
                return new PdfPage(path, password, index, page.GetPageWidth(), page.GetPageHeight());
            }
        }

        public void Dispose()
        {
            if (reader != null)
                reader.Dispose();
            reader = null;
        }
    }

    /// <summary>
    /// One page; RenderToPng reads the file again at the scale that the asked size needs.
    /// </summary>
    public class PdfPage : IDisposable
    {
        private readonly string path, password;
        private readonly int index, pointWidth, pointHeight;

        internal PdfPage(string path, string password, int index, int pointWidth, int pointHeight)
        {
            this.path = path;
            this.password = password;
            this.index = index;
            this.pointWidth = pointWidth;
            this.pointHeight = pointHeight;
        }

        /// <summary>
        /// Why the last RenderToPng failed, "" after a success.
        /// </summary>
        public string LastPngRenderError { get; private set; } = "";

        /// <summary>
        /// Renders the page on white into a PNG file. A width of 0 keeps the page's aspect ratio
        /// at the given height; otherwise the page is fitted into width x height.
        /// </summary>
        public bool RenderToPng(int width, int height, PdfRotation rotation, PdfRenderFlags flags, string pngPath)
        {
            try
            {
                double scale = (double)height / pointHeight;
                if (width > 0)
                    scale = Math.Min(scale, (double)width / pointWidth);

                using (IDocReader reader = DocLib.Instance.GetDocReader(path, password, new PageDimensions(scale)))
                using (IPageReader page = reader.GetPageReader(index))
                {
                    int w = page.GetPageWidth(), h = page.GetPageHeight();
                    byte[] bgra = page.GetImage(new NaiveTransparencyRemover(255, 255, 255), (RenderFlags)flags);

                    using (Bitmap bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb))
                    {
                        BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                        Marshal.Copy(bgra, 0, data.Scan0, bgra.Length);
                        bmp.UnlockBits(data);
                        bmp.RotateFlip(rotationFlip(rotation));
                        bmp.Save(pngPath, ImageFormat.Png);
                    }
                }
                LastPngRenderError = "";
                return true;
            }
            catch (Exception ex)
            {
                LastPngRenderError = ex.Message;
                return false;
            }
        }

        private static RotateFlipType rotationFlip(PdfRotation rotation)
        {
            switch (rotation)
            {
                case PdfRotation.Rotate90:
                    return RotateFlipType.Rotate90FlipNone;
                case PdfRotation.Rotate180:
                    return RotateFlipType.Rotate180FlipNone;
                case PdfRotation.Rotate270:
                    return RotateFlipType.Rotate270FlipNone;
                default:
                    return RotateFlipType.RotateNoneFlipNone;
            }
        }

        public void Dispose()
        {
        }
    }
}
