/*
 * Checks that a new StockReader loads the watch list from its binary data file into the static
 * StockReader.stocks, and that it refuses a file holding another type. Each test points
 * XDG_DATA_HOME into its own temp folder, which Dispose deletes. Parallel test runs are turned off
 * for the assembly, because the tests share process-wide state such as that variable and the
 * static list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RealtimeStockReader.Tests
{
    public class StockReaderTests : IDisposable
    {
        string dataHome = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public StockReaderTests()
        {
            Directory.CreateDirectory(dataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dataHome, "data"));
        }

        public void Dispose()
        {
            Directory.Delete(dataHome, true);
        }

        // The data file as StockReader and Window1.Window_Closing name it.
        internal static void WriteDataFile(object list)
        {
            // Where LocalApplicationData follows XDG_DATA_HOME, this path lands inside the test's
            // temp folder.
            string progDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\stockreader.data";
            using (FileStream fileStream = new FileStream(progDir, FileMode.OpenOrCreate, FileAccess.Write))
            {
                new BinaryFormatter().Serialize(fileStream, list);
            }
        }

        [Fact]
        public void WatchListSavedOnCloseIsLoadedAtStart()
        {
            // Lower-case symbols are written, and upper-case ones are expected back.
            WriteDataFile(new List<StockQuote> { new StockQuote("msft"), new StockQuote("aapl", 10, 150.5m, 120m, 200m) });

            new StockReader();

            Assert.Equal(2, StockReader.stocks.Count);
            Assert.Equal("MSFT", StockReader.stocks[0].Symbol);
            StockQuote held = StockReader.stocks[1];
            Assert.Equal("AAPL", held.Symbol);
            Assert.Equal(10, held.Amount);
            Assert.Equal(150.5m, held.BuyValue);
            Assert.Equal(120m, held.AlertUnder);
            Assert.Equal(200m, held.AlertOver);
        }

        [Fact]
        public void DataFileHoldingAnotherTypeIsRefused()
        {
            WriteDataFile(new List<string> { "MSFT" });

            // A list of strings in place of stock quotes is expected to make the constructor throw
            // a SerializationException.
            Assert.Throws<SerializationException>(() => new StockReader());
        }
    }
}
