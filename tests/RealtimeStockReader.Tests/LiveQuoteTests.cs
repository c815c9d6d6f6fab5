/*
 * Runs StockReader and StockQuote against a real QuoteServer that answers from a temporary quotes
 * file, and checks the fields filled from it, the timer's refetch, the spoken alerts, and what
 * stays unchanged for an unknown symbol or a stopped server. Each test gets its own temp folder
 * with XDG_DATA_HOME pointed inside it, ABC's last price written as 101.50, and a server on the
 * host and port of the QuoteAddress setting. Dispose stops the server and deletes the folder. The
 * server rereads the file on each request, so a test changes a price just by rewriting the file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Xunit;

namespace RealtimeStockReader.Tests
{
    public class LiveQuoteTests : IDisposable
    {
        string dataHome = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string quoteFile;
        QuoteServer server;

        public LiveQuoteTests()
        {
            // A culture with '.' for decimals, as the quote server sends them.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Directory.CreateDirectory(dataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dataHome, "data"));
            quoteFile = Path.Combine(dataHome, "quotes.txt");
            WriteQuotes("101.50");
            // Keeps only the scheme, host and port of the configured address and adds the trailing
            // slash that HttpListener needs on a prefix.
            server = new QuoteServer(new Uri(ConfigurationManager.AppSettings["QuoteAddress"]).GetLeftPart(UriPartial.Authority) + "/", quoteFile);
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
            Directory.Delete(dataHome, true);
        }

        void WriteQuotes(string abcLastPrice)
        {
            // The columns follow the server's layout. ABC closed at 100.00 and XYZ at 50.00, so
            // ABC's change is its last price minus 100, and XYZ's is 48 - 50 = -2.
            File.WriteAllLines(quoteFile, new[]
            {
                "ABC;ABC Corp;NYSE;100.00;100.50;99.00;102.00;" + abcLastPrice + ";1000;N/A;80.00;120.00;5.00;1.00",
                "XYZ;XYZ Inc;NasdaqNM;50.00;49.00;47.00;50.50;48.00;500;600;40.00;60.00;2.00;0.00"
            });
        }

        /// <summary>
        /// Polls every 20 ms for up to 10 s, then asserts once more, so a timeout fails the test
        /// instead of passing on silently.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        [Fact]
        public void UpdateThreadFillsEachStockFromTheQuoteServer()
        {
            StockReaderTests.WriteDataFile(new List<StockQuote> { new StockQuote("abc", 10, 80m), new StockQuote("xyz") });

            StockReader reader = new StockReader();

            Assert.True(reader.InetConnection);
            StockQuote abc = StockReader.stocks[0], xyz = StockReader.stocks[1];
            // xyz is the last stock in the list, so its exchange being set is taken as the sign
            // that both stocks have been filled.
            WaitFor(() => xyz.StockExchange != null);
            Assert.Equal("\"ABC Corp\"", abc.FullName);
            Assert.Equal(101.50m, abc.LastTradeRate);
            Assert.Equal(1.50m, abc.Change);
            Assert.Equal(1.50m, abc.Percent);
            Assert.False(abc.Downwards);
            Assert.Equal("99.00 - 102.00", abc.DayRange);
            Assert.Equal("NYSE", abc.StockExchange);
            // 10 shares bought at 80 give 10 × (101.50 - 80) = 215.00, and 21.50 / 80 = 26.875%,
            // which is expected rounded to 26.88.
            Assert.Equal(215.00m, abc.PersonalWinMoney);
            Assert.Equal(26.88m, abc.PersonalWinPercent);
            Assert.Equal(-2.00m, xyz.Change);
            // Percent is expected without a sign: 2 / 50 gives 4.00%, and the fall shows only in
            // Downwards.
            Assert.Equal(4.00m, xyz.Percent);
            Assert.True(xyz.Downwards);
            Assert.Equal("NasdaqNM", xyz.StockExchange);
            Assert.Equal(0m, xyz.PersonalWinMoney);
        }

        [Fact]
        public void TimerTickTakesTheNewIntervalAndFetchesAgain()
        {
            StockReaderTests.WriteDataFile(new List<StockQuote> { new StockQuote("abc") });
            StockReader reader = new StockReader();
            StockQuote abc = StockReader.stocks[0];
            WaitFor(() => abc.LastTradeRate == 101.50m);

            WriteQuotes("97.25");
            StockReader.UpdateIntervalInSeconds = 30;
            DispatcherTimer timer = new DispatcherTimer();
            // A fresh timer is passed as the sender. The tick is expected to set its interval from
            // UpdateIntervalInSeconds and to start a new fetch.
            reader.Timer_Tick(timer, EventArgs.Empty);

            Assert.Equal(TimeSpan.FromSeconds(30), timer.Interval);
            WaitFor(() => abc.LastTradeRate == 97.25m);
            Assert.True(abc.Downwards);
        }

        [Fact]
        public void CrossedAlertsAreSpokenOnce()
        {
            // The arguments are symbol, amount, buy value, alert under and alert over. ABC at
            // 101.50 passes 100, and XYZ at 48 falls below 49.
            StockQuote over = new StockQuote("abc", 0, 0m, 90m, 100m);
            StockQuote under = new StockQuote("xyz", 0, 0m, 49m, 60m);
            StringWriter spoken = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(spoken);
            try
            {
                over.UpdateStockQuote();
                under.UpdateStockQuote();
                // Each stock is updated twice but is expected to be spoken only once.
                over.UpdateStockQuote();
                under.UpdateStockQuote();
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal(new[] { "\"ABC Corp\" just reached 101.50", "\"XYZ Inc\" just fail to 48.00" },
                spoken.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void UnknownSymbolOrNoServerLeavesTheStockAsItWas()
        {
            StockQuote unknown = new StockQuote("nope");
            unknown.UpdateStockQuote();
            Assert.Null(unknown.FullName);

            StockQuote abc = new StockQuote("abc");
            abc.UpdateStockQuote();
            server.Stop();
            WriteQuotes("90.00");
            // With the server stopped, the new price of 90.00 can't be fetched, so the price is
            // expected to stay at 101.50.
            abc.UpdateStockQuote();

            Assert.Equal(101.50m, abc.LastTradeRate);
            Assert.False(new StockReader().InetConnection);
        }
    }
}
