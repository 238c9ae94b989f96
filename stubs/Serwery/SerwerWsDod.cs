// Stand-in for the vendor's web service wsDod.php and for the public-IP page (see README.md): a
// small HTTP server on 127.0.0.1 that the caller sets as its proxy (WebRequest.DefaultWebProxy),
// so the URLs in the code stay as they are. Not the vendor's service: it answers the licence
// request with no licence, ever; it gives the newest version from the table it is started with,
// and keeps the suggestions, bug reports and usage log entries it is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace Atrapy
{
    public class SerwerWsDod : SerwerTcp
    {
        private readonly Dictionary<string, string[]> wersje;

        /// <summary>
        /// Suggestions and bug reports (z=1), each with its fields by name.
        /// </summary>
        public List<Dictionary<string, string>> Zgloszenia { get; } = new List<Dictionary<string, string>>();
        /// <summary>
        /// Usage log entries (l=1), each with its fields by name.
        /// </summary>
        public List<Dictionary<string, string>> Logi { get; } = new List<Dictionary<string, string>>();

        /// <param name="wersje">Program symbol → { newest version, message }.</param>
        public SerwerWsDod(Dictionary<string, string[]> wersje)
        {
            this.wersje = wersje;
        }

        protected override void Obsluz(TcpClient klient)
        {
            using (klient)
            using (NetworkStream strumien = klient.GetStream())
            {
                var czytnik = new StreamReader(strumien, Encoding.ASCII);
                string[] zadanie = (czytnik.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(czytnik.ReadLine())) { }
                if (zadanie.Length < 2)
                    return;

                // Through a proxy the request line holds the whole address.
                var adres = new Uri(zadanie[1]);
                string tresc = adres.Host.StartsWith("checkip.")
                    ? "<html><head><title>Current IP Check</title></head><body>Current IP Address: " + ((IPEndPoint)klient.Client.RemoteEndPoint).Address + "</body></html>"
                    : Odpowiedz(adres.Query.TrimStart('?').Split('&').Select(p => p.Split(new[] { '=' }, 2))
                        .GroupBy(p => Uri.UnescapeDataString(p[0])).ToDictionary(g => g.Key, g => Uri.UnescapeDataString(g.Last().Length > 1 ? g.Last()[1] : "")));
                byte[] bajty = Encoding.UTF8.GetBytes(tresc);
                byte[] naglowek = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + bajty.Length + "\r\nConnection: close\r\n\r\n");
                strumien.Write(naglowek, 0, naglowek.Length);
                strumien.Write(bajty, 0, bajty.Length);
            }
        }

        private string Odpowiedz(Dictionary<string, string> pola)
        {
            string wartosc;
            if (pola.TryGetValue("w", out wartosc) && wartosc == "1")
            {
                string[] wersja;
                if (pola.TryGetValue("p", out wartosc) && wersje.TryGetValue(wartosc, out wersja))
                    return new XElement("Odpowiedz", new XElement("Dane", new XElement("Wersja", wersja[0]), new XElement("Wiadomosc", wersja[1]))).ToString();
                return "<Odpowiedz />";
            }
            if (pola.TryGetValue("z", out wartosc) && wartosc == "1")
            {
                if (!pola.TryGetValue("msg", out wartosc) || wartosc == "")
                    return "BRAK TRESCI";
                lock (Zgloszenia)
                    Zgloszenia.Add(pola);
                return "OK";
            }
            if (pola.TryGetValue("l", out wartosc) && wartosc == "1")
            {
                lock (Logi)
                    Logi.Add(pola);
                return "OK";
            }
            // A licence request (k, nip, p): no licence is ever given.
            return "<Odpowiedz />";
        }
    }
}
