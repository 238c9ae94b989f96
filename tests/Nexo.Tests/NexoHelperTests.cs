using System;
using System.Linq;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using Nexo_Import_Towarow_XLS;
using Xunit;

namespace Nexo.Tests
{
    /// <summary>
    /// NexoHelper as MainWindow joins it: UruchomSfere first, then the order filter, the report
    /// and the NIP check, on a company held by the SDK stand-in.
    /// </summary>
    public class NexoHelperTests
    {
        private const string Podmiot = "Nexo_Firma";
        private readonly BazaPodmiotu baza = new BazaPodmiotu();
        private readonly Asortyment deska, klej, wkret, polka, regal, usluga;

        public NexoHelperTests()
        {
            // Magazynier has a null password, and logging in with an empty one is expected to
            // succeed.
            baza.Operatorzy["Szef"] = "tajne";
            baza.Operatorzy["Magazynier"] = null;
            baza.MojaFirma = new Podmiot { NIP = "1234567890", NIPUE = "PL1234567890" };
            // MAG is the main warehouse. The filter list is expected to put it after PROD.
            baza.Magazyny.Add(new Magazyn { Id = 1, Symbol = "MAG", MagazynGlowny = true });
            baza.Magazyny.Add(new Magazyn { Id = 2, Symbol = "PROD" });

            // This one szt. unit object is shared by every good built with it, so changing its
            // converter affects all of them.
            var szt = Jednostka("szt.", 1);
            // The stock levels 5 and 3 are expected to sum to 8. WKRET has no stock rows and is
            // expected to give 0.
            deska = Towar(10, "DESKA", baza.RodzajeAsortymentu.Towar, szt, 5, 3);
            klej = Towar(11, "KLEJ", baza.RodzajeAsortymentu.Material, Jednostka("kg", 1), 2);
            wkret = Towar(12, "WKRET", baza.RodzajeAsortymentu.Material, szt);
            polka = Towar(20, "POLKA", baza.RodzajeAsortymentu.Komplet, szt);
            polka.SkladnikiKompletu.Add(new SkladnikKompletu { Skladnik = wkret, Ilosc = 4, JednostkaMiaryAsortymentu = szt });
            regal = Towar(21, "REGAL", baza.RodzajeAsortymentu.Komplet, szt);
            regal.SkladnikiKompletu.Add(new SkladnikKompletu { Skladnik = deska, Ilosc = 4, JednostkaMiaryAsortymentu = szt });
            // The glue is counted in grams, with a converter of 0.001 to kilograms: 2 racks × 250
            // g = 500 g = 0.5 kg.
            regal.SkladnikiKompletu.Add(new SkladnikKompletu { Skladnik = klej, Ilosc = 250, JednostkaMiaryAsortymentu = Jednostka("g", 0.001m) });
            // A kit inside a kit: 2 racks × 3 shelves × 4 screws = 24 screws, with no row of their
            // own for the shelves.
            regal.SkladnikiKompletu.Add(new SkladnikKompletu { Skladnik = polka, Ilosc = 3, JednostkaMiaryAsortymentu = szt });
            // A good of the Usługa kind, which the order reading is expected to leave out.
            usluga = Towar(30, "MONTAZ", new RodzajAsortymentu { Id = 5, Nazwa = "Usługa" }, szt);

            var zlecenie = new Dokument { Id = 100, NumerWewnetrzny = new NumerDokumentu { PelnaSygnatura = "ZPM 1/2026" } };
            // 3 packs with a converter of 10 give 30 szt. The 2 racks × 4 boards give a separate
            // second DESKA row of 8.
            zlecenie.Pozycje.Add(Pozycja(deska, Jednostka("pacz.", 10), 3));
            zlecenie.Pozycje.Add(Pozycja(regal, szt, 2));
            zlecenie.Pozycje.Add(Pozycja(usluga, szt, 1));
            baza.ZleceniaProdukcyjne.Add(zlecenie);

            // UruchomSfere finds the database by company name here. An unregistered name such as
            // Nexo_Brak is expected to raise an error.
            MenedzerPolaczen.Bazy[Podmiot] = baza;
        }

        private static JednostkaMiaryAsortymentu Jednostka(string symbol, decimal przelicznik)
        {
            return new JednostkaMiaryAsortymentu { JednostkaMiary = new JednostkaMiary { Symbol = symbol }, Przelicznik = przelicznik };
        }

        private Asortyment Towar(int id, string symbol, RodzajAsortymentu rodzaj, JednostkaMiaryAsortymentu podstawowa, params decimal[] stany)
        {
            var asortyment = new Asortyment { Id = id, Symbol = symbol, Nazwa = symbol.ToLower(), Rodzaj = rodzaj, PodstawowaJednostkaMiaryAsortymentu = podstawowa };
            asortyment.StanyMagazynowe.AddRange(stany.Select(s => new StanMagazynowy { IloscDostepna = s }));
            baza.Asortymenty.Add(asortyment);
            return asortyment;
        }

