/*
 * Steers the main window of the presenter. The list box shows the ablauf collection, and
 * selection, keys, the auto-play timer and the slide overview all end in showElement or showPage:
 * these reopen the render window if needed, render at once and then load content asynchronously.
 * shownElem records what the render window last received. Elements left behind wait in toDestroy
 * until the render window allows their content to be dropped. Window_Loaded must run first: it
 * loads Einstellungen, opens the renderer and wires the freezer, and only then does settingsLoaded
 * turn true. Compilations are read and written through Ablauf and ablImportItem, and export copies
 * the files, optionally with a relative compilation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SolreTro
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml: holds the compilation ("Ablauf") and steers the
    /// render window, the movie controls, the dialogs and the overlays.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Turns the cross-fades of the render window on and off.
        /// </summary>
        public static bool DoAnimate { get; set; } = true;

        /// <summary>
        /// This collection is the compilation. The list box is bound to it, so adding or removing
        /// here updates the list. Each element is disposed when it is removed, replaced by
        /// openAblauf or when the window closes.
        /// </summary>
        private readonly ObservableCollection<ElementBasic> ablauf = new ObservableCollection<ElementBasic>();
        /// <summary>
        /// openRenderer recreates this window whenever it is null or was closed. Each new instance
        /// gets the current cross-fade time and background from Einstellungen.
        /// </summary>
        private RenderWindow renderer;
        /// <summary>
        /// The element last shown on the render window; it need not be part of the compilation
        /// (freezer slots, logo).
        /// </summary>
        private ElementBasic shownElem;
        /// <summary>
        /// Elements shown before, whose content is dropped once the render window no longer shows
        /// them on either layer.
        /// </summary>
        private readonly List<ElementBasic> toDestroy = new List<ElementBasic>();
        /// <summary>
        /// The deck that the slide overview was prepared for.
        /// </summary>
        private MultiPageFoil gridDeck;
        /// <summary>
        /// This stays false until Window_Loaded has put the saved settings into the controls.
        /// Setting the fade combo's index raises its SelectionChanged event, which must not write
        /// back then. Window_Closing also saves nothing before this point, so a window closed early
        /// cannot overwrite the last session with an empty compilation.
        /// </summary>
        private bool settingsLoaded = false;
        /// <summary>
        /// Set while code changes the list's selection and shows the element itself.
        /// </summary>
        private bool selectingInCode = false;

        /// <summary>
        /// The timer ticks only while the auto-play toggle is on. Its interval is
        /// Einstellungen.AvInterval seconds.
        /// </summary>
        private readonly DispatcherTimer avTimer = new DispatcherTimer();
        private readonly Random avRandom = new Random();
        /// <summary>
        /// A tick awaits loading while the DispatcherTimer keeps firing, so this flag makes any
        /// overlapping tick return at once.
        /// </summary>
        private bool avTickRunning = false;

        public MainWindow()
        {
            InitializeComponent();
            lbAblauf.ItemsSource = ablauf;
            // The tick handler is hooked once here; the toggle handlers only start and stop the
            // timer.
            avTimer.Tick += AvTimer_Tick;
        }

        #region Start und Ende

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Settings come first, because the logo, the screens, the renderer's fade time and
            // background, and the controls below all read them.
            Einstellungen.LoadSettingsFromFile();
            await Einstellungen.InitLogo();
            Einstellungen.CheckWMPFallback(false);

            // The screens are read before openRenderer, which places the window on
            // Bildschirme.PresentationMonitor.
            Bildschirme.GetScreens(false);
            openRenderer();

            // This raises CmbFadeTime_SelectionChanged, which does nothing yet because
            // settingsLoaded is still false.
            cmbFadeTime.SelectedIndex = Einstellungen.CrossFadeIndex;
            tbAvInterval.Text = Einstellungen.AvInterval.ToString();
            chkAvRepeat.IsChecked = Einstellungen.AvRepeat;
            chkAvRandom.IsChecked = Einstellungen.AvRandom;
            chkAvOnlyMarked.IsChecked = Einstellungen.AvOnlyMarked;
            settingsLoaded = true;

            frzOverview.SetShowElemCallback(async elem => await showElement(elem));
            // The lambda reads shownElem when the freezer calls it, not when it is registered, so
            // a freezer action always acts on whatever is on screen at that moment.
            frzOverview.SetFreezerActionCallback(i => frzOverview.FreezerAction(shownElem, i));
            frzOverview.SetMvSnapshotCallback(movieSnapshot);
            // The three callbacks are set before InitFreezer runs.
            await frzOverview.InitFreezer();

            await SearchWindow.CreateSearchIndex(Einstellungen.FastSearchPath);

            // The last compilation is reopened only at the end, after the renderer, the freezer
            // and the search index exist.
            if (Einstellungen.StartWithLastCompilation && File.Exists(Einstellungen.LastSessionAblPath))
                await openAblauf(Einstellungen.LastSessionAblPath);
        }

        /// <summary>
        /// Creates, shows and places the render window when there is none yet or the user has
        /// closed it.
        /// </summary>
        private void openRenderer()
        {
            if (renderer != null && !renderer.IsClosed)
                return;
            // The renderer receives PlaceRenderer and the key handler, so its double click and its
            // keys are handled by this window.
            renderer = new RenderWindow(PlaceRenderer, Renderer_PreviewKeyDown, Einstellungen.CrossFadeTime, Einstellungen.RendererBackground);
            renderer.Show();
            // Placing the window right after Show means a presentation monitor that is not the
            // primary one is covered in full screen straight away.
            PlaceRenderer(false);
        }

        /// <summary>
        /// Full screen on the presentation monitor when that is not the primary one, or when full
        /// screen is forced (double click on the render window). Otherwise a normal window on the
        /// primary monitor that a double click makes full screen.
        /// </summary>
        public void PlaceRenderer(bool forceFullscreen)
        {
            GMonitor mon = Bildschirme.PresentationMonitor;
            // WindowState is reset to Normal first so that the position and size set below take
            // effect.
            renderer.WindowState = WindowState.Normal;
            if (forceFullscreen || !mon.IsPrimary)
            {
                // Only the automatic full screen on another monitor turns mouse control off. A
                // forced full screen keeps the current setting.
                if (!forceFullscreen)
                    renderer.IsMouseControlEnabled = false;
                renderer.WindowStyle = WindowStyle.None;
                renderer.ResizeMode = ResizeMode.NoResize;
                renderer.Left = mon.OffsetLeft;
                renderer.Top = mon.OffsetTop;
                renderer.Width = mon.ScaledWidth;
                renderer.Height = mon.ScaledHeight;
            }
            else
            {
                renderer.WindowStyle = WindowStyle.SingleBorderWindow;
                renderer.ResizeMode = ResizeMode.CanResize;
                // 640 by 360 is a 16:9 window, placed 40 units in from the monitor's top-left
                // corner.
                renderer.Width = 640;
                renderer.Height = 360;
                renderer.Left = mon.OffsetLeft + 40;
                renderer.Top = mon.OffsetTop + 40;
                renderer.IsMouseControlEnabled = true;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (Einstellungen.CloseSecureQuestion &&
                MessageBox.Show("Möchten Sie SolreTro wirklich beenden?", "Beenden", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                // Answering no keeps the window open, and nothing is saved or disposed.
                e.Cancel = true;
                return;
            }
            // The timer is stopped first so that no tick shows an element while the elements are
            // being disposed.
            avTimer.Stop();
            if (settingsLoaded)
            {
                saveAblauf(Einstellungen.LastSessionAblPath);
                Einstellungen.Save();
            }
            // The movie is closed before the elements are disposed.
            mvPlayer.CloseMovie(true, false);
            foreach (ElementBasic elem in ablauf)
                elem.Dispose();
            if (renderer != null && !renderer.IsClosed)
                renderer.Close();
        }

        #endregion

        #region Ablauf: Hinzufügen, Entfernen, Anzeigen

        /// <summary>
        /// Makes an element of the file by its extension and adds it to the compilation; decks
        /// load their thumbnails before the task ends. Unknown types give null.
        /// </summary>
        private async Task<ElementBasic> addFile(string path, string bezeichnung = null, bool markiert = false, int virtualRotation = 0)
        {
            // Without a given name, the element is named after its file name without extension.
            if (bezeichnung == null)
                bezeichnung = System.IO.Path.GetFileNameWithoutExtension(path);
            // The extension is lower-cased, so ".JPG" matches ".jpg".
            string ext = System.IO.Path.GetExtension(path).ToLowerInvariant();
            ElementBasic elem;
            switch (ext)
            {
                case ".bmp":
                case ".jpg":
                case ".jpeg":
                case ".png":
                    elem = new Bild(path, bezeichnung, markiert, virtualRotation);
                    break;
                case ".pdf":
                    elem = new PdfDoc(path, bezeichnung, markiert);
                    break;
                case ".ppt":
                case ".pptx":
                    elem = new PptFoils(path, bezeichnung, markiert);
                    break;
                case ".xps":
                    elem = new XpsDoc(path, bezeichnung, markiert);
                    break;
                case ".mmf":
                    elem = new RtfFoil(path, bezeichnung, markiert);
                    break;
                default:
                    // Einstellungen.VideoFormats is a semicolon list of patterns compared after
                    // trimming. For ".mp4" an entry " *.mp4 " matches. Any other extension only
                    // sets the status text and gives null, and nothing is added.
                    if (!Einstellungen.VideoFormats.Split(';').Any(f => f.Trim() == "*" + ext))
                    {
                        tbStatus.Text = "Der Dateityp " + ext + " wird nicht unterstützt: " + path;
                        return null;
                    }
                    elem = new Movie(path, bezeichnung, markiert);
                    break;
            }
            // The element is added before its thumbnails load, so its entry appears in the list at
            // once.
            ablauf.Add(elem);
            if (elem is MultiPageFoil)
                await ((MultiPageFoil)elem).LoadThumbnailsAsync(false);
            return elem;
        }

        private async void Hinzufuegen_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = Einstellungen.FileFilter;
            // Multiselect with the saved filter index. The files are then added in the dialog's
            // order, one awaited addFile each.
            dlg.FilterIndex = Einstellungen.FileFilterIndex;
            dlg.Multiselect = true;
            if (dlg.ShowDialog(this) == true)
            {
                foreach (string file in dlg.FileNames)
                    await addFile(file);
            }
        }

        /// <summary>
        /// Removes the selected element and disposes it; the render window shows black first when
        /// it still shows the element.
        /// </summary>
        private void Entfernen_Click(object sender, RoutedEventArgs e)
        {
            ElementBasic elem = lbAblauf.SelectedItem as ElementBasic;
            if (elem == null)
                return;
            // If the render window still needs this element's content, black is rendered first so
            // that the content can be disposed below.
            if (!renderer.ObjectDestroyAllowed(elem.ObjectId))
                renderer.Render(null, false);
            // The player identifies its movie by ObjectId, so a movie that is open for this
            // element is closed before disposal.
            if (mvPlayer.MovieObjectId == elem.ObjectId)
                closeMovie();
            if (shownElem == elem)
                shownElem = null;
            // The element also leaves toDestroy, so showElement never calls DestroyContent on a
            // disposed element.
            toDestroy.Remove(elem);
            ablauf.Remove(elem);
            elem.Dispose();
        }

        private async void LbAblauf_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ElementBasic elem = lbAblauf.SelectedItem as ElementBasic;
            // This is skipped while avNext selects in code, because avNext shows the element
            // itself and awaits the result. A null selection, for example after removal, shows
            // nothing.
            if (elem != null && !selectingInCode)
                await showElement(elem);
        }

        /// <summary>
        /// Selects the element at the index and shows it; outside the list nothing happens.
        /// </summary>
        private void selectAt(int index)
        {
            if (index >= 0 && index < ablauf.Count)
            {
                // Setting SelectedIndex raises SelectionChanged, which shows the element. An index
                // past either end does nothing, so stepping forward from the last element does
                // nothing.
                lbAblauf.SelectedIndex = index;
                lbAblauf.ScrollIntoView(lbAblauf.SelectedItem);
            }
        }

        /// <summary>
        /// Shows the element at once (a thumbnail where the full image is not loaded yet), then
        /// loads its content and shows that.
        /// </summary>
        private async Task showElement(ElementBasic elem)
        {
            // The previous element is queued for dropping only when it belongs to the compilation,
            // so freezer slots and the logo keep their content.
            if (shownElem != null && shownElem != elem && ablauf.Contains(shownElem) && !toDestroy.Contains(shownElem))
                toDestroy.Add(shownElem);
            // The element shown now must not be dropped, even if it was queued earlier.
            toDestroy.Remove(elem);
            shownElem = elem;
            openRenderer();

            // A movie already open for this very element keeps playing; anything else closes the
            // player.
            if (elem == null || mvPlayer.MovieObjectId != elem.ObjectId)
                closeMovie();
            // An overview prepared for another deck is closed. For a deck it can come back further
            // down unless the user closed it.
            if (gridView.Visibility == Visibility.Visible && elem != gridDeck)
                gridView.Close(false);

            // Rendering before loading gives a picture at once. Once loading has finished,
            // ReloadBlurryContent swaps in the full content.
            renderer.Render(elem, false);
            tbStatus.Text = "";
            // A deck loads only the pages around its current page; other elements load their whole
            // content.
            if (elem is MultiPageFoil)
                await ((MultiPageFoil)elem).LoadPagesAroundAsync(false, -1);
            else if (elem != null)
                await elem.LoadContentAsync(false);

            if (renderer.HasBlurryContent)
                renderer.ReloadBlurryContent();
            // While this call awaited, another call may have shown a different element. This call
            // then stops before touching the player, the overview, the status text or toDestroy.
            if (elem == null || elem != shownElem)
                return;

            if (elem is Movie)
            {
                mvPlayer.OpenMovie((Movie)elem);
                // The controls are enabled only if OpenMovie really took this movie, that is, if
                // its ObjectId now matches.
                mvPlayer.IsEnabled = mvPlayer.MovieObjectId == elem.ObjectId;
            }
            // A slide overview closed by the program rather than the user comes back for the next
            // deck.
            if (elem is MultiPageFoil && !gridView.ClosedByUser && gridView.Visibility != Visibility.Visible)
                showGridView((MultiPageFoil)elem);
            // Fehlertext goes to the status bar; the status is cleared earlier, before content
            // loads.
            tbStatus.Text = elem.Fehlertext;

            // The loop runs backwards so RemoveAt cannot shift entries not yet visited. An element
            // still on a render layer stays queued for a later call.
            for (int i = toDestroy.Count - 1; i >= 0; i--)
            {
                if (renderer.ObjectDestroyAllowed(toDestroy[i].ObjectId))
                {
                    toDestroy[i].DestroyContent();
                    toDestroy.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// The movie controls take input only while a movie is open in them.
        /// </summary>
        private void closeMovie()
        {
            mvPlayer.CloseMovie(true, false);
            mvPlayer.IsEnabled = false;
        }

        /// <summary>
        /// Shows the current page (Seite) of a deck.
        /// </summary>
        private async Task showPage(MultiPageFoil deck)
        {
            // Unlike showElement, this neither changes shownElem nor touches toDestroy; only the
            // page of the same deck changes.
            openRenderer();
            renderer.Render(deck, false);
            if (gridView.Visibility == Visibility.Visible)
                gridView.UpdateActivePage(deck.Seite);
            await deck.LoadPagesAroundAsync(false, -1);
            if (renderer.HasBlurryContent)
                renderer.ReloadBlurryContent();
            tbStatus.Text = deck.Fehlertext;
        }

        /// <summary>
        /// The next page of the shown deck, and from its last page the next element.
        /// </summary>
        private async void stepForward()
        {
            // The next element follows the list's selection, which can differ from shownElem after
            // the logo or a freezer slot. With nothing selected, SelectedIndex is -1, so the first
            // element is selected.
            MultiPageFoil deck = shownElem as MultiPageFoil;
            // Seite counts from 0. With Seitenanzahl 5, from page 4 the test 5 < 5 fails, and the
            // next element is selected.
            if (deck != null && deck.Seite + 1 < deck.Seitenanzahl)
            {
                deck.Seite++;
                await showPage(deck);
            }
            else
                selectAt(lbAblauf.SelectedIndex + 1);
        }

        private async void stepBack()
        {
            MultiPageFoil deck = shownElem as MultiPageFoil;
            // From page 0 the previous element is selected. With nothing selected the index is -2,
            // which selectAt ignores.
            if (deck != null && deck.Seite > 0)
            {
                deck.Seite--;
                await showPage(deck);
            }
            else
                selectAt(lbAblauf.SelectedIndex - 1);
        }

        private void Renderer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            handleKey(e);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Typing into a text box (the interval) keeps its keys.
            if (!(e.OriginalSource is TextBox))
                handleKey(e);
        }

        /// <summary>
        /// The keys of the main window; the render window hands its keys on to this too.
        /// </summary>
        private async void handleKey(KeyEventArgs e)
        {
            // The Control modifier is read from Keyboard, not from the event, so keys forwarded by
            // the render window are treated the same way.
            bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            // Handled is set up front and cleared only in the default branch, so keys not listed
            // here pass on to the focused control.
            e.Handled = true;
            switch (e.Key)
            {
                case Key.Right:
                case Key.PageDown:
                    stepForward();
                    break;
                case Key.Left:
                case Key.PageUp:
                    stepBack();
                    break;
                case Key.Return:
                    if (lbAblauf.SelectedItem != null)
                        await showElement((ElementBasic)lbAblauf.SelectedItem);
                    break;
                case Key.Space:
                    mvPlayer.PlayPause();
                    break;
                case Key.Delete:
                    // The click handlers are called with null sender and arguments; they use
                    // neither.
                    Entfernen_Click(null, null);
                    break;
                case Key.F5:
                    Aktualisieren_Click(null, null);
                    break;
                case Key.O:
                    if (ctrl)
                        Hinzufuegen_Click(null, null);
                    break;
                case Key.F:
                    // Ctrl+F opens the search, and F alone toggles the freezer.
                    if (ctrl)
                        Suche_Click(null, null);
                    else
                        Freezer_Click(null, null);
                    break;
                case Key.B:
                    Schwarz_Click(null, null);
                    break;
                case Key.L:
                    Logo_Click(null, null);
                    break;
                case Key.R:
                    Drehen_Click(null, null);
                    break;
                default:
                    e.Handled = false;
                    break;
            }
        }

        #endregion

        #region Render-Fenster

        private void Schwarz_Click(object sender, RoutedEventArgs e)
        {
            openRenderer();
            // Rendering null shows black. The player stays open, and only its play/pause icon is
            // refreshed.
            renderer.Render(null, false);
            mvPlayer.UpdatePlayPauseIcon();
        }

        private void Logo_Click(object sender, RoutedEventArgs e)
        {
            openRenderer();
            // The render window is opened even when no logo is loaded, but it then keeps its
            // content.
            if (Einstellungen.Logo != null)
                renderer.Render(Einstellungen.Logo, false);
            mvPlayer.UpdatePlayPauseIcon();
        }

        private void Raster_Click(object sender, RoutedEventArgs e)
        {
            renderer.AusrichtungsRaster(true);
        }

        /// <summary>
        /// Turns a shown picture clockwise by 90°.
        /// </summary>
        private void Drehen_Click(object sender, RoutedEventArgs e)
        {
            Bild img = shownElem as Bild;
            // Rotation works only while the picture is really on screen. After black or the logo,
            // RenderObjectId differs, and R does nothing.
            if (img != null && renderer.RenderObjectId == img.ObjectId)
            {
                // The angle goes in 90° steps and wraps: 270 + 90 = 360 becomes 0. It is stored on
                // the element, so importItem saves it with the compilation.
                img.VirtualRotation = (img.VirtualRotation + 90) % 360;
                renderer.SetImgRotation(img.VirtualRotation);
            }
        }

        /// <summary>
        /// Reads the shown element's file again and shows it again.
        /// </summary>
        private async void Aktualisieren_Click(object sender, RoutedEventArgs e)
        {
            // A local copy is kept because shownElem can change during the await; the element is
            // shown again only if it is still the shown one.
            ElementBasic elem = shownElem;
            if (elem != null)
            {
                await elem.RefreshAsync();
                if (elem == shownElem)
                    await showElement(elem);
            }
        }

        private void ChkUeberblenden_Click(object sender, RoutedEventArgs e)
        {
            // DoAnimate is static, so the setting holds for the render window as a whole, not per
            // element.
            DoAnimate = chkUeberblenden.IsChecked == true;
        }

        private void CmbFadeTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index changes during Window_Loaded too, and settingsLoaded keeps that change
            // from being saved back.
            if (settingsLoaded)
            {
                Einstellungen.CrossFadeIndex = cmbFadeTime.SelectedIndex;
                renderer.SetCrossFadeTime(Einstellungen.CrossFadeTime);
                Einstellungen.Save();
            }
        }

        #endregion

        #region Dialoge und Overlays

        private void Einstellungen_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is modal. Background and fade time were given to the renderer when it was
            // created, so they are pushed to it again afterwards.
            new Einstellungen { Owner = this }.ShowDialog();
            renderer.SetBackground(Einstellungen.RendererBackground);
            renderer.SetCrossFadeTime(Einstellungen.CrossFadeTime);
        }

        private void Bildschirme_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is not modal. It receives PlaceRenderer so it can move the render window
            // when the screens change.
            new Bildschirme(PlaceRenderer) { Owner = this, WindowStyle = WindowStyle.ToolWindow }.Show();
        }

        private async void Suche_Click(object sender, RoutedEventArgs e)
        {
            SearchWindow sw = new SearchWindow { Owner = this };
            if (sw.ShowDialog() == true)
            {
                // The found file is added at the end of the list and then selected, and selecting
                // shows it.
                ElementBasic elem = await addFile(sw.FileToOpen);
                if (elem != null)
                    selectAt(ablauf.IndexOf(elem));
            }
        }

        private void Eigenschaften_Click(object sender, RoutedEventArgs e)
        {
            ElementBasic elem = lbAblauf.SelectedItem as ElementBasic;
            if (elem == null)
                return;
            if (elem.Finfo.Exists)
                new Eigenschaften(elem) { Owner = this }.ShowDialog();
            else
                tbStatus.Text = "Die Datei existiert nicht: " + elem.Pfad;
        }

        private void Statistik_Click(object sender, RoutedEventArgs e)
        {
            int markedCount = 0;
            long size = 0, markedSize = 0;
            foreach (ElementBasic elem in ablauf)
            {
                // A missing file counts as an element with 0 bytes.
                long length = elem.Finfo.Exists ? elem.Finfo.Length : 0;
                size += length;
                if (elem.Markiert)
                {
                    markedCount++;
                    markedSize += length;
                }
            }
            new Statistik(ablauf.Count, markedCount, size, markedSize) { Owner = this }.ShowDialog();
        }

        private void Freezer_Click(object sender, RoutedEventArgs e)
        {
            frzOverview.Visibility = frzOverview.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Saves the movie player's frame and loads it as a picture for a freezer slot; null when
        /// the frame could not be saved.
        /// </summary>
        private async Task<Bild> movieSnapshot(string path, bool skipThumbnail)
        {
            // Nothing is loaded when the frame cannot be saved.
            if (!mvPlayer.SaveFrame(path))
                return null;
            Bild snapshot = new Bild(path, skipThumbnail);
            await snapshot.LoadContentAsync(true);
            return snapshot;
        }

        private void Folienuebersicht_Click(object sender, RoutedEventArgs e)
        {
            // This toggles the overview. Only a shown deck with at least one page gets one.
            if (gridView.Visibility == Visibility.Visible)
                gridView.Close(true);
            else if (shownElem is MultiPageFoil && ((MultiPageFoil)shownElem).Seitenanzahl > 0)
                showGridView((MultiPageFoil)shownElem);
        }

        private void showGridView(MultiPageFoil deck)
        {
            // gridDeck records which deck the overview belongs to, so page clicks and showElement
            // can check it.
            gridDeck = deck;
            gridView.PrepareView(deck);
            gridView.Visibility = Visibility.Visible;
        }

        private async void GridView_PageClick(object sender, PageClickEventArgs e)
        {
            // A click is ignored once another element has replaced the deck on screen.
            if (gridDeck != shownElem)
                return;
            gridDeck.Seite = e.PageIndex;
            await showPage(gridDeck);
            // A double click closes the overview only when Einstellungen.FoilDoubleClickEnabled
            // allows it.
            if (e.DoubleClicked && Einstellungen.FoilDoubleClickEnabled)
                gridView.Close(true);
        }

        private async void NeueFolie_Click(object sender, RoutedEventArgs e)
        {
            FoilName fn = new FoilName { Owner = this };
            fn.ShowDialog();
            // An empty name creates no foil.
            if (fn.SelectedName != "")
            {
                RtfFoil foil = (RtfFoil)await addFile(RtfFoil.CreateFoilFile(fn.SelectedName, Einstellungen.PicFormat));
                selectAt(ablauf.IndexOf(foil));
                // The foil is selected, and so shown, before the editor opens; editFoil renders it
                // again afterwards.
                editFoil(foil);
            }
        }

        private void FolieBearbeiten_Click(object sender, RoutedEventArgs e)
        {
            RtfFoil foil = lbAblauf.SelectedItem as RtfFoil;
            if (foil != null)
                editFoil(foil);
        }

        private void editFoil(RtfFoil foil)
        {
            new FoilEditor(foil) { Owner = this }.ShowDialog();
            // The foil is rendered again only if it is still what the render window shows.
            if (renderer.RenderObjectId == foil.ObjectId)
                renderer.Render(foil, false);
        }

        private void Liededitor_Click(object sender, RoutedEventArgs e)
        {
            new SongEditor().Show();
        }

        #endregion

        #region Ablauf-Dateien und Export

        /// <summary>
        /// The entry of a compilation file for the element, with the given path to its file.
        /// </summary>
        private static ablImportItem importItem(ElementBasic elem, string path)
        {
            // Only pictures carry a rotation; every other element is written with 0.
            return new ablImportItem(elem.Bezeichnung, elem.Markiert, elem is Bild ? ((Bild)elem).VirtualRotation : 0, path);
        }

        private async void AblaufOeffnen_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "SolreTro-Ablauf (*.mma)|*.mma";
            if (dlg.ShowDialog(this) == true)
                await openAblauf(dlg.FileName);
        }

        /// <summary>
        /// Replaces the compilation by the one in the file; missing files can be repaired first.
        /// </summary>
        private async Task openAblauf(string path)
        {
            List<ablImportItem> items;
            // FileNotExistDetected is read after Load, so it is reset beforehand.
            ablImportItem.ResetFNED();
            try
            {
                // A failed load shows a message and leaves the current compilation as it is.
                items = Ablauf.Load(path);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Der Ablauf konnte nicht geöffnet werden: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (ablImportItem.FileNotExistDetected)
            {
                FileReplaceWindow frw = new FileReplaceWindow(items) { Owner = this };
                frw.ShowDialog();
                // Abort keeps the old compilation. IgnoreAndCorrect drops the entries whose file
                // is still missing. Any other choice keeps every item.
                if (frw.ToDo == FileReplaceWindow.ReplaceAction.Abort)
                    return;
                if (frw.ToDo == FileReplaceWindow.ReplaceAction.IgnoreAndCorrect)
                    items = items.Where(item => item.FileExists).ToList();
            }

            // The old compilation is dropped only after the user has decided. Black is rendered
            // first, so no element on screen is disposed.
            renderer.Render(null, false);
            closeMovie();
            shownElem = null;
            toDestroy.Clear();
            // The list is emptied before its former elements are disposed, so the list box no
            // longer shows them.
            List<ElementBasic> old = ablauf.ToList();
            ablauf.Clear();
            foreach (ElementBasic elem in old)
                elem.Dispose();

            ProgressWindow pw = new ProgressWindow("Ablauf öffnen") { Owner = this };
            pw.Show();
            // Abort stops adding further items; the elements added so far stay.
            for (int i = 0; i < items.Count && !pw.Aborted; i++)
            {
                ElementBasic elem = await addFile(items[i].Path, items[i].Bezeichnung, items[i].Markiert, items[i].VirtualRotation);
                // Unsupported files give null and are not listed as errors; they only set the
                // status text.
                if (elem != null && elem.Fehlertext != "")
                    pw.AddError(elem.Bezeichnung + ": " + elem.Fehlertext);
                // Progress is reported before each item counts. With 4 items it shows 0, 25, 50
                // and 75, then 100 after the loop.
                pw.SetProgress(i * 100 / items.Count);
            }
            pw.SetProgress(100);
            pw.TryClose();
        }

        private void AblaufSpeichern_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "SolreTro-Ablauf (*.mma)|*.mma";
            if (dlg.ShowDialog(this) == true)
                saveAblauf(dlg.FileName);
        }

        private void saveAblauf(string path)
        {
            try
            {
                // Every element is saved with its full path, and its rotation if it is a picture.
                Ablauf.Save(path, ablauf.Select(elem => importItem(elem, elem.Pfad)));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Der Ablauf konnte nicht gespeichert werden: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The name of an exported file by Einstellungen.ExpMode; position counts from 1.
        /// </summary>
        private static string exportName(ElementBasic elem, int position)
        {
            // The number is padded to three digits, so position 7 gives "007_". Numbered then
            // gives "007_" plus the file name. In the modes without a number, two elements with
            // the same name map to the same target, and the later copy replaces the earlier.
            string number = position.ToString("000") + "_";
            switch (Einstellungen.ExpMode)
            {
                case Einstellungen.ExportMode.Original:
                    return elem.Finfo.Name;
                case Einstellungen.ExportMode.Numbered:
                    return number + elem.Finfo.Name;
                case Einstellungen.ExportMode.NumberedAblName:
                    return number + elem.Bezeichnung + elem.Finfo.Extension;
                default:
                    return elem.Bezeichnung + elem.Finfo.Extension;
            }
        }

        private async void Exportieren_Click(object sender, RoutedEventArgs e)
        {
            ExportDialog dlg = new ExportDialog { Owner = this };
            if (dlg.ShowDialog() != true)
                return;
            var ofd = new FormsFeatures.OpenFolderDialog();
            if (!ofd.ShowDialog("Wählen Sie den Ordner aus, in den exportiert werden soll.", true, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)))
                return;

            // Positions count among the exported elements only, so with ExportOnlyMarked the
            // numbers run without gaps.
            List<ElementBasic> elements = ablauf.Where(elem => !dlg.ExportOnlyMarked || elem.Markiert).ToList();
            var exported = new List<ablImportItem>();
            ProgressWindow pw = new ProgressWindow("Export") { Owner = this };
            pw.Show();
            for (int i = 0; i < elements.Count && !pw.Aborted; i++)
            {
                ElementBasic elem = elements[i];
                string name = exportName(elem, i + 1);
                try
                {
                    string target = ofd.SelectedPath + "\\" + name;
                    // The copy runs off the UI thread, and an existing target file is replaced.
                    await Task.Run(() => File.Copy(elem.Pfad, target, true));
                    // A camera RAW file beside a picture goes along under the exported name, except
                    // with a relative compilation, where the dialog switches the option off.
                    string cr2 = System.IO.Path.ChangeExtension(elem.Pfad, ".CR2");
                    if (Einstellungen.Cr2Merging && !Einstellungen.ExportRelAbl && elem is Bild && File.Exists(cr2))
                        await Task.Run(() => File.Copy(cr2, System.IO.Path.ChangeExtension(target, ".CR2"), true));
                    // The relative compilation records only the file name, which resolves inside
                    // the export folder.
                    exported.Add(importItem(elem, name));
                }
                catch (Exception ex)
                {
                    // A failed element is reported and left out of the relative compilation, and
                    // the export goes on with the next one.
                    pw.AddError(elem.Pfad + ": " + ex.Message);
                }
                pw.SetProgress(i * 100 / elements.Count);
            }
            // The relative compilation is written only when the export was not aborted.
            if (Einstellungen.ExportRelAbl && !pw.Aborted)
            {
                try
                {
                    Ablauf.Save(ofd.SelectedPath + "\\Ablauf.mma", exported);
                }
                catch (Exception ex)
                {
                    pw.AddError(ex.Message);
                }
            }
            pw.SetProgress(100);
            pw.TryClose();
        }

        #endregion

        #region Automatische Wiedergabe

        private void TgAutomatisch_Checked(object sender, RoutedEventArgs e)
        {
            // Starting on a deck begins at its current page.
            MultiPageFoil deck = shownElem as MultiPageFoil;
            if (deck != null)
                deck.SetNextAvImg(deck.Seite);
            // The interval is read when auto-play starts. A later change in the text box applies
            // at once through TbAvInterval_LostFocus.
            avTimer.Interval = TimeSpan.FromSeconds(Einstellungen.AvInterval);
            avTimer.Start();
        }

        private void TgAutomatisch_Unchecked(object sender, RoutedEventArgs e)
        {
            avTimer.Stop();
        }

        private void TbAvInterval_LostFocus(object sender, RoutedEventArgs e)
        {
            int seconds;
            // Only positive whole numbers are accepted. "0" or "abc" puts the saved value back
            // into the box.
            if (int.TryParse(tbAvInterval.Text, out seconds) && seconds > 0)
            {
                Einstellungen.AvInterval = seconds;
                avTimer.Interval = TimeSpan.FromSeconds(seconds);
                Einstellungen.Save();
            }
            else
                tbAvInterval.Text = Einstellungen.AvInterval.ToString();
        }

        private void AvOption_Click(object sender, RoutedEventArgs e)
        {
            // All three options are saved on every click.
            Einstellungen.AvRepeat = chkAvRepeat.IsChecked == true;
            Einstellungen.AvRandom = chkAvRandom.IsChecked == true;
            Einstellungen.AvOnlyMarked = chkAvOnlyMarked.IsChecked == true;
            Einstellungen.Save();
        }

        /// <summary>
        /// A deck goes on page by page, a movie waits until it has played once (or could not be
        /// opened), anything else goes on to the next element.
        /// </summary>
        private async void AvTimer_Tick(object sender, EventArgs e)
        {
            if (avTickRunning)
                return;
            avTickRunning = true;
            openRenderer();
            MultiPageFoil deck = shownElem as MultiPageFoil;
            if (deck != null)
            {
                // AvSeite is taken before PrepareNextAvImg. If it has not changed, the deck has no
                // further page, and the next element follows.
                int page = deck.AvSeite;
                await deck.PrepareNextAvImg();
                if (deck.AvSeite != page)
                    renderer.Render(deck, true);
                else
                    await avNext();
            }
            else if (!(shownElem is Movie) || shownElem.Fehlertext != "" || mvPlayer.OneCyclePassed)
                await avNext();
            avTickRunning = false;
        }

        /// <summary>
        /// Shows the next element to play: the following one in the list, or a random other one.
        /// With AvOnlyMarked only marked elements count. Past the end it starts again with
        /// AvRepeat, and stops without it.
        /// </summary>
        private async Task avNext()
        {
            // Candidates keep the list order; with AvOnlyMarked only marked elements are
            // candidates.
            List<ElementBasic> candidates = ablauf.Where(elem => !Einstellungen.AvOnlyMarked || elem.Markiert).ToList();
            ElementBasic next;
            if (candidates.Count == 0)
                next = null;
            else if (Einstellungen.AvRandom)
            {
                // Random play avoids the shown element when it can; a single candidate repeats
                // itself.
                List<ElementBasic> others = candidates.Where(elem => elem != shownElem).ToList();
                if (others.Count == 0)
                    others = candidates;
                next = others[avRandom.Next(others.Count)];
            }
            else
            {
                // IndexOf gives -1 when shownElem is null or not in the list, such as the logo,
                // and then the first candidate follows. With A, B, C, D where B and D are marked
                // and C is shown, D follows. From D, AvRepeat gives B; without it, auto-play
                // stops.
                int index = ablauf.IndexOf(shownElem);
                next = candidates.FirstOrDefault(elem => ablauf.IndexOf(elem) > index);
                if (next == null && Einstellungen.AvRepeat)
                    next = candidates[0];
            }
            if (next == null)
            {
                // Unchecking raises TgAutomatisch_Unchecked, which stops the timer.
                tgAutomatisch.IsChecked = false;
                return;
            }

            // The flag keeps LbAblauf_SelectionChanged from showing the element a second time,
            // unawaited, alongside the call below.
            selectingInCode = true;
            lbAblauf.SelectedItem = next;
            lbAblauf.ScrollIntoView(next);
            selectingInCode = false;
            await showElement(next);

            MultiPageFoil deck = next as MultiPageFoil;
            if (deck != null)
            {
                // For a deck, the auto-play page is reset and the next one prepared before the
                // deck is rendered.
                deck.ResetAvSeite();
                await deck.PrepareNextAvImg();
                renderer.Render(deck, true);
            }
            else if (next is Movie && next == shownElem)
                mvPlayer.PlayPause();
        }

        #endregion
    }
}
