/*
 * Shows one presentation element at a time (a bitmap, a page of a multi-page foil, an RTF document
 * or a movie) on two stacked layers, and crossfades between them. Render picks renderImg,
 * renderRtf or renderMovie by element type. Each of these either loads the layer named by
 * renderOnImg1 and starts that layer's storyboard, or swaps content in place on the other layer.
 * Storyboard_Completed then empties the layer renderOnImg1 names and releases the animation lock.
 * Elements whose full image or media is not ready are kept in blurryContent so ReloadBlurryContent
 * can draw them later. The window also reports which object ids it still uses, and passes keys and
 * clicks to the two constructor callbacks. One second after start it asks to be placed again
 * whenever it sits off a separate presentation monitor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using ScreenInfo;

namespace SolreTro{
    /// <summary>
    /// Interaktionslogik für RenderWindow.xaml
    /// </summary>
    public partial class RenderWindow : Window
    {
        /// <summary>
        /// True once Window_Closing has run; Render then does nothing, and no code in this class
        /// sets it back to false.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                return isClosed;
            }
        }
        /// <summary>
        /// Object id of the element most recently given to Render, or -1 before the first call and
        /// after Render(null).
        /// </summary>
        public int RenderObjectId
        {
            get { return renderObjectId; }
        }
        /// <summary>
        /// Page index shown for a MultiPageFoil (AvSeite or Seite, as chosen in Render); -1 for
        /// every other element type and for null.
        /// </summary>
        public int RenderSeite
        {
            get { return renderSeite; }
        }
        public bool IsMouseControlEnabled
        {
            get {
                return isMouseControlEnabled;
            }
            set {
                // Setting this property, even to its current value, clears
                // isDoubleClickFullscreen, so a fullscreen entered by double click is then no
                // longer left by Escape or a single click.
                isDoubleClickFullscreen = false;
                isMouseControlEnabled = value;
            }
        }
        public bool HasBlurryContent
        {
            get
            {
                // Render sets blurryContent and only ReloadBlurryContent clears it, so this stays
                // true until that method runs.
                return blurryContent != null;
            }
        }
        /// <summary>
        /// -1 means no element; changed only through setRenderObjectId, which moves the old value
        /// to lastRenderObjectId.
        /// </summary>
        private int renderObjectId = -1;
        /// <summary>
        /// Previous distinct render id, which ObjectDestroyAllowed also protects; it changes only
        /// when the current id changes to a different value.
        /// </summary>
        private int lastRenderObjectId = -1;
        /// <summary>
        /// Page chosen by Render for multi-page foils; ReloadBlurryContent reuses it to fetch the
        /// full page image.
        /// </summary>
        private int renderSeite = -1;
        private placeRendererDel placeRendererCallback;
        private previewKeyDownDel previewKeyDownCallback;
        private bool isClosed;
        private bool isMouseControlEnabled;
        private bool isDoubleClickFullscreen;
        /// <summary>
        /// False for the first second after construction (see delayLocEnabled), during which
        /// Window_LocationChanged ignores every move.
        /// </summary>
        private bool locControlEnabled;
        /// <summary>
        /// Names the layer the next crossfade loads: true means layer 1 (renderImg1, rtbViewBox1,
        /// movieView1, movieImg1) with cOver1, false means layer 2 with cOver2. Each fade flips it.
        /// In-place updates and SetImgRotation write to the layer it does not name.
        /// </summary>
        private bool renderOnImg1;
        /// <summary>
        /// Storyboards from the window resources; cOver1 is started when layer 1 receives new
        /// content, cOver2 for layer 2, and SetCrossFadeTime edits both.
        /// </summary>
        Storyboard cOver1;
        Storyboard cOver2;
        /// <summary>
        /// Set when a storyboard starts and cleared 50 ms after Storyboard_Completed; while it is
        /// set, the render methods update in place instead of starting another fade.
        /// </summary>
        private bool animationRunning;
        /// <summary>
        /// Time of the last renderImg, renderRtf or renderMovie call; a call within 200 ms of it is
        /// handled in place without a fade.
        /// </summary>
        private DateTime lastCall;
        private bool isInRtfMode;
        /// <summary>
        /// Attached to rtbView1 and rtbView2 for the window's lifetime; renderRtf refills these
        /// documents rather than replacing them.
        /// </summary>
        private FlowDocument foil1, foil2;
        /// <summary>
        /// Element whose full image, page image or opened media was missing when rendered. It may
        /// no longer be on screen, in which case ReloadBlurryContent just drops it.
        /// </summary>
        private ElementBasic blurryContent;
        /// <summary>
        /// Opened movie shown by the last Render call; the next Render pauses it unless the same
        /// object is rendered again.
        /// </summary>
        private Movie lastMovie;
        /// <summary>
        /// Held for the one second a location check waits, so moves during that time start no
        /// second check.
        /// </summary>
        private bool locControlLocked;

        /// <summary>
        /// forceFullscreen is true only from a double click in Window_MouseDown; every other call
        /// in this class passes false.
        /// </summary>
        public delegate void placeRendererDel(bool forceFullscreen);
        public delegate void previewKeyDownDel(object sender, System.Windows.Input.KeyEventArgs e);

        /// <summary>
        /// callBack becomes placeRendererCallback and callbackKeys becomes previewKeyDownCallback;
        /// crossFadeTime and background go straight to SetCrossFadeTime and SetBackground.
        /// </summary>
        public RenderWindow(placeRendererDel callBack, previewKeyDownDel callbackKeys, KeyTime crossFadeTime, Brush background)
        {
            // Must run first: every named element and both storyboard resources used below come
            // from the XAML it loads.
            InitializeComponent();
            locControlEnabled = false;
            // HighQuality scaling makes WPF smooth bitmaps that are scaled to the window on both
            // image layers.
            RenderOptions.SetBitmapScalingMode(renderImg1, BitmapScalingMode.HighQuality);
            RenderOptions.SetBitmapScalingMode(renderImg2, BitmapScalingMode.HighQuality);
            // Each rich-text view gets its own FlowDocument with a transparent background and
            // white text, so the window background shows behind RTF foils.
            foil1 = new FlowDocument();
            foil1.Background = Brushes.Transparent;
            foil1.Foreground = Brushes.White;
            rtbView1.Document = foil1;
            foil2 = new FlowDocument();
            foil2.Background = Brushes.Transparent;
            foil2.Foreground = Brushes.White;
            rtbView2.Document = foil2;
            AusrichtungsRaster(false);
            isClosed = false;
            isMouseControlEnabled = false;
            isDoubleClickFullscreen = false;
            placeRendererCallback = callBack;
            previewKeyDownCallback = callbackKeys;
            // Both storyboards must be read before SetCrossFadeTime, which indexes their key
            // frames and would fail on null.
            cOver1 = (Storyboard)this.Resources["cOverAnimation1"];
            cOver2 = (Storyboard)this.Resources["cOverAnimation2"];
            // lastCall starts at construction, so a render within 200 ms of creating the window
            // skips the fade.
            lastCall = DateTime.Now;
            SetBackground(background);
            SetCrossFadeTime(crossFadeTime);
            // Not awaited: the constructor returns at once, and location checking starts one
            // second later.
            delayLocEnabled(1000);
        }

        /// <summary>
        /// Only rasterFrame is tested. rasterHorizontal and rasterVertical are always switched
        /// together with it, so its state stands for all three.
        /// </summary>
        public void AusrichtungsRaster(bool Active){
            if (Active)
            {
                // The visibility checks make a repeated call with the same value change nothing.
                if (rasterFrame.Visibility == Visibility.Collapsed)
                {
                    rasterFrame.Visibility = Visibility.Visible;
                    rasterHorizontal.Visibility = Visibility.Visible;
                    rasterVertical.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (rasterFrame.Visibility == Visibility.Visible)
                {
                    rasterFrame.Visibility = Visibility.Collapsed;
                    rasterHorizontal.Visibility = Visibility.Collapsed;
                    rasterVertical.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Returns false for the current and the previous distinct render id, true for any other.
        /// Example: rendering id 5 then 7 protects 7 and 5; rendering 9 next makes 5 free again.
        /// After Render(null) the current id is -1 and the id shown before it stays protected.
        /// </summary>
        public bool ObjectDestroyAllowed(int objectId){
            if (objectId != renderObjectId && objectId != lastRenderObjectId)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Drops both image sources and marks the window closed, so later Render calls are ignored.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e){
            renderImg1.Source = null;
            renderImg2.Source = null;
            isClosed = true;
        }

        /// <summary>
        /// Equal ids are skipped, so rendering the same object twice keeps the older id in
        /// lastRenderObjectId. Example: ids 3, 4, 4 leave current 4 and last 3.
        /// </summary>
        private void setRenderObjectId(int newId)
        {
            if(this.renderObjectId != newId)
            {
                lastRenderObjectId = this.renderObjectId;
                this.renderObjectId = newId;
            }
        }
        /// <summary>
        /// Shows image (null empties the layer) rotated by virtualRotation degrees. It fades into
        /// the layer named by renderOnImg1 only when MainWindow.DoAnimate is on, no fade is running
        /// and more than 200 ms passed since the last call; otherwise it replaces the other layer's
        /// content in place.
        /// </summary>
        private void renderImg(ImageSource image, int virtualRotation)
        {
            if (MainWindow.DoAnimate && !animationRunning)
            {
                // Example: calls at 0 ms and 150 ms; the second sees 150, not over 200, and
                // updates in place. A third call at 400 ms sees 250 and fades, provided
                // animationRunning has been reset by then.
                if ((DateTime.Now - lastCall).TotalMilliseconds > 200)
                {
                    // Text and movie surfaces of layer 1 are collapsed so only renderImg1 shows as
                    // the fade runs.
                    if (renderOnImg1)
                    {
                        if (rtbViewBox1.Visibility == System.Windows.Visibility.Visible)
                            rtbViewBox1.Visibility = System.Windows.Visibility.Collapsed;
                        if (movieView1.Visibility == System.Windows.Visibility.Visible)
                            movieView1.Visibility = System.Windows.Visibility.Collapsed;
                        if (movieImg1.Visibility == System.Windows.Visibility.Visible)
                            movieImg1.Visibility = System.Windows.Visibility.Collapsed;
                        renderImg1.Source = image;
                        // A rotation of 0 removes the transform instead of storing a zero-degree
                        // one.
                        if (virtualRotation != 0)
                            renderImg1.LayoutTransform = new RotateTransform(virtualRotation);
                        else
                            renderImg1.LayoutTransform = null;
                        // Flipped before the fade starts, so the next render and
                        // Storyboard_Completed address the other layer.
                        renderOnImg1 = false;
                        animationRunning = true;
                        cOver1.Begin();
                    }
                    else
                    {
                        if (rtbViewBox2.Visibility == System.Windows.Visibility.Visible)
                            rtbViewBox2.Visibility = System.Windows.Visibility.Collapsed;
                        if (movieView2.Visibility == System.Windows.Visibility.Visible)
                            movieView2.Visibility = System.Windows.Visibility.Collapsed;
                        if (movieImg2.Visibility == System.Windows.Visibility.Visible)
                            movieImg2.Visibility = System.Windows.Visibility.Collapsed;
                        renderImg2.Source = image;
                        if (virtualRotation != 0)
                            renderImg2.LayoutTransform = new RotateTransform(virtualRotation);
                        else
                            renderImg2.LayoutTransform = null;
                        renderOnImg1 = true;
                        animationRunning = true;
                        cOver2.Begin();
                    }
                }
                else
                {
                    // Too soon after the last call: the image replaces the content of the layer
                    // renderOnImg1 does not name, with no animation, and renderOnImg1 keeps its
                    // value.
                    if (renderOnImg1)
                    {
                        if (rtbViewBox2.Visibility == System.Windows.Visibility.Visible)
                            rtbViewBox2.Visibility = System.Windows.Visibility.Collapsed;
                        if (movieView2.Visibility == System.Windows.Visibility.Visible)
                            movieView2.Visibility = System.Windows.Visibility.Collapsed;
                        if (movieImg2.Visibility == System.Windows.Visibility.Visible)
                            movieImg2.Visibility = System.Windows.Visibility.Collapsed;
                        renderImg2.Source = image;
                        // Both video drawings lose their MediaPlayer, including the layer not
                        // written here, while only this layer's VLC binding is cleared.
                        aVideoDrawing1.Player = null;
                        aVideoDrawing2.Player = null;
                        BindingOperations.ClearBinding(movieImg2, Image.SourceProperty);
                        if (virtualRotation != 0)
                            renderImg2.LayoutTransform = new RotateTransform(virtualRotation);
                        else
                            renderImg2.LayoutTransform = null;
                    }
                    else
                    {
                        if (rtbViewBox1.Visibility == System.Windows.Visibility.Visible)
                            rtbViewBox1.Visibility = System.Windows.Visibility.Collapsed;
                        if (movieView1.Visibility == System.Windows.Visibility.Visible)
                            movieView1.Visibility = System.Windows.Visibility.Collapsed;
                        if (movieImg1.Visibility == System.Windows.Visibility.Visible)
                            movieImg1.Visibility = System.Windows.Visibility.Collapsed;
                        renderImg1.Source = image;
                        aVideoDrawing1.Player = null;
                        aVideoDrawing2.Player = null;
                        BindingOperations.ClearBinding(movieImg1, Image.SourceProperty);
                        if (virtualRotation != 0)
                            renderImg1.LayoutTransform = new RotateTransform(virtualRotation);
                        else
                            renderImg1.LayoutTransform = null;
                    }
                }
            }
            else
            {
                // Same in-place replacement as above, used when animation is off or a fade is
                // still running.
                if (renderOnImg1)
                {
                    if (rtbViewBox2.Visibility == System.Windows.Visibility.Visible)
                        rtbViewBox2.Visibility = System.Windows.Visibility.Collapsed;
                    if (movieView2.Visibility == System.Windows.Visibility.Visible)
                        movieView2.Visibility = System.Windows.Visibility.Collapsed;
                    if (movieImg2.Visibility == System.Windows.Visibility.Visible)
                        movieImg2.Visibility = System.Windows.Visibility.Collapsed;
                    renderImg2.Source = image;
                    aVideoDrawing1.Player = null;
                    aVideoDrawing2.Player = null;
                    BindingOperations.ClearBinding(movieImg2, Image.SourceProperty);
                    if (virtualRotation != 0)
                        renderImg2.LayoutTransform = new RotateTransform(virtualRotation);
                    else
                        renderImg2.LayoutTransform = null;
                }
                else
                {
                    if (rtbViewBox1.Visibility == System.Windows.Visibility.Visible)
                        rtbViewBox1.Visibility = System.Windows.Visibility.Collapsed;
                    if (movieView1.Visibility == System.Windows.Visibility.Visible)
                        movieView1.Visibility = System.Windows.Visibility.Collapsed;
                    if (movieImg1.Visibility == System.Windows.Visibility.Visible)
                        movieImg1.Visibility = System.Windows.Visibility.Collapsed;
                    renderImg1.Source = image;
                    aVideoDrawing1.Player = null;
                    aVideoDrawing2.Player = null;
                    BindingOperations.ClearBinding(movieImg1, Image.SourceProperty);
                    if (virtualRotation != 0)
                        renderImg1.LayoutTransform = new RotateTransform(virtualRotation);
                    else
                        renderImg1.LayoutTransform = null;
                }
            }
            // Updated on every path, so a steady run of calls less than 200 ms apart never fades.
            lastCall = DateTime.Now;
        }
        /// <summary>
        /// Same choice between fade and in-place update as renderImg. Here the target layer shows
        /// the RTF text of foilData in its own FlowDocument at the given width, and its image
        /// source is cleared instead of set.
        /// </summary>
        private void renderRtf(string foilData, int width)
        {
            if (MainWindow.DoAnimate && !animationRunning)
            {
                if ((DateTime.Now - lastCall).TotalMilliseconds > 200)
                {
                    if (renderOnImg1)
                    {
                        renderImg1.Source = null;
                        rtbView1.Width = width;
                        RtfFoil.FillFoilWithRtf(foil1, foilData);
                        // The text view box is shown and both movie surfaces are hidden;
                        // renderImg1 keeps its visibility but now has no source.
                        if (rtbViewBox1.Visibility == System.Windows.Visibility.Collapsed)
                            rtbViewBox1.Visibility = System.Windows.Visibility.Visible;
                        if (movieView1.Visibility == System.Windows.Visibility.Visible)
                            movieView1.Visibility = System.Windows.Visibility.Collapsed;
                        if (movieImg1.Visibility == System.Windows.Visibility.Visible)
                            movieImg1.Visibility = System.Windows.Visibility.Collapsed;
                        renderOnImg1 = false;
                        animationRunning = true;
                        cOver1.Begin();
                    }
                    else
                    {
                        renderImg2.Source = null;
                        rtbView2.Width = width;
                        RtfFoil.FillFoilWithRtf(foil2, foilData);
                        if (rtbViewBox2.Visibility == System.Windows.Visibility.Collapsed)
                            rtbViewBox2.Visibility = System.Windows.Visibility.Visible;
                        if (movieView2.Visibility == System.Windows.Visibility.Visible)
                            movieView2.Visibility = System.Windows.Visibility.Collapsed;
                        if (movieImg2.Visibility == System.Windows.Visibility.Visible)
                            movieImg2.Visibility = System.Windows.Visibility.Collapsed;
                        renderOnImg1 = true;
                        animationRunning = true;
                        cOver2.Begin();
                    }
                }
                else
                {
                    // In place, as in renderImg: both drawings lose their players and this layer's
                    // VLC binding is cleared before the text is loaded.
                    if (renderOnImg1)
                    {
                        renderImg2.Source = null;
                        aVideoDrawing1.Player = null;
                        aVideoDrawing2.Player = null;
                        BindingOperations.ClearBinding(movieImg2, Image.SourceProperty);
                        rtbView2.Width = width;
                        RtfFoil.FillFoilWithRtf(foil2, foilData);
                        if (rtbViewBox2.Visibility == System.Windows.Visibility.Collapsed)
                            rtbViewBox2.Visibility = System.Windows.Visibility.Visible;
                        if (movieView2.Visibility == System.Windows.Visibility.Visible)
                            movieView2.Visibility = System.Windows.Visibility.Collapsed;
                        if (movieImg2.Visibility == System.Windows.Visibility.Visible)
                            movieImg2.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        renderImg1.Source = null;
                        aVideoDrawing1.Player = null;
                        aVideoDrawing2.Player = null;
                        BindingOperations.ClearBinding(movieImg1, Image.SourceProperty);
                        rtbView1.Width = width;
                        RtfFoil.FillFoilWithRtf(foil1, foilData);
                        if (rtbViewBox1.Visibility == System.Windows.Visibility.Collapsed)
                            rtbViewBox1.Visibility = System.Windows.Visibility.Visible;
                        if (movieView1.Visibility == System.Windows.Visibility.Visible)
                            movieView1.Visibility = System.Windows.Visibility.Collapsed;
                        if (movieImg1.Visibility == System.Windows.Visibility.Visible)
                            movieImg1.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            else
            {
                // Same in-place update, used when animation is off or a fade is still running.
                if (renderOnImg1)
                {
                    renderImg2.Source = null;
                    aVideoDrawing1.Player = null;
                    aVideoDrawing2.Player = null;
                    BindingOperations.ClearBinding(movieImg2, Image.SourceProperty);
                    rtbView2.Width = width;
                    RtfFoil.FillFoilWithRtf(foil2, foilData);
                    if (rtbViewBox2.Visibility == System.Windows.Visibility.Collapsed)
                        rtbViewBox2.Visibility = System.Windows.Visibility.Visible;
                    if (movieView2.Visibility == System.Windows.Visibility.Visible)
                        movieView2.Visibility = System.Windows.Visibility.Collapsed;
                    if (movieImg2.Visibility == System.Windows.Visibility.Visible)
                        movieImg2.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    renderImg1.Source = null;
                    aVideoDrawing1.Player = null;
                    aVideoDrawing2.Player = null;
                    BindingOperations.ClearBinding(movieImg1, Image.SourceProperty);
                    rtbView1.Width = width;
                    RtfFoil.FillFoilWithRtf(foil1, foilData);
                    if (rtbViewBox1.Visibility == System.Windows.Visibility.Collapsed)
                        rtbViewBox1.Visibility = System.Windows.Visibility.Visible;
                    if (movieView1.Visibility == System.Windows.Visibility.Visible)
                        movieView1.Visibility = System.Windows.Visibility.Collapsed;
                    if (movieImg1.Visibility == System.Windows.Visibility.Visible)
                        movieImg1.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            lastCall = DateTime.Now;
        }
        /// <summary>
        /// Movies use one of two surfaces on a layer. VLC output is bound to movieImg through the
        /// player's VideoSource. A MediaPlayer instead feeds the VideoDrawing inside movieView.
        /// Where a movie replaces the visible one in place, the other surface of that layer is
        /// released and hidden, so a movie of the other engine cannot cover it.
        /// </summary>
        private void renderMovie(Movie mv)
        {
            // Same choice between fade and in-place update as renderImg, based on DoAnimate,
            // animationRunning and the 200 ms gap.
            if (MainWindow.DoAnimate && !animationRunning)
            {
                if ((DateTime.Now - lastCall).TotalMilliseconds > 200)
                {
                    if (renderOnImg1)
                    {
                        if (rtbViewBox1.Visibility == System.Windows.Visibility.Visible)
                            rtbViewBox1.Visibility = System.Windows.Visibility.Collapsed;
                        // In the fade path surfaces are only switched on, never off, and no source
                        // on the target layer is cleared here. After each fade,
                        // Storyboard_Completed empties the layer renderOnImg1 then names.
                        if (movieView1.Visibility == System.Windows.Visibility.Collapsed && !mv.UsesVLC)
                            movieView1.Visibility = System.Windows.Visibility.Visible;
                        if (movieImg1.Visibility == System.Windows.Visibility.Collapsed && mv.UsesVLC)
                            movieImg1.Visibility = System.Windows.Visibility.Visible;
                        // For VLC, movieImg1 takes its Source through a binding to the VideoSource
                        // property of mv.VLCPlayer.
                        if (mv.UsesVLC)
                            movieImg1.SetBinding(Image.SourceProperty, new Binding("VideoSource") { Source = mv.VLCPlayer });
                        else
                        {
                            MediaPlayer mp = mv.MPlayer;
                            // The video rectangle takes the natural video size reported by the
                            // MediaPlayer before the player is attached.
                            rectVideo1.Height = mp.NaturalVideoHeight;
                            rectVideo1.Width = mp.NaturalVideoWidth;
                            aVideoDrawing1.Player = mp;
                        }
                        // Flipped before the fade starts, as in renderImg.
                        renderOnImg1 = false;
                        animationRunning = true;
                        cOver1.Begin();
                    }
                    else
                    {
                        if (rtbViewBox2.Visibility == System.Windows.Visibility.Visible)
                            rtbViewBox2.Visibility = System.Windows.Visibility.Collapsed;
                        if (movieView2.Visibility == System.Windows.Visibility.Collapsed && !mv.UsesVLC)
                            movieView2.Visibility = System.Windows.Visibility.Visible;
                        if (movieImg2.Visibility == System.Windows.Visibility.Collapsed && mv.UsesVLC)
                            movieImg2.Visibility = System.Windows.Visibility.Visible;
                        if (mv.UsesVLC)
                            movieImg2.SetBinding(Image.SourceProperty, new Binding("VideoSource") { Source = mv.VLCPlayer });
                        else
                        {
                            MediaPlayer mp = mv.MPlayer;
                            rectVideo2.Height = mp.NaturalVideoHeight;
                            rectVideo2.Width = mp.NaturalVideoWidth;
                            aVideoDrawing2.Player = mp;
                        }
                        renderOnImg1 = true;
                        animationRunning = true;
                        cOver2.Begin();
                    }
                }
                else
                {
                    // In place: both movie surfaces of this layer get explicit visibility, so only
                    // the one matching the movie's engine shows.
                    if (renderOnImg1)
                    {
                        if (rtbViewBox2.Visibility == System.Windows.Visibility.Visible)
                            rtbViewBox2.Visibility = System.Windows.Visibility.Collapsed;
                        movieView2.Visibility = mv.UsesVLC ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                        movieImg2.Visibility = mv.UsesVLC ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                        if (mv.UsesVLC)
                        {
                            // The surface of the unused engine on this layer loses its source.
                            aVideoDrawing2.Player = null;
                            movieImg2.SetBinding(Image.SourceProperty, new Binding("VideoSource") { Source = mv.VLCPlayer });
                        }
                        else
                        {
                            BindingOperations.ClearBinding(movieImg2, Image.SourceProperty);
                            MediaPlayer mp = mv.MPlayer;
                            rectVideo2.Height = mp.NaturalVideoHeight;
                            rectVideo2.Width = mp.NaturalVideoWidth;
                            aVideoDrawing2.Player = mp;
                        }
                        // The other layer's MediaPlayer and VLC binding are dropped and this
                        // layer's still image is cleared, so only the movie remains visible.
                        aVideoDrawing1.Player = null;
                        BindingOperations.ClearBinding(movieImg1, Image.SourceProperty);
                        renderImg2.Source = null;
                    }
                    else
                    {
                        if (rtbViewBox1.Visibility == System.Windows.Visibility.Visible)
                            rtbViewBox1.Visibility = System.Windows.Visibility.Collapsed;
                        movieView1.Visibility = mv.UsesVLC ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                        movieImg1.Visibility = mv.UsesVLC ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                        if (mv.UsesVLC)
                        {
                            aVideoDrawing1.Player = null;
                            movieImg1.SetBinding(Image.SourceProperty, new Binding("VideoSource") { Source = mv.VLCPlayer });
                        }
                        else
                        {
                            BindingOperations.ClearBinding(movieImg1, Image.SourceProperty);
                            MediaPlayer mp = mv.MPlayer;
                            rectVideo1.Height = mp.NaturalVideoHeight;
                            rectVideo1.Width = mp.NaturalVideoWidth;
                            aVideoDrawing1.Player = mp;
                        }
                        renderImg1.Source = null;
                        BindingOperations.ClearBinding(movieImg2, Image.SourceProperty);
                        aVideoDrawing2.Player = null;
                    }
                }
            }
            else
            {
                // Same in-place movie update, used when animation is off or a fade is still
                // running.
                if (renderOnImg1)
                {
                    if (rtbViewBox2.Visibility == System.Windows.Visibility.Visible)
                        rtbViewBox2.Visibility = System.Windows.Visibility.Collapsed;
                    movieView2.Visibility = mv.UsesVLC ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                    movieImg2.Visibility = mv.UsesVLC ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    if (mv.UsesVLC)
                    {
                        aVideoDrawing2.Player = null;
                        movieImg2.SetBinding(Image.SourceProperty, new Binding("VideoSource") { Source = mv.VLCPlayer });
                    }
                    else
                    {
                        BindingOperations.ClearBinding(movieImg2, Image.SourceProperty);
                        MediaPlayer mp = mv.MPlayer;
                        rectVideo2.Height = mp.NaturalVideoHeight;
                        rectVideo2.Width = mp.NaturalVideoWidth;
                        aVideoDrawing2.Player = mp;
                    }
                    aVideoDrawing1.Player = null;
                    BindingOperations.ClearBinding(movieImg1, Image.SourceProperty);
                    renderImg2.Source = null;
                }
                else
                {
                    if (rtbViewBox1.Visibility == System.Windows.Visibility.Visible)
                        rtbViewBox1.Visibility = System.Windows.Visibility.Collapsed;
                    movieView1.Visibility = mv.UsesVLC ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                    movieImg1.Visibility = mv.UsesVLC ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    if (mv.UsesVLC)
                    {
                        aVideoDrawing1.Player = null;
                        movieImg1.SetBinding(Image.SourceProperty, new Binding("VideoSource") { Source = mv.VLCPlayer });
                    }
                    else
                    {
                        BindingOperations.ClearBinding(movieImg1, Image.SourceProperty);
                        MediaPlayer mp = mv.MPlayer;
                        rectVideo1.Height = mp.NaturalVideoHeight;
                        rectVideo1.Width = mp.NaturalVideoWidth;
                        aVideoDrawing1.Player = mp;
                    }
                    renderImg1.Source = null;
                    BindingOperations.ClearBinding(movieImg2, Image.SourceProperty);
                    aVideoDrawing2.Player = null;
                }
            }
            lastCall = DateTime.Now;
        }
        /// <summary>
        /// Shows elem; null empties the image layer and resets ids. useAvContent matters only for
        /// multi-page foils, where it picks AvSeite over Seite. Other element types leave the
        /// display and ids unchanged, though a tracked movie is still paused.
        /// </summary>
        public void Render(ElementBasic elem, bool useAvContent)
        {
            if (!isClosed)
            {
                // Every render hides the alignment grid.
                AusrichtungsRaster(false);
                // A movie keeps playing only if the same object is rendered again; any other
                // element or null pauses it and clears its IsPlaying flag.
                if (lastMovie != null)
                {
                    if (elem == null || elem.ObjectId != lastMovie.ObjectId)
                    {
                        lastMovie.Pause();
                        lastMovie.IsPlaying = false;
                    }
                }
                // Cleared every time; set again below only for an opened movie.
                lastMovie = null;
                if (elem == null)
                {
                    // With animation allowed this fades in an emptied layer rather than cutting at
                    // once.
                    renderImg(null, 0);
                    setRenderObjectId(-1);
                    renderSeite = -1;
                }
                else if (elem is Bild)
                {
                    Bild img = (Bild)elem;
                    // Without the full bitmap the element is kept in blurryContent. The thumbnail
                    // is shown only if Einstellungen.RndAllowBlurry; otherwise the old content
                    // stays on screen while the id below changes anyway.
                    if (img.BmpImg == null)
                    {
                        blurryContent = img;
                        if (Einstellungen.RndAllowBlurry)
                            renderImg(img.BmpThumbnail, img.VirtualRotation);
                    }
                    else
                        renderImg(img.BmpImg, img.VirtualRotation);
                    setRenderObjectId(img.ObjectId);
                    renderSeite = -1;
                }
                else if (elem is MultiPageFoil)
                {
                    MultiPageFoil foil = (MultiPageFoil)elem;
                    // 0 is only a starting value; one of the two foil pages always replaces it.
                    int showPage = 0;
                    if (useAvContent)
                        showPage = foil.AvSeite;
                    else
                        showPage = foil.Seite;
                    // Same handling as for images: a missing full page falls back to its thumbnail
                    // if allowed. renderSeite stores the page so ReloadBlurryContent can fetch the
                    // full image later.
                    if (foil.GetFoilImg(showPage) == null)
                    {
                        blurryContent = foil;
                        if (Einstellungen.RndAllowBlurry)
                            renderImg(foil.GetFoilThumbnail(showPage), 0);
                    }
                    else
                        renderImg(foil.GetFoilImg(showPage), 0);
                    setRenderObjectId(foil.ObjectId);
                    renderSeite = showPage;
                }
                else if (elem is RtfFoil)
                {
                    RtfFoil foil = (RtfFoil)elem;
                    renderRtf(foil.FoilDocumentData, foil.GetRTBWidth());
                    setRenderObjectId(foil.ObjectId);
                    renderSeite = -1;
                }
                else if (elem is Movie)
                {
                    Movie mv = (Movie)elem;
                    // An unopened movie empties the window through renderImg(null) and is kept for
                    // ReloadBlurryContent; it is not stored in lastMovie, so the next Render does
                    // not pause it.
                    if (mv.IsOpened)
                    {
                        // A VLC movie already shown under the same id is not rendered again, which
                        // keeps its binding, unless it is the pending blurryContent. MediaPlayer
                        // movies are rendered on every call.
                        if (! mv.UsesVLC || mv.ObjectId != RenderObjectId || blurryContent == mv)
                            renderMovie(mv);
                        lastMovie = mv;
                    }
                    else
                    {
                        renderImg(null, 0);
                        blurryContent = mv;
                    }
                    setRenderObjectId(mv.ObjectId);
                    renderSeite = -1;
                }
            }
        }
        /// <summary>
        /// Rotates the image on the layer that in-place updates use (renderImg2 while renderOnImg1
        /// is true). Unlike renderImg, a rotation of 0 stores a zero-degree RotateTransform instead
        /// of null.
        /// </summary>
        public void SetImgRotation(int rotation)
        {
            if(renderOnImg1)
                renderImg2.LayoutTransform = new RotateTransform(rotation);
            else
                renderImg1.LayoutTransform = new RotateTransform(rotation);
        }
        /// <summary>
        /// Redraws the pending element only if it is still the rendered one, otherwise just forgets
        /// it. Multi-page foils go straight to renderImg with the full page renderSeite, leaving
        /// ids unchanged. Other types pass through Render with useAvContent false. blurryContent is
        /// cleared only after that call, because Render re-renders a VLC movie with the current id
        /// only while it is still blurryContent. If the element is still not ready, the
        /// blurryContent that Render sets again is cleared here too.
        /// </summary>
        public void ReloadBlurryContent()
        {
            if (blurryContent != null && blurryContent.ObjectId == renderObjectId)
            {
                if (blurryContent is MultiPageFoil)
                {
                    MultiPageFoil foil = (MultiPageFoil)blurryContent;
                    renderImg(foil.GetFoilImg(renderSeite), 0);
                }
                else
                    Render(blurryContent, false);
            }
            blurryContent = null;
        }
        /// <summary>
        /// Sets the KeyTime of the second key frame of the first child animation in both
        /// storyboards. Each storyboard's first child must be a DoubleAnimationUsingKeyFrames with
        /// at least two key frames, or the cast or index throws.
        /// </summary>
        public void SetCrossFadeTime(KeyTime time)
        {
            ((DoubleAnimationUsingKeyFrames)cOver1.Children[0]).KeyFrames[1].KeyTime = time;
            ((DoubleAnimationUsingKeyFrames)cOver2.Children[0]).KeyFrames[1].KeyTime = time;
        }
        /// <summary>
        /// The same brush goes to the window and to renderBd.
        /// </summary>
        public void SetBackground(Brush background)
        {
            this.Background = background;
            renderBd.Background = background;
        }

        /// <summary>
        /// While a double-click fullscreen is active, Escape is not forwarded and requests normal
        /// placement instead. isDoubleClickFullscreen stays true, so a later Escape does the same.
        /// Every other key, and Escape otherwise, goes to previewKeyDownCallback.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (isDoubleClickFullscreen && e.Key == System.Windows.Input.Key.Escape)
                placeRendererCallback(false);
            else
                previewKeyDownCallback(sender, e);          //redirect key to mainwindow
        }
        /// <summary>
        /// Runs its check one second after a move and ignores further moves until then. The check
        /// fires only if the presentation monitor is not the primary one and the window's top-left
        /// corner, read after the wait, is not on a presentation monitor. Then the screen list is
        /// re-read with GetScreens(false) and placeRendererCallback(false) is called. Sender and e
        /// are unused, which lets delayLocEnabled pass nulls.
        /// </summary>
        private async void Window_LocationChanged(object sender, EventArgs e)
        {
            if (locControlEnabled && !locControlLocked) {
                locControlLocked = true;
                await Task.Delay(1000);
                if(Bildschirme.PresentationMonitor != Bildschirme.PrimaryMonitor && ! Bildschirme.GetMonitor(new Point(Left, Top)).IsPresentationMon)
                {
                    Bildschirme.GetScreens(false);
                    placeRendererCallback(false);
                }
                locControlLocked = false;
            }
        }
        /// <summary>
        /// Empties the layer renderOnImg1 names, which after a fade started by the render methods
        /// is the layer being replaced. Its image, MediaPlayer and VLC binding are dropped; its RTF
        /// document and visibility flags are left as they are. animationRunning is reset only here,
        /// 50 ms later, and until then every render goes in place.
        /// </summary>
        private async void Storyboard_Completed(object sender, EventArgs e)
        {
            if (this.renderOnImg1)
            {
                renderImg1.Source = null;
                aVideoDrawing1.Player = null;
                BindingOperations.ClearBinding(movieImg1, Image.SourceProperty);
            }
            else
            {
                renderImg2.Source = null;
                aVideoDrawing2.Player = null;
                BindingOperations.ClearBinding(movieImg2, Image.SourceProperty);
            }
            await Task.Delay(50);
            animationRunning = false;
        }

        /// <summary>
        /// After the delay it enables location checks and runs one at once, so a window already off
        /// the presentation monitor is handled without waiting for a move.
        /// </summary>
        private async void delayLocEnabled(int milliseconds)
        {
            await Task.Delay(milliseconds);
            locControlEnabled = true;
            Window_LocationChanged(null, null);
        }

        /// <summary>
        /// Acts only when mouse control is enabled. A double click requests fullscreen and marks
        /// it; a single click while marked requests normal placement but keeps the mark. The first
        /// press of a double click arrives with ClickCount 1, so a double click in that state calls
        /// the callback with false, then true.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (isMouseControlEnabled)
            {
                if (e.ClickCount == 2)
                {
                    placeRendererCallback(true);
                    isDoubleClickFullscreen = true;
                }
                else
                {
                    if(isDoubleClickFullscreen)
                        placeRendererCallback(false);
                }
            }
        }
    }
}
