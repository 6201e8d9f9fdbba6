// Stand-in for the WPF part of Vlc.DotNet, which no registry serves. It starts LibVLCSharp from
// the VLC folder that the user chose and draws its frames into a WriteableBitmap.
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LibVLCSharp.Shared;
using Vlc.DotNet.Core;
using LibVlcPlayer = LibVLCSharp.Shared.MediaPlayer;

namespace Vlc.DotNet.Wpf
{
    /// <summary>
    /// Gives a VLC player and the picture it plays as VideoSource, which WPF bindings follow.
    /// VLC decodes into one buffer of 32-bit pixels; each frame is copied into the bitmap on the
    /// dispatcher.
    /// </summary>
    public class VlcVideoSourceProvider : INotifyPropertyChanged, IDisposable
    {
        private readonly Dispatcher dispatcher;
        private readonly object bufferLock = new object();
        private IntPtr buffer = IntPtr.Zero;
        private int width, height;
        private WriteableBitmap bitmap;
        private ImageSource videoSource;
        // The delegates are kept in fields so that the garbage collector leaves them to VLC.
        private LibVlcPlayer.LibVLCVideoFormatCb formatCallback;
        private LibVlcPlayer.LibVLCVideoCleanupCb cleanupCallback;
        private LibVlcPlayer.LibVLCVideoLockCb lockCallback;
        private LibVlcPlayer.LibVLCVideoDisplayCb displayCallback;

        public event PropertyChangedEventHandler PropertyChanged;

        public VlcVideoSourceProvider(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public VlcMediaPlayer MediaPlayer { get; private set; }

        public ImageSource VideoSource
        {
            get { return videoSource; }
            private set
            {
                videoSource = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("VideoSource"));
            }
        }

        /// <summary>
        /// Starts LibVLC from the folder that holds libvlc.dll.
        /// </summary>
        public void CreatePlayer(DirectoryInfo vlcLibDirectory)
        {
            LibVLCSharp.Shared.Core.Initialize(vlcLibDirectory.FullName);
            LibVLC libVlc = new LibVLC();
            LibVlcPlayer player = new LibVlcPlayer(libVlc);
            formatCallback = videoFormat;
            cleanupCallback = videoCleanup;
            lockCallback = videoLock;
            displayCallback = videoDisplay;
            player.SetVideoFormatCallbacks(formatCallback, cleanupCallback);
            player.SetVideoCallbacks(lockCallback, null, displayCallback);
            MediaPlayer = new VlcMediaPlayer(libVlc, player);
        }

        /// <summary>
        /// Asks VLC for RV32 pixels in the video's own size and makes a bitmap of that size.
        /// </summary>
        private uint videoFormat(ref IntPtr opaque, IntPtr chroma, ref uint width, ref uint height, ref uint pitches, ref uint lines)
        {
            Marshal.Copy(new byte[] { (byte)'R', (byte)'V', (byte)'3', (byte)'2' }, 0, chroma, 4);
            pitches = width * 4;
            lines = height;
            int w = (int)width, h = (int)height;
            lock (bufferLock)
            {
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);
                buffer = Marshal.AllocHGlobal(w * h * 4);
                this.width = w;
                this.height = h;
            }
            dispatcher.BeginInvoke(new Action(() =>
            {
                bitmap = new WriteableBitmap(w, h, 96, 96, PixelFormats.Bgr32, null);
                VideoSource = bitmap;
            }));
            return 1;
        }

        private void videoCleanup(ref IntPtr opaque)
        {
        }

        private IntPtr videoLock(IntPtr opaque, IntPtr planes)
        {
            Marshal.WriteIntPtr(planes, buffer);
            return IntPtr.Zero;
        }

        private void videoDisplay(IntPtr opaque, IntPtr picture)
        {
            dispatcher.BeginInvoke(new Action(() =>
            {
                lock (bufferLock)
                {
                    if (bitmap != null && buffer != IntPtr.Zero && bitmap.PixelWidth == width && bitmap.PixelHeight == height)
                        bitmap.WritePixels(new Int32Rect(0, 0, width, height), buffer, width * height * 4, width * 4);
                }
            }));
        }

        public void Dispose()
        {
            if (MediaPlayer != null)
            {
                MediaPlayer.Dispose();
                MediaPlayer = null;
            }
            lock (bufferLock)
            {
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);
                buffer = IntPtr.Zero;
            }
        }
    }
}
