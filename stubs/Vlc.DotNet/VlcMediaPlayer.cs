// Stand-in for the player of Vlc.DotNet.Core, which no registry serves. It holds only what the
// program calls and hands each call on to LibVLCSharp's MediaPlayer.
using System;
using System.IO;
using System.Threading;
using LibVLCSharp.Shared;

namespace Vlc.DotNet.Core
{
    public class VlcMediaPlayerPlayingEventArgs : EventArgs { }
    public class VlcMediaPlayerLengthChangedEventArgs : EventArgs { }
    public class VlcMediaPlayerEndReachedEventArgs : EventArgs { }
    public class VlcMediaPlayerEncounteredErrorEventArgs : EventArgs { }

    /// <summary>
    /// The states of a player, in the order of LibVLC's.
    /// </summary>
    public enum MediaStates { NothingSpecial, Opening, Buffering, Playing, Paused, Stopped, Ended, Error }

    /// <summary>
    /// The sound switch of a player.
    /// </summary>
    public class VlcAudio
    {
        private readonly MediaPlayer player;

        internal VlcAudio(MediaPlayer player)
        {
            this.player = player;
        }

        public bool IsMute
        {
            get { return player.Mute; }
            set { player.Mute = value; }
        }
    }

    /// <summary>
    /// A VLC player. Its events come on the thread pool, not on the dispatcher.
    /// </summary>
    public class VlcMediaPlayer
    {
        private readonly LibVLC libVlc;
        private readonly MediaPlayer player;

        public event EventHandler<VlcMediaPlayerPlayingEventArgs> Playing;
        public event EventHandler<VlcMediaPlayerLengthChangedEventArgs> LengthChanged;
        public event EventHandler<VlcMediaPlayerEndReachedEventArgs> EndReached;
        public event EventHandler<VlcMediaPlayerEncounteredErrorEventArgs> EncounteredError;

        internal VlcMediaPlayer(LibVLC libVlc, MediaPlayer player)
        {
            this.libVlc = libVlc;
            this.player = player;
            Audio = new VlcAudio(player);
            player.Playing += (s, e) => raise(Playing, new VlcMediaPlayerPlayingEventArgs());
            player.LengthChanged += (s, e) => raise(LengthChanged, new VlcMediaPlayerLengthChangedEventArgs());
            player.EndReached += (s, e) => raise(EndReached, new VlcMediaPlayerEndReachedEventArgs());
            player.EncounteredError += (s, e) => raise(EncounteredError, new VlcMediaPlayerEncounteredErrorEventArgs());
        }

        /// <summary>
        /// LibVLC must not be called back from its own event thread, so the handlers, which do
        /// call the player, run on the thread pool.
        /// </summary>
        private void raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
                ThreadPool.QueueUserWorkItem(state => handler(this, args));
        }

        public VlcAudio Audio { get; private set; }

        /// <summary>
        /// Current time of the media in milliseconds.
        /// </summary>
        public long Time
        {
            get { return player.Time; }
            set { player.Time = value; }
        }

        /// <summary>
        /// Length of the media in milliseconds, 0 while it is unknown.
        /// </summary>
        public long Length
        {
            get { return player.Length; }
        }

        /// <summary>
        /// Position in the media from 0 to 1.
        /// </summary>
        public float Position
        {
            get { return player.Position; }
            set { player.Position = value; }
        }

        public void SetMedia(FileInfo file)
        {
            using (Media media = new Media(libVlc, file.FullName, FromType.FromPath))
            {
                player.Media = media;
            }
        }

        public void Play()
        {
            player.Play();
        }

        public void Play(FileInfo file)
        {
            SetMedia(file);
            player.Play();
        }

        public void Pause()
        {
            player.SetPause(true);
        }

        public void Stop()
        {
            player.Stop();
        }

        public bool IsPlaying()
        {
            return player.IsPlaying;
        }

        public MediaStates State
        {
            get { return (MediaStates)player.State; }
        }

        /// <summary>
        /// Saves the current frame in its own size as a PNG file.
        /// </summary>
        public void TakeSnapshot(FileInfo file)
        {
            if (!player.TakeSnapshot(0, file.FullName, 0, 0))
                throw new IOException("VLC konnte kein Standbild speichern: " + file.FullName);
        }

        internal void Dispose()
        {
            player.Stop();
            player.Dispose();
            libVlc.Dispose();
        }
    }
}
