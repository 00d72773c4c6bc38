/*
 * Tests the weather tile in three groups. The client tests share one ForecastServer, started from
 * a data file, with the process-wide default web proxy aimed at it, so CylaTosDAL's requests reach
 * that server. The download test answers one request from its own loopback listener, splitting the
 * body across two writes. The settings tests clear the tile's HKCU settings key before and after
 * each test and reset the static culture that SetCulture changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ForecastService;
using GarroTo.SimpleTapAddons.CylaTo;
using Microsoft.Win32;
using Xunit;

namespace SimpleTap.Tests
{
    /// <summary>Starts the forecast service stand-in and points the HTTP proxy setting at it.</summary>
    public sealed class ForecastServiceFixture : IDisposable
    {
        private readonly ForecastServer m_server;

        public ForecastServiceFixture()
        {
            // The server's answers come from forecast-data.xml beside the test binaries.
            m_server = new ForecastServer(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "forecast-data.xml"));
            // Port 0 lets the OS pick a free port, and the port that Start returns becomes the
            // proxy port. WebRequest.DefaultWebProxy is process-wide, so any request relying on
            // the default proxy goes to this server.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", m_server.Start(0));
        }

        public void Dispose()
        {
            m_server.Stop();
        }
    }

    /// <summary>The weather tile's forecast-service client, through the service stand-in.</summary>
    public class ForecastClientTests : IClassFixture<ForecastServiceFixture>
    {
        [Fact]
        public void CityIsFoundByPartOfItsName()
        {
            // "castle" occurs inside "Newcastle upon Tyne", so a match on part of the name is
            // enough, and the data gives exactly one.
            LocationEntity city = Assert.Single(CylaTosDAL.SearchCity("castle"));

            Assert.Equal("Newcastle upon Tyne", city.city);
            Assert.Equal("EUR|GB|NEWCASTLE", city.cityId);
            Assert.Equal("GB", city.countryCode);
            Assert.Equal("England", city.adminArea);
        }

        [Fact]
        public void NoMatchGivesAnEmptyList()
        {
            // No match gives an empty list, not null.
            Assert.Empty(CylaTosDAL.SearchCity("Atlantis", 9));
        }

        [Fact]
        public void MetricAndImperialDataOfACity()
        {
            // The third argument chooses the units: "0" imperial and "1" metric. The numbers
            // agree: 41 °F is 5 °C, 10 mph is about 16 km/h, and 29 °F (about -1.7 °C) rounds to
            // -2.
            WeatherDataEntity imperial = CylaTosDAL.getWeatherData("10017|US", "1", "0");
            WeatherDataEntity metric = CylaTosDAL.getWeatherData("10017|US", "1", "1");

            Assert.Equal("New York", imperial.cityName);
            Assert.Equal(new[] { "MPH", "41", "10", "44", "29" },
                new[] { imperial.speed, imperial.current.temperature, imperial.current.windSpeed, imperial.days[0].day.highTemp, imperial.days[0].night.lowTemp });
            Assert.Equal(new[] { "KM/H", "5", "16", "7", "-2" },
                new[] { metric.speed, metric.current.temperature, metric.current.windSpeed, metric.days[0].day.highTemp, metric.days[0].night.lowTemp });
            Assert.Equal("NNE", metric.current.windDirection);
            Assert.Equal("03", metric.current.wxIcon);
            Assert.True(metric.warning.isActive);
            Assert.Equal("22", metric.days[1].day.weatherIcon);
            // The forecast dates are expected relative to the day of the run: days[2] is two days
            // after today.
            Assert.Equal(DateTime.Today.AddDays(2), metric.days[2].obsDate);
        }

        [Fact]
        public void UnknownCityGivesNull()
        {
            // An unknown city id gives null rather than an exception.
            Assert.Null(CylaTosDAL.getWeatherData("NOWHERE", "1", "0"));
        }
    }

    /// <summary>The weather tile's download of a service answer, from a server on 127.0.0.1.</summary>
    public class ForecastDownloadTests
    {
        /// <summary>
        /// Answers one request with 200 and the text, its first splitAt bytes in one write and the
        /// rest a moment later; returns the URL.
        /// </summary>
        private static string Serve(string text, int splitAt)
        {
            // Port 0 on loopback gets a free port; the URL reads the real port from LocalEndpoint
            // after Start.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Thread thread = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    // Reads and discards request lines until the blank line that ends the headers,
                    // or until ReadLine returns null on a closed connection.
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    // Content-Length counts UTF-8 bytes, not characters: "<city>Zürich</city>" is
                    // 19 characters but 20 bytes, because ü takes two.
                    byte[] body = Encoding.UTF8.GetBytes(text);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: "
                        + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    // The flush and the 300 ms pause make the client see the body as two separate
                    // reads, the first ending partway through a character.
                    stream.Write(body, 0, splitAt);
                    stream.Flush();
                    Thread.Sleep(300);
                    stream.Write(body, splitAt, body.Length - splitAt);
                }
                // The listener serves exactly one request and then stops.
                listener.Stop();
            });
            // A background thread cannot keep the test process alive if no request ever arrives.
            thread.IsBackground = true;
            thread.Start();
            return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        }

        [Fact]
        public void CharacterSplitAcrossTwoReadsStaysWhole()
        {
            // "<city>Z" is 7 bytes, so the split falls between the two bytes of the u umlaut.
            string url = Serve("<city>Z\u00fcrich</city>", 8);

            // The document must parse and hold the whole character, so the two bytes split across
            // reads have to be decoded together.
            Assert.Equal("Z\u00fcrich", webxmlDAL.GetXML(url).DocumentElement.InnerText);
        }
    }

    /// <summary>
    /// The weather tile's saved settings (HKCU, removed after each test), its language mapping and
    /// its strings.
    /// </summary>
    public class WeatherSettingsTests : IDisposable
    {
        private const string SettingsKey = @"Software\Evritra\SimpleTap\Add-ons\GarroTo.com\GarroTo\Settings";

        public WeatherSettingsTests()
        {
            // Deleting the key in the constructor as well clears settings left by an earlier
            // aborted run, which the slot tests would otherwise see.
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
            // wxCulture is static; SetCulture changes it, and leaving it set would alter later
            // tests' strings.
            GlobalizationUtils.wxCulture = System.Globalization.CultureInfo.InvariantCulture;
        }

        private static LocationEntity City(string name)
        {
            return new LocationEntity { city = name, cityId = name + "|ID", countryCode = "FR", countryName = "France", adminArea = "Area" };
        }

        [Fact]
        public void InsertLocationTakesTheLowestFreeSlotUntilNoneIsLeft()
        {
            // An empty string means the location was stored. "Location Exists" and "No Slots
            // Available" are the refusals.
            Assert.Equal("", RegistryAccess.InsertLocation(City("Lyon")));
            Assert.Equal("", RegistryAccess.InsertLocation(City("Nice")));
            // Writing an empty entity frees slot 0, and Metz then fills it as the lowest free
            // slot. Nice already holds slot 1, so re-adding it is refused.
            RegistryAccess.WriteLocation(0, new LocationEntity());

            Assert.Equal("", RegistryAccess.InsertLocation(City("Metz")));
            Assert.Equal("Metz", RegistryAccess.ReadLocation(0).city);
            Assert.Equal("Location Exists", RegistryAccess.InsertLocation(City("Nice")));

            foreach (string name in new[] { "Dijon", "Brest", "Caen" })
            {
                Assert.Equal("", RegistryAccess.InsertLocation(City(name)));
            }
            // The five slots now hold Metz, Nice, Dijon, Brest and Caen, so a sixth city is
            // refused.
            Assert.Equal("No Slots Available", RegistryAccess.InsertLocation(City("Pau")));
            Assert.Equal(new[] { "Metz", "Nice", "Dijon", "Brest", "Caen" },
                RegistryAccess.GetAllLocations().ConvertAll(l => l.city).ToArray());
        }

        [Fact]
        public void EmptyActiveSlotGetsTheDefaultCity()
        {
            // Slot 3 is empty, so GetActiveCity puts the default city into slot 0 and moves the
            // active index back to 0.
            RegistryAccess.SetActiveLocationIndex(3);

            LocationEntity active = RegistryAccess.GetActiveCity();

            Assert.Equal("10017|US", active.cityId);
            Assert.Equal("New York", RegistryAccess.ReadLocation(0).city);
            Assert.Equal(0, RegistryAccess.GetActiveLocationIndex());
        }

        [Theory]
        [InlineData("en-IE", 28, "en-gb")]
        [InlineData("es-CL", 15, "es-ar")]
        [InlineData("es-GT", 16, "es-mx")]
        [InlineData("fr-CA", 32, "fr-ca")]
        [InlineData("pt-BR", 23, "pt-br")]
        [InlineData("zh-HK", 12, "zh-hk")]
        [InlineData("zh-TW", 14, "zh-tw")]
        [InlineData("it-CH", 8, "it")]
        [InlineData("xx-YY", 1, "en-us")]
        public void LanguageCodeMapsToASupportedLanguage(string cultureName, int langId, string langCode)
        {
            // Regional variants map to a supported language, such as en-IE to en-gb and it-CH to
            // plain "it". An unknown culture falls back to en-us with id 1.
            LanguagesEntity language = GlobalizationUtils.LanguageCodeToCalteto(cultureName);

            Assert.Equal(langId, language.langId);
            Assert.Equal(langCode, language.langCode);
        }

        [Fact]
        public void SetCultureSavesTheChoiceThatGetLangIdReadsBack()
        {
            // SetCulture stores the choice where GetLangId finds it and sets wxCulture to a full
            // culture ("de" becomes de-DE).
            GlobalizationUtils.SetCulture(new LanguagesEntity(9, "de", "Deutsch", "German"));

            LanguagesEntity saved = RegistryAccess.GetLangId();
            Assert.Equal(9, saved.langId);
            Assert.Equal("de", saved.langCode);
            Assert.Equal("de-DE", GlobalizationUtils.wxCulture.Name);
        }

        [Fact]
        public void StringsAndWindSectorsComeFromTheResources()
        {
            // Wind sectors come from the resources. 30 and 59 both give NNE and 60 gives ENE, and
            // 365 gives North, the same as 10.
            Assert.Equal("Real Feel", GlobalizationUtils.GetString("RealFeel"));
            Assert.Equal("North", WeatherUtils.windDirection(10));
            Assert.Equal("NNE", WeatherUtils.windDirection(30));
            Assert.Equal("NNE", WeatherUtils.windDirection(59));
            Assert.Equal("ENE", WeatherUtils.windDirection(60));
            Assert.Equal("NNW", WeatherUtils.windDirection(359));
            Assert.Equal("North", WeatherUtils.windDirection(365));
        }
    }
}
