/*
 * A dialog that searches file names within one folder tree. CreateSearchIndex gathers the file
 * paths under a folder into a static array shared by every window. Each change to the search box
 * hands the pattern to searchProcess, which scans that array on a worker thread and adds matches
 * to a collection bound to the result list. Only one scan runs at a time per window: a pattern
 * typed during a scan waits in waitingSearchPattern, and the running loop restarts with it.
 * Opening a result stores its path in FileToOpen and closes the window with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SolreTro
{
    public partial class SearchWindow : Window
    {
        /// <summary>
        /// Static, so the next window opens with the size and state of the last one closed; the
        /// values are set in Window_Closing.
        /// </summary>
        private static double lastWindowWidth = 600;
        private static double lastWindowHeight = 500;
        private static bool lastMaximized = false;
        /// <summary>
        /// The paths of the current index, shared by all windows. It is null until an index is
        /// built or after a timeout, and searches do nothing while it is null.
        /// </summary>
        private static string[] searchFilePaths = null;
        /// <summary>
        /// Lets only one index build run at a time; a call made during a build returns without
        /// doing anything.
        /// </summary>
        private static bool createSiRunning = false;
        /// <summary>
        /// Empty after a successful build; otherwise it holds the message shown by the warning
        /// button.
        /// </summary>
        private static string lastSearchIndexError = "";

        private bool searchRunning = false;
        private bool newSearchPatternArrived = false; // wird auf true gesetzt, wenn bei laufender Suche eine weitere Suche gestartet wird.
        private string waitingSearchPattern = ""; // speichert das Suchmuster bei nicht abgeschlossener Suche.
        private object collectionLockObject; //alle verwendeten ListBox müssen im selben Thread erzeugt werden. da aber die gefundenen Elemente im Background Thread hinzugefügt werden, wird dieses object benötigt, um Threadsicherheit zu gewährleisten.    

        private string fileToOpen = "";
        /// <summary>
        /// Bound as the DataContext and filled from the worker thread under collectionLockObject.
        /// </summary>
        private ObservableCollection<FastSearchResult> searchResults;

        public string FileToOpen { get => fileToOpen; }

        public SearchWindow()
        {
            InitializeComponent();
            Width = lastWindowWidth;
            Height = lastWindowHeight;
            if (lastMaximized) { WindowState = System.Windows.WindowState.Maximized; }
            searchResults = new ObservableCollection<FastSearchResult>();
            collectionLockObject = new object();
            BindingOperations.EnableCollectionSynchronization(searchResults, collectionLockObject);
            DataContext = searchResults;
            tbSearch.Focus();
            btnSelectFolder.ToolTip = Einstellungen.FastSearchPath;

            refreshWarningBtn();
        }

        /// <summary>
        /// Lists the files under folderPath on a task and waits up to 2000 ms for it. If the
        /// listing finishes in time, it replaces the index and clears the error. If not, the index
        /// becomes null and the error text is set. A missing folder only sets the error text and
        /// leaves the index as it was.
        /// </summary>
        public static async System.Threading.Tasks.Task CreateSearchIndex(string folderPath)
        {
            if (!createSiRunning)
            {
                createSiRunning = true;

                if (!Directory.Exists(folderPath))
                {
                    lastSearchIndexError = "Abbruch bei Erstellung des Suchindizes. Der Ordner existiert nicht.";
                }
                else
                {
                    using (var tokenSource = new System.Threading.CancellationTokenSource())
                    {
                        System.Threading.Tasks.Task<string[]> t = new System.Threading.Tasks.Task<string[]>(() => { return HelperMethods.SafeGetFiles(folderPath).ToArray(); }, tokenSource.Token);
                        t.Start();

                        // Wait blocks the calling thread for up to 2000 ms and returns false if
                        // the listing has not finished by then.
                        if (!t.Wait(2000))
                        {
                            tokenSource.Cancel();
                            searchFilePaths = null;
                            lastSearchIndexError = "Abbruch bei Erstellung des Suchindizes. Die Indizierung dauert zu lange. Wählen Sie einen kleineren Ordner.";
                        }
                        else
                        {
                            searchFilePaths = t.Result;
                            lastSearchIndexError = "";                            
                        }
                    }
                }

                createSiRunning = false;
            }
        }

        /// <summary>
        /// Return acts like the open button, so it does nothing while no result is selected.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
            else if (e.Key == Key.Return)
            {
                BtnOpen_Click(null, null);
            }
        }

        private void BtnOpen_Click(object sender, RoutedEventArgs e)
        {            
            if (lbSearchResults.SelectedIndex >= 0)
            {
                fileToOpen = ((FastSearchResult)lbSearchResults.SelectedItem).Path;
                DialogResult = true;
                Close();
            }
        }

        private void TbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            string searchPattern = tbSearch.Text.Trim();
            if (searchPattern != "")
            {
                searchProcess(searchPattern);
            }
            else
            {
                // A running search stops instead of going on with the old pattern.
                waitingSearchPattern = "";
                newSearchPatternArrived = true;
                lock (collectionLockObject)
                {
                    searchResults.Clear();
                }
            }
        }

        /// <summary>
        /// Every call first records the pattern and raises the flag. If a scan is already running,
        /// that is all the call does, and the running loop picks the pattern up at its next step;
        /// otherwise the call starts a scan over the index on a worker thread.
        /// </summary>
        private async void searchProcess(string searchPattern)
        {
            newSearchPatternArrived = true;
            waitingSearchPattern = searchPattern;
            if (!searchRunning && searchFilePaths != null)
            {
                searchRunning = true;

                // A new index, or none after a timeout, may be set while the loop runs; the loop
                // keeps the index it started with.
                string[] filePaths = searchFilePaths;
                await System.Threading.Tasks.Task.Run(() =>
                {
                    int i = 0;
                    while (i < filePaths.Length)
                    {
                        // The flag was raised before the scan started, so the first pass always
                        // takes this branch. A new pattern starts the scan over at index 0 with
                        // cleared results, and a blank pattern ends it.
                        if (newSearchPatternArrived)
                        {
                            i = 0;
                            searchPattern = waitingSearchPattern;
                            lock (collectionLockObject)
                            {
                                searchResults.Clear();
                            }
                            newSearchPatternArrived = false;
                            if (searchPattern == "")
                                break;
                        }

                        try
                        {              
                            string fname = filePaths[i].Remove(0, filePaths[i].LastIndexOf('\\') + 1);
                            if (fname.LastIndexOf('.') >= 0) //ohne Extension sich auch ignorieren, weil nur bei korrekten Files interessant
                            {
                                // The extension includes its dot, as in .txt from Song.txt. A
                                // match needs the pattern in the name and the extension in
                                // Einstellungen.FileFilter.
                                string fileExtension = fname.Remove(0, fname.LastIndexOf('.'));
                                if (HelperMethods.ContainsCaseInsensitive(fname, searchPattern) && HelperMethods.ContainsCaseInsensitive(Einstellungen.FileFilter, fileExtension))
                                {                                    
                                    lock(collectionLockObject)
                                    {                                        
                                        searchResults.Add(new FastSearchResult(filePaths[i]));
                                    }
                                }
                            }
                        }
                        catch
                        {//bei Abfragefehlern (z.B. fehlerhafter Dateiname) wird einfach weitergemacht
                        }
                        i++;

                        // The scan ends once 50 results are listed.
                        if(searchResults.Count >= 50)//begrenze Fundanzahl
                        {
                            break;
                        }
                    }
                });

                searchRunning = false;
                // A pattern typed as the loop ended at 50 matches or at the end of the index gets
                // its own loop; over an empty index the flag set above stays and the search ends.
                if (filePaths.Length > 0 && newSearchPatternArrived && waitingSearchPattern != "")
                    searchProcess(waitingSearchPattern);
            }
        }

        /// <summary>
        /// While there are results, any key selects the first one if none is selected. Otherwise Up
        /// and Down move the selection within the list bounds and are marked handled, so the text
        /// box does not also act on them.
        /// </summary>
        private void TbSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (searchResults.Count > 0)
            {
                if (lbSearchResults.SelectedIndex < 0)
                {
                    lbSearchResults.SelectedIndex = 0;
                }
                else
                {
                    if (e.Key == Key.Up)
                    {
                        e.Handled = true;
                        if (lbSearchResults.SelectedIndex > 0) { lbSearchResults.SelectedIndex--; }
                    }
                    else if (e.Key == Key.Down)
                    {
                        e.Handled = true;
                        if (lbSearchResults.SelectedIndex < searchResults.Count - 1) { lbSearchResults.SelectedIndex++; }
                    }
                }
                lbSearchResults.ScrollIntoView(lbSearchResults.SelectedItem);
            }
        }

        /// <summary>
        /// Reselects the first item whenever the selection becomes empty, so Return and
        /// double-click keep an item to open.
        /// </summary>
        private void LbSearchResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbSearchResults.SelectedIndex < 0)
            {
                lbSearchResults.SelectedIndex = 0;
                lbSearchResults.ScrollIntoView(lbSearchResults.SelectedItem);
            }
        }

        /// <summary>
        /// A double-click opens the path held in the label's tooltip in Explorer; any error is
        /// ignored.
        /// </summary>
        private void LbFolder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender != null && e.ClickCount > 1)
                {//öffne Ordner im Explorer
                    System.Diagnostics.Process.Start("explorer.exe", ((Label)sender).ToolTip.ToString());
                }
            }
            catch { }
        }

        /// <summary>
        /// Clearing the search box first also clears the results. The button stays disabled until
        /// the folder dialog and the index build are done, and the warning button then shows any
        /// index error.
        /// </summary>
        private async void BtnSelectFolder_Click(object sender, RoutedEventArgs e)
        {
            btnSelectFolder.IsEnabled = false;
            tbSearch.Text = "";
            FormsFeatures.OpenFolderDialog ofd = new FormsFeatures.OpenFolderDialog();

            if (ofd.ShowDialog("Wählen Sie einen Ordner aus, in dem Dateien schnell gesucht werden sollen. Unterordner werden automatisch berücksichtigt.", false, Einstellungen.FastSearchPath))
            {
                Einstellungen.FastSearchPath = ofd.SelectedPath;
                btnSelectFolder.ToolTip = Einstellungen.FastSearchPath;

                await CreateSearchIndex(ofd.SelectedPath);
            }

            refreshWarningBtn();

            Keyboard.Focus(tbSearch);
            btnSelectFolder.IsEnabled = true;
        }

        /// <summary>
        /// Shows the warning button with the last index error as its tooltip text, or hides the
        /// button when there is no error.
        /// </summary>
        private void refreshWarningBtn()
        {
            warningBtn.Visibility = Visibility.Collapsed;
            if (lastSearchIndexError != "")
            {
                warningBtn.Visibility = Visibility.Visible;
                siErrorToolTip.Text = lastSearchIndexError;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            lastWindowWidth = this.Width;
            lastWindowHeight = this.Height;
            lastMaximized = WindowState == System.Windows.WindowState.Maximized;
        }

        /// <summary>
        /// A double-click on a result name opens it the same way as the open button.
        /// </summary>
        private void lbFileName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 && lbSearchResults.SelectedIndex >= 0)
            {
                BtnOpen_Click(null, null);
            }
        }
    }
}
