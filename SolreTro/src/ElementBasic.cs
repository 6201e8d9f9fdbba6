using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace SolreTro
{
    /// <summary>
    /// Base of every element of a compilation. Errors of an element are kept in Fehlertext
    /// instead of being thrown; "" means fine.
    /// </summary>
    public abstract class ElementBasic : IDisposable
    {
        private static int lastObjectId = 0;

        protected string path;
        protected bool isDisposed = false;
        /// <summary>
        /// Index of the element's kind among the preview pictures: 1 picture, 2 slides, 3 video.
        /// </summary>
        protected int prevImgIndex;

        private string bezeichnung;
        private string typ;
        private bool markiert;
        private FileInfo finfo;
        private readonly int objectId;
        private string fehlertext = "";
        private string cachePfad;
        private string oldCachePfad = "";

        /// <summary>
        /// Takes the file name without extension as Bezeichnung.
        /// </summary>
        public ElementBasic(string Path, string Typ, int PrevImgIndex)
            : this(Path, System.IO.Path.GetFileNameWithoutExtension(Path), Typ, false, PrevImgIndex) { }

        public ElementBasic(string Path, string Bezeichnung, string Typ, bool Markiert, int PrevImgIndex)
        {
            path = Path;
            bezeichnung = Bezeichnung;
            typ = Typ;
            markiert = Markiert;
            prevImgIndex = PrevImgIndex;
            objectId = System.Threading.Interlocked.Increment(ref lastObjectId);
            updateFileInfo();
        }

        #region Eigenschaften

        public string Pfad
        {
            get { return path; }
        }

        public string Bezeichnung
        {
            get { return bezeichnung; }
            set { bezeichnung = value; }
        }

        public string Typ
        {
            get { return typ; }
        }

        public bool Markiert
        {
            get { return markiert; }
            set { markiert = value; }
        }

        public FileInfo Finfo
        {
            get { return finfo; }
        }

        /// <summary>
        /// Unique for every element made while the program runs.
        /// </summary>
        public int ObjectId
        {
            get { return objectId; }
        }

        public string Fehlertext
        {
            get { return fehlertext; }
            protected set { fehlertext = value; }
        }

        /// <summary>
        /// Folder under Einstellungen.CachePath for the page pictures of this file. Its name comes
        /// from the full path and the time of the last change, so a changed file gets a new folder.
        /// </summary>
        public string CachePfad
        {
            get { return cachePfad; }
        }

        /// <summary>
        /// The CachePfad before the last refresh, so that refresh can delete the old pictures.
        /// </summary>
        public string OldCachePfad
        {
            get { return oldCachePfad; }
        }

        #endregion

        /// <summary>
        /// Reads the file's data again; CachePfad follows it.
        /// </summary>
        protected void updateFileInfo()
        {
            finfo = new FileInfo(path);
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(finfo.FullName.ToLowerInvariant() + "|" + finfo.LastWriteTimeUtc.Ticks));
                cachePfad = Einstellungen.CachePath + "\\" + BitConverter.ToString(hash).Replace("-", "");
            }
        }

        protected void clearFileInfo()
        {
            finfo = null;
        }

        /// <summary>
        /// Reads the file again, e.g. after it was changed outside the program.
        /// </summary>
        public async Task RefreshAsync()
        {
            oldCachePfad = CachePfad;
            updateFileInfo();
            await refresh();
        }

        /// <summary>
        /// Copies the file into the freezer folder and returns the path of the copy. The name is
        /// the time as HHmmss followed by the index and the extension, e.g. 14:05:09 with index 3
        /// gives "1405093.png", so two saves in the same second with the same index overwrite each
        /// other.
        /// </summary>
        protected static async Task<string> copyFileToFreezer(string sourcePath, string extension, int frzIndex)
        {
            string destPath = Einstellungen.FreezerPath + @"\" + DateTime.Now.ToString("HHmmss") + frzIndex.ToString() + extension;

            using (Stream source = File.OpenRead(sourcePath))
            using (Stream destination = File.Create(destPath))
                await source.CopyToAsync(destination);

            return destPath;
        }

        /// <summary>
        /// Copies the picture file into the freezer folder and returns the loaded copy; any
        /// failure yields null.
        /// </summary>
        protected static async Task<ElementBasic> copyToFreezer(string sourcePath, string extension, int frzIndex)
        {
            try
            {
                Bild frz = new Bild(await copyFileToFreezer(sourcePath, extension, frzIndex), true);
                await frz.LoadContentAsync(true);
                return frz;
            }
            catch
            {
                return null;
            }
        }

        public abstract Task LoadContentAsync(bool overwrite);
        public abstract void DestroyContent();
        protected abstract Task refresh();
        public abstract Task<ElementBasic> SaveAsFreezer(int frzIndex);
        public abstract void Dispose();
    }
}