        private static PozycjaDokumentu Pozycja(Asortyment asortyment, JednostkaMiaryAsortymentu jednostka, decimal ilosc)
        {
            return new PozycjaDokumentu { AsortymentWybrany = new AsortymentWybrany { Asortyment = asortyment }, JednostkaMiaryAs = jednostka, Ilosc = ilosc };
        }

        private static void Uruchom(string podmiot = Podmiot, string login = "Szef", string haslo = "tajne")
        {
            NexoHelper.UruchomSfere("127.0.0.1", podmiot, login, haslo, false, "sa", "");
        }

        [Fact]
        public void UruchomSfere_LogujeOperatora_OdrzucaZleHasloINieznanyPodmiot()
        {
            Uruchom();
            Uruchom(login: "Magazynier", haslo: "");

            var zleHaslo = Assert.Throws<ArgumentException>(() => Uruchom(haslo: "zle"));
            Assert.Equal("Nieprawidłowa nazwa lub hasło użytkownika.", zleHaslo.Message);
            var brakBazy = Assert.Throws<Exception>(() => Uruchom(podmiot: "Nexo_Brak"));
            Assert.Contains("Dostosuj do wersji podmiotu", brakBazy.Message);
        }

        [Fact]
        public void StatusyZPM_IMagazyny_DajaListyFiltraZamowien()
        {
            Uruchom();

            var statusy = NexoHelper.StatusyZPM();
            Assert.Equal(new[] { "Do realizacji", "Przyjęty towar", "Rezerwowanie dostawy", "Unieważniony", "Wydany towar", "Dowolny" }, statusy.Select(s => s.Nazwa));
            // Statuses are ordered by name, with Dowolny (-1) appended last.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, -1 }, statusy.Select(s => s.IdNexo));
            // The main warehouse goes after the others; "Wszystkie" is always last.
            Assert.Equal(new[] { "PROD:2", "MAG:1", "Wszystkie:-1" }, NexoHelper.Magazyny().Select(m => m.Symbol + ":" + m.Id));
        }

        [Fact]
        public void WczytajZM_CzytaKazdaPozycje_RozkladaKompletyIPrzeliczaJednostki()
        {
            Uruchom();

            var wiersze = NexoHelper.WczytajZM(100);

            // 3 packs of 10 boards; 2 racks of 4 boards, 250 g of glue and 3 shelves of 4 screws;
            // the service is left out.
            Assert.Equal(new[] { "DESKA 3 pacz. = 30 szt.", "DESKA 8 szt. = 8 szt.", "KLEJ 500 g = 0.5 kg", "WKRET 24 szt. = 24 szt." },
                wiersze.Select(w => w.Symbol + " " + w.IloscZamowiona.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " " + w.IloscZamowionaJm + " = " +
                    w.IloscZamowiona_PrzeliczonaDoPodstJm.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " " + w.IloscZamowiona_PodstJmSymbol));
            // Rows keep the ids of the goods, so DESKA appears twice with id 10.
            Assert.Equal(new[] { 10, 10, 11, 12 }, wiersze.Select(w => w.Id));
            Assert.Empty(NexoHelper.WczytajZM(999));
        }

        [Fact]
        public void WczytajZM_BladPrzeliczeniaPodajeSymbolPozycji()
        {
            // This changes the shared szt. object, which is the base unit of DESKA. The
            // pack-to-szt. conversion is then expected to fail, naming the item.
            deska.PodstawowaJednostkaMiaryAsortymentu.Przelicznik = 0;
            Uruchom();

            var blad = Assert.Throws<Exception>(() => NexoHelper.WczytajZM(100));
            Assert.StartsWith("Błąd podczas przygotowywania pozycji [DESKA]: Błąd podczas przeliczania ilości w jednostce pacz. do szt. asortymentu [DESKA]", blad.Message);
        }

        [Fact]
        public void PobierzStan_SumujeStanyZeWszystkichMagazynow()
        {
            Uruchom();

            Assert.Equal(8, NexoHelper.PobierzStan(deska.Id));
            Assert.Equal(0, NexoHelper.PobierzStan(wkret.Id));
            // An id with no goods gives 0 rather than an error.
            Assert.Equal(0, NexoHelper.PobierzStan(999));
        }

        [Fact]
        public void CzyNipPoprawny_PorownujeZNipemWlasnejFirmy()
        {
            Uruchom();

            // Hyphens, spaces and the PL prefix are expected not to matter; a different number
            // does.
            Assert.True(NexoHelper.CzyNipPoprawny("123-456-78 90"));
            Assert.True(NexoHelper.CzyNipPoprawny("PL1234567890"));
            Assert.False(NexoHelper.CzyNipPoprawny("9876543210"));
        }
    }
}
