/*
 * A WPF control that shows one opened Movie at a time, with play/pause, stop, mute, a seek slider
 * and a time display. OpenMovie attaches a Movie that is already opened, hooks its end event,
 * shows either the bound VLC image or the WPF VideoDrawing, and aligns the GUI mute icon with the
 * movie; CloseMovie undoes the hooks and bindings without destroying the movie. A one-second
 * DispatcherTimer calls updateZL while playing, which moves the slider as a 0 to 1 fraction of
 * TotalTime and writes the time text. While the user drags the slider, isSeeking stops updateZL
 * from moving it, and slSeek_ValueChanged turns slider values into player seeks. mutedGUI is the
 * control's mute state, and it is applied to the player each time playback starts.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Vlc.DotNet.Core;

namespace SolreTro
{
    /// <summary>
    /// Interaktionslogik für MoviePlayer.xaml
    /// </summary>
    public partial class MoviePlayer : UserControl
    {
        /// <summary>
        /// True during a slider drag or ResetPosition. Only then does slSeek_ValueChanged seek, and
        /// updateZL leaves the slider value alone.
        /// </summary>
        bool isSeeking = false;
        /// <summary>
        /// Set when a WPF movie is attached, because Movie opens it at Volume 0. The first play
        /// sets Volume to 1.0 and clears this.
        /// </summary>
        bool initWMPVolume;
        /// <summary>
        /// Records whether a drag muted the player, so mouse-up unmutes only in that case.
        /// </summary>
        bool restoreVolAfterSeeking;
        bool showRemainingTime = false;
        bool mutedGUI = false;

        DispatcherTimer timerVideoTime;
        /// <summary>
        /// Movie length, the denominator of the slider fraction. For VLC it may still be zero on
        /// attach, and updateZL re-reads it until it is positive.
        /// </summary>
        TimeSpan TotalTime;

        /// <summary>
        /// Indexes: 0 is play, 1 is pause, 2 is sound on, 3 is sound off. They are frozen after
        /// loading.
        /// </summary>
        BitmapImage[] playerIcons;

        Movie currPlaying;
        /// <summary>
        /// Lets only one slSeek_ValueChanged seek run at a time; changes during a run are ignored
        /// by its guard.
        /// </summary>
        bool currentlySeeking = false;
        /// <summary>
        /// Drops play/pause requests while an earlier one is still awaiting Movie.Play.
        /// </summary>
        bool playPauseRunning = false;
        /// <summary>
        /// Set when the attached movie reaches its end, and cleared by CloseMovie.
        /// </summary>
        bool oneCyclePassed = false;

        public MoviePlayer()
        {
            InitializeComponent();
            playerIcons = new BitmapImage[4];
            playerIcons[0] = new BitmapImage(new Uri("pack://application:,,,/SolreTro;component/Images/play.png", UriKind.Absolute));
            playerIcons[1] = new BitmapImage(new Uri("pack://application:,,,/SolreTro;component/Images/pause.png", UriKind.Absolute));
            playerIcons[2] = new BitmapImage(new Uri("pack://application:,,,/SolreTro;component/Images/soundOn.png", UriKind.Absolute));
            playerIcons[3] = new BitmapImage(new Uri("pack://application:,,,/SolreTro;component/Images/soundOff.png", UriKind.Absolute));
            for (int i = 0; i < playerIcons.Length; i++)
            {
                playerIcons[i].Freeze();
            }

            // handledEventsToo is true because the Slider marks mouse-button events as handled, so
            // a normal subscription would not receive them.
            slSeek.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(timeSlider_MouseLeftButtonDown), true);
            slSeek.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(timeSlider_MouseLeftButtonUp), true);

            timerVideoTime = new DispatcherTimer();
            timerVideoTime.Interval = TimeSpan.FromSeconds(1);
            timerVideoTime.Tick += timer_Tick;
        }

        /// <summary>
        /// -1 when no movie is attached.
        /// </summary>
        public int MovieObjectId
        {
            get
            {
                if (currPlaying != null)
                {
                    return currPlaying.ObjectId;
                }
                else
                {
                    return -1;
                }
            }
        }
        public bool OneCyclePassed
        {
            get { return oneCyclePassed; }
        }

        /// <summary>
        /// Does nothing while another movie is attached, so CloseMovie must come first. A movie
        /// that is not yet opened only shows the not-ready border.
        /// </summary>
        public void OpenMovie(Movie mv)
        {
            if (mv.IsOpened)
            {
                if (currPlaying == null)
                {

                    isSeeking = false;
                    currPlaying = mv;
                    timerVideoTime.Start();
                    if (currPlaying.UsesVLC)
                    {
                        currPlaying.VLCPlayer.MediaPlayer.EndReached += VLCPlayer_EndReached;
                        TotalTime = TimeSpan.FromMilliseconds(currPlaying.VLCPlayer.MediaPlayer.Length);
                        try
                        {
                            // The shown time goes back 500 ms when more than 500 ms in. For
                            // example, Time 2300 displays 1.8 s, and Time 400 displays 0.4 s.
                            if (currPlaying.VLCPlayer.MediaPlayer.Time > 500)
                            {
                                updateZL(TimeSpan.FromMilliseconds(currPlaying.VLCPlayer.MediaPlayer.Time) - TimeSpan.FromMilliseconds(500));
                            }
                            else
                            {
                                updateZL(TimeSpan.FromMilliseconds(currPlaying.VLCPlayer.MediaPlayer.Time));
                            }                            
                            // The && order matters: VlcFrameReloadRecommended clears itself when
                            // read, so it is consumed only when the movie is not playing.
                            if (!currPlaying.IsPlaying && currPlaying.VlcFrameReloadRecommended) 
                            {
                                //force reload of actual frame if playback was stopped
                                currPlaying.VLCPlayer.MediaPlayer.Position = currPlaying.VLCPlayer.MediaPlayer.Position;
                            }
                        }
                        catch
                        {
                            currPlaying.VLCPlayer.MediaPlayer.Position = 0;
                            updateZL(TimeSpan.FromMilliseconds(currPlaying.VLCPlayer.MediaPlayer.Time));
                        }
                        // Toggles when mutedGUI differs from the movie's stored sound. A null
                        // sender changes only the icon and mutedGUI, not the player.
                        if((!mutedGUI && !currPlaying.StoredSound)||(mutedGUI && currPlaying.StoredSound))
                        {
                            btnMute_MouseDown(null, null);
                        }
                        // Only one video surface is visible, and the other surface's source is
                        // released.
                        aVideoDrawing.Player = null;
                        vbWMP.Visibility = Visibility.Hidden;
                        imgVlcVideo.Visibility = Visibility.Visible;
                        imgVlcVideo.SetBinding(Image.SourceProperty, new Binding("VideoSource") { Source = currPlaying.VLCPlayer });
                    }
                    else
                    {
                        initWMPVolume = true;
                        currPlaying.MPlayer.MediaEnded += MPlayer_MediaEnded;
                        TotalTime = currPlaying.MPlayer.NaturalDuration.TimeSpan;
                        rectVideo.Height = currPlaying.MPlayer.NaturalVideoHeight;
                        rectVideo.Width = currPlaying.MPlayer.NaturalVideoWidth;
                        if (currPlaying.MPlayer.Position.TotalMilliseconds > 500)
                        {
                            updateZL(currPlaying.MPlayer.Position - TimeSpan.FromMilliseconds(500));
                        }
                        else
                        {
                            updateZL(currPlaying.MPlayer.Position);
                        }
                        // A WPF movie keeps no separate sound flag here, so the player's own
                        // IsMuted is compared instead.
                        if((!mutedGUI && currPlaying.MPlayer.IsMuted)||(mutedGUI && !currPlaying.MPlayer.IsMuted))
                        {
                            btnMute_MouseDown(null, null);
                        }
                        aVideoDrawing.Player = currPlaying.MPlayer;
                        imgVlcVideo.Visibility = Visibility.Hidden;
                        vbWMP.Visibility = Visibility.Visible;
                        BindingOperations.ClearBinding(imgVlcVideo, Image.SourceProperty);
                    }
                    UpdatePlayPauseIcon();
                    bdNotReady.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                bdNotReady.Visibility = Visibility.Visible;
            }
        }
        public void PlayPause()
        {
            btnPlayPause_Click(null, null);
        }
        /// <summary>
        /// Nothing changes until a movie is attached and opened.
        /// </summary>
        public void UpdatePlayPauseIcon()
        {
            if (currPlaying != null)
            {
                if(currPlaying.IsOpened)
                {
                    if(currPlaying.IsPlaying)
                    {
                        btnPlayPause.Source = playerIcons[1];
                    }
                    else
                    {
                        btnPlayPause.Source = playerIcons[0];
                    }
                }
            }
        }
        /// <summary>
        /// With Stop set, a playing movie is paused through the play/pause handler first. Its end
        /// and video hooks are removed, while the movie itself stays loaded.
        /// </summary>
        public void CloseMovie(bool Stop, bool LoadingInfo)
        {
            if (currPlaying != null)
            {
                if (currPlaying.IsPlaying && Stop)
                {
                    btnPlayPause_Click(null, null);
                    currPlaying.IsPlaying = false;
                }
                timerVideoTime.Stop();
                if (currPlaying.UsesVLC)
                {
                    currPlaying.VLCPlayer.MediaPlayer.EndReached -= VLCPlayer_EndReached;
                    BindingOperations.ClearBinding(imgVlcVideo, Image.SourceProperty);
                }
                else
                {
                    currPlaying.MPlayer.MediaEnded -= MPlayer_MediaEnded;
                    aVideoDrawing.Player = null;
                }
                currPlaying = null;
                oneCyclePassed = false;
                if (LoadingInfo)
                {
                    bdNotReady.Visibility = Visibility.Visible;
                }
            }
        }

        public bool NullPosition
        {
            get 
            {
                return currPlaying == null || currPlaying.ActualNullPosition;
            }
        }

        /// <summary>
        /// Setting the slider to 0 with isSeeking raised makes slSeek_ValueChanged seek the player
        /// to the start. Nothing seeks if the slider is already at 0.
        /// </summary>
        public void ResetPosition()
        {
            if (currPlaying != null)
            {
                if (currPlaying.IsOpened)
                {
                    isSeeking = true;
                    slSeek.Value = 0;
                    isSeeking = false;
                }
            }
        }
        /// <summary>
        /// Pauses and mutes for the drag without changing IsPlaying, so mouse-up can resume. For
        /// WPF, ScrubbingEnabled shows frames while seeking paused.
        /// </summary>
        private void timeSlider_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isSeeking = true;
            currPlaying.Pause();
            if (currPlaying.UsesVLC)
            {
                if (!currPlaying.VLCPlayer.MediaPlayer.Audio.IsMute)
                {
                    restoreVolAfterSeeking = true;
                    currPlaying.VLCPlayer.MediaPlayer.Audio.IsMute = true;
                }
                else
                {
                    restoreVolAfterSeeking = false;
                }
            }
            else
            {
                currPlaying.MPlayer.ScrubbingEnabled = true;
                if (!currPlaying.MPlayer.IsMuted)
                {
                    restoreVolAfterSeeking = true;
                    currPlaying.MPlayer.IsMuted = true;
                }
                else
                {
                    restoreVolAfterSeeking = false;
                }
            }
        }
        private void timeSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (currPlaying.UsesVLC)
            {
                if (restoreVolAfterSeeking)
                {
                    currPlaying.VLCPlayer.MediaPlayer.Audio.IsMute = false;
                }
            }
            else
            {
                currPlaying.MPlayer.ScrubbingEnabled = false;
                if (restoreVolAfterSeeking)
                {
                    currPlaying.MPlayer.IsMuted = false;
                }
            }
            if (currPlaying.IsPlaying)
            {
                // Playback restarts only if the movie was playing before the drag. The task is not
                // awaited.
                currPlaying.Play();
            }
            isSeeking = false;
        }

        /// <summary>
        /// Shared end handler for both engines. A null sender makes timer_Tick refresh the display
        /// even though playback has stopped.
        /// </summary>
        private void MPlayer_MediaEnded(object sender, EventArgs e)
        {
            btnPlayPause.Source = playerIcons[0];
            timer_Tick(null, null);
            oneCyclePassed = true;
        }
        /// <summary>
        /// Calls MPlayer_MediaEnded directly when already on the button's dispatcher thread, and
        /// otherwise queues it there.
        /// </summary>
        private void VLCPlayer_EndReached(object sender, VlcMediaPlayerEndReachedEventArgs e)
        {
            if (btnPlayPause.Dispatcher.CheckAccess())
            {
                MPlayer_MediaEnded(null, null);
            }
            else
            {
                btnPlayPause.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    MPlayer_MediaEnded(null, null);
                }));
            }
            oneCyclePassed = true;
        }

        #region Button Events

        /// <summary>
        /// Pausing has no await, so it completes synchronously. Starting applies mutedGUI to the
        /// player, awaits Play, then flips IsPlaying. While that await runs, playPauseRunning drops
        /// further clicks.
        /// </summary>
        private async void btnPlayPause_Click(object sender, RoutedEventArgs e)
        {
            if (!playPauseRunning)
            {
                playPauseRunning = true;
                if (currPlaying!=null)
                {
                    if(currPlaying.IsOpened)
                    {
                        if (initWMPVolume && !currPlaying.UsesVLC)
                        {
                            currPlaying.MPlayer.Volume = 1.0;
                            initWMPVolume = false;
                        }
                        if (currPlaying.IsPlaying)
                        {
                            currPlaying.Pause();
                            btnPlayPause.Source = playerIcons[0];
                        }
                        else
                        {
                            if (currPlaying.UsesVLC)
                            {
                                currPlaying.VLCPlayer.MediaPlayer.Audio.IsMute = mutedGUI;
                            }
                            else
                            {
                                currPlaying.MPlayer.IsMuted = mutedGUI;
                            }
                            await currPlaying.Play();
                            btnPlayPause.Source = playerIcons[1];
                        }
                        currPlaying.IsPlaying = !currPlaying.IsPlaying;
                    }
                }
                playPauseRunning = false;
            }
        }

        /// <summary>
        /// A playing movie is paused first. VLC gets its media set again without playing, the
        /// stored position goes to zero, and the next LengthChanged keeps the mute state. WPF stops
        /// and rewinds. The final refresh shows 00:00 for a stopped VLC player.
        /// </summary>
        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            if(currPlaying.IsPlaying)
            {
                btnPlayPause_Click(null, null);
            }
            if (currPlaying.UsesVLC)
            {
                currPlaying.VLCPlayer.MediaPlayer.SetMedia(currPlaying.Finfo);
                currPlaying.ResetStoredPosition();
                currPlaying.VlcSkipMuteOnLengthChanged = true;
            }
            else
            {
                currPlaying.Stop();
                currPlaying.MPlayer.Position = TimeSpan.FromTicks(0);
            }
            timer_Tick(null, null);
        }

        /// <summary>
        /// A non-null sender means a real click that also sets the player. VLC also stores the new
        /// state through ForceStoreSound, while WPF keeps it in IsMuted, which DestroyContent
        /// reads. A null sender, from OpenMovie, only flips mutedGUI and the icon.
        /// </summary>
        private void btnMute_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (mutedGUI)
            {
                if (sender!=null)
                {
                    if (currPlaying.UsesVLC)
                    {
                        currPlaying.VLCPlayer.MediaPlayer.Audio.IsMute = false;
                        currPlaying.ForceStoreSound(true);
                    }
                    else
                    {
                        currPlaying.MPlayer.IsMuted = false;
                    }
                }
                mutedGUI = false;
                btnMute.Source = playerIcons[2];
            }
            else
            {
                if (sender!=null)
                {
                    if (currPlaying.UsesVLC)
                    {
                        currPlaying.VLCPlayer.MediaPlayer.Audio.IsMute = true;
                        currPlaying.ForceStoreSound(false);
                    }
                    else
                    {
                        currPlaying.MPlayer.IsMuted = true;
                    }
                }
                mutedGUI = true;
                btnMute.Source = playerIcons[3];
            }
        }
        /// <summary>
        /// Returns true only if no exception occurred. VLC writes its own snapshot. WPF renders
        /// rectVideo at the video's natural size and 96 dpi into a PNG, replacing any existing
        /// file.
        /// </summary>
        public bool SaveFrame(string path)
        {
            bool ret = false;
            try
            {
                if (currPlaying.UsesVLC)
                {
                    currPlaying.VLCPlayer.MediaPlayer.TakeSnapshot(new FileInfo(path));
                }
                else
                {
                    RenderTargetBitmap renderTargetBitmap;
                    renderTargetBitmap = new RenderTargetBitmap(currPlaying.MPlayer.NaturalVideoWidth, currPlaying.MPlayer.NaturalVideoHeight, 96, 96, PixelFormats.Default);
                    renderTargetBitmap.Render(rectVideo);

                    BitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

                    using (FileStream fs = new FileStream(path, FileMode.Create,
                    FileAccess.Write, FileShare.None))
                    {
                        encoder.Save(fs);
                        fs.Close();
                    }
                }
                ret = true;
            }
            catch
            {

            }
            return ret;
        }

        #endregion

        /// <summary>
        /// Only runs with a movie attached.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (currPlaying != null)
            {
                if(currPlaying.IsPlaying || sender == null)//zeigt z.B. != 0 Zeit an, wenn auf Stop (sender == null) gedrückt wurde
                {
                    if (currPlaying.UsesVLC)
                    {
                        // The time is read while dragging, playing or paused.
                        if (isSeeking || currPlaying.VLCPlayer.MediaPlayer.IsPlaying() || currPlaying.VLCPlayer.MediaPlayer.State == MediaStates.Paused)
                        {
                            updateZL(TimeSpan.FromMilliseconds(currPlaying.VLCPlayer.MediaPlayer.Time));
                        }
                        else
                        {
                            // A VLC player that is stopped, not paused and not being dragged shows
                            // 00:00 rather than a stale time.
                            updateZL(TimeSpan.FromMilliseconds(0));
                        }
                    }
                    else
                    {
                        updateZL(currPlaying.MPlayer.Position);
                    }
                }
            }
        }
        /// <summary>
        /// Needs currPlaying set. For example, pos 30 s with TotalTime 120 s puts the slider at
        /// 0.25 and shows " 00:30", or "-01:30" for remaining time. While the length is still
        /// unknown, nothing is shown, and for VLC TotalTime is re-read.
        /// </summary>
        void updateZL(TimeSpan pos)
        {
            if ((TotalTime.TotalSeconds > 0 && currPlaying.UsesVLC) || (!currPlaying.UsesVLC && currPlaying.MPlayer.NaturalDuration.HasTimeSpan && currPlaying.MPlayer.NaturalDuration.TimeSpan.TotalSeconds > 0))
            {
                if (!isSeeking)
                {
                    slSeek.Value = pos.TotalSeconds / TotalTime.TotalSeconds;
                }
                // Minutes go on past 59, e.g. 75:30 for one hour, 15 minutes and 30 seconds.
                if (showRemainingTime)
                {
                    tbTime.Text = "-" + ((int)(TotalTime - pos).TotalMinutes).ToString("00") + (TotalTime - pos).ToString(@"\:ss");
                }
                else
                {
                    tbTime.Text = " " + ((int)pos.TotalMinutes).ToString("00") + pos.ToString(@"\:ss");
                }
            }
            else
            {
                if(TotalTime <= TimeSpan.FromTicks(0) && currPlaying.UsesVLC)
                {
                    TotalTime = TimeSpan.FromMilliseconds(currPlaying.VLCPlayer.MediaPlayer.Length);
                }
            }
        }

        /// <summary>
        /// Seeks only during a user drag or ResetPosition and with a known length. For WPF, the
        /// fraction times the length gives the target; for example, 0.25 × 120 s seeks to 30 s.
        /// </summary>
        private async void slSeek_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isSeeking && !currentlySeeking && TotalTime.TotalSeconds > 0)
            {
                currentlySeeking = true;
                if (currPlaying.UsesVLC)
                {
                    // VLC takes a 0 to 1 fraction; the 100 ms delay limits how often it seeks
                    // during a drag. Values that come during the delay are dropped above, so the
                    // seek repeats until it has reached the slider's last value.
                    float target;
                    do
                    {
                        target = Convert.ToSingle(slSeek.Value);
                        currPlaying.VLCPlayer.MediaPlayer.Position = target;
                        await Task.Delay(100);
                    } while (target != Convert.ToSingle(slSeek.Value));
                }
                else
                {
                    currPlaying.MPlayer.Position = TimeSpan.FromSeconds(slSeek.Value * TotalTime.TotalSeconds);
                }
                // A null sender refreshes the time text even when the movie is paused.
                timer_Tick(null, null);
                currentlySeeking = false;
            }
        }

        /// <summary>
        /// Switches between elapsed and remaining time and redraws at once.
        /// </summary>
        private void tbTime_MouseDown(object sender, MouseButtonEventArgs e)
        {
            showRemainingTime = !showRemainingTime;
            timer_Tick(null, null);
        }
    }
}
