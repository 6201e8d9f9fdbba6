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

            tb1.Focus();
        }

        private bool isValidFilename(string testName)
        {
            // The pattern is a character class of all characters the platform forbids in file
            // names.
            Regex containsABadCharacter =
                new Regex("[" + Regex.Escape(new string(System.IO.Path.GetInvalidFileNameChars())) + "]");

            if (containsABadCharacter.IsMatch(testName))
                return false;

            return true;
        }

        #region error handling

        private void showError(SolidColorBrush errorBrush, string errorText)
        {
            tb1.BorderBrush = errorBrush;
            tb1.BorderThickness = tError;
            fText.Text = errorText;
            fText.Foreground = errorBrush;
            fText.Visibility = System.Windows.Visibility.Visible;
            btn1.Visibility = System.Windows.Visibility.Hidden;
        }

        private void resetError()
        {
            tb1.BorderBrush = Brushes.Black;
            tb1.BorderThickness = tOk;
            fText.Visibility = System.Windows.Visibility.Hidden;
            btn1.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion        
        
        #region Events
        /// <summary>
        /// While the name is invalid, the OK button is hidden, which also blocks Return in
        /// tb1_KeyDown.
        /// </summary>
        private void tb1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isValidFilename(tb1.Text))
            {
                resetError();
            }
            else
            {
                showError(Brushes.Red, "Folgende Zeichen dürfen nicht verwendet werden: < > : \" / \\ | ? *");
            }
        }

        /// <summary>
        /// The trimmed name is what gets checked and returned, and it must not match an existing
        /// .mmf file in FoilsPath.
        /// </summary>
        private void btn1_Click(object sender, RoutedEventArgs e)
        {
            if (tb1.Text.Trim() == "")
            {
                // Orange marks a rejected submit, while red marks an invalid character typed.
                showError(Brushes.Orange, "Der Folienname darf nicht leer sein.");
                tb1.Focus();
            }
            else if (!File.Exists(Einstellungen.FoilsPath + "\\" + tb1.Text.Trim() + ".mmf"))
            {
                selectedName = tb1.Text.Trim();
                this.Close();
            }
            else
            {
                showError(Brushes.Orange, "Der Folienname existiert schon. Bitte wählen Sie einen anderen.");
                tb1.Focus();
            }
        }

        private void tb1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
            else if (btn1.Visibility == System.Windows.Visibility.Visible && e.Key == Key.Return)
            {
                // Passing null is possible because btn1_Click uses neither argument.
                btn1_Click(null, null);
            }
        }
        #endregion
    }
}
