using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace SolreTro
{
    /// <summary>
    /// A picture. The thumbnail is decoded in the constructor, the full image by LoadContentAsync.
    /// Both are frozen so that they can be made on a worker thread and shown on the UI thread.
    /// </summary>
    public class Bild : ElementBasic
    {
        private BitmapImage bmpThumbnail;
        private BitmapImage bmpImg;
        private int virtualRotation;

        /// <summary>
        /// For the logo, the freezer slots and movie snapshots; these may skip the thumbnail.
        /// </summary>
        public Bild(string Path, bool skipThumbnail) : base(Path, "Bild", 1)
        {
            if (!skipThumbnail)
                loadThumbnail();
        }

        public Bild(string Path, string Bezeichnung, bool Markiert, int VirtualRotation) : base(Path, Bezeichnung, "Bild", Markiert, 1)
        {
            virtualRotation = VirtualRotation;
            loadThumbnail();
        }

        public BitmapImage BmpThumbnail
        {
            get { return bmpThumbnail; }
        }

        public BitmapImage BmpImg
        {
            get { return bmpImg; }
        }

        /// <summary>
        /// Rotation in clockwise degrees, applied when the picture is shown.
        /// </summary>
        public int VirtualRotation
        {
            get { return virtualRotation; }
            set { virtualRotation = value; }
        }

        /// <summary>
        /// A decode height of 0 or less decodes the picture at its own size.
        /// </summary>
        private BitmapImage decode(int decodeHeight)
        {
            var img = new BitmapImage();
            img.BeginInit();
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            if (decodeHeight > 0)
                img.DecodePixelHeight = decodeHeight;
            img.UriSource = new Uri(path);
            img.EndInit();
            img.Freeze();
            return img;
        }

        private void loadThumbnail()
        {
            try
            {
                bmpThumbnail = decode(Einstellungen.PreviewDecodeHeight);
                Fehlertext = "";
            }
            catch (Exception ex)
            {
                bmpThumbnail = null;
                Fehlertext = ex.Message;
            }
        }

        public override async Task LoadContentAsync(bool overwrite)
        {
            if (bmpImg == null || overwrite)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        bmpImg = decode(Bildschirme.ImgDecodeHeight);
                        Fehlertext = "";
                    }
                    catch (Exception ex)
                    {
                        Fehlertext = ex.Message;
                    }
                });
            }
        }

        public override void DestroyContent()
        {
            bmpImg = null;
        }

        /// <summary>
        /// Decodes the thumbnail again, and the full image when it was loaded.
        /// </summary>
        protected override async Task refresh()
        {
            if (bmpThumbnail != null)
                loadThumbnail();
            if (bmpImg != null)
                await LoadContentAsync(true);
        }

        /// <summary>
        /// Copies the file into the freezer folder and returns the loaded copy; any failure yields
        /// null.
        /// </summary>
        public override Task<ElementBasic> SaveAsFreezer(int frzIndex)
        {
            return copyToFreezer(path, Path.GetExtension(path), frzIndex);
        }

        public override void Dispose()
        {
            if (!isDisposed)
            {
                bmpThumbnail = null;
                bmpImg = null;
                clearFileInfo();
                GC.SuppressFinalize(this);
                isDisposed = true;
            }
        }
    }
}
