/*
 * STAND-IN for the forecast web service (http://tile.forecast.example/widget/tile/), which can't be
 * reached from here. It listens on 127.0.0.1 as an HTTP proxy would, so the weather tile's own URLs
 * reach it once the HTTP proxy setting points at it, and answers the tile's two requests from the
 * cities in forecast-data.xml:
 *   city-find.asp?location=TEXT[&langid=N]           the cities whose name contains TEXT
 *   weather-data.asp?location=ID&LangId=N&metric=M   current conditions, warning and three days
 *                                                    of the city ID (empty city for an unknown ID),
 *                                                    in Celsius and km/h when M is 1.
 * Texts are English whatever the language asked for.
 * Start: mono ForecastService.exe [port]   (default port 8099)
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ForecastService
{
    public class ForecastServer
    {
        private const string SiteUrl = "http://www.forecast.example/weather";
        private static readonly CultureInfo En = CultureInfo.GetCultureInfo("en-US");

        private readonly XElement m_data;
        private TcpListener m_listener;

        public ForecastServer(string dataPath)
        {
            m_data = XElement.Load(dataPath);
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8099;
            ForecastServer server = new ForecastServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "forecast-data.xml"));
            server.Start(port);
            Console.WriteLine("Forecast service stand-in on 127.0.0.1:{0}; point the HTTP proxy setting at it. Ctrl+C stops it.", port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts answering on 127.0.0.1:port (0 picks a free port); returns the port.</summary>
        public int Start(int port)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
            return ((IPEndPoint)m_listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            m_listener.Stop();
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = m_listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return; // stopped
                }
                using (client)
                {
                    try
                    {
                        Answer(client.GetStream());
                    }
                    catch (IOException e)
                    {
                        Console.Error.WriteLine("Request failed, the client dropped its connection: {0}", e.Message);
                    }
                }
            }
        }

        private void Answer(NetworkStream stream)
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string[] requestLine = (reader.ReadLine() ?? string.Empty).Split(' ');
            while (!string.IsNullOrEmpty(reader.ReadLine()))
            {
                // headers are not needed
            }
            string target = requestLine.Length > 1 ? requestLine[1] : "/";
            Uri uri = new Uri(new Uri("http://tile.forecast.example/"), target);
            Dictionary<string, string> query = Query(uri.Query);
            string page = uri.AbsolutePath.Substring(uri.AbsolutePath.LastIndexOf('/') + 1);

            XElement answer = null;
            if (page == "city-find.asp")
            {
                answer = FindCities(Value(query, "location"));
            }
            else if (page == "weather-data.asp")
            {
                answer = WeatherData(Value(query, "location"), Value(query, "metric") == "1");
            }
            byte[] body = answer == null ? new byte[0]
                : Encoding.UTF8.GetBytes(new XDeclaration("1.0", "utf-8", null) + answer.ToString());
            string head = string.Format(CultureInfo.InvariantCulture,
                "HTTP/1.1 {0}\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n",
                answer == null ? "404 Not Found" : "200 OK", body.Length);
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(body, 0, body.Length);
        }

        private static Dictionary<string, string> Query(string query)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                values[parts[0]] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : string.Empty;
            }
            return values;
        }

        private static string Value(Dictionary<string, string> query, string name)
        {
            string value;
            return query.TryGetValue(name, out value) ? value : string.Empty;
        }

        private XElement FindCities(string text)
        {
            return new XElement("locations",
                m_data.Elements("city")
                    .Where(c => ((string)c.Attribute("name")).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Select(c => new XElement("location",
                        new XAttribute("city", (string)c.Attribute("name")),
                        new XAttribute("country", (string)c.Attribute("country")),
                        new XAttribute("countryCode", (string)c.Attribute("countryCode")),
                        new XAttribute("adminArea", (string)c.Attribute("adminArea")),
                        new XAttribute("location", (string)c.Attribute("id")))));
        }

        private XElement WeatherData(string id, bool metric)
        {
            XElement city = m_data.Elements("city").FirstOrDefault(c => (string)c.Attribute("id") == id);
            if (city == null)
            {
                return new XElement("weather", new XElement("local", new XElement("city")));
            }
            string link = SiteUrl + "?location=" + Uri.EscapeDataString(id);
            XElement current = city.Element("current");
            DateTime today = DateTime.Today;
            return new XElement("weather",
                new XElement("local",
                    new XElement("city", (string)city.Attribute("name")),
                    new XElement("speed", metric ? "KM/H" : "MPH")),
                new XElement("currentconditions",
                    new XElement("url", link + "&page=current"),
                    new XElement("observationtime", (string)current.Attribute("time")),
                    new XElement("temperature", Temperature(current, "temperature", metric)),
                    new XElement("realfeel", Temperature(current, "realfeel", metric)),
                    new XElement("weathertext", (string)current.Attribute("text")),
                    new XElement("weathericon", (string)current.Attribute("icon")),
                    new XElement("winddirection", (string)current.Attribute("winddirection")),
                    new XElement("windspeed", metric ? Math.Round((int)current.Attribute("windspeed") * 1.609344) : (int)current.Attribute("windspeed"))),
                new XElement("watchwarnareas",
                    new XAttribute("isactive", (string)city.Element("warning").Attribute("active")),
                    new XElement("url", link + "&page=warnings")),
                new XElement("forecast",
                    city.Elements("day").Select((day, i) => new XElement("day",
                        new XElement("url", link + "&page=day" + (i + 1)),
                        new XElement("obsdate", today.AddDays(i).ToString("MM/dd/yyyy", En)),
                        new XElement("daycode", today.AddDays(i).ToString("ddd", En)),
                        Part(day.Element("daytime"), metric),
                        Part(day.Element("nighttime"), metric)))));
        }

        private static XElement Part(XElement part, bool metric)
        {
            return new XElement(part.Name,
                new XElement("txtshort", (string)part.Attribute("text")),
                new XElement("weathericon", (string)part.Attribute("icon")),
                new XElement("hightemperature", Temperature(part, "high", metric)),
                new XElement("lowtemperature", Temperature(part, "low", metric)));
        }

        /// <summary>The attribute's temperature (°F), in °C when metric.</summary>
        private static double Temperature(XElement element, string attribute, bool metric)
        {
            int fahrenheit = (int)element.Attribute(attribute);
            return metric ? Math.Round((fahrenheit - 32) * 5 / 9.0) : fahrenheit;
        }
    }
}
