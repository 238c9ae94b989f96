/*
 * Opens a database connection, logs an operator in, and then reads production assembly orders,
 * assortment stock, document statuses, warehouses and the company's own tax numbers. UruchomSfere
 * must succeed before any other method runs, because it fills the static sfera and manager fields
 * that they all read. ZakonczSfere closes and disposes that shared connection. WczytajZM turns an
 * order's positions into grid rows. It expands kit positions through WczytajSkladniki and converts
 * every quantity to the item's base unit through IloscPrzeliczonaDoPodstawowejJm.
 */
using ApiNexoDodatki;
using InsERT.Mox.BusinessObjects;
using InsERT.Mox.Core;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Nexo_Import_Towarow_XLS.AiT;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelOrganizacyjny;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// All state is static, so one connection is shared by the whole process, and calling
    /// UruchomSfere again overwrites every field.
    /// </summary>
    public static class NexoHelper
    {
        /// <summary>
        /// Connection handle set by UruchomSfere; it is null until then, and ZakonczSfere disposes
        /// it without setting it back to null.
        /// </summary>
        public static Uchwyt sfera;
        public static InsERT.Moria.Dokumenty.Logistyka.IZleceniaProdukcyjneMontowania zpmManager;
        public static IRodzajeAsortymentu rodzajeAsortymentuManager;
        public static IAsortymenty asortymentyManager;
        /// <summary>
        /// Returns true on success and throws on every failure, so it never returns false. When
        /// autentykacja is true, user and pass are not passed to Jawne.
        /// </summary>
        public static bool UruchomSfere(string serwer, string baza, string login, string loginPass, bool autentykacja = true, string user = "sa", string pass = "")
        {
            try
            {
                DanePolaczenia dane;
                if (autentykacja)
                {
                    dane = DanePolaczenia.Jawne(serwer, baza, true);
                }
                else
                {
                    dane = DanePolaczenia.Jawne(serwer, baza, false, user, pass);
                }
                MenedzerPolaczen manager = new MenedzerPolaczen();
                sfera = manager.Polacz(dane, InsERT.Mox.Product.ProductId.Subiekt);
            }
            catch (System.Exception exc)
            {
                // Any connection failure is rethrown as a plain Exception carrying only the
                // original message plus a hint, so the original exception type and stack trace are
                // lost.
                throw new System.Exception(exc.Message + "\n\nSpróbuj dostosować program do wybranego podmiotu.\nKliknij w przycisk \"Dostosuj do wersji podmiotu\".");
            }

            // The password is verified before logging in, so a wrong password raises
            // ArgumentException instead of reaching ZalogujOperatora.
            if (!sfera.SprawdzHaslo(login, loginPass))
            {
                throw new System.ArgumentException("Nieprawidłowa nazwa lub hasło użytkownika.");
            }
            // An empty password is checked as "" above but passed to ZalogujOperatora as null.
            if (loginPass == "")
                loginPass = null;
            
            if (!sfera.ZalogujOperatora(login, loginPass))
            {
                throw new System.ArgumentException("Nie udało się zalogować mimo poprawnego hasła.\n\nByć może przekroczono liczbę stanowisk.");
            }
            // Managers are fetched only after a successful login; until then these fields stay
            // null and the other methods would throw.
            zpmManager = sfera.PodajObiektTypu<InsERT.Moria.Dokumenty.Logistyka.IZleceniaProdukcyjneMontowania>();
            rodzajeAsortymentuManager = sfera.PodajObiektTypu<IRodzajeAsortymentu>();
            asortymentyManager = sfera.PodajObiektTypu<IAsortymenty>();
            return true;
        }
        /// <summary>
        /// Returns an empty list when no order has the given id. Positions of kind Towar, Material
        /// or Opakowanie give one row each, Komplet positions are replaced by their components, and
        /// positions of any other kind are left out.
        /// </summary>
        public static List<DgvRowAsortyment> WczytajZM(int id)
        {
            List<DgvRowAsortyment> pozycjeFinal = new List<DgvRowAsortyment>();
            var dokZPM = zpmManager.Dane
                .Wszystkie()
                .Where(x => x.Id == id)
                .FirstOrDefault();

            if (dokZPM != null)
            {
                for (int i=0; i<((Dokument)dokZPM).Pozycje.Count; i++)
                {
                    PozycjaDokumentu item = ((Dokument)dokZPM).Pozycje.ElementAt(i);
                    try
                    {
                        if (item.RodzajAsortymentu.Id == rodzajeAsortymentuManager.DaneDomyslne.Towar.Id || item.RodzajAsortymentu.Id == rodzajeAsortymentuManager.DaneDomyslne.Material.Id || item.RodzajAsortymentu.Id == rodzajeAsortymentuManager.DaneDomyslne.Opakowanie.Id)
                        {
                            string podstJmSymbol = item.AsortymentWybrany.Asortyment.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiary.Symbol;
                            // Each row keeps the quantity in the position's own unit as well as
                            // its base-unit symbol and the quantity converted to that base unit.
                            decimal iloscPrzeliczonaDoPodstJm = IloscPrzeliczonaDoPodstawowejJm(item.AsortymentWybrany.Asortyment, (JednostkaMiaryAsortymentu)item.JednostkaMiaryAs, item.PodajIloscSumaryczna());

                            pozycjeFinal.Add(new DgvRowAsortyment()
                            {
                                Id = item.AsortymentWybrany.Asortyment.Id,
                                Symbol = item.AsortymentWybrany.Symbol,
                                Nazwa = item.AsortymentWybrany.Nazwa,
                                IloscZamowiona = item.PodajIloscSumaryczna(),
                                IloscZamowionaJm = item.JednostkaMiaryAs.JednostkaMiary.Symbol,
                                IloscZamowiona_PodstJmSymbol = podstJmSymbol,
                                IloscZamowiona_PrzeliczonaDoPodstJm = iloscPrzeliczonaDoPodstJm
                            });
                        }
                        else if (item.RodzajAsortymentu.Id == rodzajeAsortymentuManager.DaneDomyslne.Komplet.Id)
                        {
                            // The kit's summed quantity becomes the multiplier for its components,
                            // so a kit ordered 2 times whose component count is 3 yields a
                            // component row of 6.
                            pozycjeFinal.AddRange(WczytajSkladniki(item.AsortymentWybrany.Asortyment, item.PodajIloscSumaryczna()));
                        }
                    }
                    catch (System.Exception exc)
                    {
                        // A failure in any one position aborts the whole load. The message is
                        // prefixed with that position's symbol, and ?. lets the message still be
                        // built when no assortment is selected.
                        throw new System.Exception("Błąd podczas przygotowywania pozycji [" + item.AsortymentWybrany?.Symbol + "]: " + exc.Message);
                    }
                }
            }
            return pozycjeFinal;
        }
        /// <summary>
        /// Sums IloscDostepna over all stock records of the assortment; returns 0 when the id is
        /// not found or the assortment has no records.
        /// </summary>
        public static decimal PobierzStan(int idAsor)
        {
            var asortyment = asortymentyManager.Dane.Wszystkie().Where(x=>x.Id==idAsor).FirstOrDefault();
            if (asortyment != null)
            {
                return asortyment.StanyMagazynowe.Sum(x => x.IloscDostepna);
            }
            return 0;
        }
        /// <summary>
        /// Delegates to the unit's own conversion toward the assortment's base unit; on failure the
        /// message names both unit symbols and the assortment symbol.
        /// </summary>
        public static decimal IloscPrzeliczonaDoPodstawowejJm(Asortyment asortyment, JednostkaMiaryAsortymentu jmKpl, decimal iloscWJmKpl)
        {
            try
            {
                return jmKpl.PrzeliczIloscNaJednostke(iloscWJmKpl, asortyment.PodstawowaJednostkaMiaryAsortymentu);
            }
            catch (System.Exception exc)
            {
                throw new System.Exception("Błąd podczas przeliczania ilości w jednostce " + jmKpl.JednostkaMiary.Symbol + " do " + asortyment.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiary.Symbol + " asortymentu [" + asortyment.Symbol + "]: " + exc.Message);
            }
        }
        /// <summary>
        /// Recursive: nested kits call back with the product of quantities, so a kit of 2
        /// containing 3 sub-kits that each hold 4 pieces of a material yields 2·3·4 = 24 pieces.
        /// Components of other kinds are skipped. Every recursion level wraps errors again, so a
        /// nested failure message lists the kit symbols from outermost to innermost.
        /// </summary>
        public static List<DgvRowAsortyment> WczytajSkladniki(Asortyment asortyment, decimal ilosc)
        {
            try
            {
                List<DgvRowAsortyment> output = new List<DgvRowAsortyment>();
                foreach (SkladnikKompletu sk in asortyment.SkladnikiKompletu)
                {
                    if (sk.Skladnik.Rodzaj.Id == rodzajeAsortymentuManager.DaneDomyslne.Towar.Id || sk.Skladnik.Rodzaj.Id == rodzajeAsortymentuManager.DaneDomyslne.Material.Id || sk.Skladnik.Rodzaj.Id == rodzajeAsortymentuManager.DaneDomyslne.Opakowanie.Id)
                    {
                        string podstJmSymbol = sk.Skladnik.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiary.Symbol;
                        decimal iloscPrzeliczonaDoPodstJm = IloscPrzeliczonaDoPodstawowejJm(sk.Skladnik, sk.JednostkaMiaryAsortymentu, sk.Ilosc * ilosc);

                        output.Add(new DgvRowAsortyment()
                        {
                            Id = sk.Skladnik.Id,
                            Symbol = sk.Skladnik.Symbol,
                            Nazwa = sk.Skladnik.Nazwa,
                            IloscZamowiona = sk.Ilosc * ilosc,
                            IloscZamowionaJm = sk.JednostkaMiaryAsortymentu.JednostkaMiary.Symbol,
                            IloscZamowiona_PodstJmSymbol = podstJmSymbol,
                            IloscZamowiona_PrzeliczonaDoPodstJm = iloscPrzeliczonaDoPodstJm
                        });
                    }
                    else if (sk.Skladnik.Rodzaj.Id == rodzajeAsortymentuManager.DaneDomyslne.Komplet.Id)
                    {
                        output.AddRange(WczytajSkladniki(sk.Skladnik, ilosc * sk.Ilosc));
                    }
                }
                return output;
            }
            catch (System.Exception exc)
            {
                throw new System.Exception("Błąd podczas wyliczania składników kompletu [" + asortyment.Symbol + "]: " + exc.Message);
            }
        }
        /// <summary>
        /// Builds the five default production-order statuses from the status manager in a fixed
        /// order, plus a sixth entry whose name is the literal "Dowolny" and whose IdNexo is -1.
        /// </summary>
        public static List<Nexo_Import_Towarow_XLS.AiT.StatusDokumentu> StatusyZPM()
        {
            var mng = sfera.PodajObiektTypu<InsERT.Moria.Dokumenty.Logistyka.IStatusyDokumentow>();
            return new List<Nexo_Import_Towarow_XLS.AiT.StatusDokumentu>{
                new Nexo_Import_Towarow_XLS.AiT.StatusDokumentu { Nazwa = mng.DaneDomyslne.ZlecenieProdukcyjne_DoRealizacji.Nazwa, IdNexo = mng.DaneDomyslne.ZlecenieProdukcyjne_DoRealizacji.Id },
                new Nexo_Import_Towarow_XLS.AiT.StatusDokumentu { Nazwa = mng.DaneDomyslne.ZlecenieProdukcyjne_PrzyjetyTowar.Nazwa, IdNexo = mng.DaneDomyslne.ZlecenieProdukcyjne_PrzyjetyTowar.Id },
                new Nexo_Import_Towarow_XLS.AiT.StatusDokumentu { Nazwa = mng.DaneDomyslne.ZlecenieProdukcyjne_RezerwowanieDostawy.Nazwa, IdNexo = mng.DaneDomyslne.ZlecenieProdukcyjne_RezerwowanieDostawy.Id },
                new Nexo_Import_Towarow_XLS.AiT.StatusDokumentu { Nazwa = mng.DaneDomyslne.ZlecenieProdukcyjne_Uniewazniony.Nazwa, IdNexo = mng.DaneDomyslne.ZlecenieProdukcyjne_Uniewazniony.Id },
                new Nexo_Import_Towarow_XLS.AiT.StatusDokumentu { Nazwa = mng.DaneDomyslne.ZlecenieProdukcyjne_WydanyTowar.Nazwa, IdNexo = mng.DaneDomyslne.ZlecenieProdukcyjne_WydanyTowar.Id },
                new Nexo_Import_Towarow_XLS.AiT.StatusDokumentu { Nazwa = "Dowolny", IdNexo = -1}
            };
        }
        public static List<Nexo_Import_Towarow_XLS.AiT.Magazyn> Magazyny()
        {
            var mgnService = sfera.PodajObiektTypu<InsERT.Moria.ModelOrganizacyjny.IMagazyny>();
            // OrderBy on a bool sorts false before true, so warehouses flagged MagazynGlowny come
            // last among the real ones.
            var mgn = mgnService.Dane.Wszystkie()
                .OrderBy(x=>x.MagazynGlowny==true)
                .Select(x => new Nexo_Import_Towarow_XLS.AiT.Magazyn()
                {
                    Id = x.Id,
                    Symbol = x.Symbol
                })
                .ToList();
            // A literal "Wszystkie" entry with Id -1 is appended after all real warehouses.
            mgn.Add(new Nexo_Import_Towarow_XLS.AiT.Magazyn()
            {
                Id = -1,
                Symbol = "Wszystkie"
            });
            return mgn;
        }

        /// <summary>
        /// Spaces and dashes are stripped from the input. The input then counts as matching when it
        /// occurs as a substring of the company's own NIP or NIPUE, so the comparison is
        /// containment, not equality.
        /// </summary>
        public static bool CzyNipPoprawny(string nip)
        {
            var mng = sfera.PodajObiektTypu<InsERT.Moria.Klienci.IPodmioty>();
            nip = nip.Replace(" ", "").Replace("-", "");
            var moja = mng.ZnajdzMojaFirme();
            if (moja.Dane.NIP.Contains(nip) || moja.Dane.NIPUE.Contains(nip))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Closes the connection and disposes the handle; any exception is swallowed, and sfera
        /// keeps its reference afterwards.
        /// </summary>
        public static void ZakonczSfere()
        {
            if (sfera != null)
            {
                try
                {
                    sfera?.PodajPolaczenie().Close();
                    sfera?.Dispose();
                }
                catch { }
            }
        }
    }
    /// <summary>
    /// Plain holder for an operator's login and display name.
    /// </summary>
    class NexoUzytkownik
    {
        public string Login { get; set; }
        public string Nazwa { get; set; }
        public NexoUzytkownik()
        {

        }
        public NexoUzytkownik(string login, string nazwa)
        {
            this.Login = login;
            this.Nazwa = nazwa;
        }
    }
}
