/*
 * Shows a WinForms folder picker, keeps the path it ended on in SelectedPath, and returns true
 * only when the user pressed OK.
 */
using System.Windows.Forms;

namespace FormsFeatures
{
    public class OpenFolderDialog
    {
        private string selectedPath;

        public string SelectedPath
        {
            get { return selectedPath; }
        }


        public bool ShowDialog(string infoText, bool newFolder, string startUpFolder)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();

            selectedPath = "";

            // The new-folder button is shown by default, so only the false case needs setting.
            if (!newFolder)
            {
                folderBrowserDialog.ShowNewFolderButton = false;
            }

            folderBrowserDialog.Description = infoText;
            folderBrowserDialog.SelectedPath = startUpFolder;

            DialogResult result = folderBrowserDialog.ShowDialog();

            // This is read whatever the result, so a cancelled dialog still sets SelectedPath;
            // check the return value first.
            selectedPath = folderBrowserDialog.SelectedPath;
            folderBrowserDialog.Dispose();

            if (result == DialogResult.OK)
            {
                return true;
            }
            return false;
        }
    }
}
