using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Atrapy;
using Nexo_Import_Towarow_XLS;
using Xunit;

namespace Nexo.Tests
{
    /// <summary>
    /// Dostosowywacz2.Dostosuj as StartWindow's worker calls it, reading the company's manifest and
    /// packages from the SQL Server stand-in into the program's folder.
    /// </summary>
    public class Dostosowywacz2Tests : IDisposable
    {
        /// <summary>
        /// Files are unpacked into the folder of the assembly under test, so the checks and the
        /// clean-up look there.
        /// </summary>
        private static readonly string folder = Path.GetDirectoryName(typeof(Dostosowywacz2).Assembly.Location);
        private readonly SerwerSql serwer = new SerwerSql();
        private readonly DataTable pakiety;
        private readonly List<string> postep = new List<string>();
        /// <summary>
        /// 300 KB of random bytes round-trip through a zip entry. The exact byte compare at the
        /// first test checks that the whole file was written.
        /// </summary>
        private readonly byte[] duzyPlik = new byte[300 * 1024];

        public Dostosowywacz2Tests()
        {
            // A fixed seed makes the content the same on every run.
            new Random(7).NextBytes(duzyPlik);
            pakiety = serwer.Tabela("InsERT_Launcher", "InsLauncher", "Packages");
            pakiety.Columns.Add("Name", typeof(string));
            pakiety.Columns.Add("VersionMajor", typeof(int));
            pakiety.Columns.Add("VersionMinor", typeof(int));
            pakiety.Columns.Add("VersionBuild", typeof(int));
            pakiety.Columns.Add("VersionRevision", typeof(int));
            pakiety.Columns.Add("Contents", typeof(byte[]));
            // Two Sfera versions exist, and the manifest asks for 52.1.7.0. The first test
            // therefore expects "sfera" and not "stara sfera", which shows the version is matched.
            pakiety.Rows.Add("Sfera", 52, 1, 7, 0, Zip("dostosowanie_sfera/sfera.dll", "sfera"));
            pakiety.Rows.Add("Sfera", 51, 0, 1, 0, Zip("dostosowanie_sfera/sfera.dll", "stara sfera"));
            pakiety.Rows.Add("Duzy", 52, 1, 7, 0, Zip("dostosowanie_duzy.bin", duzyPlik));
            // The entry name climbs out of the target folder with ../, and the second test expects
            // it to be refused.
            pakiety.Rows.Add("Zly", 52, 1, 7, 0, Zip("../dostosowanie_poza.txt", "poza"));
            Podmiot("Nexo_Firma", "Sfera", "Duzy");
            Podmiot("Nexo_Zly", "Zly", "Sfera");
            Podmiot("Nexo_Pusty");
            Podmiot("Nexo_ZlyWlasny", "Sfera");
            // A second own package, with revision 2, whose entry leads out of the folder. The test
            // expects it reported while the revision-1 file still unpacks.
            serwer.Tabela("Nexo_ZlyWlasny", "InsLauncher", "Packages").Rows.Add(Zip("../dostosowanie_poza.txt", "poza"), 2);
            Podmiot("Nexo_BezBinariow", "Sfera");
            // Without the VersionRevision column the query for the company's own packages fails,
            // which is the error the Nexo_BezBinariow run expects.
            serwer.Tabela("Nexo_BezBinariow", "InsLauncher", "Packages").Columns.Remove("VersionRevision");
            // Each progress report is recorded as index/total. A clean Nexo_Firma run is expected
            // to report "1/1" three times.
            Dostosowywacz2.OnPostepPrac = (idx, suma, opis) => postep.Add(idx + "/" + suma);
        }

        public void Dispose()
        {
            serwer.Dispose();
            foreach (string plik in Directory.GetFiles(folder, "dostosowanie_*").Concat(Directory.GetFiles(folder, "*.zip")))
                File.Delete(plik);
            if (Directory.Exists(Path.Combine(folder, "dostosowanie_sfera")))
                Directory.Delete(Path.Combine(folder, "dostosowanie_sfera"), true);
        }

        /// <summary>
        /// Builds a one-entry zip in memory. The archive must be disposed before ToArray so its
        /// central directory is written. ToArray still works on the MemoryStream after the archive
        /// closes it.
        /// </summary>
        private static byte[] Zip(string nazwa, object zawartosc)
        {
            var strumien = new MemoryStream();
            using (var archiwum = new ZipArchive(strumien, ZipArchiveMode.Create))
            using (var wpis = archiwum.CreateEntry(nazwa).Open())
            {
                // Content is either raw bytes or a string stored as UTF-8.
                byte[] bajty = zawartosc as byte[] ?? System.Text.Encoding.UTF8.GetBytes((string)zawartosc);
                wpis.Write(bajty, 0, bajty.Length);
            }
            return strumien.ToArray();
        }

