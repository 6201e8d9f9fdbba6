/*
 * Plays one video file through either a VLC video source or a WPF MediaPlayer, chosen once in the
 * constructor by Einstellungen.UseVLC; UsesVLC reports which one. LoadContentAsync starts opening
 * and then polls until a player event handler sets isOpened (WPF MediaOpened, VLC LengthChanged)
 * or an error handler sets Fehlertext. DestroyContent saves the position (and, for WPF, the sound
 * state) and stops; the next load seeks back to that stored position. Several VLC flags carry
 * intent from one call to a later asynchronous event: pause on the first Playing event, reload
 * after the end was reached, and keep the mute state on the next LengthChanged. Stop queues the
 * VLC stop in vlcStopping, and a later load or Dispose waits for it before touching the player
 * again.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media;
using Vlc.DotNet.Wpf;
using Vlc.DotNet.Core;
using System.IO;

namespace SolreTro
{
    public class Movie : ElementBasic
    {
        /// <summary>
        /// WPF player. It is created only when VLC is not used and is set to null by Dispose.
        /// </summary>
        MediaPlayer mPlayer;
        /// <summary>
        /// VLC provider. It is non-null only for VLC instances, and UsesVLC is derived from it.
        /// </summary>
        VlcVideoSourceProvider vlcSrcProvider;
        /// <summary>
        /// Stored sound-on state, applied as the inverse of mute when media opens. It is updated by
        /// DestroyContent (WPF) or by ForceStoreSound (VLC).
        /// </summary>
        bool sound = true;
        bool isOpened = false;
        bool isOpening = false;
        bool isPlaying = false;
        /// <summary>
        /// Set by LoadContentAsync so the first Playing event pauses at once, leaving the loaded
        /// frame shown while paused.
        /// </summary>
        bool vlcPauseAfterPlaying = false;
        /// <summary>
        /// Set when VLC reaches the end, so the next Play restarts Finfo from zero instead of
        /// resuming.
        /// </summary>
        bool vlcReloadBeforePlaying = false;
        /// <summary>
        /// Re-entrancy guard for VLC_LengthChanged. Events that arrive while one is being handled
        /// are dropped.
        /// </summary>
        bool vlcLengthChangedRunning = false;
        /// <summary>
        /// When true, the next LengthChanged with a positive length leaves the mute state alone;
        /// that handler then clears it.
        /// </summary>
        bool vlcSkipMuteOnLengthChanged = false;
        /// <summary>
        /// Set by every VLC load and cleared by the first read of VlcFrameReloadRecommended.
        /// </summary>
        bool vlcFrameReloadRecommended = false;
        /// <summary>
        /// The last VLC stop queued by Stop; a load and Dispose wait for it.
        /// </summary>
        Task vlcStopping = Task.CompletedTask;
        /// <summary>
        /// Playback position kept across DestroyContent and reload. It is applied by the open
        /// handlers and is zero for a new instance.
        /// </summary>
        TimeSpan position = TimeSpan.FromSeconds(0);

        public MediaPlayer MPlayer
        {
            get { return mPlayer; }
            set { mPlayer = value; }
        }
        public VlcVideoSourceProvider VLCPlayer
        {
            get { return vlcSrcProvider; }
            set { vlcSrcProvider = value; }
        }
        public bool IsOpened { get { return isOpened; } }
        public TimeSpan StoredPosition { get { return position; } }
        public bool StoredSound { get { return sound; } }
        public bool IsPlaying 
        { 
            get { return isPlaying; }
            set { isPlaying = value; }
        }
        public bool UsesVLC { get { return vlcSrcProvider != null; } }
        public bool VlcSkipMuteOnLengthChanged
        {
            get { return vlcSkipMuteOnLengthChanged; }
            set { vlcSkipMuteOnLengthChanged = value; }
        }
        /// <summary>
        /// Read-once flag: reading returns the value and clears it, so true is seen at most once
        /// per load.
        /// </summary>
        public bool VlcFrameReloadRecommended
        {
            get 
            { 
                bool ret = vlcFrameReloadRecommended;
                vlcFrameReloadRecommended = false;
                return ret;
            }
        }

        /// <summary>
        /// Applies the stored sound state to the VLC mute. It only works on VLC instances, since it
        /// goes through VLCPlayer.
        /// </summary>
        public void VlcForceSoundSetting()
        {
            VLCPlayer.MediaPlayer.Audio.IsMute = !sound;
        }

        public void ForceStoreSound(bool val)
        {
            sound = val;
        }

        public void ResetStoredPosition()
        {
            position = TimeSpan.FromMilliseconds(0);
        }

        /// <summary>
        /// True when nothing is opened or playback is within the first 500 ms. For example, a VLC
        /// Time of 300 gives true and 600 gives false.
        /// </summary>
        public bool ActualNullPosition
        {
            get
            {
                if (isOpened)
                {
                    if (UsesVLC)
                    {
                        return VLCPlayer.MediaPlayer.Time < 500;
                    }
                    else
                    {
                        return MPlayer.Position < TimeSpan.FromMilliseconds(500);
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// VLC does nothing while already playing. After EndReached it stops, resets position to
        /// zero and plays Finfo again, so VLCPlayer_LengthChanged seeks to 0. WPF simply resumes.
        /// </summary>
        public async Task Play()
        {
            if (UsesVLC)
            {
                if (!VLCPlayer.MediaPlayer.IsPlaying())
                {
                    if (vlcReloadBeforePlaying)
                    {
                        // The stop runs on a worker thread and is awaited, so the calling thread
                        // is not blocked while VLC stops.
                        await Task.Run(() =>
                        {
                            VLCPlayer.MediaPlayer.Stop();
                        });
                        position = TimeSpan.FromMilliseconds(0);
                        // As after the stop button, LengthChanged of the reloaded media keeps the
                        // sound as it is.
                        vlcSkipMuteOnLengthChanged = true;
                        VLCPlayer.MediaPlayer.Play(Finfo);
                        vlcReloadBeforePlaying = false;
                    }
                    else
                    {
                        VLCPlayer.MediaPlayer.Play();
                    }
                }
            }
            else
            {
                MPlayer.Play();
            }
        }

        /// <summary>
        /// VLC is paused only while it reports playing, so a call on an already paused VLC player
        /// does nothing.
        /// </summary>
        public void Pause()
        {
            if (UsesVLC)
            {
                if (VLCPlayer.MediaPlayer.IsPlaying())
                {
                    VLCPlayer.MediaPlayer.Pause();
                }
            }
            else
            {
                MPlayer.Pause();
            }

        }

        /// <summary>
        /// The VLC stop is not awaited here. It is kept in vlcStopping so that LoadContentAsync and
        /// Dispose can wait for it before using the player. The WPF stop is synchronous.
        /// </summary>
        public void Stop()
        {
            if (UsesVLC)
            {
                vlcStopping = Task.Run(() =>
                    {
                        VLCPlayer.MediaPlayer.Stop();
                    });
            }
            else
            {
                MPlayer.Stop();
            }
        }

        #region Konstruktoren, Initialisierungen, Destruktoren

        /// <summary>
        /// Both constructors build the same player setup. VLC starts muted so the hidden load
        /// playback is silent, and its LengthChanged handler is what completes an open.
        /// </summary>
        public Movie(string Path) : base(Path, "Video (" + Einstellungen.StandardVideoEngine + ")", 3)
        {
            if (Einstellungen.UseVLC)
            {
                vlcSrcProvider = new VlcVideoSourceProvider(System.Windows.Application.Current.Dispatcher);
                vlcSrcProvider.CreatePlayer(new DirectoryInfo(Einstellungen.VLCPath));
                vlcSrcProvider.MediaPlayer.Audio.IsMute = true;
                vlcSrcProvider.MediaPlayer.LengthChanged += VLCPlayer_LengthChanged;
                vlcSrcProvider.MediaPlayer.EncounteredError += MediaPlayer_EncounteredError;
                vlcSrcProvider.MediaPlayer.EndReached += VLCPlayer_EndReached;
                vlcSrcProvider.MediaPlayer.Playing += VLCPlayer_Playing;
            }
            else
            {
                mPlayer = new System.Windows.Media.MediaPlayer();
                mPlayer.MediaOpened += MPlayer_MediaOpened;
                mPlayer.MediaFailed += MPlayer_MediaFailed;
                mPlayer.MediaEnded += MPlayer_MediaEnded;
            }
        }
        public Movie(string Path, string Bezeichnung, bool Markiert) : base(Path, Bezeichnung, "Video (" + Einstellungen.StandardVideoEngine + ")", Markiert, 3)
        {
            if (Einstellungen.UseVLC)
            {
                vlcSrcProvider = new VlcVideoSourceProvider(System.Windows.Application.Current.Dispatcher);
                vlcSrcProvider.CreatePlayer(new DirectoryInfo(Einstellungen.VLCPath));
                vlcSrcProvider.MediaPlayer.Audio.IsMute = true;
                vlcSrcProvider.MediaPlayer.LengthChanged += VLCPlayer_LengthChanged;
                vlcSrcProvider.MediaPlayer.EncounteredError += MediaPlayer_EncounteredError;
                vlcSrcProvider.MediaPlayer.EndReached += VLCPlayer_EndReached;
                vlcSrcProvider.MediaPlayer.Playing += VLCPlayer_Playing;
            }
            else
            {
                mPlayer = new System.Windows.Media.MediaPlayer();
                mPlayer.MediaOpened += MPlayer_MediaOpened;
                mPlayer.MediaFailed += MPlayer_MediaFailed;
                mPlayer.MediaEnded += MPlayer_MediaEnded;
            }
        }
        /// <summary>
        /// Pairs with vlcPauseAfterPlaying: a load starts real playback and this pauses it on the
        /// first Playing event, once per load.
        /// </summary>
        private void VLCPlayer_Playing(object sender, VlcMediaPlayerPlayingEventArgs e)
        {
            if (vlcPauseAfterPlaying)
            {
                vlcSrcProvider.MediaPlayer.Pause();
                vlcPauseAfterPlaying = false;
            }
        }
        /// <summary>
        /// Rewinds to zero and clears isPlaying, so the next Play starts from the beginning.
        /// ScrubbingEnabled is turned off again.
        /// </summary>
        private void MPlayer_MediaEnded(object sender, EventArgs e)
        {
            mPlayer.ScrubbingEnabled = false;
            mPlayer.Stop();
            mPlayer.Position = TimeSpan.FromTicks(0);
            isPlaying = false;
        }
        private void VLCPlayer_EndReached(object sender, VlcMediaPlayerEndReachedEventArgs e)
        {
            isPlaying = false;
            vlcReloadBeforePlaying = true;
        }
        /// <summary>
        /// Volume 0 keeps the Play/seek/Pause step silent. MoviePlayer sets Volume to 1.0 on the
        /// first play. isOpened is set only after the 500 ms wait, so LoadContentAsync returns
        /// after the frame has had time to show.
        /// </summary>
        private async void MPlayer_MediaOpened(object sender, EventArgs e)
        {
            //workaround by MS-Community: load with manual mute, first short Play wit muted sound, store original muted state, skip first wait to progress faster on pauses, it would be useless otherwise...
            //begin workaround
            mPlayer.ScrubbingEnabled = true;
            mPlayer.Volume = 0;
            mPlayer.IsMuted = !sound;
            mPlayer.Play();  //buildPreview shows the first Playable Frame of the movie
            mPlayer.Position = position;
            mPlayer.Pause();
            await Task.Delay(500);
            isOpened = true;
        }
        /// <summary>
        /// Only a positive Length completes the open: it mutes (unless a stop asked to skip that),
        /// seeks to the stored position in milliseconds, and sets isOpened, which ends
        /// LoadContentAsync's wait loop.
        /// </summary>
        private async void VLCPlayer_LengthChanged(object sender, VlcMediaPlayerLengthChangedEventArgs e)
        {
            if (!vlcLengthChangedRunning)
            {
                vlcLengthChangedRunning = true;
                if (VLCPlayer.MediaPlayer.Length > 0)
                {
                    await Task.Run(() =>
                    {
                        if (!vlcSkipMuteOnLengthChanged)
                        {
                            vlcSrcProvider.MediaPlayer.Audio.IsMute = true;
                        }
                        vlcSkipMuteOnLengthChanged = false;
                        vlcSrcProvider.MediaPlayer.Time = Convert.ToInt64(position.TotalMilliseconds);
                    });
                    isOpened = true;
                }
                vlcLengthChangedRunning = false;
            }
        }
        /// <summary>
        /// A non-empty Fehlertext ends every LoadContentAsync wait loop without isOpened being set.
        /// </summary>
        private void MPlayer_MediaFailed(object sender, ExceptionEventArgs e)
        {
            Fehlertext = e.ErrorException.Message;
        }
        void MediaPlayer_EncounteredError(object sender, VlcMediaPlayerEncounteredErrorEventArgs e)
        {
            Fehlertext = e.ToString();
        }
        /// <summary>
        /// VLC keeps its player and saves Time as position, falling back to zero if reading it
        /// throws, then queues a stop. WPF saves mute and position only if opened, but always stops
        /// and closes. Both end with nothing opened or opening.
        /// </summary>
        public override void DestroyContent()
        {
            if (UsesVLC)
            {
                if (isOpened)
                {
                    try
                    {
                        position = TimeSpan.FromMilliseconds(vlcSrcProvider.MediaPlayer.Time);
                    }
                    catch
                    {
                        ResetStoredPosition();
                    }
                    Stop();
                }
            }
            else
            {
                if (isOpened)
                {
                    sound = !mPlayer.IsMuted;
                    position = mPlayer.Position;
                }
                Stop();
                mPlayer.Close();
            }
            isOpening = false;
            isOpened = false;
        }
        /// <summary>
        /// Runs once, guarded by isDisposed. For VLC it first waits for any stop queued by Stop, so
        /// that task never acts on a disposed provider, then stops synchronously and disposes.
        /// </summary>
        public override void Dispose()
        {
            if (!isDisposed)
            {
                if (mPlayer != null)
                {
                    mPlayer.Freeze();
                }
                mPlayer = null;
                if (vlcSrcProvider != null)
                {
                    vlcStopping.Wait();
                    vlcSrcProvider.MediaPlayer.Stop();
                    vlcSrcProvider.Dispose();
                }
                vlcSrcProvider = null;
                clearFileInfo();
                GC.SuppressFinalize(this);
                isOpened = false;
                isDisposed = true;
            }
        }
        /// <summary>
        /// Only one load runs at a time; other callers, and calls when already opened without
        /// overwrite, wait until isOpened is true, or until opening has failed and the failure
        /// handlers have set Fehlertext.
        /// </summary>
        public override async Task LoadContentAsync(bool overwrite)
        {
            // Only a caller that finds no load running starts one, and only if it forces an
            // overwrite or nothing is opened yet. Every other caller takes the waiting branch.
            if (!isOpening && (overwrite || !isOpened))
            {
                // Cleared first so an error from an earlier load does not end the new wait loop at
                // once.
                Fehlertext = "";
                if (isOpened)
                {
                    DestroyContent();
                }
                isOpening = true;
                if (UsesVLC)
                {
                    // A stop queued by DestroyContent must not end this new playback.
                    await vlcStopping;
                    vlcPauseAfterPlaying = true;
                    vlcFrameReloadRecommended = true;
                    VLCPlayer.MediaPlayer.Play(Finfo);
                    // Polls every 50 ms until LengthChanged sets isOpened or the error handler
                    // sets Fehlertext.
                    while (!isOpened && Fehlertext == "")
                    {
                        await Task.Delay(50);
                    }
                }
                else
                {
                    // Pfad is opened as a URI, and MPlayer_MediaOpened completes the open.
                    mPlayer.Open(new Uri(Pfad));
                    while (!isOpened && Fehlertext == "")
                    {
                        await Task.Delay(50);
                    }
                }
                isOpening = false;
            }
            else
            {
                while (!isOpened && Fehlertext == "")
                {
                    await Task.Delay(50);
                }
            }
        }
        /// <summary>
        /// Tears down, waits one second, then forces a reload. Because DestroyContent stored the
        /// position (and the WPF mute state), the reload resumes at the same place.
        /// </summary>
        protected override async Task refresh()
        {
            DestroyContent();
            await Task.Delay(1000);
            await LoadContentAsync(true);
        }
        #endregion
        #region Save 

        public override Task<ElementBasic> SaveAsFreezer(int frzIndex)
        {
            return null;
        }
        #endregion
    }
}
