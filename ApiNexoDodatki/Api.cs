/*
 * Talks to a remote web script over HTTP. It fetches license data and the current program version,
 * and sends suggestions and usage logs as query-string parameters. Each call is synchronous and
 * independent: it builds a request, reads the whole response body, and for the two lookups parses
 * the XML and uses only the first Dane element. FormatujNip normalizes tax numbers before they go
 * into license queries and suggestions. GetPublicIP reads the caller's external address from a
 * public IP-check page. Licencja and DaneProgramu only hold data.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Net;

namespace ApiNexoDodatki
{
    //
    // Klasa przechowująca dane dotyczące licencji
    // 
    public class Licencja
    {
        /// <summary>
        /// When filled by PobierzLicencje this holds the FormatujNip-normalized form, not the
        /// caller's raw input.
        /// </summary>
        public string NIP { get; set; }
        public string Klucz { get; set; }
        public DateTime WaznaDo { get; set; }
        /// <summary>
        /// Holds the server's reported date when the response has one, otherwise the local clock at
        /// the time of the lookup.
        /// </summary>
        public DateTime DataDzis { get; set; }
        public string Rodzaj { get; set; }
        public string SymbolProgramu { get; set; }
        /// <summary>
        /// Stays false whenever the response lacks license data, so an empty license returned by
        /// PobierzLicencje is never reported as blocked.
        /// </summary>
        public bool Zablokowana = false;
        public string ZablokowanaPowod { get; set; }

        /// <summary>
        /// Treats any expiry year of 2035 or later as unlimited, e.g. WaznaDo 2040-01-01 gives true
        /// while 2034-12-31 gives false; an unset WaznaDo (DateTime.MinValue) gives false.
        /// </summary>
        public bool CzyBezterminowa
        {
            get
            {
                if (this.WaznaDo.Year >= 2035)
                    return true;
                return false;
            }
        }
    }
    //
    // Klasa przechowująca dane dotyczące programu
    // 
    public class DaneProgramu
    {
        public string Wersja { set; get; }
        public string Symbol { set; get; }
        public string Nazwa { set; get; }
    }
    //
    // Klasa statyczna odpowiadająca za komunikację z serwerem ZenriLor
    // 
    public static class ApiZenrilor
    {
        // Metoda służąca do pobierania licencji z serwera
        public static Licencja PobierzLicencje(string nip, string symbolProgramu)
        {
            // The object is returned even when the server sends no usable data, in which case only
            // NIP and SymbolProgramu are set.
            Licencja licencja = new Licencja();
            licencja.NIP = FormatujNip(nip);
            licencja.SymbolProgramu = symbolProgramu;

            //Wywołaj skrypt wsDod i pobierz XML z danymi licencji
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://api.zenrilor.example/wsDod.php?k=YOUR_API_KEY&nip=" + licencja.NIP+"&p=" + licencja.SymbolProgramu);
            // The parameters travel in the URL even though the method is POST; no request body is
            // written.
            request.Method = "POST";
            using (HttpWebResponse res = (HttpWebResponse)request.GetResponse())
            {
                Stream stream = res.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string xmlrsp = sr.ReadToEnd();
                sr.Close();
                stream.Close();

                //Parsowanie XML
                var dane = from x in XDocument.Parse(xmlrsp).Descendants("Dane")
                           select new
                           {
                               klucz = x.Element("Klucz"),
                               waznyDo = x.Element("DataDo"),
                               dataDzis = x.Element("DataDzis"),
                               rodzaj = x.Element("Rodzaj"),
                               zablokowana = x.Element("Zablokowana"),
                               zablokowanaPowod = x.Element("ZablokowanaPowod")
                           };

                //Jeżeli skrypt zwróci XML z danymi licencji (<Dane><Klucz>...</Klucz>...<Zablokowana>0</Zablokowana></Dane>)
                if (dane.Count() > 0 && dane.ElementAt(0).klucz.Value != null && dane.ElementAt(0).klucz.Value != "" && dane.ElementAt(0).waznyDo.Value != null && dane.ElementAt(0).waznyDo.Value != "" && dane.ElementAt(0).zablokowana.Value != null && dane.ElementAt(0).zablokowana.Value != "")
                {
                    // This branch is reached only when the first Dane element has non-empty Klucz,
                    // DataDo and Zablokowana values.
                    licencja.Klucz = dane.ElementAt(0).klucz.Value;
                    // DateTime.Parse uses the current culture, so the server's date text must
                    // match it or this throws.
                    licencja.WaznaDo = DateTime.Parse(dane.ElementAt(0).waznyDo.Value);
                    // Only the exact text "1" marks the license as blocked; "0", "true" or
                    // anything else leaves it unblocked.
                    licencja.Zablokowana = dane.ElementAt(0).zablokowana.Value == "1" ? true : false;
                    // A reason is kept only for a blocked license; an unblocked one always gets an
                    // empty reason, whatever the server sent.
                    if (licencja.Zablokowana == true && dane.ElementAt(0).zablokowanaPowod.Value != "")
                        licencja.ZablokowanaPowod = dane.ElementAt(0).zablokowanaPowod.Value;
                    else
                        licencja.ZablokowanaPowod = "";
                    // DataDzis is optional in the response, unlike the three values checked above.
                    if (dane.ElementAt(0).dataDzis.Value != null && dane.ElementAt(0).dataDzis.Value != "")
                        licencja.DataDzis = DateTime.Parse(dane.ElementAt(0).dataDzis.Value);
                    else
                        licencja.DataDzis = DateTime.Now;
                }
            }
            return licencja;            
        }

        // Metoda służąca do pobierania informacji o aktualnej wersji programu z serwera ZenriLor
        public static string[] PobierzInfoWersji(string symbolProgramu)
        {
            // Slot 0 receives the version and slot 1 the message; either stays null when the
            // response does not supply it.
            string[] info = new string[2];

            //Wywołaj skrypt wsDod i pobierz XML z informacją o aktualnej wersji programu
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://api.zenrilor.example/wsDod.php?w=1&p="+symbolProgramu);
            request.Method = "POST";
            using (HttpWebResponse res = (HttpWebResponse)request.GetResponse())
            {
                Stream stream = res.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string xmlrsp = sr.ReadToEnd();
                sr.Close();
                stream.Close();

                //Parsowanie XML 
                var dane = from x in XDocument.Parse(xmlrsp).Descendants("Dane")
                           select new
                           {
                               wersja = x.Element("Wersja"),
                               wiadomosc = x.Element("Wiadomosc"),

                           };

                //Jeżeli skrypt zwróci XML <Dane><Wersja>3.68</Wersja><Wiadomosc>Jakas wiadomosc</Wiadomosc></Dane>
                if (dane.Count() > 0 && dane.ElementAt(0).wersja.Value != null && dane.ElementAt(0).wersja.Value != "")
                {
                    info[0] = dane.ElementAt(0).wersja.Value;
                    // The null-conditional allows a Dane element with no Wiadomosc child, leaving
                    // info[1] null.
                    if (dane.ElementAt(0).wiadomosc?.Value != null && dane.ElementAt(0).wiadomosc.Value != "")
                    {
                        info[1] = dane.ElementAt(0).wiadomosc.Value;
                        // The server encodes line breaks as the two characters "|n", e.g.
                        // "Linia1|nLinia2" becomes two lines.
                        info[1] = info[1].Replace("|n", Environment.NewLine);
                    }
                }
            }
            return info;
        }

        // Metoda służąca do wysyłania sugestii do serwera ZenriLor
        public static bool WyslijSugestie(string tresc, string wersja, string symbolProgramu, string kategoria = "", string nip = "", string email = "", string telefon = "", string rodzaj = "")
        {
            // Every value is percent-escaped, so text containing & or = cannot split into extra
            // parameters; optional arguments default to empty and are still sent as empty values.
            string dane = "";
            dane += "z=1";
            dane += "&msg=" + Uri.EscapeDataString(tresc);
            dane += "&v=" + Uri.EscapeDataString(wersja);
            dane += "&r=" + Uri.EscapeDataString(rodzaj);
            dane += "&p=" + Uri.EscapeDataString(symbolProgramu);
            // The NIP passes through FormatujNip here, so a null or formatted NIP is sent in
            // normalized form.
            dane += "&n=" + Uri.EscapeDataString(FormatujNip(nip));
            dane += "&em=" + Uri.EscapeDataString(email);
            dane += "&tel=" + Uri.EscapeDataString(telefon);
            dane += "&kat=" + Uri.EscapeDataString(kategoria);

            //Wyslanie zapytania do web serviceu do skryptu WSDodatki
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://api.zenrilor.example/wsDod.php?" + dane);
            using (HttpWebResponse res = (HttpWebResponse)request.GetResponse())
            {
                //Odpowiedź web serwera
                Stream stream = res.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string r = sr.ReadToEnd();
                // Success requires the body to be exactly "OK"; trailing whitespace or any other
                // text gives false.
                if (r == "OK")
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Sends usage details as escaped query parameters; the NIP is sent as given, without
        /// FormatujNip.
        /// </summary>
        public static void WyslijLog(string symbolProgramu, string nip, string wersja, string ip, string nazwaKomputera, string NazwaPodmiotu)
        {
            string dane = "";
            dane += "l=1";
            dane += "&p=" + Uri.EscapeDataString(symbolProgramu);
            dane += "&n=" + Uri.EscapeDataString(nip);
            dane += "&v=" + Uri.EscapeDataString(wersja);
            dane += "&ii=" + Uri.EscapeDataString(ip);
            dane += "&nk=" + Uri.EscapeDataString(nazwaKomputera);
            dane += "&np=" + Uri.EscapeDataString(NazwaPodmiotu);

            //Wyslanie zapytania do web serviceu do skryptu WSDodatki
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://api.zenrilor.example/wsDod.php?" + dane);
            // The response body is never read; the using block only ensures the response is
            // disposed after the request completes.
            using (HttpWebResponse res = (HttpWebResponse)request.GetResponse())
            {
            }
        }

        // Metoda zwracając IPv4 zewnetrzny
        public static string GetPublicIP()
        {
            string direction = "";
            WebRequest request = WebRequest.Create("http://checkip.dyndns.org/");
            // Waits at most five seconds (5000 ms) for the IP-check page before GetResponse
            // throws.
            request.Timeout = 5000;
            using (WebResponse response = request.GetResponse())
            using (StreamReader stream = new StreamReader(response.GetResponseStream()))
            {
                direction = stream.ReadToEnd();
            }

            //Search for the ip in the html
            int first = direction.IndexOf("Address: ") + 9;
            int last = direction.LastIndexOf("</body>");
            direction = direction.Substring(first, last - first);
            return direction;
        }

        // Metoda służąca do formatowania NIP (usuwa spacje, myślniki, cudzysłowy, dwukropki i prefiks PL)
        public static string FormatujNip(string nip)
        {
            if (nip != null)
            {
                // Uppercasing comes before removing "PL", so any case of the letters is stripped,
                // and every occurrence is removed, not just a leading one; e.g. " pl
                // 123-456-32-18" becomes "1234563218".
                nip = nip.Replace(" ", "").Replace("-", "").Replace("\"", "").Replace(":", "").ToUpper().Replace("PL", "");
            }
            else
                nip = "";
            return nip;
        }
    }
}
