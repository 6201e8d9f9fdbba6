using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SolreTro
{
    /// <summary>
    /// Edits the document of a text slide. The RichTextBox has the slide's width for its aspect
    /// ratio (the height is always 360) and the Viewbox scales it to the window.
    /// </summary>
    public partial class FoilEditor : Window
    {
        private readonly RtfFoil foil;

        public FoilEditor(RtfFoil foil)
        {
            InitializeComponent();
            this.foil = foil;
            Title = "Folie bearbeiten: " + foil.Bezeichnung;
            rtb.Document = foil.FoilDocument;
            cmbRatio.SelectedIndex = foil.GetCmbIndexOfRTBWidth();
            setWidth();
        }

        /// <summary>
        /// Undefined gives the width 0, which would hide the text; the box then keeps its width.
        /// </summary>
        private void setWidth()
        {
            if (foil.GetRTBWidth() > 0)
                rtb.Width = foil.GetRTBWidth();
        }

        private void CmbRatio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foil.SetAspectRatio(cmbRatio.SelectedIndex);
            setWidth();
        }

        private void BtnSpeichern_Click(object sender, RoutedEventArgs e)
        {
            foil.Save();
            if (foil.Fehlertext != "")
                MessageBox.Show(foil.Fehlertext, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// A FlowDocument belongs to one RichTextBox at a time, so the foil's document is released
        /// for the next editor.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            rtb.Document = new FlowDocument();
        }
    }
}
