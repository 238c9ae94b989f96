/*
 * Static filter and sort settings shared across windows: a date range, warehouse and document
 * status filters, plus one direction flag each for date, number, counterparty and value.
 */
using System;

namespace Nexo_Import_Towarow_XLS
{
    public static class UstawieniaUI
    {
        public static DateTime Filtr_DataOd { get; set; }
        public static DateTime Filtr_DataDo { get; set; }
        public static AiT.Magazyn Filtr_Magazyn { get; set; }
        public static AiT.StatusDokumentu Filtr_Status { get; set; }

        public static bool DataAsc = true;
        public static bool NumerAsc = true;
        public static bool KontrahentAsc = true;
        public static bool WartoscAsc = true;
    }
}
