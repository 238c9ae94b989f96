// Stand-in for the host ERP's SDK: connecting, logging in and the managers this program asks for.
// Not the vendor's code. It holds company databases in memory: a caller registers one by name in
// MenedzerPolaczen.Bazy before connecting, and the managers read and query those lists.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.Dokumenty.Logistyka;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.ModelOrganizacyjny;
using InsERT.Mox.Core;

namespace InsERT.Mox.Product
{
    public enum ProductId { Subiekt }
}

namespace InsERT.Mox.Core
{
    /// <summary>
    /// One list of the company's data, queried through Wszystkie().
    /// </summary>
    public class ZbiorDanych<T>
    {
        private readonly IEnumerable<T> lista;

        internal ZbiorDanych(IEnumerable<T> lista)
        {
            this.lista = lista;
        }

        public IQueryable<T> Wszystkie()
        {
            return lista.AsQueryable();
        }
    }
}

namespace InsERT.Moria.Asortymenty
{
    public interface IRodzajeAsortymentu { RodzajeAsortymentuDomyslne DaneDomyslne { get; } }
    public interface IAsortymenty { ZbiorDanych<Asortyment> Dane { get; } }

    public class RodzajeAsortymentuDomyslne
    {
        public RodzajAsortymentu Towar { get; } = new RodzajAsortymentu { Id = 1, Nazwa = "Towar" };
        public RodzajAsortymentu Material { get; } = new RodzajAsortymentu { Id = 2, Nazwa = "Materiał" };
        public RodzajAsortymentu Opakowanie { get; } = new RodzajAsortymentu { Id = 3, Nazwa = "Opakowanie" };
        public RodzajAsortymentu Komplet { get; } = new RodzajAsortymentu { Id = 4, Nazwa = "Komplet" };
    }
}

namespace InsERT.Moria.Dokumenty.Logistyka
{
    public interface IZleceniaProdukcyjneMontowania { ZbiorDanych<Dokument> Dane { get; } }
    public interface IStatusyDokumentow { StatusyDokumentowDomyslne DaneDomyslne { get; } }

    public class StatusyDokumentowDomyslne
    {
        public StatusDokumentu ZlecenieProdukcyjne_DoRealizacji { get; } = new StatusDokumentu { Id = 1, Nazwa = "Do realizacji" };
        public StatusDokumentu ZlecenieProdukcyjne_PrzyjetyTowar { get; } = new StatusDokumentu { Id = 2, Nazwa = "Przyjęty towar" };
        public StatusDokumentu ZlecenieProdukcyjne_RezerwowanieDostawy { get; } = new StatusDokumentu { Id = 3, Nazwa = "Rezerwowanie dostawy" };
        public StatusDokumentu ZlecenieProdukcyjne_Uniewazniony { get; } = new StatusDokumentu { Id = 4, Nazwa = "Unieważniony" };
        public StatusDokumentu ZlecenieProdukcyjne_WydanyTowar { get; } = new StatusDokumentu { Id = 5, Nazwa = "Wydany towar" };
    }
}

namespace InsERT.Moria.ModelOrganizacyjny
{
    public interface IMagazyny { ZbiorDanych<Magazyn> Dane { get; } }
}

namespace InsERT.Moria.Klienci
{
    public interface IPodmioty { IPodmiot ZnajdzMojaFirme(); }
    public interface IPodmiot { Podmiot Dane { get; } }
}

namespace InsERT.Moria.Sfera
{
    /// <summary>
    /// One company database held in memory.
    /// </summary>
    public class BazaPodmiotu
    {
        /// <summary>
        /// Operator login and password; null is an empty password.
        /// </summary>
        public Dictionary<string, string> Operatorzy { get; } = new Dictionary<string, string>();
        public Podmiot MojaFirma { get; set; } = new Podmiot();
        public List<Magazyn> Magazyny { get; } = new List<Magazyn>();
        public List<Asortyment> Asortymenty { get; } = new List<Asortyment>();
        public List<Dokument> ZleceniaProdukcyjne { get; } = new List<Dokument>();
        public RodzajeAsortymentuDomyslne RodzajeAsortymentu { get; } = new RodzajeAsortymentuDomyslne();
        public StatusyDokumentowDomyslne StatusyDokumentow { get; } = new StatusyDokumentowDomyslne();
    }

