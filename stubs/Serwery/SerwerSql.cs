// Stand-in for SQL Server (see README.md): a small TDS 7.4 server on 127.0.0.1 that the framework's
// own System.Data.SqlClient logs into and queries. Not SQL Server: it answers pre-login without
// encryption, takes any SQL login, and serves tables kept in memory and filled by the caller, for
// the query forms this program's SQL uses: SELECT columns FROM [db].[schema].[table], optionally
// WHERE col=@p AND ..., optionally ORDER BY col; sent as a batch or through sp_executesql with
// nvarchar parameters. Columns may be int, nvarchar (sent as nvarchar(max)) or varbinary(max).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Atrapy
{
    public class SerwerSql : SerwerTcp
    {
        private static readonly byte[] Sortowanie = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly Regex Zapytanie = new Regex(@"^\s*SELECT\s+(?<kolumny>.+?)\s+FROM\s+" + Nazwa("baza") + @"\." + Nazwa("schemat") + @"\." + Nazwa("tabela") +
            @"(?:\s+WHERE\s+(?<warunki>.+?))?(?:\s+ORDER\s+BY\s+" + Nazwa("porzadek") + @")?\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Warunek = new Regex(@"^\s*" + Nazwa("kolumna") + @"\s*=\s*@(?<parametr>\w+)\s*$");

        private readonly Dictionary<string, DataTable> tabele = new Dictionary<string, DataTable>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The table [baza].[schemat].[tabela], made empty on first use; the caller adds its columns
        /// and rows.
        /// </summary>
        public DataTable Tabela(string baza, string schemat, string tabela)
        {
            lock (tabele)
            {
                string klucz = baza + "." + schemat + "." + tabela;
                if (!tabele.ContainsKey(klucz))
                    tabele[klucz] = new DataTable(tabela);
                return tabele[klucz];
            }
        }

        private static string Nazwa(string grupa)
        {
            return "(?<" + grupa + @">\[(?:[^\]]|\]\])*\]|[\w$#]+)";
        }

        private static string BezNawiasow(string nazwa)
        {
            return nazwa.StartsWith("[") ? nazwa.Substring(1, nazwa.Length - 2).Replace("]]", "]") : nazwa;
        }

        protected override void Obsluz(TcpClient klient)
        {
            int rozmiarPakietu = 4096;
            using (klient)
            using (NetworkStream strumien = klient.GetStream())
            {
                try
                {
                    byte typ;
                    byte[] dane;
                    while ((dane = CzytajWiadomosc(strumien, out typ)) != null)
                    {
                        var odpowiedz = new MemoryStream();
                        var w = new BinaryWriter(odpowiedz);
                        try
                        {
                            // Pre-login: version 16.0.4000, encryption not supported, no instance, no MARS.
                            if (typ == 0x12)
                                w.Write(new byte[] { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF, 16, 0, 0x0F, 0xA0, 0, 0, 0x02, 0, 0 });
                            else if (typ == 0x10)
                                rozmiarPakietu = Zaloguj(dane, w);
                            else if (typ == 0x01)
                                Wykonaj(Encoding.Unicode.GetString(dane, BitConverter.ToInt32(dane, 0), dane.Length - BitConverter.ToInt32(dane, 0)), new Dictionary<string, string>(), w);
                            else if (typ == 0x03)
                                WykonajRpc(dane, w);
                            else // attention: acknowledged
                                Zakoncz(w, 0x20, 0, 0);
                        }
                        catch (BladSql blad)
                        {
                            // ERROR token (number, state, class 16, text, server "atrapa") and DONE_ERROR.
                            odpowiedz.SetLength(0);
                            w.Write((byte)0xAA);
                            w.Write((ushort)(4 + 1 + 1 + 2 + blad.Message.Length * 2 + 1 + 12 + 1 + 4));
                            w.Write(blad.Numer);
                            // Every error goes out with state 1 and severity 16, where SQL Server
                            // sends each error's own values, such as severity 15 for the syntax
                            // error 102.
                            w.Write((byte)1);
                            w.Write((byte)16);
                            w.Write((ushort)blad.Message.Length);
                            w.Write(Encoding.Unicode.GetBytes(blad.Message));
                            Tekst(w, "atrapa");
                            w.Write((byte)0);
                            w.Write(1);
                            Zakoncz(w, 0x02, 0, 0);
                        }
                        Wyslij(strumien, odpowiedz.ToArray(), rozmiarPakietu);
                    }
                }
                catch (IOException) { }
            }
        }

        private static byte[] CzytajWiadomosc(Stream strumien, out byte typ)
        {
            var wiadomosc = new MemoryStream();
            typ = 0;
            while (true)
            {
                byte[] naglowek = Czytaj(strumien, 8);
                if (naglowek == null)
                    return null;
                typ = naglowek[0];
                byte[] tresc = Czytaj(strumien, ((naglowek[2] << 8) | naglowek[3]) - 8);
                if (tresc == null)
                    return null;
                wiadomosc.Write(tresc, 0, tresc.Length);
                if ((naglowek[1] & 1) != 0)
                    return wiadomosc.ToArray();
            }
        }

        private static byte[] Czytaj(Stream strumien, int ile)
        {
            var bufor = new byte[ile];
            for (int przeczytano = 0, n; przeczytano < ile; przeczytano += n)
                if ((n = strumien.Read(bufor, przeczytano, ile - przeczytano)) <= 0)
                    return null;
            return bufor;
        }

        /// <summary>
        /// Sends one reply message, split into packets of the negotiated size.
        /// </summary>
        private static void Wyslij(Stream strumien, byte[] dane, int rozmiarPakietu)
        {
            byte numer = 1;
            int pozycja = 0;
            do
            {
                int ile = Math.Min(rozmiarPakietu - 8, dane.Length - pozycja);
                var pakiet = new byte[ile + 8];
                pakiet[0] = 0x04;
                pakiet[1] = (byte)(pozycja + ile == dane.Length ? 1 : 0);
                pakiet[2] = (byte)((ile + 8) >> 8);
                pakiet[3] = (byte)(ile + 8);
                // Every packet carries the same fixed session id on every connection, whereas SQL
                // Server gives each connection its own.
                pakiet[5] = 0x33;
                pakiet[6] = numer++;
                Buffer.BlockCopy(dane, pozycja, pakiet, 8, ile);
                strumien.Write(pakiet, 0, pakiet.Length);
                pozycja += ile;
            }
            while (pozycja < dane.Length);
        }

        /// <summary>
        /// Answers LOGIN7 with the database, collation and packet size, and LOGINACK; returns the
        /// packet size the client asked for.
        /// </summary>
        private static int Zaloguj(byte[] dane, BinaryWriter w)
        {
            int rozmiarPakietu = BitConverter.ToInt32(dane, 8);
            string baza = Encoding.Unicode.GetString(dane, BitConverter.ToUInt16(dane, 68), BitConverter.ToUInt16(dane, 70) * 2);
            // Any database named in LOGIN7 is acknowledged as the current one without a check,
            // whereas SQL Server fails the login when that database does not exist or cannot be
            // opened.
            ZmianaSrodowiska(w, 1, baza == "" ? "master" : baza, "master");
            // Collation change: SQL_Latin1_General_CP1_CI_AS.
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)5);
            w.Write(Sortowanie);
            w.Write((byte)0);
            // The packet size the client asks for is accepted as it is, with no range check,
            // unlike SQL Server, which keeps the packet size within fixed bounds.
            ZmianaSrodowiska(w, 4, rozmiarPakietu.ToString(CultureInfo.InvariantCulture), "4096");
            // LOGINACK: T-SQL, TDS 7.4, program name and version 16.0.4000.
            const string program = "Atrapa SQL Server";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0, 0, 4 });
            Tekst(w, program);
            w.Write(new byte[] { 16, 0, 0x0F, 0xA0 });
            Zakoncz(w, 0, 0, 0);
            return rozmiarPakietu;
        }

        /// <summary>
        /// sp_executesql: the statement, the parameter declarations, then the parameters, all
        /// nvarchar of up to 4000 characters.
        /// </summary>
        private void WykonajRpc(byte[] dane, BinaryWriter w)
        {
            int p = BitConverter.ToInt32(dane, 0);
            int dlugoscNazwy = BitConverter.ToUInt16(dane, p);
            // The procedure name or id is skipped without being read, so any RPC request runs as
            // sp_executesql, whereas SQL Server runs the procedure that the request names.
            p += 2 + (dlugoscNazwy == 0xFFFF ? 2 : dlugoscNazwy * 2) + 2;
            var wartosci = new List<string>();
            var parametry = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            while (p < dane.Length)
            {
                string nazwa = Encoding.Unicode.GetString(dane, p + 1, dane[p] * 2);
                p += 1 + dane[p] * 2 + 1;
                // Any other parameter type, nvarchar(max) included, ends in error 8016 here, where
                // SQL Server would accept it.
                if (dane[p] != 0xE7 || BitConverter.ToUInt16(dane, p + 1) == 0xFFFF)
                    throw new BladSql(8016, "Parameter " + nazwa + " has a type that this server does not take.");
                int dlugosc = BitConverter.ToUInt16(dane, p + 1 + 2 + 5);
                string wartosc = dlugosc == 0xFFFF ? null : Encoding.Unicode.GetString(dane, p + 1 + 2 + 5 + 2, dlugosc);
                p += 1 + 2 + 5 + 2 + (dlugosc == 0xFFFF ? 0 : dlugosc);
                wartosci.Add(wartosc);
                if (wartosci.Count > 2)
                    parametry[nazwa.TrimStart('@')] = wartosc;
            }
            Wykonaj(wartosci[0], parametry, w);
        }

        private void Wykonaj(string sql, Dictionary<string, string> parametry, BinaryWriter w)
        {
            Match zapytanie = Zapytanie.Match(sql);
            if (!zapytanie.Success)
                throw new BladSql(102, "Incorrect syntax: this server takes only SELECT columns FROM [db].[schema].[table] [WHERE col=@p AND ...] [ORDER BY col].");
            string baza = BezNawiasow(zapytanie.Groups["baza"].Value);
            string klucz = baza + "." + BezNawiasow(zapytanie.Groups["schemat"].Value) + "." + BezNawiasow(zapytanie.Groups["tabela"].Value);
            DataTable tabela;
            lock (tabele)
            {
                // A database exists here only once Tabela has made at least one of its tables,
                // unlike SQL Server, where a database with no tables still exists.
                if (!tabele.Keys.Any(k => k.StartsWith(baza + ".", StringComparison.OrdinalIgnoreCase)))
                    throw new BladSql(911, "Database '" + baza + "' does not exist. Make sure that the name is entered correctly.");
                if (!tabele.TryGetValue(klucz, out tabela))
                    throw new BladSql(208, "Invalid object name '" + klucz + "'.");
            }
            List<DataColumn> kolumny = zapytanie.Groups["kolumny"].Value.Split(',').Select(k => Kolumna(tabela, k.Trim())).ToList();
            IEnumerable<DataRow> wiersze = tabela.Rows.Cast<DataRow>();
            if (zapytanie.Groups["warunki"].Success)
            {
                foreach (string tekst in Regex.Split(zapytanie.Groups["warunki"].Value, @"\s+AND\s+", RegexOptions.IgnoreCase))
                {
                    Match warunek = Warunek.Match(tekst);
                    if (!warunek.Success)
                        throw new BladSql(102, "Incorrect syntax near '" + tekst.Trim() + "'.");
                    DataColumn kolumna = Kolumna(tabela, warunek.Groups["kolumna"].Value);
                    string wartosc;
                    if (!parametry.TryGetValue(warunek.Groups["parametr"].Value, out wartosc))
                        throw new BladSql(137, "Must declare the scalar variable \"@" + warunek.Groups["parametr"].Value + "\".");
                    // As in SQL, a NULL on either side matches no row.
                    wiersze = wiersze.Where(r => wartosc != null && !(r[kolumna] is DBNull) &&
                        string.Equals(Convert.ToString(r[kolumna], CultureInfo.InvariantCulture), wartosc, StringComparison.OrdinalIgnoreCase));
                }
            }
            if (zapytanie.Groups["porzadek"].Success)
            {
                DataColumn kolumna = Kolumna(tabela, zapytanie.Groups["porzadek"].Value);
                wiersze = wiersze.OrderBy(r => r[kolumna] is DBNull ? null : r[kolumna]);
            }

            // COLMETADATA: int as INTN(4); varbinary(max) and nvarchar(max) as PLP.
            w.Write((byte)0x81);
            w.Write((ushort)kolumny.Count);
            foreach (DataColumn kolumna in kolumny)
            {
                w.Write(0);
                w.Write((ushort)1);
                if (kolumna.DataType == typeof(int))
                    w.Write(new byte[] { 0x26, 4 });
                else if (kolumna.DataType == typeof(byte[]))
                    w.Write(new byte[] { 0xA5, 0xFF, 0xFF });
                else if (kolumna.DataType == typeof(string))
                {
                    w.Write(new byte[] { 0xE7, 0xFF, 0xFF });
                    w.Write(Sortowanie);
                }
                else
                    throw new BladSql(8016, "Column " + kolumna.ColumnName + " has a type that this server does not send.");
                Tekst(w, kolumna.ColumnName);
            }
            int liczba = 0;
            foreach (DataRow wiersz in wiersze)
            {
                w.Write((byte)0xD1);
                foreach (DataColumn kolumna in kolumny)
                {
                    object wartosc = wiersz[kolumna];
                    if (kolumna.DataType == typeof(int) && wartosc is DBNull)
                        w.Write((byte)0);
                    else if (kolumna.DataType == typeof(int))
                    {
                        w.Write((byte)4);
                        w.Write((int)wartosc);
                    }
                    else if (wartosc is DBNull)
                        w.Write(ulong.MaxValue);
                    else
                    {
                        // PLP: the whole length, one chunk, and the zero terminator.
                        byte[] bajty = wartosc as byte[] ?? Encoding.Unicode.GetBytes((string)wartosc);
                        w.Write((ulong)bajty.Length);
                        if (bajty.Length > 0)
                        {
                            w.Write(bajty.Length);
                            w.Write(bajty);
                        }
                        w.Write(0);
                    }
                }
                liczba++;
            }
            Zakoncz(w, 0x10, 0xC1, liczba);
        }

        private static DataColumn Kolumna(DataTable tabela, string nazwa)
        {
            DataColumn kolumna = tabela.Columns[BezNawiasow(nazwa)];
            if (kolumna == null)
                throw new BladSql(207, "Invalid column name '" + BezNawiasow(nazwa) + "'.");
            return kolumna;
        }

        private static void Tekst(BinaryWriter w, string tekst)
        {
            w.Write((byte)tekst.Length);
            w.Write(Encoding.Unicode.GetBytes(tekst));
        }

        private static void ZmianaSrodowiska(BinaryWriter w, byte typ, string nowa, string stara)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + 1 + nowa.Length * 2 + 1 + stara.Length * 2));
            w.Write(typ);
            Tekst(w, nowa);
            Tekst(w, stara);
        }

        private static void Zakoncz(BinaryWriter w, ushort status, ushort polecenie, long wiersze)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write(polecenie);
            w.Write(wiersze);
        }

        private class BladSql : Exception
        {
            public int Numer { get; }

            public BladSql(int numer, string tekst) : base(tekst)
            {
                Numer = numer;
            }
        }
    }
}
