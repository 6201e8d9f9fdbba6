using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ScreenInfo
{
    /// <summary>
    /// Lists every screen of the desktop as a Bildschirm, in the order of Screen.AllScreens.
    /// </summary>
    public class Screens
    {
        private const int ENUM_CURRENT_SETTINGS = -1;

        /// <summary>The display mode as EnumDisplaySettings fills it (DEVMODEW).</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        private List<Bildschirm> bildschirme = new List<Bildschirm>();

        /**Gibt die Liste der gefundenen Bildschirme zurück*/
        public List<Bildschirm> Bildschirme
        {
            get { return bildschirme; }
        }

        /// <summary>
        /// The real resolution is the current mode of the screen's display device in Windows'
        /// display settings. The scaled size is Screen.Bounds, the size as the calling program sees
        /// it: Windows divides it by the screen's scaling factor for programs that are not
        /// DPI-aware, and gives the real resolution to DPI-aware ones. Without Windows display
        /// settings (Mono on Linux, where a program sees real pixels) the real resolution is
        /// Screen.Bounds as well. Offsets are taken from the top and left edge of the combined
        /// desktop.
        /// </summary>
        public Screens()
        {
            Rectangle verbund = SystemInformation.VirtualScreen;

            foreach (Screen screen in Screen.AllScreens)
            {
                Rectangle b = screen.Bounds;
                int breite = b.Width, hoehe = b.Height;
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    DEVMODE modus = new DEVMODE();
                    modus.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
                    if (EnumDisplaySettings(screen.DeviceName, ENUM_CURRENT_SETTINGS, ref modus))
                    {
                        breite = modus.dmPelsWidth;
                        hoehe = modus.dmPelsHeight;
                    }
                }
                bildschirme.Add(new Bildschirm(screen.DeviceName, b.Width, b.Height,
                    breite, hoehe, b.Top - verbund.Top, b.Left - verbund.Left, screen.Primary));
            }
        }
    }
}
