/*
 * A dialog showing the counts and total sizes of all elements and of the marked ones, with the
 * sizes turned into text by SizeToString; Escape closes it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace SolreTro
{
    public partial class Statistik : Window
    {
        public Statistik(int elementCount, int markElemCount, long elemSize, long markedElemSize)
        {
            InitializeComponent();
            elemCountTB.Text = elementCount.ToString();
            markCountTB.Text = markElemCount.ToString();
            elemSizeTB.Text = SizeToString(elemSize);
            markSizeTB.Text = SizeToString(markedElemSize);
        }

        /// <summary>
        /// Picks the unit by powers of 1024: plain bytes below 1024, KB by whole-number division,
        /// MB rounded to one decimal, GB to two. For example, 1536 gives 1 KB and 1572864 gives 1.5
        /// MB, with the decimal separator of the current culture.
        /// </summary>
        public static string SizeToString(long ByteSize)
        {
            string result = "";
            if(ByteSize < 1024)
            {
                result = ByteSize.ToString() + " Byte";
            }
            else if(ByteSize < 1048576)
            {
                result = (ByteSize / 1024).ToString() + " KB";
            }
            else if(ByteSize < 1073741824)
            {
                result = Math.Round(((double)ByteSize / 1048576), 1).ToString() + " MB";
            }
            else
            {
                result = Math.Round(((double)ByteSize / 1073741824), 2).ToString() + " GB";
            }
            return result;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        }
    }
}
