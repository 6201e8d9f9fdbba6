/*
 * Modal export options dialog. The constructor fills the name-scheme combo box and the CR2 and
 * relative-list check boxes from Einstellungen. The export button writes them back, saves the
 * settings and closes with DialogResult true. ExportOnlyMarked is set only on that path, so
 * callers should read it after ShowDialog returns true.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace SolreTro
{
    /// <summary>
    /// Interaktionslogik für ExportDialog.xaml
    /// </summary>
    public partial class ExportDialog : Window
    {
        private bool exportOnlyMarked = false;

        public bool ExportOnlyMarked
        {
            get { return exportOnlyMarked; }
        }

        public ExportDialog()
        {
            InitializeComponent();

            cmbNamen.SelectedIndex = Einstellungen.ExportIndex;
            chkCr2.IsChecked = Einstellungen.Cr2Merging;
            chkAbl.IsChecked = Einstellungen.ExportRelAbl;

            btnExport.Focus();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                this.Close();
            }
        }

        private void ChkAbl_Checked(object sender, RoutedEventArgs e)
        {
            // While the relative-list option is checked, CR2 merging cannot be changed, but its
            // checked state stays as it was and is still saved on export.
            chkCr2.IsEnabled = false;
        }

        private void ChkAbl_Unchecked(object sender, RoutedEventArgs e)
        {
            chkCr2.IsEnabled = true;
        }

        private void BtnExport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;

            Einstellungen.ExportIndex = cmbNamen.SelectedIndex;
            Einstellungen.Cr2Merging = Convert.ToBoolean(chkCr2.IsChecked);
            Einstellungen.ExportRelAbl = Convert.ToBoolean(chkAbl.IsChecked);
            // Index 1 of the scope box means marked items only; any other index, including -1 with
            // nothing selected, gives false.
            exportOnlyMarked = cmbUmfang.SelectedIndex == 1;

            Einstellungen.Save();
            this.Close();
        }
    }
}
