/*
 * Supplies the two name lists Dostosowywacz uses. One holds files kept in the application folder
 * during deletion; the other holds files whose delete or copy failures are not recorded.
 */
using System.Collections.Generic;

namespace Nexo_Import_Towarow_XLS
{
    public static class ListaDostosowywacza
    {
        private static List<string> ListaNazw = new List<string>();
        private static List<string> ListaNazwPomijanych = new List<string>();
        /// <summary>
        /// Each call replaces the stored list with a new one. Some names derive from nazwaProgramu:
        /// for Import the kept names include Import.exe, Import.exe.config and Import.vshost.exe.
        /// Entries are bare file names compared exactly with FileInfo.Name.
        /// </summary>
        public static List<string> PobierzListe(string nazwaProgramu)
        {
            ListaNazw = new List<string>();
            ListaNazw.Add("ApiNexoDodatki.dll");
            ListaNazw.Add("ApiNexoDodatki.pdb");
            ListaNazw.Add("EPPlus.xml");
            ListaNazw.Add("EPPlus.dll");
            ListaNazw.Add("GenericParsing.dll");
            ListaNazw.Add("ikonka2.ico");
            ListaNazw.Add(nazwaProgramu + ".exe");
            ListaNazw.Add(nazwaProgramu + ".pdb");
            ListaNazw.Add(nazwaProgramu + ".exe.config");
            ListaNazw.Add(nazwaProgramu + ".vshost.exe");
            ListaNazw.Add(nazwaProgramu + ".vshost.exe.config");
            ListaNazw.Add("System.Data.SqlServerCe.dll");
            ListaNazw.Add("unins000.dat");
            ListaNazw.Add("unins000.exe");
            ListaNazw.Add("ERPnexo.dll");
            ListaNazw.Add("ERPnexo.pdb");
            ListaNazw.Add("CzytaczMS_Allegro.dll");
            ListaNazw.Add("CzytaczMS_Allegro.pdb");
            ListaNazw.Add("UstawieniaImportu.dll");
            ListaNazw.Add("UstawieniaImportu.pdb");
            ListaNazw.Add("PreEncjeERP.dll");
            ListaNazw.Add("PreEncjeERP.pdb");

            return ListaNazw;
        }

        /// <summary>
        /// Each call returns a fresh list. A failure on one of these names leaves nieUsunietyPlik
        /// and nieSkopiowanyPlik unchanged.
        /// </summary>
        public static List<string> PobierzListePomijajBlad()
        {
            ListaNazwPomijanych = new List<string>();
            ListaNazwPomijanych.Add("d3dcompiler_47.dll");
            ListaNazwPomijanych.Add("d3dcompiler_43.dll");

            return ListaNazwPomijanych;
        }
    }
}
