/*
 * Each test starts WeatherStub.exe under mono on a free loopback port, points http_proxy at it,
 * and runs Weather2Reg.exe with a city, a language, "c", an optional date format and an optional
 * provider. It then reads the values and forecastN subkeys written under
 * Software\ThrottleLauncher\GoogleWeather. xUnit builds a new instance for each test, so each test
 * gets its own process, port and kept key, and Dispose ends them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>Weather2Reg run as a user runs it, against the weather stand-in used as the proxy.</summary>
    public class Weather2RegTests : IDisposable
    {
        const string Key = @"Software\ThrottleLauncher\GoogleWeather";
        readonly Process feed;
        readonly Dictionary<string, string> env = new Dictionary<string, string>();
        readonly KeptKey kept;

        public Weather2RegTests()
        {
            // Binding to port 0 makes the OS pick a free port, which is read back and freed so the
            // child process can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            feed = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Harness.Bin, "WeatherStub.exe") + "\" " + port)
                { UseShellExecute = false, RedirectStandardOutput = true });
            // This blocks until the child writes its first line, so Weather2Reg never runs before
            // the child is ready.
            feed.StandardOutput.ReadLine();
            // The proxy URL carries the chosen port, and this dictionary is passed to every
            // Harness.Run call.
            env["http_proxy"] = "http://127.0.0.1:" + port;
            // This makes sure the parent key exists before kept is built on its child path.
            Registry.LocalMachine.CreateSubKey(@"Software\ThrottleLauncher").Close();
            kept = new KeptKey(Key);
        }

        public void Dispose()
        {
            // kept is disposed before the child process is killed.
            kept.Dispose();
            feed.Kill();
            feed.Dispose();
        }

        RegistryKey Weather()
        {
            return Registry.LocalMachine.OpenSubKey(Key);
        }

        [Fact]
        public void GoogleFeedWritesCurrentConditionsAndForecast()
        {
            // The arguments are city, language "es", "c" and a date format, and curDateTime is
            // checked against today in that same format.
            Harness.Run("Weather2Reg.exe", "Madrid,Spain es c yyyy-MM-dd", env);
            using (RegistryKey key = Weather())
            {
                Assert.Equal("Madrid,Spain", key.GetValue("curCity"));
                Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), key.GetValue("curDateTime"));
                Assert.Equal("SI", key.GetValue("curUnits"));
                Assert.Equal("Soleado", key.GetValue("curCondition"));
                Assert.Equal("25", key.GetValue("curTemp"));
                Assert.Equal("Humedad: 30%", key.GetValue("curHumidity"));
                Assert.Equal("1", key.GetValue("curIcon"));
                Assert.Equal("Viento: N a 10 km/h", key.GetValue("curWind"));
                // GetSubKeyNames gives no set order, so the names are sorted before comparing.
                Assert.Equal(new[] { "forecast1", "forecast2", "forecast3" }, SortedSubKeys(key));
                using (RegistryKey day = key.OpenSubKey("forecast3"))
                {
                    Assert.Equal("mie", day.GetValue("Day"));
                    Assert.Equal("18", day.GetValue("High"));
                    Assert.Equal("10", day.GetValue("Low"));
                    Assert.Equal("Niebla", day.GetValue("Condition"));
                    Assert.Equal("32", day.GetValue("Icon"));
                }
            }
        }

        [Fact]
        public void GoogleFeedInUsUnitsIsConvertedToCelsius()
        {
            // With "en" the units read "US", yet the forecast highs and lows are expected as 27
            // and 15 Celsius.
            Harness.Run("Weather2Reg.exe", "Madrid,Spain en c", env);
            using (RegistryKey key = Weather())
            using (RegistryKey day = key.OpenSubKey("forecast1"))
            {
                Assert.Equal("US", key.GetValue("curUnits"));
                Assert.Equal("27", day.GetValue("High"));
                Assert.Equal("15", day.GetValue("Low"));
            }
        }

        [Fact]
        public void AccuWeatherFeedStartsItsForecastAtTheSecondDay()
        {
            // The inner quotes keep the pipe-separated city as one argument, and the fifth
            // argument selects AccuWeather.
            Harness.Run("Weather2Reg.exe", "\"EUR|ES|SP007|MADRID\" es c yyyy-MM-dd AccuWeather", env);
            using (RegistryKey key = Weather())
            {
                Assert.Equal("EUR|ES|SP007|MADRID", key.GetValue("curCity"));
                Assert.Equal("SI", key.GetValue("curUnits"));
                Assert.Equal("25", key.GetValue("curTemp"));
                Assert.Equal("1", key.GetValue("curIcon"));
                // For this provider the forecast runs from forecast2 to forecast4, with no
                // forecast1.
                Assert.Equal(new[] { "forecast2", "forecast3", "forecast4" }, SortedSubKeys(key));
                using (RegistryKey day = key.OpenSubKey("forecast2"))
                {
                    Assert.Equal("lun", day.GetValue("Day"));
                    Assert.Equal("27", day.GetValue("High"));
                    Assert.Equal("4", day.GetValue("Icon"));
                }
            }
        }

        [Fact]
        public void UnknownCityWritesEmptyValuesAndNoForecast()
        {
            // For a city the feed does not know, the values are empty strings rather than missing,
            // and no forecast subkeys are made.
            Harness.Run("Weather2Reg.exe", "Nowhere,Land es c", env);
            using (RegistryKey key = Weather())
            {
                Assert.Equal("", key.GetValue("curCity"));
                Assert.Equal("", key.GetValue("curTemp"));
                Assert.Empty(key.GetSubKeyNames());
            }
        }

        /// <summary>
        /// The array is sorted in place, and that same array is returned.
        /// </summary>
        static string[] SortedSubKeys(RegistryKey key)
        {
            string[] names = key.GetSubKeyNames();
            Array.Sort(names);
            return names;
        }
    }
}
