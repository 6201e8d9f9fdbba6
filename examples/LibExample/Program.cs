using System;
using System.Windows.Forms;

namespace LibExample
{
    /// <summary>
    /// Shows both libraries: prints every screen that ScreenInfo finds, then opens the folder
    /// dialog of FormsFeatures. Without a choice the dialog closes itself after the given seconds
    /// (second argument, 10 by default), so the program also ends on a display nobody watches.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            foreach (ScreenInfo.Bildschirm b in new ScreenInfo.Screens().Bildschirme)
            {
                Console.WriteLine("{0}: {1} x {2} Pixel, skaliert {3} x {4}, Offset oben {5}, links {6}, primär: {7}",
                    b.Bezeichnung, b.Breite, b.Hoehe, b.SkalierteBreite, b.SkalierteHoehe,
                    b.ObenOffset, b.LinksOffset, b.IsPrimaer);
            }

            string startFolder = args.Length > 0 ? args[0] : Environment.CurrentDirectory;
            Timer timer = new Timer();
            timer.Interval = (args.Length > 1 ? Convert.ToInt32(args[1]) : 10) * 1000;
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                if (Application.OpenForms.Count > 0)
                    Application.OpenForms[Application.OpenForms.Count - 1].Close();
            };
            timer.Start();

            var dialog = new FormsFeatures.OpenFolderDialog();
            bool ok = dialog.ShowDialog("Wählen Sie einen Ordner aus.", true, startFolder);
            timer.Stop();
            Console.WriteLine("ShowDialog: {0}, SelectedPath: {1}", ok, dialog.SelectedPath);
        }
    }
}
