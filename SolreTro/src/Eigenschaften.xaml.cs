/*
 * Shows a read-only dialog with an element's file name, folder, size, creation and last-write
 * times and type, all taken from its Finfo. The dialog closes on Escape. A context menu copies a
 * field's text, and clicking the folder path opens that directory.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace SolreTro
{
    public partial class Eigenschaften : Window
    {
        public Eigenschaften(ElementBasic elem)
        {
            InitializeComponent();
            this.Title = "Eigenschaften von " + elem.Bezeichnung;
            tbFile.Text = elem.Finfo.Name;
            tbPath.Text = elem.Finfo.DirectoryName;
            tbSize.Text = Statistik.SizeToString(elem.Finfo.Length);
            // Dates are written as day.month.year followed by hours:minutes in 24-hour form.
            tbCreated.Text = elem.Finfo.CreationTime.ToString("dd.MM.yyyy") +" um " + elem.Finfo.CreationTime.ToString("HH:mm") + " Uhr";
            tbChanged.Text = elem.Finfo.LastWriteTime.ToString("dd.MM.yyyy") + " um " +
                             elem.Finfo.LastWriteTime.ToString("HH:mm") + " Uhr";
            tbType.Text =  elem.Typ;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                this.Close();
            }
        }

        private void mnuCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
             // Copies the text of the TextBlock that the context menu was opened on. Any failure
             // is ignored, so the clipboard is left as it was.
             Clipboard.SetText(((TextBlock)((ContextMenu)((MenuItem)sender).Parent).PlacementTarget).Text);   
            }
            catch
            {
            }
        }

        private void tbPath_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a folder that still exists is passed to Process.Start.
            if (e.LeftButton == MouseButtonState.Pressed && Directory.Exists(tbPath.Text))
            {
                Process.Start(tbPath.Text);
            }
        }
    }
}
