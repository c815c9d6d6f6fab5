/*
 * Hosts the stock list window and a companion property window, and handles clicks on the elements
 * of each stock row. Each row handler finds the row's symbol by looking up a TextBlock named
 * "symname" in the clicked element's parent StackPanel. It then matches that symbol against the
 * shared StockReader.stocks list to swap in a chart, fill the property window's fields, speak the
 * name, or open a quote page in the browser. On closing, the window closes the property window and
 * saves the stock list to a binary file.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
using System.Speech.Synthesis;

namespace RealtimeStockReader
{
    /// <summary>
    /// Interaction logic for StockReaderApplication.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        private List<Stock> stockList = new List<Stock>();
        /// <summary>
        /// A single property window is created with this window and reused. It is shown and hidden
        /// through Visibility and closed only in Window_Closing.
        /// </summary>
        public PropWin propertyWindow = new PropWin();
        public Window1()
        {
            InitializeComponent();
            
            // When no stocks are loaded, the property window opens at once, 5 pixels to the right
            // of this window, so a symbol can be added.
            if (StockReader.stocks.Count == 0)
            {
                propertyWindow.Show();
                propertyWindow.Left = this.Left + this.Width + 5;
                propertyWindow.Visibility = Visibility.Visible;
            }
           
        }

        private void Rectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void props_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // For example, with Left 1200, ActualWidth 300 and a 250-wide property window on a
            // 1600-pixel screen, 1750 exceeds 1600. The window is then placed at 1200 - 250 - 5 =
            // 945, on the left side.
            if (this.Left + this.ActualWidth + propertyWindow.Width > SystemParameters.PrimaryScreenWidth)
            {
                propertyWindow.Left = this.Left - propertyWindow.Width - 5;
            }
            else
            {
                propertyWindow.Left = this.Left + this.ActualWidth + 5;
            }
            propertyWindow.Top = this.Top;
            propertyWindow.Visibility = Visibility.Visible;
            // Marking the event handled keeps it from bubbling to Window_MouseLeftButtonDown, so
            // the click does not start DragMove.
            e.Handled = true;
        }

        private void chartImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement xSender = sender as FrameworkElement;
            if (xSender != null)
            {
                // The casts require the sender's parent to be a StackPanel whose name scope
                // contains a TextBlock called "symname". Otherwise this line throws.
                string symname = ((TextBlock)((StackPanel)xSender.Parent).FindName("symname")).Text;
                if (symname.Length > 0)
                {
                    try
                    {
                        // The search is linear, and only the first quote with a matching symbol is
                        // used.
                        foreach (StockQuote quote in StockReader.stocks)
                        {
                            if (quote.Symbol == symname)
                            {
                                Image image = sender as Image;
                                if (image == null)
                                {
                                    break;
                                }
                                // The chart loads from the quote's ChartDomain. A bad URI throws,
                                // the exception is ignored, and the old image stays.
                                image.Source = new BitmapImage(new Uri(quote.ChartDomain));

                                break;

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        
                    }
                }
            }

            e.Handled = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            propertyWindow.Close();
            // save data for later
            string dataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\stockreader.data";
            // The list is written with BinaryFormatter to stockreader.data under the local
            // application data folder.
            using (FileStream fileStream = new FileStream(dataFilePath, FileMode.OpenOrCreate, FileAccess.Write))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // The copy is a new list, but it holds the same quote objects, so RemoveEvents
                // also acts on the live quotes before they are serialized.
                List<StockQuote> stocks = new List<StockQuote>(StockReader.stocks);
                stocks.ForEach(delegate(StockQuote quote){ quote.RemoveEvents();});
                formatter.Serialize(fileStream, stocks);
            }
        }

        private void symname_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock senderElement = sender as TextBlock;
            if (senderElement != null)
            {
                SpeechSynthesizer speechSynthesizer = new SpeechSynthesizer();
                // The tooltip text, with "INC" removed, is spoken asynchronously so the UI does
                // not wait for speech. A missing tooltip makes this line throw.
                string strToSpeak = senderElement.ToolTip.ToString().Replace("INC", "");
                speechSynthesizer.SpeakAsync(strToSpeak);
            }
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement xSender = sender as FrameworkElement;
            if (xSender != null)
            {
                string symname = ((TextBlock)((StackPanel)xSender.Parent).FindName("symname")).Text;
                if (symname.Length > 0)
                {
                    try
                    {
                        foreach (StockQuote quote in StockReader.stocks)
                        {
                            if (quote.Symbol == symname)
                            {
                                // The property window is shown where it last was, with its text
                                // boxes filled from the matching quote so its alert, amount and
                                // buy values can be edited.
                                propertyWindow.Visibility = Visibility.Visible;
                                propertyWindow.txtAlertOver.Text = quote.AlertOver.ToString();
                                propertyWindow.txtAlertUnder.Text = quote.AlertUnder.ToString();
                                propertyWindow.txtAmount.Text = quote.Amount.ToString();
                                propertyWindow.txtPricePerShare.Text = quote.BuyValue.ToString();
                                propertyWindow.txtStockToAdd.Text = symname;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure during the lookup breaks into an attached debugger.
                        System.Diagnostics.Debugger.Break();
                    }
                }
            }
        }

        private void updateText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement xSender = sender as FrameworkElement;
            if (xSender != null)
            {
                string symname = ((TextBlock)((StackPanel)xSender.Parent).FindName("symname")).Text;
                if (symname.Length > 0)
                {
                    try
                    {
                        // The symbol is escaped and appended to a quote page address opened by the
                        // system's default handler. Any failure is ignored.
                        System.Diagnostics.Process.Start("http://finance.yahoo.com/q?s=" + Uri.EscapeDataString(symname));
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            e.Handled = true;
        }
    }

    /// <summary>
    /// Interaction logic for Stock.xaml
    /// </summary>
    public partial class Stock : UserControl
    {
        public Stock()
        {
        }
    }
}
