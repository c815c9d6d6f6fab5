/*
 * Code-behind for a borderless settings window that edits the shared StockReader.stocks list and
 * the refresh interval. AddStockSymbol runs from the add control or the Return key. It builds a
 * StockQuote from the text boxes and swaps it into the list under a lock. Stocks are removed by
 * typing a symbol or by clicking an image beside a listed symbol. Closing with the close control
 * or Escape copies the slider into StockReader.UpdateIntervalInSeconds and only hides the window,
 * so the same instance can be shown again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace RealtimeStockReader
{
    /// <summary>
    /// Interaction logic for PropWin.xaml
    /// </summary>
    public partial class PropWin : Window
    {
        


        public PropWin()
        {
          InitializeComponent();

        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void addStock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AddStockSymbol();
            

        }

        /// <summary>
        /// Numbers that fail to parse are dropped without a message, so that field keeps its
        /// default of zero.
        /// </summary>
        private void AddStockSymbol()
        {
            if (txtStockToAdd.Text.Length == 0)
            {
                MessageBox.Show("You have to add a stock symbol in order to add stocks to you list", "No Symbol");
                return;
            }

            if (txtStockToAdd.Text.Length > 0)
            {
                StockQuote stockBeingAdded = new StockQuote(txtStockToAdd.Text);

                // Amount and price are only read together, and both parses share one try. With
                // amount "10" and price "abc", Amount becomes 10 but BuyValue stays 0, so
                // StockQuote computes no profit figures.
                if (txtPricePerShare.Text.Length > 0 && txtAmount.Text.Length > 0)
                {
                    try
                    {
                        // Accepts a dot as the decimal point in any locale. Under a culture with a
                        // comma separator, "12.5" becomes "12,5", which decimal.Parse reads as
                        // 12.5. The rewritten text also goes back into the box.
                        txtPricePerShare.Text = txtPricePerShare.Text.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);

                        stockBeingAdded.Amount = int.Parse(txtAmount.Text);

                        stockBeingAdded.BuyValue = decimal.Parse(txtPricePerShare.Text);
                    }
                    catch (Exception)
                    {
                    }

                }

                if (txtAlertUnder.Text.Length > 0)
                {
                    try
                    { 
                        stockBeingAdded.AlertUnder = decimal.Parse(txtAlertUnder.Text.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator));
                    }
                    catch (Exception)
                    {
                    }

                }
                if (txtAlertOver.Text.Length > 0)
                {
                    try
                    {
                        stockBeingAdded.AlertOver = decimal.Parse(txtAlertOver.Text.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator));
                    }
                    catch (Exception)
                    {
                    }

                }

                // StockReader.UpdateStockQuotes enumerates this collection on a worker thread
                // under the same lock. StockQuote upper-cases symbols, so "abc" replaces "ABC".
                // The old entry is removed and the new one is appended at the end.
                lock (StockReader.stocks)
                {
                    StockQuote toBeRemoved = null;

                    foreach (StockQuote stock in StockReader.stocks)
                    {
                        if (stock.Symbol == stockBeingAdded.Symbol)
                        {
                            toBeRemoved = stock;
                            break;
                        }
                    }

                    if (toBeRemoved != null)
                    {
                        StockReader.stocks.Remove(toBeRemoved);
                    }
                    StockReader.stocks.Add(stockBeingAdded);
                }
    

                
                this.txtStockToAdd.Text = "";
                this.txtPricePerShare.Text = "";
                this.txtAmount.Text = "";
                this.txtAlertOver.Text = "";
                this.txtAlertUnder.Text = "";
            }
        }

        private void closeRect_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ClosePropWindow();

            // Marking the preview event handled stops the bubbling MouseLeftButtonDown, so
            // Window_MouseLeftButtonDown starts no DragMove on a window that was just hidden.
            e.Handled = true;
        }

        private void ClosePropWindow()
        {
            // The cast truncates, so a slider value of 12.7 gives 12 seconds. StockReader picks it
            // up when its timer next ticks.
            StockReader.UpdateIntervalInSeconds = (int)updateSlider.Value;

            this.Hide();
        }

        /// <summary>
        /// Finds the TextBlock named symname in the same StackPanel as the clicked image. The cast
        /// throws if the sender's parent is not a StackPanel. The match is exact and
        /// case-sensitive, and the boxes are cleared whether or not anything was removed.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fElement = sender as FrameworkElement;

            if (fElement != null)
            {
                TextBlock symnameBlock = ((StackPanel)fElement.Parent).FindName("symname") as TextBlock; 

                if (symnameBlock != null)
                {
                    String symname = symnameBlock.Text;

                    if (symname.Length > 0)
                    {
                        StockQuote toBeRemoved = null;

                        foreach (StockQuote stock in StockReader.stocks)
                        {
                            if (stock.Symbol == symname)
                            {
                                toBeRemoved = stock;
                                break;
                            }
                        }

                        if (toBeRemoved != null)
                        {
                            StockReader.stocks.Remove(toBeRemoved);
                        }
                    }
                }
                this.txtStockToAdd.Text = "";
                this.txtPricePerShare.Text = "";
                this.txtAmount.Text = "";
                this.txtAlertOver.Text = "";
                this.txtAlertUnder.Text = "";
                
            }
        }

        /// <summary>
        /// Matches are collected first because an ObservableCollection cannot be changed while it
        /// is being enumerated.
        /// </summary>
        private void remStock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            lock (StockReader.stocks)
            {
                if (this.txtStockToAdd.Text.Length == 0)
                {
                    MessageBox.Show("You have to enter a stock symbol in order to remove it from you list", "No Symbol");
                    return;
                }

                // Text of one or two characters is ignored without a message, and the box keeps
                // it.
                if (this.txtStockToAdd.Text.Length >= 3)
                {

                    List<StockQuote> toBeRemoved = new List<StockQuote>();

                    foreach (StockQuote stock in StockReader.stocks)
                    {
                        if (stock.Symbol == txtStockToAdd.Text.ToUpper())
                        {
                            toBeRemoved.Add(stock);
                        }
                    }

                    foreach (StockQuote stock in toBeRemoved)
                    {
                        StockReader.stocks.Remove(stock);
                        
                    }

                    this.txtStockToAdd.Text = "";
                }

            }

        }

        private void updateSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            // This covers the label field not being assigned yet when the slider raises
            // ValueChanged.
            if (this.updateInterval != null)
            {
                this.updateInterval.Content = ((int)this.updateSlider.Value).ToString();
            }
        }

        private void txtStockToAdd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && this.txtStockToAdd.Text.Length > 0)
            {
                AddStockSymbol();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ClosePropWindow();
            }
        }
        
       
    }
}
