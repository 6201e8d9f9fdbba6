/*
 * Shows every thumbnail of a MultiPageFoil as a bordered tile in the wrap panel wrp, marks the
 * current page with a white border, and raises PageClick with the tile's page index and a
 * double-click flag. PrepareView builds the tiles, UpdateActivePage moves the highlight, and Close
 * hides the control, removes the tiles and keeps the slider zoom for the next PrepareView. The
 * zoom buttons, Ctrl+wheel over the scroll viewer and the wheel over RtMouseHelper all change the
 * slider value. SlZoom_ValueChanged then resizes every tile to 200 times that value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SolreTro
{
    /// <summary>
    /// Interaktionslogik für MultiPageGridView.xaml
    /// </summary>
    public partial class MultiPageGridView : UserControl
    {
        public event PageClickEventHandler PageClick;
        public delegate void PageClickEventHandler(object sender, PageClickEventArgs e);

        public bool ClosedByUser
        {
            get
            {
                return closedByUser;
            }
        }
        /// <summary>
        /// Zoom factor for new tiles, copied from the slider on every Close. Tile width is 200
        /// times this value.
        /// </summary>
        private double defaultZoom = 1;//Zoomlevel
        /// <summary>
        /// Starts true and is only changed by Close.
        /// </summary>
        private bool closedByUser = true;

        public MultiPageGridView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Adds tiles without removing existing ones, so it relies on Close having cleared wrp
        /// before the next call.
        /// </summary>
        public void PrepareView(MultiPageFoil mpf)
        {
            for (int i = 0; i < mpf.Seitenanzahl; i++)
            {
                System.Windows.Controls.Border bd = new System.Windows.Controls.Border();

                Image img = new Image();
                RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.LowQuality);
                img.Source = mpf.GetFoilThumbnail(i);
                img.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                img.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                img.Margin = new Thickness(1);

                bd.BorderThickness = new Thickness(2);
                // The tile's page index, read back in Bd_MouseDown. Tiles are added in page order,
                // so child index equals page index, which UpdateActivePage relies on.
                bd.Tag = i;
                // Removes the dashed keyboard-focus rectangle so only the white border marks the
                // current page.
                bd.FocusVisualStyle = null;
                if (i == mpf.Seite)
                    bd.BorderBrush = System.Windows.Media.Brushes.White;
                else
                    bd.BorderBrush = System.Windows.Media.Brushes.Transparent;
                bd.Child = img;
                bd.Width = 200 * defaultZoom;
                bd.Margin = new Thickness(4);
                bd.MouseDown += Bd_MouseDown;
                this.wrp.Children.Add(bd);

                //Jetziges Bild sichtbar machen
                if (i == mpf.Seite)
                    bd.BringIntoView();
            }
        }

        private void Bd_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // ClickCount 2 marks the click as a double click in the event arguments. No event is
            // raised when nobody subscribed.
            int pageIndex = Convert.ToInt32(((System.Windows.Controls.Border)sender).Tag);//Tag enthält Index
                                                                                           // To raise an event you invoke the event handler delegate passing in the sender and the event arguments
            if (PageClick != null)
                PageClick(this, new PageClickEventArgs(pageIndex, e.ClickCount == 2));
        }

        /// <summary>
        /// A click on the background outside the tiles hides the overview as a user action.
        /// </summary>
        private void BdGridView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close(true);
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Zooms only while Ctrl is held. Marking the event handled then stops the wheel from
            // also scrolling; without Ctrl the viewer scrolls normally.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
            {
                if (e.Delta > 0)
                    this.BdZoomIn_MouseDown(null, null);
                else
                    this.BdZoomOut_MouseDown(null, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Aktualisiert die aktuelle Seite
        /// </summary>
        /// <param name="page"></param>
        public void UpdateActivePage(int page)
        {
            // Without the pin setting, a page change closes the overview instead of moving the
            // highlight.
            if (!Einstellungen.PinFoilOverview)
            {
                this.Close(true);
                return;
            }
            for (int i = 0; i < this.wrp.Children.Count; i++)
            {
                ((System.Windows.Controls.Border)this.wrp.Children[i]).BorderBrush = System.Windows.Media.Brushes.Transparent;
            }
            // page is used directly as a child index, so it must be below the number of tiles
            // built by PrepareView.
            System.Windows.Controls.Border bd = ((System.Windows.Controls.Border)this.wrp.Children[page]);
            bd.BorderBrush = System.Windows.Media.Brushes.White;
            bd.BringIntoView();
        }

        /// <summary>
        /// Versteckt dieses Element
        /// </summary>
        public void Close(bool closedByUser)
        {
            // The caller's flag is kept only when the global pin setting is on; otherwise the
            // close always counts as by the user.
            if (Einstellungen.GlobalPinFoilOverview)
                this.closedByUser = closedByUser;
            else
                this.closedByUser = true;
            // Keeps the zoom so tiles built by the next PrepareView get the same width.
            defaultZoom = this.slZoom.Value;
            this.Visibility = Visibility.Hidden;
            // Removing the tiles drops the references to the thumbnails; PrepareView rebuilds them
            // from scratch.
            this.wrp.Children.Clear();
        }

        private void SlZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while the XAML is still loading, before wrp is assigned. An
            // empty panel has nothing to resize.
            if (this.wrp != null && this.wrp.Children.Count > 0)
            {
                foreach (Border bd in this.wrp.Children)
                    bd.Width = 200 * slZoom.Value;
            }
        }

        private void BdZoomOut_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Steps by 0.1, or by 0.01 with Shift, and clamps at the minimum. For example, with
            // value 0.55, minimum 0.5 and step 0.1, 0.55 is not above 0.6, so the value snaps to
            // 0.5.
            double step = 0.1;
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                step = 0.01;
            }
            if (slZoom.Value > slZoom.Minimum + step)
                slZoom.Value -= step;
            else
            {
                slZoom.Value = slZoom.Minimum;
            }
        }
        /// <summary>
        /// Mirrors the zoom-out handler: it steps up by 0.1, or 0.01 with Shift, and snaps to the
        /// maximum once within one step of it.
        /// </summary>
        private void BdZoomIn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            double step = 0.1;
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                step = 0.01;
            }
            if (slZoom.Value < slZoom.Maximum - step)
                slZoom.Value += step;
            else
            {
                slZoom.Value = slZoom.Maximum;
            }
        }

        /// <summary>
        /// Unlike the scroll viewer handler, the wheel zooms here without Ctrl and is always marked
        /// handled.
        /// </summary>
        private void RtMouseHelper_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
                this.BdZoomIn_MouseDown(null, null);
            else
                this.BdZoomOut_MouseDown(null, null);
            e.Handled = true;
        }
    }

    /// <summary>
    /// Immutable carrier for the clicked page index and whether the click was a double click.
    /// </summary>
    public class PageClickEventArgs
    {
        private int pageIndex = -1;
        private bool doubleClicked;
        public PageClickEventArgs(int pageIndex, bool doubleClicked)
        {
            this.pageIndex = pageIndex;
            this.doubleClicked = doubleClicked;
        }
        public int PageIndex
        {
            get
            {
                return pageIndex;
            }
        }

        public bool DoubleClicked
        {
            get
            {
                return doubleClicked;
            }
        }
    }
}
