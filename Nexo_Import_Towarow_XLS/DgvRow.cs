using System;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Grid row for a product. Quantities are in the unit of the order unless the name says the
    /// base unit.
    /// </summary>
    public class DgvRowAsortyment
    {
        public int Id { get; set; }
        public string Symbol { get; set; }
        public string Nazwa { get; set; }

        public decimal IloscZamowiona { get; set; }
        public string IloscZamowionaJm { get; set; }

        public decimal IloscZamowiona_PrzeliczonaDoPodstJm { get; set; }
        public string IloscZamowiona_PodstJmSymbol { get; set; }

        public decimal IloscNaStanie { get; set; }

        public decimal IloscBrakujaca
        {
            // Negative means a shortfall: on hand 3, ordered 5 gives -2.
            get { return IloscNaStanie - IloscZamowiona; }
        }

        public decimal PobierzIloscPrzeliczona()
        {
            decimal ilosc = IloscZamowiona_PrzeliczonaDoPodstJm;
            // A zero conversion with a positive order, or no base unit symbol, falls back to the
            // unconverted quantity, e.g. 0 and 5 gives 5; a zero order stays 0.
            if ((ilosc == 0 && IloscZamowiona > 0) || string.IsNullOrWhiteSpace(IloscZamowiona_PodstJmSymbol))
                ilosc = IloscZamowiona;

            return ilosc;
        }

        public string PobierzJmPodst()
        {
            string jm = IloscZamowiona_PodstJmSymbol;
            // Paired with PobierzIloscPrzeliczona: when no base unit symbol exists, or the quantity
            // was not converted, the order unit is returned so the quantity and unit stay consistent.
            if (string.IsNullOrWhiteSpace(jm) || (IloscZamowiona_PrzeliczonaDoPodstJm == 0 && IloscZamowiona > 0))
                jm = IloscZamowionaJm;

            return jm;
        }
    }

    /// <summary>
    /// Grid row for a document; Zaznaczony holds the checkbox state of the row.
    /// </summary>
    public class DgvRowDokument
    {
        public bool Zaznaczony { get; set; }
        public int Id { get; set; }
        public DateTime DataWystawienia { get; set; }
        public string Numer { get; set; }
        public string Kontrahent { get; set; }
        public decimal Wartosc { get; set; }
    }

}
