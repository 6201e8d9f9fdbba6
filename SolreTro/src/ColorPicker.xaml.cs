/*
 * Implements a colour-picking dialog whose result is a colour string: a WPF colour name or an
 * "#AARRGGBB" value. Every swatch is a pair of nested borders built by createPaletteBorder: the
 * inner one paints the colour, and the outer one carries the colour string in Tag and draws the
 * hover and selection frame. The swatches are a standard palette, a process-wide list of recently
 * confirmed colours, ten custom slots, and a preview driven by the RGB boxes, sliders, hex box and
 * two picker images. selectedColor marks the chosen swatch; BtnOk_Click reads its Tag into
 * ColorString. Window_Closing saves the custom slots to a file in the user's application-data
 * folder, which the constructor reads back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace SolreTro
{
    
    public partial class ColorPicker : Window
    {
        // find the selected Color
        private Border selectedColor;
        /// <summary>
        /// Swatch that shows the colour entered in the RGB boxes; updateColor keeps its Tag in step
        /// with those boxes.
        /// </summary>
        private Border userDefinedPreview;
        /// <summary>
        /// The ten custom-colour swatches in slot order, kept so that Window_Closing can write
        /// their Tag strings back to disk.
        /// </summary>
        private Border[] customColors;
        /// <summary>
        /// Static, so recently used colours survive between dialogs for the life of the process;
        /// capped at 10 by BtnOk_Click.
        /// </summary>
        private static List<string> lastUsedColors = new List<string>(10);
        /// <summary>
        /// Stays empty until BtnOk_Click runs, so a caller can tell a confirmed dialog from one
        /// closed with Escape.
        /// </summary>
        public string ColorString
        {
            get { return colorString; }
        }
        private string colorString = "";
        /// <summary>
        /// Names parsed by BrushConverter; they are laid out row by row in colorPalette, and a name
        /// that fails to parse shows as black.
        /// </summary>
        private readonly string[] stdPaletteColors = 
            {
                "Indigo",
                "DarkViolet",
                "Magenta",
                "Brown",
                "Peru",
                "BurlyWood",
               
                "DarkRed",
                "Red",
                "Orange",
                "Yellow",
                "DarkGreen",
                "Green",
               
                "LimeGreen",
                "Lime",
                "LightGreen",
                "Darkblue",
                "Blue",
                "Cyan",

                "DarkCyan",
                "LightBlue",
                "Black",
                "Gray",
                "LightGray",
                "White"
            };
        private readonly SolidColorBrush scbWhite = new SolidColorBrush(Colors.White);
        /// <summary>
        /// Static because the static StringToBrush returns it as the fallback brush, so every black
        /// swatch shares this one instance.
        /// </summary>
        private static readonly SolidColorBrush scbBlack = new SolidColorBrush(Colors.Black);
        private readonly SolidColorBrush scbTransparent = new SolidColorBrush(Colors.Transparent);
        private readonly SolidColorBrush scbGray = new SolidColorBrush(Colors.Gray);
        private readonly CornerRadius cRadius = new CornerRadius(2);
        private readonly Thickness thickness0 = new Thickness(0);
        private readonly Thickness thickness1 = new Thickness(1);
        private readonly Thickness thickness2 = new Thickness(2);
        private readonly Thickness thickness3 = new Thickness(3);
        /// <summary>
        /// Hex text saved when the hex box gains focus, put back when the edited text cannot be
        /// parsed.
        /// </summary>
        private string lastHexValue = "";
        /// <summary>
        /// True while the constructor fills the controls, so updateColor does not move the
        /// selection to the preview while a palette match is being chosen.
        /// </summary>
        private bool initRunning = true;

        public ColorPicker(string startUpColor)
        {
            InitializeComponent();

            initRunning = true;
            customColors = new Border[10];
            int row = 0;
            int col = 0;
            // A new row starts when the column wraps to 0, and the wrap happens at one less than
            // colorPalette's column count.
            foreach (string color in stdPaletteColors)      // Setze Standard Flächen
            {
                Border brd = createPaletteBorder(color, true, true, false);
                Grid.SetRow(brd, row);
                Grid.SetColumn(brd, col);
                this.colorPalette.Children.Add(brd);
                // Only the first swatch that matches startUpColor is selected; the null check
                // stops later duplicates in the recent list or custom slots from taking the
                // selection over. Passing null as the event args skips the double-click check.
                if (color == startUpColor && selectedColor == null)
                {
                    Border_MouseLeftButtonDown(brd, null);
                }
                col = ++col % (this.colorPalette.ColumnDefinitions.Count-1);
                if (col == 0) row++;
            }

            // Recent colours fill row 4, one per column, in the order they were added.
            for (int i = 0; i < 10; i++)
            {
                if (i < lastUsedColors.Count)
                {
                    Border brd = createPaletteBorder(lastUsedColors[i], true, true, false);
                    Grid.SetRow(brd, 4);
                    Grid.SetColumn(brd, i);
                    this.colorPalette.Children.Add(brd);
                    if (lastUsedColors[i] == startUpColor && selectedColor == null)
                    {
                        Border_MouseLeftButtonDown(brd, null);
                    }
                }
                // The "recent" caption is hidden when no colour has been confirmed yet in this
                // process.
                if (lastUsedColors.Count == 0)
                {
                    tbKuerzlich.Visibility = Visibility.Hidden;
                }
                else
                {
                    tbKuerzlich.Visibility = Visibility.Visible;
                }
            }

            // Slots missing from the file, or beyond the end of a short file, stay "Black".
            string[] tmp = {"Black", "Black", "Black", "Black", "Black", "Black", "Black", "Black", "Black", "Black"};

            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                "\\SolreTro\\customColors.txt"))
            {
                var srCustomColors = new StreamReader(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SolreTro\\customColors.txt");
                // Reads at most ten lines, one colour string per slot, in the order Window_Closing
                // wrote them.
                for (int i = 0; i < 10 && !srCustomColors.EndOfStream; i++)
                {
                    tmp[i] = srCustomColors.ReadLine();
                }
                srCustomColors.Close();
            }
            for (int i = 0; i < 10; i++) // eigene Farben hinzufügen
            {
                // Custom slots have no tooltip and are the only swatches that accept drops.
                Border brd = createPaletteBorder(tmp[i], false, true, true);
                brd.Height = 38;
                brd.Width = 38;
                this.ownSelection.Children.Add(brd);
                customColors[i] = brd;
                if (tmp[i] == startUpColor && selectedColor == null)
                {
                    Border_MouseLeftButtonDown(brd, null);
                }
            }

            // Created before the RGB boxes are filled, so the TextChanged events raised below
            // already reach a preview to paint.
            userDefinedPreview = createPaletteBorder("Orange", false, true, false);
            userDefinedPreview.Margin = new Thickness(0, 5, 10, 0);
            Grid.SetRow(userDefinedPreview, 3);
            Grid.SetColumn(userDefinedPreview, 0);
            Grid.SetColumnSpan(userDefinedPreview, 2);
            Grid.SetRowSpan(userDefinedPreview, 2);
            this.uDGrid.Children.Add(userDefinedPreview);
            //========== ColorImg setzten

            var iSrcC = new BitmapImage();
            // If an image cannot be loaded, it is left without a source and the dialog still
            // opens.
            try
            {
                iSrcC.BeginInit();
                iSrcC.UriSource = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\colors.png");
                iSrcC.EndInit();
                iSrcC.Freeze();
                colorImg.Source = iSrcC;
            }
            catch
            {
                iSrcC = null;
            }
            var iSrcG = new BitmapImage();
            try
            {
                iSrcG.BeginInit();
                iSrcG.UriSource = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\grayColors.png");
                iSrcG.EndInit();
                iSrcG.Freeze();
                grayColorImg.Source = iSrcG;
            }
            catch
            {
                iSrcG = null;
            }

            // Throws if startUpColor is not a colour ColorConverter understands. Setting each box
            // raises TextChanged, which repaints the preview with the start-up colour.
            Color currentColor = (Color)ColorConverter.ConvertFromString(startUpColor);
            tbRed.Text = currentColor.R.ToString();
            tbGreen.Text = currentColor.G.ToString();
            tbBlue.Text = currentColor.B.ToString();
            // No swatch matched the start-up colour, so the custom preview is selected and tab 1
            // is shown.
            if (selectedColor == null)
            {
                Border_MouseLeftButtonDown(userDefinedPreview, null);
                tabColors.SelectedIndex = 1;
            }
            initRunning = false;
        }

        /// <summary>
        /// Returns the outer border: its Tag holds the colour string and all mouse and drag
        /// handlers are attached to it. The inner border, set as its Child, only paints the
        /// background. Border_Drop and updateColor rely on this layout when they cast Child to
        /// Border.
        /// </summary>
        private Border createPaletteBorder(string color, bool setTooltip, bool isDragable, bool isDropTarget)
        {
            Border outer = new Border();
            outer.SnapsToDevicePixels = true;
            outer.BorderThickness = thickness1;
            outer.BorderBrush = scbTransparent;
            outer.Background = StringToBrush(color);
            outer.CornerRadius = cRadius;
            outer.Margin = thickness0;
            if (setTooltip)
            {
                outer.ToolTip = color;
            }

            Border middle = new Border();
            middle.VerticalAlignment = VerticalAlignment.Stretch;
            middle.HorizontalAlignment = HorizontalAlignment.Stretch;
            middle.SnapsToDevicePixels = true;
            middle.BorderThickness = thickness2;
            middle.BorderBrush = scbTransparent;
            middle.CornerRadius = cRadius;
            middle.Margin = thickness1;
            middle.Tag = color;
            //==== DragHandler
            if (isDragable)
            {
                middle.MouseMove += Border_MouseMove;
                middle.PreviewMouseLeftButtonDown += Border_PreviewMouseLeftButtonDown;
            }
            if (isDropTarget)
            {
                middle.AllowDrop = true;
                middle.Drop += Border_Drop;
            }
            middle.MouseEnter += Border_MouseEnter;
            middle.MouseLeave += Border_MouseLeave;
            middle.MouseLeftButtonDown += Border_MouseLeftButtonDown;
            middle.Child = outer;

            return middle;
        }

        /// <summary>
        /// Empty boxes count as 0. tbRed, tbGreen and tbBlue are null while InitializeComponent is
        /// still firing events for the XAML.
        /// </summary>
        private byte[] getRGBBytes()
        {
            // Returns R, G, B in that order. Convert.ToByte would throw above 255, so this relies
            // on TextBox_TextChanged having clamped the box first.
            byte[] retVal = new byte[3];
            if (tbRed == null || tbRed.Text.Trim() == "")
            {
                retVal[0] = 0;
            }
            else
            {
                retVal[0] = Convert.ToByte(tbRed.Text);
            }

            if (tbGreen == null || tbGreen.Text.Trim() == "")
            {
                retVal[1] = 0;
            }
            else
            {
                retVal[1] = Convert.ToByte(tbGreen.Text);
            }

            if (tbBlue == null || tbBlue.Text.Trim() == "")
            {
                retVal[2] = 0;
            }
            else
            {
                retVal[2] = Convert.ToByte(tbBlue.Text);
            }
            
            return retVal;
        }

        /// <summary>
        /// Builds the colour from the boxes, paints the preview, stores its "#AARRGGBB" string in
        /// the preview's Tag, and mirrors it into the hex box.
        /// </summary>
        private void updateColor()
        {
            byte[] rgbBytes = getRGBBytes();
            if (userDefinedPreview != null)
            {
                Color retColor = Color.FromRgb(rgbBytes[0], rgbBytes[1], rgbBytes[2]);
                ((Border)userDefinedPreview.Child).Background = new SolidColorBrush(retColor);
                userDefinedPreview.Tag = retColor.ToString();
                if (tbHex != null)
                {
                    // Color.ToString gives "#AARRGGBB"; removing the two alpha digits gives, for
                    // R=255, G=128, B=0, "#FFFF8000" becoming "#FF8000".
                    tbHex.Text = retColor.ToString().Remove(1, 2);
                }
                // Editing the RGB values after start-up makes the custom preview the selected
                // swatch, so OK returns it.
                if (!initRunning)
                {
                    if(selectedColor != userDefinedPreview)
                    {
                        Border_MouseLeftButtonDown(userDefinedPreview, null);
                    }
                }

            }
        }

        /// <summary>
        /// Runs only once every box and slider exists, because TextChanged can fire while
        /// InitializeComponent is still building the controls.
        /// </summary>
        private void updateSliders()
        {
            if (tbRed != null && tbGreen != null && tbBlue != null && slRed != null && slGreen != null && slBlue != null)
            {
                if (tbRed.Text.Trim() == "")
                {
                    slRed.Value = 0;
                }
                else
                {
                    slRed.Value = Convert.ToDouble(tbRed.Text);
                }
                if (tbGreen.Text.Trim() == "")
                {
                    slGreen.Value = 0;
                }
                else
                {
                    slGreen.Value = Convert.ToDouble(tbGreen.Text);
                }
                if (tbBlue.Text.Trim() == "")
                {
                    slBlue.Value = 0;
                }
                else
                {
                    slBlue.Value = Convert.ToDouble(tbBlue.Text);
                }
            }
        }

        private static bool IsTextAllowed(string text)
        {
            // Rejects any text that contains a character other than 0–9, so typed signs, spaces
            // and letters never reach the boxes.
            Regex nonNumeric = new Regex("[^0-9]"); 
            return !nonNumeric.IsMatch(text);
        }

        private static bool validRGBNumber(string text)
        {
            // An empty or blank box counts as 0, which is valid. Text that does not parse, or a
            // value outside 0–255, returns false.
            if (text.Trim() == "") text = "0";
            bool retVal = false;
            try
            {
                int number = Convert.ToInt32(text);
                if (number >= 0 && number <= 255)
                {
                    retVal = true;
                }
            }
            catch
            {
                
            }
            return retVal;
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the input handled stops the keystroke from reaching the box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t1 = (TextBox)sender;
            // An out-of-range value is clamped to the maximum: typing "300" turns the box into
            // "255". Because that assignment raises TextChanged again, the colour update also runs
            // on the corrected text.
            if (!validRGBNumber(t1.Text)) t1.Text = "255";
            updateColor();
            updateSliders();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox t1 = (TextBox)sender;
            // Lets a box stay empty while it is being edited and writes "0" only when focus
            // leaves.
            if (t1.Text.Trim() == "")
            {
                t1.Text = "0";
            }
        }

        private void slRed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Skips an empty box so that updateSliders, which sets the slider to 0 for it, does
            // not write "0" back while the user is still clearing the box. The same rule applies
            // to all three sliders.
            if(tbRed != null && tbRed.Text.Trim() != "")
            {
                tbRed.Text = Math.Floor(slRed.Value).ToString();
            }
        }

        private void slGreen_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tbGreen != null && tbGreen.Text.Trim() != "")
            { 
                tbGreen.Text = Math.Floor(slGreen.Value).ToString();
            }
        }

        private void slBlue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tbBlue != null && tbBlue.Text.Trim() != "")
            {
                tbBlue.Text = Math.Floor(slBlue.Value).ToString();
            }
        }
        
        private void tbHex_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lastHexValue = tbHex.Text;
        }

        private void tbHex_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// Puts the two alpha digits back before parsing, reversing updateColor: "#FF8000" becomes
        /// "#FFFF8000". Text that cannot be parsed, including an empty box where Insert throws,
        /// restores the value saved on focus.
        /// </summary>
        private void tbHex_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                Color c = (Color)ColorConverter.ConvertFromString(tbHex.Text.Insert(1, "FF"));
                tbRed.Text = c.R.ToString();
                tbGreen.Text = c.G.ToString();
                tbBlue.Text = c.B.ToString();
            }
            catch
            {
                tbHex.Text = lastHexValue;
            }
            
        }

        /// <summary>
        /// Reads the single source pixel at the mouse position, using the mouse coordinates
        /// directly as pixel coordinates. A position outside the image's Width and Height gives
        /// black.
        /// </summary>
        private Color getColorUnderMouse(Image img)
        {
            int x = (int)Mouse.GetPosition(img).X;
            int y = (int)Mouse.GetPosition(img).Y;
            if (x < 0 || y < 0 || x > img.Width-1 || y > img.Height-1) return Colors.Black;
            CroppedBitmap cb = new CroppedBitmap(img.Source as BitmapSource, new Int32Rect(x, y, 1, 1));
            byte[] pixels = new byte[4];
            cb.CopyPixels(pixels, 4, 0);
            img.InvalidateVisual();
            // The copied bytes are taken in blue, green, red order, so index 2 is red and index 0
            // is blue.
            return Color.FromRgb(pixels[2], pixels[1], pixels[0]);
        }

        private void colorImg_MouseMove(object sender, MouseEventArgs e)
        {
            // Picks colours only while the left button is held, so dragging across the image
            // updates the boxes continuously.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Color c = getColorUnderMouse(this.colorImg);
                this.tbRed.Text = c.R.ToString();
                this.tbGreen.Text = c.G.ToString();
                this.tbBlue.Text = c.B.ToString();
            }
        }

        private void grayColorImg_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Color c = getColorUnderMouse(this.grayColorImg);
                this.tbRed.Text = c.R.ToString();
                this.tbGreen.Text = c.G.ToString();
                this.tbBlue.Text = c.B.ToString();
            }
        }

        /// <summary>
        /// Also called with null arguments from a double-click on a swatch.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (selectedColor != null) colorString = (string)selectedColor.Tag;
            else colorString = "Black";
            // Keeps at most ten recent colours, oldest first. With ten stored, a new colour drops
            // index 0 and is appended. A colour already in the list is neither added again nor
            // moved.
            if (!lastUsedColors.Contains(colorString))
            {
                if (lastUsedColors.Count == 10)
                {
                    lastUsedColors.RemoveAt(0);
                }
                lastUsedColors.Add(colorString);
            }
            this.Close();
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            Border mid = (Border)sender;
            // Hover framing is skipped for the selected swatch so its white frame stays visible.
            if (mid != selectedColor)
            {
                mid.BorderBrush = scbGray;
            }
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            Border mid = (Border)sender;
            if (mid != selectedColor)
            {
                mid.BorderBrush = scbTransparent;
            }
        }

        /// <summary>
        /// Frames the new selection in white and clears the old one. Calls made from code pass null
        /// args, which skips the double-click confirmation.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border mid = (Border)sender;
            if (mid != selectedColor)
            {
                mid.BorderBrush = scbWhite;
                if (selectedColor != null) selectedColor.BorderBrush = scbTransparent;
                selectedColor = mid;
            }
            if (e != null && e.ClickCount == 2)
            {
                BtnOk_Click(null, null);
            }
        }

        public static Brush StringToBrush(string data)
        {
            BrushConverter brushConverter = new BrushConverter();
            Brush createdBrush = scbBlack;
            // Invalid strings and "Black" both return the shared black brush; any other valid
            // string gets a new brush.
            if (brushConverter.IsValid(data) && data != "Black") createdBrush = (Brush) brushConverter.ConvertFromString(data);
            return createdBrush;
        }

        //DragAndDrop
        Point dragStartPoint;
        /// <summary>
        /// Records the press in window coordinates so that MouseMove can measure how far the
        /// pointer has moved.
        /// </summary>
        private void Border_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStartPoint = e.GetPosition(null);
        }

        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector diff = dragStartPoint - mousePos;
            // A drag starts only once the pointer passes the system drag threshold, so a plain
            // click still selects the swatch. The drag carries the swatch's colour string.
            if (e.LeftButton == MouseButtonState.Pressed
                &&(Math.Abs(diff.X) > System.Windows.SystemParameters.MinimumHorizontalDragDistance 
                || Math.Abs(diff.Y) > System.Windows.SystemParameters.MinimumVerticalDragDistance))
            {
                Border b = (Border)sender;
                if (b != null && e.LeftButton == MouseButtonState.Pressed)
                {
                    DragDrop.DoDragDrop(b, b.Tag, DragDropEffects.Copy);
                }
            }
        }

        private void Border_Drop(object sender, DragEventArgs e)
        {
            Border b = (Border)sender;
            // Accepts only string data that BrushConverter can parse; anything else leaves the
            // slot unchanged. The accepted string becomes the slot's Tag, which is what gets
            // saved.
            if (b != null && e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                string color = (string)e.Data.GetData(DataFormats.StringFormat);
                BrushConverter brushConverter = new BrushConverter();
                if (brushConverter.IsValid(color))
                {
                    Brush createdBrush = (Brush)brushConverter.ConvertFromString(color); 
                    ((Border)b.Child).Background = createdBrush;
                    b.Tag = color;
                }
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Overwrites the file with one line per custom slot, in slot order, for the
            // constructor to read back. It runs on every close, including OK and Escape.
            StreamWriter sw = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                                "\\SolreTro\\customColors.txt", false);
            for (int i = 0; i < customColors.Length; i++)
            {
                sw.WriteLine((string)customColors[i].Tag);
            }
            sw.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Closes without setting ColorString, so the caller still sees an empty string.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                this.Close();
            }
        }
    }
}
