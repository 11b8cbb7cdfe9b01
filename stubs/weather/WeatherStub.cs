// Stand-in for the two weather feeds Weather2Reg reads (the Google "ig/api?weather=" feed and the
// AccuWeather "forecast-data_v3.asp?locCode=" feed). A small HTTP server on 127.0.0.1, used as the
// proxy (http_proxy), that answers from its own data file of cities (cities.xml beside it).
// Usage: mono WeatherStub.exe [port]   (default 8642)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace WeatherStub
{
    class Program
    {
        static XmlDocument cities = new XmlDocument();

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8642;
            cities.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cities.xml"));
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Weather stand-in on 127.0.0.1:" + port);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try { Answer(client.GetStream()); }
                    catch (Exception e) { Console.WriteLine(e.Message); }
                }
            }
        }

        static void Answer(NetworkStream stream)
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string requestLine = reader.ReadLine() ?? "";
            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
            string[] parts = requestLine.Split(' ');
            Uri uri = new Uri(new Uri("http://localhost/"), parts.Length > 1 ? parts[1] : "/");
            string query = Uri.UnescapeDataString(uri.Query.TrimStart('?'));
            Console.WriteLine(requestLine);

            string body;
            if (uri.AbsolutePath.EndsWith("/ig/api"))
                body = Google(Param(query, "weather"), Param(query, "hl"));
            else if (uri.AbsolutePath.EndsWith("forecast-data_v3.asp"))
                body = AccuWeather(Param(query, "locCode"));
            else
                body = null;

            byte[] content = Encoding.UTF8.GetBytes(body ?? "Not found");
            string head = (body == null ? "HTTP/1.0 404 Not Found" : "HTTP/1.0 200 OK") +
                "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(content, 0, content.Length);
        }

        static string Param(string query, string name)
        {
            foreach (string pair in query.Split('&'))
                if (pair.StartsWith(name + "=")) return pair.Substring(name.Length + 1);
            return "";
        }

        static XmlElement FindCity(string attribute, string value)
        {
            foreach (XmlElement city in cities.DocumentElement.GetElementsByTagName("city"))
                if (string.Equals(city.GetAttribute(attribute), value, StringComparison.OrdinalIgnoreCase)) return city;
            return null;
        }

        static string ToF(string c)
        {
            return "" + Math.Round(1.8 * double.Parse(c) + 32);
        }

        static string Google(string name, string lang)
        {
            XmlElement city = FindCity("name", name);
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\"?><xml_api_reply version=\"1\"><weather module_id=\"0\" tab_id=\"0\">");
            if (city == null)
            {
                sb.Append("<problem_cause data=\"\"/>");
            }
            else
            {
                bool us = lang == "en";
                XmlElement now = (XmlElement)city.SelectSingleNode("current");
                sb.AppendFormat("<forecast_information><city data=\"{0}\"/><postal_code data=\"{0}\"/><current_date_time data=\"{1:yyyy-MM-dd HH:mm:ss}\"/><unit_system data=\"{2}\"/></forecast_information>",
                    name, DateTime.UtcNow, us ? "US" : "SI");
                sb.AppendFormat("<current_conditions><condition data=\"{0}\"/><temp_f data=\"{1}\"/><temp_c data=\"{2}\"/><humidity data=\"{3}\"/><icon data=\"/ig/images/weather/{4}.gif\"/><wind_condition data=\"{5}\"/></current_conditions>",
                    now.GetAttribute("condition"), ToF(now.GetAttribute("temp")), now.GetAttribute("temp"),
                    now.GetAttribute("humidity"), now.GetAttribute("icon"), now.GetAttribute("wind"));
                foreach (XmlElement day in city.SelectNodes("day"))
                {
                    string high = day.GetAttribute("high"), low = day.GetAttribute("low");
                    sb.AppendFormat("<forecast_conditions><day_of_week data=\"{0}\"/><low data=\"{1}\"/><high data=\"{2}\"/><icon data=\"/ig/images/weather/{3}.gif\"/><condition data=\"{4}\"/></forecast_conditions>",
                        day.GetAttribute("name"), us ? ToF(low) : low, us ? ToF(high) : high, day.GetAttribute("icon"), day.GetAttribute("condition"));
                }
            }
            return sb.Append("</weather></xml_api_reply>").ToString();
        }

        static string AccuWeather(string code)
        {
            XmlElement city = FindCity("code", code);
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"latin1\"?><adc_database>");
            if (city != null)
            {
                XmlElement now = (XmlElement)city.SelectSingleNode("current");
                sb.AppendFormat("<current><condition icon=\"{0}\">{1}</condition><temp c=\"{2}\" f=\"{3}\"/></current>",
                    now.GetAttribute("code"), now.GetAttribute("condition"), now.GetAttribute("temp"), ToF(now.GetAttribute("temp")));
                sb.AppendFormat("<day><postal_code>{0}</postal_code><unit_system>SI</unit_system></day>", code);
                foreach (XmlElement day in city.SelectNodes("day"))
                {
                    sb.AppendFormat("<day><name>{0}</name><condition icon=\"{1}\">{2}</condition><high c=\"{3}\" f=\"{4}\"/><low c=\"{5}\" f=\"{6}\"/></day>",
                        day.GetAttribute("name"), day.GetAttribute("code"), day.GetAttribute("condition"),
                        day.GetAttribute("high"), ToF(day.GetAttribute("high")), day.GetAttribute("low"), ToF(day.GetAttribute("low")));
                }
            }
            return sb.Append("</adc_database>").ToString();
        }
    }
}
