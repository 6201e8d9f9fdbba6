using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace SolreTro
{
    public partial class SongEditor : Window
    {
        ObservableCollection<SongElement> songElements;

        public SongEditor()
        {
            InitializeComponent();
            songElements = new ObservableCollection<SongElement>();
            DataContext = songElements;
        }

        /// <summary>
        /// On drag enter, every element loses its highlight and only the selected one gets it. With
        /// no selection nothing changes.
        /// </summary>
        private void LbSongElements_PreviewDragEnter(object sender, DragEventArgs e)
        {
            if (lbSongElements.SelectedIndex >= 0)
            {
                foreach (SongElement sge in songElements)
                {
                    sge.DisableDragHighlight();
                }
                ((SongElement)lbSongElements.SelectedItem).EnableDragHighlight();
            }
        }
    }
}
