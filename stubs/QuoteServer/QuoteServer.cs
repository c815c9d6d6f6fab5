// Stand-in for Yahoo's CSV quote service and chart service, which are gone: a small working
// replacement. It answers from a plain data file (quotes.txt beside it, or the file given on
// the command line), read again on each request so that prices can be changed while it runs.
//   QuoteServer <prefix, e.g. http://127.0.0.1:8765/> [data file]
//   GET /d/quotes.csv?s=SYM&f=FIELDS  one CSV line with the asked fields, in the asked order
//   GET /t?s=SYM                      a small BMP: where the last price stands in the day's range
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace RealtimeStockReader
{
    public class QuoteServer
    {
        HttpListener listener = new HttpListener();
        string dataFile;

        public QuoteServer(string prefix, string dataFile)
        {
            listener.Prefixes.Add(prefix);
            this.dataFile = dataFile;
        }

        public static void Main(string[] args)
        {
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "quotes.txt");
            new QuoteServer(args[0], dataFile).Start();
            Console.WriteLine("Serving quotes from " + dataFile + " at " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            Thread serveThread = new Thread(Serve);
            serveThread.IsBackground = true;
            serveThread.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                HttpListenerResponse response = context.Response;
                string[] stock = FindStock(context.Request.QueryString["s"]);
                string path = context.Request.Url.AbsolutePath;
                byte[] body = null;

                if (stock != null && path == "/d/quotes.csv")
                {
                    body = Encoding.UTF8.GetBytes(QuoteLine(stock, context.Request.QueryString["f"] ?? "sl1"));
                    response.ContentType = "text/csv";
                }
                else if (stock != null && path == "/t")
                {
                    body = Chart(stock);
                    response.ContentType = "image/bmp";
                }

                if (body == null)
                {
                    response.StatusCode = 404;
                }
                else
                {
                    response.OutputStream.Write(body, 0, body.Length);
                }
                response.Close();
            }
        }

        // Columns: symbol;name;exchange;previous close;open;day low;day high;last price;volume;
        // average volume;52-week low;52-week high;EPS;dividend per share. Lines starting with # are comments.
        string[] FindStock(string symbol)
        {
            foreach (string line in File.ReadAllLines(dataFile))
            {
                string[] columns = line.Split(';');
                if (!line.StartsWith("#") && columns.Length >= 14 && string.Equals(columns[0], symbol, StringComparison.OrdinalIgnoreCase))
                {
                    return columns;
                }
            }
            return null;
        }

        static decimal Number(string column)
        {
            return decimal.Parse(column, CultureInfo.InvariantCulture);
        }

        static string Text(decimal value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        static string Quoted(string value)
        {
            return "\"" + value + "\"";
        }

        string QuoteLine(string[] stock, string fields)
        {
            decimal prevClose = Number(stock[3]);
            decimal last = Number(stock[7]);
            decimal eps = Number(stock[12]);
            decimal dividend = Number(stock[13]);
            decimal change = last - prevClose;
            string sign = change < 0 ? "" : "+";
            string signedChange = sign + Text(change);
            string signedPercent = sign + Text(prevClose == 0 ? 0 : 100 * change / prevClose) + "%";
            DateTime tradeTime = File.GetLastWriteTime(dataFile);

            List<string> values = new List<string>();
            for (int i = 0; i < fields.Length; i++)
            {
                string field = fields.Substring(i, 1);
                if (i + 1 < fields.Length && char.IsDigit(fields[i + 1]))
                {
                    field += fields[++i];
                }

                switch (field)
                {
                    case "s": values.Add(Quoted(stock[0].ToUpper())); break;
                    case "n": values.Add(Quoted(stock[1])); break;
                    case "x": values.Add(Quoted(stock[2])); break;
                    case "p": values.Add(Text(prevClose)); break;
                    case "o": values.Add(Text(Number(stock[4]))); break;
                    case "g": values.Add(Text(Number(stock[5]))); break;
                    case "h": values.Add(Text(Number(stock[6]))); break;
                    case "l1":
                    case "l9": values.Add(Text(last)); break;
                    case "v": values.Add(stock[8]); break;
                    case "a2": values.Add(stock[9]); break;
                    case "e": values.Add(Text(eps)); break;
                    case "d": values.Add(Text(dividend)); break;
                    case "d1": values.Add(Quoted(tradeTime.ToString("M/d/yyyy", CultureInfo.InvariantCulture))); break;
                    case "t1": values.Add(Quoted(tradeTime.ToString("h:mmtt", CultureInfo.InvariantCulture).ToLower())); break;
                    case "c": values.Add(Quoted(signedChange + " - " + signedPercent)); break;
                    case "c1":
                    case "c6": values.Add(signedChange); break;
                    case "p2":
                    case "p4": values.Add(Quoted(signedPercent)); break;
                    case "m": values.Add(Quoted(Text(Number(stock[5])) + " - " + Text(Number(stock[6])))); break;
                    case "w": values.Add(Quoted(Text(Number(stock[10])) + " - " + Text(Number(stock[11])))); break;
                    case "r": values.Add(eps == 0 ? "N/A" : Text(last / eps)); break;
                    case "y": values.Add(last == 0 ? "N/A" : Text(100 * dividend / last)); break;
                    default: values.Add("N/A"); break;
                }
            }
            return string.Join(",", values) + "\n";
        }

        // A 100 x 20 bitmap: the day's range as a grey bar, the previous close as a black tick,
        // the last price as a green (up) or red (down) line.
        static byte[] Chart(string[] stock)
        {
            const int width = 100, height = 20;
            decimal low = Number(stock[5]), high = Number(stock[6]);
            decimal prevClose = Number(stock[3]), last = Number(stock[7]);
            int prevX = ChartX(prevClose, low, high, width), lastX = ChartX(last, low, high, width);
            byte[] lastColour = last < prevClose ? new byte[] { 0, 0, 200 } : new byte[] { 0, 160, 0 };

            MemoryStream bitmap = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(bitmap);
            writer.Write(new byte[] { (byte)'B', (byte)'M' });
            writer.Write(54 + width * height * 3);
            writer.Write(0);
            writer.Write(54);
            writer.Write(40);
            writer.Write(width);
            writer.Write(height);
            writer.Write((short)1);
            writer.Write((short)24);
            writer.Write(0);
            writer.Write(width * height * 3);
            writer.Write(3780);
            writer.Write(3780);
            writer.Write(0);
            writer.Write(0);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    byte[] colour = new byte[] { 255, 255, 255 };
                    if (x == lastX)
                    {
                        colour = lastColour;
                    }
                    else if (x == prevX && y >= 5 && y < 15)
                    {
                        colour = new byte[] { 0, 0, 0 };
                    }
                    else if (y >= 8 && y < 12)
                    {
                        colour = new byte[] { 180, 180, 180 };
                    }
                    writer.Write(colour);
                }
            }
            return bitmap.ToArray();
        }

        static int ChartX(decimal price, decimal low, decimal high, int width)
        {
            if (high <= low)
            {
                return width / 2;
            }
            decimal share = Math.Min(Math.Max((price - low) / (high - low), 0), 1);
            return (int)Math.Round(share * (width - 1));
        }
    }
}
