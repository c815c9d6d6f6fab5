/*
 * Holds one stock's symbol, the user's holding and alert limits, and the latest quote fields.
 * Displayed fields raise PropertyChanged so bound views refresh. UpdateStockQuote downloads one
 * comma-separated line from the configured quote address through GetHTML and maps fields by
 * position through ParseDecimal and ParseDateTime. It then recomputes profit when a holding is set
 * and speaks a one-time alert when the price crosses a limit. The class is serializable, so all
 * its fields, alert latches included, are restored from disk by StockReader.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;

using System.Runtime.Serialization.Formatters.Binary;
using System.Speech.Synthesis;

namespace RealtimeStockReader
{
    [Serializable]
    public class StockQuote : INotifyPropertyChanged
    {
        /// <summary>
        /// These latches are set when an alert is spoken and never cleared here. Each limit speaks
        /// at most once per object, even after it is serialized and restored.
        /// </summary>
        bool alertedUnder = false;
        bool alertedOver = false;

        public StockQuote(string symbol)
        {
            Symbol = symbol.ToUpper();

        }

        public StockQuote(string symbol, int amount, decimal pricePerShare)
        {
            Symbol = symbol.ToUpper();
            Amount = amount;
            BuyValue = pricePerShare;
        }

        public StockQuote(string symbol, int amount, decimal pricePerShare, decimal alertUnd, decimal alertov)
        {
            Symbol = symbol.ToUpper();
            Amount = amount;
            BuyValue = pricePerShare;
            AlertOver = alertov;
            AlertUnder = alertUnd;
        }

        public override string ToString()
        {
            
            
            return Symbol + "  ---  " + LastTradeRate.ToString("f2") + "  ---  " + Change.ToString("f2") 
                + "  ---  " + Percent.ToString("f2") + "%";
        }

        /// <summary>
        /// A limit of zero turns that alert off.
        /// </summary>
        decimal alertUnder = 0.0m;
        decimal alertOver = 0.0m;

            
        public decimal AlertUnder
        {
            get { return alertUnder; }
            set { alertUnder = value; }
        }

        public decimal AlertOver
        {
            get { return alertOver; }
            set { alertOver = value; }
        }

        decimal buyValue = 0;

        public decimal BuyValue
        {
            get { return buyValue; }
            set { buyValue = value; }
        }

        int amount = 0;

        public int Amount
        {
            get { return amount; }
            set { amount = value; }
        }

        /// <summary>
        /// UpdateStockQuote writes the profit figures only when Amount and BuyValue are both
        /// positive. Otherwise they keep their last value, which is zero for a new object.
        /// </summary>
        decimal personalWinPercent;

        public decimal PersonalWinMoney
        {
            get { return personalWinMoney; }
            set { personalWinMoney = value; NotifyPropertyChanged("PersonalWinMoney"); }
        }

        decimal personalWinMoney;

        public decimal PersonalWinPercent
        {
            get { return personalWinPercent; }
            set { personalWinPercent = value; NotifyPropertyChanged("PersonalWinPercent"); }
        }
        
        static string chartDomain = ConfigurationManager.AppSettings["ChartAddress"];
        /// <summary>
        /// Each read returns a different address because the current tick count is appended after
        /// the symbol and an ampersand.
        /// </summary>
        public string ChartDomain
        {
            get { return chartDomain + Symbol + "&" + DateTime.Now.Ticks.ToString(); }
        }
       
        /// <summary>
        /// UpdateStockQuote reads the response by position, so changing this string moves the
        /// indexes it relies on.
        /// </summary>
        static string requestedFields = "&f=snd1t1l1baohgpcc1va2mwerr1qdyj1t5l9c6p4b1a3x";
        static string yahooAddress = ConfigurationManager.AppSettings["QuoteAddress"];

        string symbol;
        string fullName;
        decimal bid;
        decimal ask;
        decimal open;
        decimal dayHigh;
        decimal dayLow;
        decimal prevClose;
        string changeAndPercent;
        int volume;
        int averageDailyVolume;
        string dayRange;
        string yearRange;
        decimal earningsPerShare;
        decimal peRatio;
        DateTime dividbedPayDate;
        DateTime exDevidedDate;
        decimal dividendPerShare;
        decimal dividendYield;
        decimal marketCapitalization;
        string lastTradeDate;
        string lastTradeTime;
        decimal lastTradeRate;
        decimal change;
        decimal percent;
        string stockexchange;
        bool downwards;
        
        public string Symbol
        {
            get { return symbol; }
            set { symbol = value; NotifyPropertyChanged("Symbol"); }
        }
        public string StockExchange
        {
            get { return stockexchange; }
            set { stockexchange = value; NotifyPropertyChanged("StockExchange"); }
        }
        public string FullName
        {
            get { return fullName; }
            set { fullName = value; NotifyPropertyChanged("FullName"); }

        }
        public string YearRange
        {
            get { return yearRange; }
            set { yearRange = value; NotifyPropertyChanged("YearRange"); }
        }
        public string DayRange
        {
            get { return dayRange; }
            set { dayRange = value; NotifyPropertyChanged("DayRange"); }

        }
        public decimal Change
        {
            get { return change; }
            set { change = value; NotifyPropertyChanged("Change"); }
        }
        public decimal LastTradeRate
        {
            get { return lastTradeRate; }
            set { lastTradeRate = value; NotifyPropertyChanged("LastTradeRate"); }
        }

        public decimal Percent
        {
            get { return percent; }
            set { percent = value; NotifyPropertyChanged("Percent"); }
        }
        public decimal Bid
        {
            get { return bid; }
            set { bid = value; NotifyPropertyChanged("Bid"); }

        }
        public decimal Ask
        {
            get { return ask; }
            set { ask = value; NotifyPropertyChanged("Ask"); }

        }
        public decimal Open
        {
            get { return open; }
            set { open = value; NotifyPropertyChanged("Open"); }

        }
        public decimal DayHigh
        {
            get { return dayHigh; }
            set { dayHigh = value; NotifyPropertyChanged("DayHigh"); }

        }
        public decimal DayLow
        {
            get { return dayLow; }
            set { dayLow = value; NotifyPropertyChanged("DayLow"); }

        }
        public decimal PrevClose
        {
            get { return prevClose; }
            set { prevClose = value; NotifyPropertyChanged("PrevClose"); }

        }

        public int Volume
        {
            get { return volume; }
            set {volume = value; NotifyPropertyChanged("Volume"); }
        }

        public bool Downwards
        {
            get { return downwards; }
            set { downwards = value; NotifyPropertyChanged("Downwards"); }
        }

        public string LastTradeTime
        {
            get { return lastTradeTime; }
            set { lastTradeTime = value; NotifyPropertyChanged("LastTradeTime"); }
        }

        public string LastTradeDate
        {
            get { return lastTradeDate; }
            set { lastTradeDate = value; NotifyPropertyChanged("LastTradeDate"); }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on whichever thread sets the property; during refreshes that is StockReader's
        /// worker thread.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void UpdateStockQuote()
        {
            string webget = yahooAddress + Symbol + requestedFields;
            string theHTML = GetHTML(webget);

            theHTML.Replace("\"", "");

            string[] splitees = theHTML.Split(new char[] { ','});

            // A failed download changes nothing. GetHTML then returns an empty string, which
            // splits into one element and takes this early return.
            if (splitees.Length < 31)
            {
                return;
            }

            FullName = splitees[1];
            // Quoted fields are unwrapped by dropping their first and last character. "9:30am"
            // with its quotes is 8 characters, and Substring(1, 6) gives 9:30am.
            LastTradeDate = splitees[2].Substring(1 , splitees[2].Length -2);
            LastTradeTime = splitees[3].Substring(1, splitees[3].Length - 2);

            Bid = ParseDecimal(splitees[5]);
            Ask = ParseDecimal(splitees[6]);
            Open = ParseDecimal(splitees[7]);
            DayHigh = ParseDecimal(splitees[8]);
            DayLow = ParseDecimal(splitees[9]);
            PrevClose = ParseDecimal(splitees[10]);

            changeAndPercent = splitees[11];
            Change = ParseDecimal(splitees[12]);

            try
            {
                // A volume that is not a valid int shows as 0 instead of stopping the refresh.
                Volume = int.Parse(splitees[13]);
            }
            catch (Exception)
            {
                Volume = 0;
            }

            int.TryParse(splitees[14], out averageDailyVolume);

            DayRange = splitees[15].Substring(1, splitees[15].Length - 2);
            YearRange = splitees[16].Substring(1, splitees[16].Length - 2);

            earningsPerShare = ParseDecimal(splitees[17]);
            peRatio = ParseDecimal(splitees[18]);

            dividbedPayDate = ParseDateTime(splitees[19]);
            exDevidedDate = ParseDateTime(splitees[20]);

            dividendPerShare = ParseDecimal(splitees[21]);
            dividendYield = ParseDecimal(splitees[22]);

            marketCapitalization = ParseDecimal(splitees[23]);

            LastTradeRate = ParseDecimal(splitees[25]);

            // For "-1.25%" with its quotes (8 characters), index 1 holds '-', so Downwards is
            // true. Substring(2, 4) gives 1.25, so Percent holds the size of the move and
            // Downwards its direction.
            Downwards = splitees[27].Substring(1, 1) == "-";

            Percent = ParseDecimal(splitees[27].Substring(2, splitees[27].Length - 4));

            if (amount > 0 && buyValue > 0)
            {
                // Example: 10 shares bought at 50.00 and now at 55.00 give (55 - 50) * 10 = 50.00
                // and 100 * 550 / 500 - 100 = 10.00 percent. The check on buyValue also prevents
                // division by zero.
                PersonalWinMoney = decimal.Round((LastTradeRate - buyValue) * amount,2);
                PersonalWinPercent = decimal.Round(100 * (amount * LastTradeRate) / (amount * buyValue) - 100, 2);
            }
            

            // Drops the opening quote and the last two characters. A six-character field of quote,
            // ABC, quote and one more character yields ABC.
            StockExchange = splitees[30].Substring(1, splitees[30].Length - 3);

            
            // When both limits could fire, the over alert wins and the else defers the under alert
            // to a later refresh. SpeakAsync returns at once, so the refresh does not wait for
            // speech.
            if (alertOver != 0.0m && !alertedOver && LastTradeRate > alertOver)
            {
                alertedOver = true;
                SpeechSynthesizer synthesizer = new SpeechSynthesizer();
                PromptBuilder builder = new PromptBuilder();
                builder.AppendText(fullName.Replace("INC", "") + " just reached ");
                builder.AppendTextWithHint(LastTradeRate.ToString(), SayAs.NumberCardinal);
                synthesizer.SpeakAsync(builder);
            }
            else if (alertUnder != 0.0m && !alertedUnder && LastTradeRate < alertUnder)
            {
                alertedUnder = true;
                SpeechSynthesizer synthesizer = new SpeechSynthesizer();
                PromptBuilder builder = new PromptBuilder();
                builder.AppendText(fullName.Replace("INC", "") + " just fail to ");
                builder.AppendTextWithHint(LastTradeRate.ToString(), SayAs.NumberCardinal);
                synthesizer.SpeakAsync(builder);
                
            }
            
        }

        
        /// <summary>
        /// Parses with the invariant culture, so a dot is the decimal point in every locale, and
        /// unparsable text gives 0. Rounding is banker's: 12.345 becomes 12.34 and 12.355 becomes
        /// 12.36.
        /// </summary>
        private decimal ParseDecimal(string value)
        {
            decimal tempDecVal;
            decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out tempDecVal);
            return decimal.Round(tempDecVal, 2);
        }

        private DateTime ParseDateTime(string value)
        {
            DateTime tempDateVal;
            DateTime.TryParse(value.Substring(1, value.Length - 2), out tempDateVal);
            return tempDateVal;
        }
        
        /// <summary>
        /// Any download error is swallowed and returned as an empty string. The client is disposed
        /// either way.
        /// </summary>
        public string GetHTML(string url)
        {
            WebClient theClient = new WebClient();

            string htmlResult = "";

            try
            {
                htmlResult = theClient.DownloadString(url);
            }
            catch (Exception)
            {
            }
            finally
            {
                theClient.Dispose();
            }

            return htmlResult;
        }

        /// <summary>
        /// The event's delegate is an ordinary field of this serializable class, so subscribers
        /// would join any BinaryFormatter graph. Setting it to null detaches them all.
        /// </summary>
        public void RemoveEvents()
        {
            PropertyChanged =null;
        }

        
    }
}
