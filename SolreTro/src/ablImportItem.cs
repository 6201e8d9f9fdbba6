using System.IO;


namespace SolreTro
{
    ///<summary>Represents a generic entry of a run for import from file</summary>
    public class ablImportItem
    {
        /// <summary>
        /// Shared by every instance and set by any item whose file is missing at construction; it
        /// stays set until ResetFNED is called, so reset before an import pass to check only that
        /// pass.
        /// </summary>
        static bool fileNotExistDetected = false;

        bool markiert;
        int virtualRotation;
        string path = "", bezeichnung = "";

        ///<summary>Entry constructor for import from file</summary>
        ///<param name="Bezeichnung">Item name</param>
        ///<param name="Markiert">Item checked</param>
        ///<param name="VirtualRotation">Virtual rotation in degrees</param>
        ///<param name="Path">File path</param>
        public ablImportItem(string Bezeichnung, bool Markiert, int VirtualRotation, string Path)
        {
            path = Path;
            bezeichnung = Bezeichnung;
            markiert = Markiert;
            // C# remainder keeps the sign, so 450 becomes 90 but -90 stays -90; the range is -359
            // to 359.
            virtualRotation = VirtualRotation % 360;
            // Checked once here; a later change of Path does not update the static flag.
            if (!FileExists)
            {
                fileNotExistDetected = true;
            }
        }

        /// <summary>
        /// Clears the static missing-file flag for all items.
        /// </summary>
        public static void ResetFNED()
        {
            fileNotExistDetected = false;
        }

        ///<summary>The items file path</summary>
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        ///<summary>The items' naming</summary>
        public string Bezeichnung
        {
            get { return bezeichnung; }
            set { bezeichnung = value; }
        }

        ///<summary>Formated text for listboxes</summary>
        public string ListBoxText
        {
            // Path is appended as is, so an empty path leaves a trailing " - ".
            get { return bezeichnung + " - " + path; }
        }

        ///<summary>Checks if the file at path exists</summary>
        public bool FileExists
        {
            get { return File.Exists(path); }
        }

        ///<summary>Returns the FileNotExist flag</summary>
        public static bool FileNotExistDetected
        {
            get { return fileNotExistDetected; }
        }

        ///<summary>Item checked for presentation</summary>
        public bool Markiert
        {
            get { return markiert; }
        }

        ///<summary>Clockwise media rotation</summary>
        public int VirtualRotation
        {
            get { return virtualRotation; }
        }
    }
}
