using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;


namespace SolreTro
{
    /// <summary>
    /// Interaktionslogik für FileReplaceWindow.xaml
    /// </summary>
    public partial class FileReplaceWindow : Window
    {
        #region members, Properties
        /// <summary>
        /// Built once and reused, so filter, title and checks hold for every single-path change.
        /// </summary>
        private OpenFileDialog dlg;
        private List<ablImportItem> ablItems;
        private ReplaceAction toDo;

        public enum ReplaceAction
        {
            Correct,
            IgnoreAndCorrect,
            Abort
        }

        public ReplaceAction ToDo
        {
            get { return toDo; }
        }

        public List<ablImportItem> AblItems
        {
            get { return ablItems; }
        }
        #endregion

        #region constructor
        public FileReplaceWindow(List<ablImportItem> Ablitems)
        {
            InitializeComponent();

            ablItems = Ablitems;

            dlg = new OpenFileDialog();
            dlg.Filter = Einstellungen.FileFilter;
            dlg.FilterIndex = Einstellungen.FileFilterIndex;
            dlg.Title = "Pfad ändern";
            dlg.ValidateNames = true;
            dlg.CheckFileExists = true;

            // Abort is the default, so closing by Escape or the window's close box reports Abort.
            toDo = ReplaceAction.Abort;

            //sets listbox accordingly
            for (int i = 0; i < ablItems.Count; ++i)
            {
                if (!ablItems[i].FileExists)
                {
                    ListBoxItem lbi = new ListBoxItem();
                    lbi.Content = ablItems[i].ListBoxText;
                    lbi.Tag = ablItems[i];
                    lb.Items.Add(lbi);
                }
            }
        }
        #endregion

        #region buttons        
        private void pfadaendern_Click(object sender, RoutedEventArgs e)
        {  
            // Clears the previous pick so the dialog does not start on the last chosen file.
            dlg.FileName = "";

            if (dlg.ShowDialog() == true)
            {
                ((ablImportItem)((ListBoxItem)lb.SelectedItem).Tag).Path = dlg.FileName;

                // The button is enabled only with exactly one selection, so SelectedItem is the
                // entry just fixed; CheckFileExists already demanded an existing file, so it
                // leaves the list unchecked.
                lb.Items.Remove(lb.SelectedItem);

                closeIfOk();
            }
        }

        private void Abort_Click(object sender, RoutedEventArgs e)
        {
            toDo = ReplaceAction.Abort;
            this.Close();
        }

        private void Ignore_Click(object sender, RoutedEventArgs e)
        {
            toDo = ReplaceAction.IgnoreAndCorrect;
            this.Close();
        }
        #endregion

        #region other methods        
        private void lb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lb.SelectedItems.Count > 0)
            {
                stvAendern.IsEnabled = true;

                // Changing a single path needs exactly one entry, while swapping a root folder
                // works on one or more.
                if (lb.SelectedItems.Count == 1)
                    pfadAendern.IsEnabled = true;
                else
                    pfadAendern.IsEnabled = false;
            }
            else
            {
                stvAendern.IsEnabled = false;
                pfadAendern.IsEnabled = false;
            }
        }

        /// <summary>
        /// Finds the longest folder prefix shared by all selected paths, asks for a replacement
        /// folder and rewrites each path with it. E.g. "C:\Fotos\A\1.jpg" and "C:\Fotos\B\2.jpg":
        /// the root starts as "C:\Fotos\A", the second path differs at index 9, and cutting at the
        /// last backslash before it gives "C:\Fotos".
        /// </summary>
        private void stvAendern_Click(object sender, RoutedEventArgs e)
        {
            string first = "";
            ablImportItem testItem = null;

            //calculates the most common root folder
            for (int i = 0; i < lb.SelectedItems.Count; ++i)
            {
                testItem = (ablImportItem)((ListBoxItem)lb.SelectedItems[i]).Tag;

                if (i == 0)
                {
                    first = testItem.Path;
                    // Starts from the first item's folder, its path up to the last backslash.
                    first = first.Remove(first.LastIndexOf('\\'));
                }
                else
                {
                    // A path lies in the root only when the root is followed by a backslash, so
                    // "C:\Fotos2\a.jpg" does not lie in "C:\Fotos".
                    if (!testItem.Path.StartsWith(first + "\\"))
                    {
                        for (int k = 0; k < testItem.Path.Length; ++k)
                        {
                            // k == first.Length means the whole root matched but no backslash
                            // followed. E.g. root "C:\Fotos" and "C:\Fotos2\a.jpg" reach k = 8,
                            // and cutting at the backslash at index 2 gives "C:".
                            if (k == first.Length || first[k] != testItem.Path[k])
                            {
                                // The root ends at the last folder boundary before the difference;
                                // paths on different drives share none.
                                first = k == 0 ? "" : first.Remove(first.LastIndexOf('\\', k - 1));
                                break;
                            }
                        }
                    }
                }
            }

            // An empty root means the selected paths do not even share a drive.
            if (first == "")
            {
                MessageBox.Show("Die gewählten Elemente haben kein gemeinsames Stammverzeichnis. Wählen Sie nur Elemente vom selben Laufwerk aus.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (first[first.Length - 1] == '\\')
                first = first.Remove(first.Length - 1);

            //gets the new folder
            FormsFeatures.OpenFolderDialog fld = new FormsFeatures.OpenFolderDialog();
 
            if (fld.ShowDialog("Wählen Sie einen Ordner aus, der das folgende gemeinsame Stammverzeichnis der gewählten Elemente ersetzt: " + first, false, ""))
            {
                // Copies the selection first, since removing entries from lb changes SelectedItems
                // while it is being walked.
                List<ListBoxItem> ToRemove = new List<ListBoxItem>(lb.SelectedItems.Count);

                for (int i = 0; i < lb.SelectedItems.Count; ++i)
                {
                    ToRemove.Add((ListBoxItem)lb.SelectedItems[i]);
                }

                for (int i = 0; i < ToRemove.Count; ++i)
                {
                    testItem = (ablImportItem)ToRemove[i].Tag;
                    
                    testItem.Path = testItem.Path.Replace(first, fld.SelectedPath);

                    // Entries whose rewritten path exists leave the list; the rest stay, with
                    // their text refreshed to show the new path.
                    if (File.Exists(testItem.Path))
                        lb.Items.Remove(ToRemove[i]);
                    else
                        ToRemove[i].Content = testItem.ListBoxText;
                }
            }

            // Also runs after a cancelled folder dialog; with entries left it does nothing.
            closeIfOk();
        }

        /// <summary>
        /// Closes with Correct only once every listed entry has been removed, that is, given an
        /// existing path.
        /// </summary>
        private void closeIfOk()
        {
            if (lb.Items.Count == 0)
            {
                toDo = ReplaceAction.Correct;
                this.Close();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                this.Close();
            }
        }
        #endregion
    }
}
