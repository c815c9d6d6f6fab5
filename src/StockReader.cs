/*
 * Owns the static list of StockQuote objects and keeps it refreshed. The constructor restores the
 * list from a binary file in the local application data folder. It then starts a DispatcherTimer
 * and, if the quote host answers, a first refresh on a worker thread. Each tick rechecks the
 * connection, starts another worker refresh and reloads UpdateIntervalInSeconds, which PropWin
 * sets. Refreshes lock the list, the same lock PropWin takes when adding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Threading;
using System.Windows.Threading;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace RealtimeStockReader
{
    public class StockReader
    {
        #region Fields

        public static int UpdateIntervalInSeconds = 12;

        public static ObservableCollection<StockQuote> stocks;

        private bool inetConnection;



        #endregion

        public StockReader()
        {
            stocks = new ObservableCollection<StockQuote>();

            string dataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            dataFilePath += "\\stockreader.data";


            //Read settings
            stocks = new ObservableCollection<StockQuote>();
            if (File.Exists(dataFilePath))
            {

                // If the stream names any type the binder rejects, Deserialize throws
                // SerializationException. Nothing here catches it, so the constructor fails.
                using (FileStream readFs = new FileStream(dataFilePath, FileMode.Open, FileAccess.Read))
                {
                    BinaryFormatter deserializer = new BinaryFormatter();
                    deserializer.Binder = new StockListBinder();

                    List<StockQuote> tempStocksListLoaded = (List<StockQuote>)deserializer.Deserialize(readFs);

                    foreach (StockQuote s in tempStocksListLoaded) stocks.Add(s);
                }
                

                
            }

            inetConnection = CheckInetConnection();

            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(UpdateIntervalInSeconds * 1000);
            timer.Tick += new EventHandler(Timer_Tick);
            timer.Start();

            if (inetConnection)
            {
                Thread updateThread = new Thread(UpdateStockQuotes);
                updateThread.Start();
            }
        }

        public List<string> stockSyms = new List<string>();

        /// <summary>
        /// The network counts as up only if a TCP connection to the configured quote host and port
        /// opens. A missing or malformed address also ends in the catch and returns false.
        /// </summary>
        private bool CheckInetConnection()
        {
            try
            {
                Uri quoteAddress = new Uri(ConfigurationManager.AppSettings["QuoteAddress"]);
                TcpClient tc = new TcpClient(quoteAddress.Host, quoteAddress.Port);
                tc.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        

        /// <summary>
        /// The lock is held for the whole pass, so PropWin cannot add or remove by typed symbol
        /// until every stock has refreshed.
        /// </summary>
        public void UpdateStockQuotes()
        {

            if (stocks != null)
            {
                lock (stocks)
                {
                    foreach (StockQuote stock in stocks)
                    {
                        stock.UpdateStockQuote();
                    }
                }
            }
        }

        public ObservableCollection<StockQuote> AllStocks
        {
            get { return stocks; }
            set { stocks = value; }
        }

        public void Timer_Tick(Object sender, EventArgs eArgs)
        {
            inetConnection = CheckInetConnection();

            if (inetConnection)
            {
                Thread updateThread = new Thread(UpdateStockQuotes);
                updateThread.Start();
            }

            // The new interval sets the wait before the next tick, so a slider change applies from
            // the tick after this one.
            if (sender is DispatcherTimer)
                (sender as DispatcherTimer).Interval = TimeSpan.FromSeconds(UpdateIntervalInSeconds);
        }

        #region Properties

        public bool InetConnection
        {
            get { return inetConnection; }
            set { inetConnection = value; }
        }

        #endregion

        private sealed class StockListBinder : SerializationBinder
        {
            /// <summary>
            /// Type.GetType with throwOnError false returns null for unknown names, and null
            /// matches none of the allowed types. The array type is allowed because
            /// List&lt;StockQuote&gt; serializes its items as a StockQuote[].
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);

                if (type == typeof(List<StockQuote>) || type == typeof(StockQuote) || type == typeof(StockQuote[]))
                {
                    return type;
                }

                throw new SerializationException("Unexpected type in stock data: " + typeName);
            }
        }
    }
}
