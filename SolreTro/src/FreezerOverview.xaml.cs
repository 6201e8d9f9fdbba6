/*
 * Overlay control for four freezer slots, each shown in a Border holding either an Image for
 * pictures or a read-only RichTextBox in a Viewbox for text foils. The slot data sits in a static
 * array shared by all instances, and every slot is locked until InitFreezer loads the files named
 * in Einstellungen.FreezerPaths. The mode chosen by the Show, Add and Remove labels decides
 * whether FreezerAction stores the given element, clears the slot or hands its content to the show
 * callback. Clicking a slot border calls the freezer-action callback with its index and hides the
 * overlay, so the callbacks must be set first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Threading.Tasks;

namespace SolreTro
{
    /// <summary>
    /// Interaktionslogik für FreezerOverview.xaml
    /// </summary>
    public partial class FreezerOverview : UserControl
    {
        /// <summary>
        /// Static, so slot contents and locks are shared across instances and reachable through
        /// Frz; the four entries match the four borders.
        /// </summary>
        private static Freezer[] frz = new Freezer[] { new Freezer(), new Freezer(), new Freezer(), new Freezer() };

        private showFreezerDel showFreezerCallback;
        private movieSnapshotDel mvSnapshot;
        private freezeActionDel frzAction;
        /// <summary>
        /// Starts as Show, the enum's first value, but the label colours are only set once FrzMode
        /// is assigned.
        /// </summary>
        private FreezerMode frzMode;

        private Image[] imgsFrz;
        private Viewbox[] vbRtf;
        private Border[] bdFrz;

        public enum FreezerMode
        {
            Show,
            Add,
            Remove
        }

        public FreezerMode FrzMode
        {
            get { return frzMode; }
            set
            {
                frzMode = value;

                // Greys all three labels, then whitens the active one, so only one is highlighted.
                tbShow.Foreground = Brushes.Gray;
                tbAdd.Foreground = Brushes.Gray;
                tbRemove.Foreground = Brushes.Gray;

                switch (frzMode)
                {
                    case FreezerMode.Show:
                        {
                            tbShow.Foreground = Brushes.White;
                        } break;
                    case FreezerMode.Add:
                        {
                            tbAdd.Foreground = Brushes.White;
                        } break;
                    case FreezerMode.Remove:
                        {
                            tbRemove.Foreground = Brushes.White;
                        } break;
                }
            }
        }

        public static Freezer[] Frz
        {
            get { return FreezerOverview.frz; }
        }

        public FreezerOverview()
        {
            InitializeComponent();
            
            //setup content
            bdFrz = new Border[4];
            bdFrz[0] = bdFrz1;
            bdFrz[1] = bdFrz2;
            bdFrz[2] = bdFrz3;
            bdFrz[3] = bdFrz4;           

            imgsFrz = new Image[4];

            for (int i = 0; i < imgsFrz.Length; ++i)
            {
                imgsFrz[i] = new Image();        
                                
                // HighQuality scaling smooths bitmaps drawn at a size other than their own.
                RenderOptions.SetBitmapScalingMode(imgsFrz[i], BitmapScalingMode.HighQuality);
                bdFrz[i].Child = imgsFrz[i];
            }

            vbRtf = new Viewbox[4];

            for (int i = 0; i < vbRtf.Length; ++i)
            {
                vbRtf[i] = new Viewbox();
                // Not hit-testable, so clicks on a text preview go to the slot border below it.
                vbRtf[i].IsHitTestVisible = false;
                RichTextBox rtb = new RichTextBox();
                rtb.IsReadOnly = true;
                rtb.Cursor = Cursors.Arrow;
                rtb.Style = Application.Current.Resources["ReadOnlyRtb"] as Style;

                // An implicit Paragraph style with zero margin removes the default spacing between
                // paragraphs in the preview.
                Style ps = new Style(typeof(Paragraph));
                ps.Setters.Add(new Setter(Block.MarginProperty, new Thickness(0))); 
                
                rtb.Resources.Add(typeof(Paragraph), ps);                
                
                vbRtf[i].Child = rtb;
            }     
        }

        #region methods
        public void SetShowElemCallback(showFreezerDel showCallback)
        {
            showFreezerCallback = showCallback;
        }

        public void SetFreezerActionCallback(freezeActionDel frzActCallback)
        {
            frzAction = frzActCallback;
        }

        public void SetMvSnapshotCallback(movieSnapshotDel snapCallback)
        {
            mvSnapshot = snapCallback;
        }

        public async Task InitFreezer()
        {
            // Slot i uses FreezerPaths[i]; a slot whose file is missing, such as one marked
            // "NoValue", stays empty but is unlocked as well.
            for (int i = 0; i < Einstellungen.FreezerPaths.Length; ++i)
            {
                if (File.Exists(Einstellungen.FreezerPaths[i]))
                {
                    // Files ending in ".mmf", in any case, load as text slides, and anything else
                    // loads as an image.
                    if (Einstellungen.FreezerPaths[i].Remove(0, Einstellungen.FreezerPaths[i].LastIndexOf('.')).ToLowerInvariant() == ".mmf")
                        {
                            frz[i].FrzContent = new RtfFoil(Einstellungen.FreezerPaths[i]);
                        }
                        else
                        {
                            frz[i].FrzContent = new Bild(Einstellungen.FreezerPaths[i], true);
                            // renderFreezerPreview reads BmpImg right after this, so the load is
                            // awaited first.
                            await frz[i].FrzContent.LoadContentAsync(true);
                        }

                    //then render to the freezer
                    renderFreezerPreview(frz[i].FrzContent, i);
                }

                // This is the only place where slots are unlocked on start-up, filled or not.
                frz[i].IsLocked = false;
            }
        }

        /// <summary>
        /// Switches the border's child by element type: RtfFoil gets the text Viewbox, any other
        /// element is cast to Bild and shown in the Image, and null leaves an empty Image.
        /// </summary>
        private void renderFreezerPreview(ElementBasic elem, int frzIndex)
        {
            if (elem == null)
            {
                imgsFrz[frzIndex].Source = null;
                bdFrz[frzIndex].Child = imgsFrz[frzIndex];

                return;
            }

            if (elem is RtfFoil)
            {
                // GetRTBWidth fixes where lines wrap, and the Viewbox then scales the result to
                // fit the slot.
                bdFrz[frzIndex].Child = vbRtf[frzIndex];

                FlowDocument fd = new FlowDocument();
                fd.Background = Brushes.Black;
                fd.Foreground = Brushes.White;

                RtfFoil.FillFoilWithRtf(fd, ((RtfFoil)elem).FoilDocumentData);

                ((RichTextBox)vbRtf[frzIndex].Child).Width = ((RtfFoil)elem).GetRTBWidth();
                ((RichTextBox)vbRtf[frzIndex].Child).Document = fd;
            }
            else
            {
                //render bitmap
                bdFrz[frzIndex].Child = imgsFrz[frzIndex];
                imgsFrz[frzIndex].Source = ((Bild)elem).BmpImg;
            }

        }

        /// <summary>
        /// saveFreezer is started but not awaited, so this returns while a save may still run; the
        /// slot's lock keeps other actions on that slot out until the save ends.
        /// </summary>
        public void FreezerAction(ElementBasic elem, int frzIndex)
        {
            switch (frzMode)
            {
                case FreezerMode.Add:
                    {
                        saveFreezer(elem, frzIndex);
                    } break;
                case FreezerMode.Remove:
                    {
                        deleteFreezer(frzIndex);
                    } break;
                case FreezerMode.Show:
                    {
                        showFreezer(frzIndex);
                    } break;
            }
        }

        /// <summary>
        /// Saves an element in the passed index in the freezer pool. 
        /// If the elem is a movie, it then saves a snapshot of the movie in the index of the freezer pool
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="frzIndex"></param>
        private async Task saveFreezer(ElementBasic elem, int frzIndex)
        {
            // The lock is checked and taken before the first await, so Add, Remove or Show on this
            // slot is ignored while its save runs.
            if (!frz[frzIndex].IsLocked)
            {
                frz[frzIndex].IsLocked = true;                
                try
                {
                    if (!Directory.Exists(Einstellungen.FreezerPath))
                        Directory.CreateDirectory(Einstellungen.FreezerPath);

                    if (File.Exists(Einstellungen.FreezerPaths[frzIndex]))
                        File.Delete(Einstellungen.FreezerPaths[frzIndex]);

                    //first save the file then put it in the freezer (faster breathing time button)
                    if (elem is Movie)
                    {
                        //add a movie snapshot in the freezer slot
                        frz[frzIndex].FrzContent = await mvSnapshot(Einstellungen.FreezerPath + "\\" + 
                            DateTime.Now.ToString("HHmmss") + frzIndex.ToString() + ".png", true);
                    }
                    else
                    {
                        frz[frzIndex].FrzContent = await elem.SaveAsFreezer(frzIndex);
                    }

                    // A null result records "NoValue", the same marker deleteFreezer writes. For a
                    // movie the path is the snapshot file named from time and index, e.g. 14:05:09
                    // in slot 2 gives "1405092.png".
                    if (frz[frzIndex].FrzContent != null)
                        Einstellungen.FreezerPaths[frzIndex] = frz[frzIndex].FrzContent.Pfad;
                    else
                        Einstellungen.FreezerPaths[frzIndex] = "NoValue";

                    // Saved at once so that InitFreezer reloads the slot from this path on the
                    // next start.
                    Einstellungen.Save();

                    //then render to the freezer
                    renderFreezerPreview(frz[frzIndex].FrzContent, frzIndex);
                }
                catch (Exception ex)
                {
                    // The task is not awaited, so the failure is shown here and not lost.
                    MessageBox.Show("Der Freezer-Platz konnte nicht gespeichert werden: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // Releases the lock even when saving fails, so the slot does not stay blocked.
                    frz[frzIndex].IsLocked = false;
                }
            }
        }

        private void deleteFreezer(int frzIndex)
        {
            // Runs synchronously, so the check only matters against a save of this slot that is
            // still running.
            if (!frz[frzIndex].IsLocked)
            {
                frz[frzIndex].IsLocked = true;

                frz[frzIndex].FrzContent = null;

                if (File.Exists(Einstellungen.FreezerPaths[frzIndex]))
                    File.Delete(Einstellungen.FreezerPaths[frzIndex]);

                Einstellungen.FreezerPaths[frzIndex] = "NoValue";

                Einstellungen.Save();

                renderFreezerPreview(null, frzIndex);

                frz[frzIndex].IsLocked = false;
            }           
        }

        private void showFreezer(int frzIndex)
        {
            if (!frz[frzIndex].IsLocked)
            {
                // Passes whatever the slot holds, which is null for an empty slot.
                showFreezerCallback(frz[frzIndex].FrzContent);
            }               
        }
        #endregion

        #region events
        /// <summary>
        /// focuses this control to get key events and such
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frzOv_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Focus();
        }

        private void tbClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }

        private void tbShow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrzMode = FreezerMode.Show;
        }

        private void tbAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrzMode = FreezerMode.Add;
        }

        private void tbRemove_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrzMode = FreezerMode.Remove;
        }

        private void bdFrz1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The callback receives only the slot index, not an element.
            frzAction(0);
            this.Visibility = Visibility.Hidden;
        }

       private void bdFrz2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            frzAction(1);
            this.Visibility = Visibility.Hidden;
        }

        private void bdFrz3_MouseDown(object sender, MouseButtonEventArgs e)
        {
            frzAction(2);
            this.Visibility = Visibility.Hidden;
        }

        private void bdFrz4_MouseDown(object sender, MouseButtonEventArgs e)
        {
            frzAction(3);
            this.Visibility = Visibility.Hidden;
        }
        #endregion

        #region delegates
        public delegate void showFreezerDel(ElementBasic elem);

        /// <summary>
        /// saveFreezer calls this with the target .png path and true, and stores the returned Bild
        /// in the slot.
        /// </summary>
        public delegate Task<Bild> movieSnapshotDel(string path, bool skipThumbnail);

        public delegate void freezeActionDel(int frzIndex);
        #endregion
    }
}