    public class DanePolaczenia
    {
        public string Serwer { get; private set; }
        public string Baza { get; private set; }
        public bool AutentykacjaWindows { get; private set; }
        public string Uzytkownik { get; private set; }
        public string Haslo { get; private set; }

        public static DanePolaczenia Jawne(string serwer, string baza, bool autentykacjaWindows, string uzytkownik = null, string haslo = null)
        {
            return new DanePolaczenia { Serwer = serwer, Baza = baza, AutentykacjaWindows = autentykacjaWindows, Uzytkownik = uzytkownik, Haslo = haslo };
        }
    }

    public class MenedzerPolaczen
    {
        /// <summary>
        /// The company databases by name.
        /// </summary>
        public static readonly Dictionary<string, BazaPodmiotu> Bazy = new Dictionary<string, BazaPodmiotu>(StringComparer.OrdinalIgnoreCase);

        public Uchwyt Polacz(DanePolaczenia dane, Mox.Product.ProductId produkt)
        {
            BazaPodmiotu baza;
            if (dane.Baza == null || !Bazy.TryGetValue(dane.Baza, out baza))
                throw new InvalidOperationException("Nie można połączyć się z bazą danych '" + dane.Baza + "' na serwerze '" + dane.Serwer + "'.");
            return new Uchwyt(dane, baza);
        }
    }

    public class Uchwyt : IDisposable
    {
        private readonly BazaPodmiotu baza;
        private readonly SqlConnection polaczenie;

        internal Uchwyt(DanePolaczenia dane, BazaPodmiotu baza)
        {
            this.baza = baza;
            var builder = new SqlConnectionStringBuilder { DataSource = dane.Serwer ?? "", InitialCatalog = dane.Baza, IntegratedSecurity = dane.AutentykacjaWindows };
            if (!dane.AutentykacjaWindows)
            {
                builder.UserID = dane.Uzytkownik ?? "";
                builder.Password = dane.Haslo ?? "";
            }
            polaczenie = new SqlConnection(builder.ConnectionString);
        }

        public bool SprawdzHaslo(string login, string haslo)
        {
            string zapisane;
            return login != null && baza.Operatorzy.TryGetValue(login, out zapisane) && (zapisane ?? "") == (haslo ?? "");
        }

        public bool ZalogujOperatora(string login, string haslo)
        {
            return SprawdzHaslo(login, haslo);
        }

        public T PodajObiektTypu<T>()
        {
            return (T)(object)new Menedzery(baza);
        }

        public SqlConnection PodajPolaczenie()
        {
            return polaczenie;
        }

        public void Dispose()
        {
            polaczenie.Dispose();
        }
    }

    /// <summary>
    /// Every manager the program asks PodajObiektTypu for, over one company database.
    /// </summary>
    internal class Menedzery : IZleceniaProdukcyjneMontowania, IAsortymenty, IMagazyny, IRodzajeAsortymentu, IStatusyDokumentow, IPodmioty, IPodmiot
    {
        private readonly BazaPodmiotu baza;

        public Menedzery(BazaPodmiotu baza)
        {
            this.baza = baza;
        }

        ZbiorDanych<Dokument> IZleceniaProdukcyjneMontowania.Dane => new ZbiorDanych<Dokument>(baza.ZleceniaProdukcyjne);
        ZbiorDanych<Asortyment> IAsortymenty.Dane => new ZbiorDanych<Asortyment>(baza.Asortymenty);
        ZbiorDanych<Magazyn> IMagazyny.Dane => new ZbiorDanych<Magazyn>(baza.Magazyny);
        RodzajeAsortymentuDomyslne IRodzajeAsortymentu.DaneDomyslne => baza.RodzajeAsortymentu;
        StatusyDokumentowDomyslne IStatusyDokumentow.DaneDomyslne => baza.StatusyDokumentow;
        IPodmiot IPodmioty.ZnajdzMojaFirme() => this;
        Podmiot IPodmiot.Dane => baza.MojaFirma;
    }
}
