/*
 * Computes, once in the constructor, the display strings for one found file: full path, extension
 * without its dot, name without extension, full and last folder name, formatted size and a
 * friendly last-write time.
 */
using System;
using System.Collections.Generic;

namespace SolreTro
{
    public class FastSearchResult
    {
        private string path = "", extension = "", fileName = "", fullFolder = "", folder = "", size = "", lastChanged = "";

        public string Path
        { get { return path; } }

        public string Extension
        { get { return extension; } }

        public string FileName
        { get { return fileName; } }

        public string FullFolder
        { get { return fullFolder; } }

        public string Folder
        { get { return folder; } }

        public string Size
        { get { return size; } }

        public string LastChanged
        { get { return lastChanged; } }

        public FastSearchResult(string path)
        {
            System.IO.FileInfo fi = new System.IO.FileInfo(path);

            extension = fi.Extension.Remove(0, 1);
            this.path = fi.FullName;
            // Cuts at the last dot and doubles each underscore, e.g. "IMG_01.jpg" gives "IMG__01";
            // in WPF access text a doubled underscore shows as a single one.
            fileName = fi.Name.Remove(fi.Name.LastIndexOf('.')).Replace("_", "__");
            fullFolder = fi.DirectoryName;
            // Keeps only the last folder name, e.g. "C:\Fotos\Urlaub" gives "Urlaub".
            folder = fullFolder.Remove(0, fullFolder.LastIndexOf('\\') + 1);

            size = Statistik.SizeToString(fi.Length);
            lastChanged = HelperMethods.FriendlyDateTimeString(fi.LastWriteTime); 
        }
    }
}
