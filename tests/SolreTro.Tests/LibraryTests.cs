/*
 * Checks the screen data under the single Xvfb screen, and that a folder dialog closed without
 * choosing keeps its start folder.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SolreTro.Tests
{
    /// <summary>
    /// Runs under Xvfb with one screen of 1280 x 1024 at 96 dpi, as the README's test command starts it.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void ScreensReportsTheXvfbScreen()
        {
            var screens = new ScreenInfo.Screens();

            Assert.Single(screens.Bildschirme);
            ScreenInfo.Bildschirm b = screens.Bildschirme[0];
            Assert.Equal(Screen.PrimaryScreen.DeviceName, b.Bezeichnung);
            Assert.True(b.IsPrimaer);
            Assert.Equal(1280, b.Breite);
            Assert.Equal(1024, b.Hoehe);
            // At 96 dpi the scaled size equals the raw size.
            Assert.Equal(1280, b.SkalierteBreite);
            Assert.Equal(1024, b.SkalierteHoehe);
            Assert.Equal(0, b.ObenOffset);
            Assert.Equal(0, b.LinksOffset);
        }

        [Fact]
        public void CancelledFolderDialogKeepsTheStartFolder()
        {
            // The trailing separator is trimmed so the start path matches how SelectedPath is
            // compared at the end.
            string start = Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);
            // A Windows Forms timer ticks on the UI thread while the modal dialog runs its message
            // loop. It closes the newest open form, which cancels the dialog.
            var timer = new Timer { Interval = 500 };
            timer.Tick += (s, e) =>
            {
                if (Application.OpenForms.Count > 0)
                {
                    timer.Stop();
                    Application.OpenForms[Application.OpenForms.Count - 1].Close();
                }
            };
            timer.Start();

            var dialog = new FormsFeatures.OpenFolderDialog();
            bool ok = dialog.ShowDialog("Test", false, start);
            timer.Stop();

            // Closing the dialog counts as cancel, so the result is false and the start folder is
            // kept.
            Assert.False(ok);
            Assert.Equal(start, dialog.SelectedPath);
        }
    }
}
