/*
 * Asks for a name for a new foil and returns it trimmed in SelectedName, which stays empty if the
 * window closes any other way. Each text change checks for characters the platform forbids in file
 * names and, if it finds one, marks the box in red and hides OK. OK rejects blank names and names
 * for which an .mmf file already exists in Einstellungen.FoilsPath, shown in orange.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.IO;

namespace SolreTro
{
    /// <summary>
    /// Interaktionslogik für FoilName.xaml
    /// </summary>
    public partial class FoilName : Window
    {
        /// <summary>
        /// Border widths: thin for a valid name, thicker to mark an error.
        /// </summary>
        private readonly Thickness tOk, tError;
        private string selectedName = "";

        public string SelectedName
        {
            get { return selectedName; }
        }

        public FoilName()
        {
            InitializeComponent();

            tOk = new Thickness(1);
            tError = new Thickness(2);

            tbName.Focus();
        }

        private bool isValidFilename(string testName)
        {
            // Builds one character class from every invalid file name character, escaped so that
            // characters such as '\' match literally.
            Regex containsABadCharacter =
                new Regex("[" + Regex.Escape(new string(System.IO.Path.GetInvalidFileNameChars())) + "]");

            if (containsABadCharacter.IsMatch(testName))
                return false;

            return true;
        }

        #region error handling

        private void showError(SolidColorBrush errorBrush, string errorText)
        {
            tbName.BorderBrush = errorBrush;
            tbName.BorderThickness = tError;
            fText.Text = errorText;
            fText.Foreground = errorBrush;
            fText.Visibility = System.Windows.Visibility.Visible;
            btnOk.Visibility = System.Windows.Visibility.Hidden;
        }

        private void resetError()
        {
            tbName.BorderBrush = Brushes.Black;
            tbName.BorderThickness = tOk;
            fText.Visibility = System.Windows.Visibility.Hidden;
            btnOk.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion        
        
        #region Events
        /// <summary>
        /// While the name is invalid, the OK button is hidden, which also blocks Return in
        /// tbName_KeyDown.
        /// </summary>
        private void tbName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isValidFilename(tbName.Text))
            {
                resetError();
            }
            else
            {
                showError(Brushes.Red, "Folgende Zeichen dürfen nicht verwendet werden: < > : \" / \\ | ? *");
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only counts as blank; the trimmed text is used for the file check and the
            // result, so " Foil " is tested and returned as "Foil".
            if (tbName.Text.Trim() == "")
            {
                // showError hides OK, so the user must edit the text, which runs
                // tbName_TextChanged and shows OK again, before retrying.
                showError(Brushes.Orange, "Der Folienname darf nicht leer sein.");
                tbName.Focus();
            }
            else if (!File.Exists(Einstellungen.FoilsPath + "\\" + tbName.Text.Trim() + ".mmf"))
            {
                selectedName = tbName.Text.Trim();
                this.Close();
            }
            else
            {
                showError(Brushes.Orange, "Der Folienname existiert schon. Bitte wählen Sie einen anderen.");
                tbName.Focus();
            }
        }

        private void tbName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape closes with SelectedName still empty.
                this.Close();
            }
            else if (btnOk.Visibility == System.Windows.Visibility.Visible && e.Key == Key.Return)
            {
                // Passing null is possible because btnOk_Click uses neither argument.
                btnOk_Click(null, null);
            }
        }
        #endregion
    }
}
