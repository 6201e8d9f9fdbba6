using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ScreenInfo
{
    /// <summary>
    /// Lists every screen of the desktop as a Bildschirm, in the order of Screen.AllScreens.
    /// </summary>
    public class Screens
    {
        private List<Bildschirm> bildschirme = new List<Bildschirm>();

        /**Gibt die Liste der gefundenen Bildschirme zurück*/
        public List<Bildschirm> Bildschirme
        {
            get { return bildschirme; }
        }

        /// <summary>
        /// The scaling factor is the desktop's DPI over 96, so 144 dpi gives 1.5. Offsets are taken
        /// from the top and left edge of the combined desktop.
        /// </summary>
        public Screens()
        {
            double skalierung;
            using (Graphics g = Graphics.FromHwnd(System.IntPtr.Zero))
            {
                skalierung = g.DpiX / 96.0;
            }
            Rectangle verbund = SystemInformation.VirtualScreen;

            foreach (Screen screen in Screen.AllScreens)
            {
                Rectangle b = screen.Bounds;
                bildschirme.Add(new Bildschirm(screen.DeviceName,
                    (int)System.Math.Round(b.Width / skalierung), (int)System.Math.Round(b.Height / skalierung),
                    b.Width, b.Height, b.Top - verbund.Top, b.Left - verbund.Left, screen.Primary));
            }
        }
    }
}
