/*
 * A window for arranging song parts: a list bound to a collection of SongElement controls, which
 * the context menu adds to and which shows a highlight while a drag enters it.
 */
using System;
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
        /// The context menu of the list appends an empty element of the type in the entry's Tag.
        /// </summary>
        private void AddSongElement_Click(object sender, RoutedEventArgs e)
        {
            // Enum.Parse is case-sensitive here and throws when the Tag is not one of the type
            // names, such as Verse or Chorus.
            string type = (string)((MenuItem)sender).Tag;
            songElements.Add(new SongElement((SongElement.SongElementType)Enum.Parse(typeof(SongElement.SongElementType), type)));
        }

        /// <summary>
        /// When a drag enters the list, every element loses the highlight and only the selected one
        /// gets it; with no selection, nothing changes.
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
