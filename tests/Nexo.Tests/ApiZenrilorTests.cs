using System;
using System.Collections.Generic;
using System.Net;
using ApiNexoDodatki;
using Atrapy;
using Nexo_Import_Towarow_XLS;
using Xunit;

namespace Nexo.Tests
{
    /// <summary>
    /// The library's calls as the program makes them, answered by the web service stand-in that
    /// the tests set as the proxy.
    /// </summary>
    public class ApiZenrilorTests : IDisposable
    {
        /// <summary>
        /// The symbol is read from the program's own data so that it matches the p field the
        /// library sends, which is the key of the version table below.
        /// </summary>
        private readonly string symbol = UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol;
        private readonly SerwerWsDod serwer;

        public ApiZenrilorTests()
        {
            serwer = new SerwerWsDod(new Dictionary<string, string[]> { { symbol, new[] { "1.0.3", "Nowość:|nszybsze zestawienie" } } });
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", serwer.Port);
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = null;
            serwer.Dispose();
        }

        [Fact]
        public void PobierzLicencje_BezLicencjiNaSerwerze_NieDajeKlucza()
        {
            Licencja licencja = ApiZenrilor.PobierzLicencje("PL 123-456-78-90", symbol);
            Assert.Null(licencja.Klucz);
            Assert.Equal("1234567890", licencja.NIP);

            UstawieniaGlobalne.PodanyKlucz = "KLUCZ-123";
            Assert.False(UstawieniaGlobalne.CzyWaznaLicencja("1234567890"));
            Assert.False(UstawieniaGlobalne.CzyWaznaLicencja("demo"));
        }

        [Fact]
        public void PobierzInfoWersji_DajeWersjeIWiadomoscWLiniach()
        {
            string[] info = ApiZenrilor.PobierzInfoWersji(symbol);
            Assert.Equal("1.0.3", info[0]);
            Assert.Equal("Nowość:" + Environment.NewLine + "szybsze zestawienie", info[1]);

            Assert.Equal(new string[2], ApiZenrilor.PobierzInfoWersji("innyProgram"));
        }

        [Fact]
        public void WyslijSugestie_JakOknoZgloszeniaBledu()
        {
            DaneProgramu dane = UstawieniaGlobalne.Pobierz_DaneDodatku();
            Assert.True(ApiZenrilor.WyslijSugestie("Eksport & zapis pliku #2 się nie udaje", dane.Wersja, dane.Symbol, "Działanie", "PL 123-456-78-90", "jan+zm@firma.pl", "600100200", "Błąd"));

            var zgloszenie = Assert.Single(serwer.Zgloszenia);
            Assert.Equal("Eksport & zapis pliku #2 się nie udaje", zgloszenie["msg"]);
            Assert.Equal("jan+zm@firma.pl", zgloszenie["em"]);
            Assert.Equal("Działanie", zgloszenie["kat"]);
            Assert.Equal("Błąd", zgloszenie["r"]);
            Assert.Equal("1234567890", zgloszenie["n"]);
            Assert.Equal(UstawieniaGlobalne.Wersja, zgloszenie["v"]);

            // Without the text the service does not answer OK.
            Assert.False(ApiZenrilor.WyslijSugestie("", dane.Wersja, dane.Symbol, rodzaj: "Sugestia"));
        }

        [Fact]
        public void WyslijLog_ZAdresemZGetPublicIP()
        {
            string ip = ApiZenrilor.GetPublicIP();
            Assert.Equal("127.0.0.1", ip);

            ApiZenrilor.WyslijLog(symbol, "1234567890", UstawieniaGlobalne.Wersja, ip, "STANOWISKO1", "Nexo_Firma");

            var log = Assert.Single(serwer.Logi);
            Assert.Equal(new[] { symbol, "1234567890", UstawieniaGlobalne.Wersja, "127.0.0.1", "STANOWISKO1", "Nexo_Firma" },
                new[] { log["p"], log["n"], log["v"], log["ii"], log["nk"], log["np"] });
        }

        [Fact]
        public void FormatujNip_UsuwaSpacjeMyslnikiCudzyslowyDwukropkiIPrefiksPL()
        {
            // Lowercase pl, outer spaces, a colon and quotes are all removed; null gives an empty
            // string.
            Assert.Equal("1234567890", ApiZenrilor.FormatujNip(" pl 123-456-78-90 "));
            Assert.Equal("1234567890", ApiZenrilor.FormatujNip(": \"1234567890\""));
            Assert.Equal("", ApiZenrilor.FormatujNip(null));
        }
    }
}
