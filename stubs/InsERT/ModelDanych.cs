// Stand-in for the host ERP's SDK: the data model this program reads, and the business-object and
// validation interfaces that Rozszerzenia names. Not the vendor's code: plain classes that a
// caller fills, with only the members this program uses.
using System.Collections.Generic;
using System.Linq;

namespace InsERT.Moria.ModelDanych
{
    public class JednostkaMiary
    {
        public string Symbol { get; set; }
    }

    public class JednostkaMiaryAsortymentu
    {
        public JednostkaMiary JednostkaMiary { get; set; }
        /// <summary>
        /// How many base units one of this unit holds; 1 for the base unit.
        /// </summary>
        public decimal Przelicznik { get; set; } = 1;

        public decimal PrzeliczIloscNaJednostke(decimal ilosc, JednostkaMiaryAsortymentu jednostka)
        {
            return ilosc * Przelicznik / jednostka.Przelicznik;
        }
    }

    public class RodzajAsortymentu
    {
        public int Id { get; set; }
        public string Nazwa { get; set; }
    }

    public class StanMagazynowy
    {
        public decimal IloscDostepna { get; set; }
    }

    public class Asortyment
    {
        public int Id { get; set; }
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public RodzajAsortymentu Rodzaj { get; set; }
        public JednostkaMiaryAsortymentu PodstawowaJednostkaMiaryAsortymentu { get; set; }
        public List<SkladnikKompletu> SkladnikiKompletu { get; } = new List<SkladnikKompletu>();
        public List<StanMagazynowy> StanyMagazynowe { get; } = new List<StanMagazynowy>();
    }

    public class SkladnikKompletu
    {
        public Asortyment Skladnik { get; set; }
        public decimal Ilosc { get; set; }
        public JednostkaMiaryAsortymentu JednostkaMiaryAsortymentu { get; set; }
    }

    public class AsortymentWybrany
    {
        public Asortyment Asortyment { get; set; }
        public string Symbol => Asortyment.Symbol;
        public string Nazwa => Asortyment.Nazwa;
    }

    public class PozycjaDokumentu
    {
        public AsortymentWybrany AsortymentWybrany { get; set; }
        public RodzajAsortymentu RodzajAsortymentu => AsortymentWybrany.Asortyment.Rodzaj;
        public JednostkaMiaryAsortymentu JednostkaMiaryAs { get; set; }
        public decimal Ilosc { get; set; }

        public decimal PodajIloscSumaryczna()
        {
            return Ilosc;
        }
    }

    public class NumerDokumentu
    {
        public string PelnaSygnatura { get; set; }
    }

    public class WartoscDokumentu
    {
        public decimal BruttoPoRabacie { get; set; }
    }

    public class Dokument
    {
        public int Id { get; set; }
        public System.DateTime DataWprowadzenia { get; set; }
        public int MagazynId { get; set; }
        public int StatusDokumentuId { get; set; }
        public NumerDokumentu NumerWewnetrzny { get; set; }
        public Podmiot Podmiot { get; set; }
        public WartoscDokumentu Wartosc { get; set; }
        public List<PozycjaDokumentu> Pozycje { get; } = new List<PozycjaDokumentu>();
    }

    public class Podmiot
    {
        public string NazwaSkrocona { get; set; }
        public string NIP { get; set; }
        public string NIPUE { get; set; }

        /// <summary>
        /// A ten-digit NIP as 123-456-78-90; any other value as it is.
        /// </summary>
        public string NIPSformatowany => NIP?.Length == 10 ? NIP.Substring(0, 3) + "-" + NIP.Substring(3, 3) + "-" + NIP.Substring(6, 2) + "-" + NIP.Substring(8) : NIP;
    }

    public class Magazyn
    {
        public int Id { get; set; }
        public string Symbol { get; set; }
        public bool MagazynGlowny { get; set; }
    }

    public class StatusDokumentu
    {
        public int Id { get; set; }
        public string Nazwa { get; set; }
    }
}

namespace InsERT.Mox.ObiektyBiznesowe
{
    public interface IObiektBiznesowy { }
}

namespace InsERT.Mox.BusinessObjects
{
    public interface IBusinessObject { }
    public interface IUnitOfWork { IEnumerable<object> Participants { get; } }
    public interface IGetUnitOfWork { IUnitOfWork UnitOfWork { get; } }
}

namespace InsERT.Mox.Validation
{
    public interface IDataError { }

    public interface ITypedDataErrorInfo
    {
        IEnumerable<IDataError> Errors { get; }
        IEnumerable<IGrouping<IDataError, string>> MemberErrors { get; }
    }

    public interface IInputValidationState { IEnumerable<ITypedDataErrorInfo> InvalidData { get; } }
}