        /// <summary>
        /// A company whose manifest names the launcher packages, version 52.1.7.0, and whose own
        /// package holds one file named after it.
        /// </summary>
        private void Podmiot(string nazwa, params string[] nazwyPakietow)
        {
            var produkty = serwer.Tabela(nazwa, "InsLauncher", "InstalledProducts");
            produkty.Columns.Add("DeploymentManifest", typeof(string));
            produkty.Rows.Add("<DeploymentManifest ProductName=\"Subiekt\" DeploymentName=\"" + nazwa + "\"><AdditionalPackages>" +
                string.Concat(nazwyPakietow.Select(p => "<AdditionalPackage Name=\"" + p + "\" VersionMajor=\"52\" VersionMinor=\"1\" VersionBuild=\"7\" VersionRevision=\"0\" />")) +
                "</AdditionalPackages></DeploymentManifest>");
            var wlasne = serwer.Tabela(nazwa, "InsLauncher", "Packages");
            wlasne.Columns.Add("Contents", typeof(byte[]));
            wlasne.Columns.Add("VersionRevision", typeof(int));
            // The own package's file is named after the company and holds the company name, so
            // each run can be identified by its file.
            wlasne.Rows.Add(Zip("dostosowanie_" + nazwa + ".txt", nazwa), 1);
        }

        private void Dostosuj(string podmiot)
        {
            Dostosowywacz2.Dostosuj("Nexo_Import_Towarow_XLS", podmiot, "127.0.0.1," + serwer.Port, "sa", "haslo", false);
        }

        private static string Plik(string nazwa)
        {
            return Path.Combine(folder, nazwa);
        }

        [Fact]
        public void Dostosuj_RozpakowujePakietyZManifestuIPakietPodmiotu()
        {
            Dostosuj("Nexo_Firma");

            Assert.Equal("", Dostosowywacz2.BladDostosowywania);
            Assert.Equal("", Dostosowywacz2.BledyPobierania);
            Assert.Equal("sfera", File.ReadAllText(Plik("dostosowanie_sfera/sfera.dll")));
            Assert.Equal(duzyPlik, File.ReadAllBytes(Plik("dostosowanie_duzy.bin")));
            Assert.Equal("Nexo_Firma", File.ReadAllText(Plik("dostosowanie_Nexo_Firma.txt")));
            // No .zip is expected to be left in the folder after unpacking.
            Assert.Equal(new[] { "1/1", "1/1", "1/1" }, postep);
            Assert.Empty(Directory.GetFiles(folder, "*.zip"));
        }

        [Fact]
        public void Dostosuj_ZglaszaBledy_APotemCzystyPrzebiegIchNiePowtarza()
        {
            // All runs share static error fields. The final Nexo_Firma run checks that a clean run
            // empties both of them.
            Dostosuj("");
            Assert.Equal("Podana nazwa podmiotu jest pusta", Dostosowywacz2.BladDostosowywania);

            Dostosuj("Nexo_Brak");
            Assert.StartsWith("Błąd podczas pobierania DeploymentManifest podmiotu.", Dostosowywacz2.BladDostosowywania);
            Assert.Contains("Nexo_Brak", Dostosowywacz2.BladDostosowywania);

            Dostosuj("Nexo_Pusty");
            Assert.Equal("DeploymentManifest nie zawiera żadnych danych o pakietach nexo", Dostosowywacz2.BladDostosowywania);

            // The package leading out of the folder is reported; the others still unpack.
            Dostosuj("Nexo_Zly");
            Assert.Equal("", Dostosowywacz2.BladDostosowywania);
            // BledyPobierania lists each failed package on its own line, as "\n" + name + ": ".
            Assert.StartsWith("\nZly: ", Dostosowywacz2.BledyPobierania);
            Assert.Contains("../dostosowanie_poza.txt wychodzi poza folder modułu", Dostosowywacz2.BledyPobierania);
            Assert.False(File.Exists(Path.Combine(folder, "../dostosowanie_poza.txt")));
            Assert.Equal("sfera", File.ReadAllText(Plik("dostosowanie_sfera/sfera.dll")));
            Assert.True(File.Exists(Plik("dostosowanie_Nexo_Zly.txt")));

            // The company's own packages: one that leads out of the folder, and a query that fails.
            Dostosuj("Nexo_ZlyWlasny");
            Assert.Contains("Nie udało się rozpakować pakietu binariów Nexo_ZlyWlasny_", Dostosowywacz2.BledyPobierania);
            Assert.True(File.Exists(Plik("dostosowanie_Nexo_ZlyWlasny.txt")));
            Dostosuj("Nexo_BezBinariow");
            Assert.StartsWith("\nNexo_BezBinariow: Błąd pobierania pakietu", Dostosowywacz2.BledyPobierania);

            Dostosuj("Nexo_Firma");
            Assert.Equal("", Dostosowywacz2.BladDostosowywania);
            Assert.Equal("", Dostosowywacz2.BledyPobierania);
        }
    }
}
