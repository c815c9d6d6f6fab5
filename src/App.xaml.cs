using System.Windows;

namespace RealtimeStockReader
{
    /// <summary>
    /// Interaction logic for App.xaml: creates the one StockReader before the main window opens.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// A field initializer, so it runs when App is constructed, before Window1's constructor
        /// reads StockReader.stocks.
        /// </summary>
        private StockReader stockReader = new StockReader();
    }
}
