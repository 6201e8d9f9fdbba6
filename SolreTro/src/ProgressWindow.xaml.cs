/*
 * A WPF window shows a running operation's percentage, collects error texts and lets the user
 * abort or close. The caller sends progress through SetProgress and errors through AddError, and
 * reads Aborted to learn whether the user confirmed an abort. TryClose closes only when no error
 * was added. Any close before 100% is cancelled and becomes an abort prompt, so IsClosed turns
 * true only when the window closes at 100%.
 */
using System.Windows;
using System.ComponentModel;

namespace SolreTro
{
    public partial class ProgressWindow : Window
    {
        private bool aborted;
        private int progress;
        private bool fadeInStarted;
        private bool isClosed;
        private int errorCount;
        public ProgressWindow(string title)
        {
            InitializeComponent();
            // The error row stays collapsed and the window compact until the first error arrives.
            contentGrid.RowDefinitions[1].Height = new GridLength(0);
            Height = 140;
            Title = title;
            aborted = false;
            isClosed = false;
            errorCount = 0;
            SetProgress(0);
        }

        public bool Aborted
        {
            get
            {
                return aborted;
            }
        }
        public bool IsClosed
        {
            get
            {
                return isClosed;
            }
        }
        public void SetProgress(int percent)
        {
            // Values outside 0 to 100 are ignored and the previous progress stays.
            if (percent <= 100 && percent >= 0)
            {
                progress = percent;
                // The bar scales to 360 pixels, so 50 gives 180.
                bdProgress.Width = 360 * (progress / 100.0);
                if (progress >= 8)
                {
                    tbPercent.Text = progress.ToString() + "%";
                    if (!fadeInStarted)
                    {
                        fadeInStarted = true;
                        ((System.Windows.Media.Animation.Storyboard)Resources["fadeIn"]).Begin();
                    }
                    // The button changes from aborting to closing.
                    if (progress == 100) //Done
                    {
                        btnAbortClose.Content = "Schließen";
                        btnAbortClose.IsEnabled = true;
                    }
                }
                else
                {
                    // Below 8% the label is hidden and the fade-in flag resets, so the animation
                    // plays again once progress reaches 8.
                    tbPercent.Text = "";
                    tbPercent.Opacity = 0;
                    fadeInStarted = false;
                }
            }
        }
        public void AddError(string errorText)
        {
            errorCount++;
            errorTb.Text = errorCount.ToString() + " Fehler";
            tbError.Text += errorText + "\r\n\r\n";
            // Only the first error opens the error row and enlarges the window; later errors just
            // append text.
            if (errorCount == 1)
            {
                contentGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                Height = 350;
            }
        }
        public void TryClose()
        {
            // With errors the window stays open so they can be read.
            if (errorCount == 0)
                Close();
        }
        private bool abortAccepted()
        {
            if (MessageBox.Show("Möchten Sie den Vorgang wirklich abbrechen?",
                "Warnung", MessageBoxButton.YesNo,
                MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                // A confirmed abort disables the button so it cannot be confirmed again.
                btnAbortClose.IsEnabled = false;
                return true;
            }
            return false;
        }
        private void BtnAbortClose_Click(object sender, RoutedEventArgs e)
        {
            // The button's label decides whether a click aborts or closes.
            if (btnAbortClose.Content.ToString() == "Abbrechen")
                aborted = abortAccepted();
            else //schließen
                Close();
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (progress < 100)
            {
                // Closing before completion is always cancelled; the user is asked to abort unless
                // an abort was already confirmed.
                e.Cancel = true;
                if (!aborted)
                    aborted = abortAccepted();
            }
            else
            {
                ((System.Windows.Media.Animation.Storyboard)Resources["fadeIn"]).Stop();
                isClosed = true;
            }
                
        }
    }
}
