/*
 * Brings local nexo binaries up to the version installed on a SQL Server by copying stored
 * packages into the folder of the running assembly. Dostosuj configures the shared connection and
 * reads the podmiot's DeploymentManifest. PobierzPakiety then fetches each listed package by name
 * and version from the launcher database, writes it to a temporary zip and extracts it, and
 * afterwards does the same for every package in the podmiot's own Packages table. All methods
 * share one static SqlConnection, opening it when closed and closing it when done, so runs must
 * not overlap. Per-package failures collect in BledyPobierania, whole-run failures in
 * BladDostosowywania.
 */
using System;
using System.Collections.Generic;
using Nexo_Import_Towarow_XLS;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using System.Xml.Serialization;

using System.IO;
using System.IO.Compression;
using System.Data.SqlClient;
using System.Data;

namespace Nexo_Import_Towarow_XLS
{
    public static class Dostosowywacz2
    {
        /// <summary>
        /// ExtractZip calls this with the number of entries handled so far and the entry count of
        /// the current archive; it does not pass opisOperacji.
        /// </summary>
        public delegate void PostepPrac(int idx, int suma, string opisOperacji = null);
        /// <summary>
        /// Assigned by the caller; ExtractZip invokes it directly once per processed entry.
        /// </summary>
        public static PostepPrac OnPostepPrac;

        static SqlConnectionStringBuilder serverConnBuilder = new SqlConnectionStringBuilder();
        /// <summary>
        /// One connection shared by every method; each opens it only when closed and closes it in
        /// finally, so it is closed between calls.
        /// </summary>
        static SqlConnection sqlConn = new SqlConnection();

        private static List<string> NieUsuwajLista;
        /// <summary>
        /// Substrings of exception messages: an extraction error whose message contains any of them
        /// is skipped. Loaded at the start of each Dostosuj.
        /// </summary>
        private static List<string> PomijajBledyLista;

        /// <summary>
        /// Names the podmiot database for PobierzBinarkiPodmiotu and its temporary zip file.
        /// </summary>
        static string NazwaPodmiotu = "";

        /// <summary>
        /// Newline-separated "name: message" entries, one for each package whose download or
        /// extraction failed.
        /// </summary>
        public static string BledyPobierania = "";
        /// <summary>
        /// Set when Dostosuj aborts as a whole; Dostosuj clears it, and BledyPobierania, when it
        /// starts.
        /// </summary>
        public static string BladDostosowywania = "";
        public static string PorzadanaWersja = "";

        /// <summary>
        /// Dostosowuje nexo do najnowszej wersji na serwerze
        /// </summary>
        public static void Dostosuj
            (
            string nazwaAplikacji,
            string nazwaPodmiotu,
            string connSerwer = @"localhost\insertnexo",
            string connUzytkownik = "sa",
            string connHaslo = "",
            bool connAutentykacja = false
            )
        {
            BladDostosowywania = "";
            BledyPobierania = "";
            try
            {
                // If loading the list throws, nothing else runs and only the message lands in
                // BladDostosowywania.
                PomijajBledyLista = ListaDostosowywacza.PobierzListePomijajBlad();

                NazwaPodmiotu = nazwaPodmiotu;

                // No InitialCatalog is set; every query names its database explicitly in a
                // three-part name.
                serverConnBuilder.DataSource = connSerwer;

                if (connAutentykacja)
                    serverConnBuilder.IntegratedSecurity = true;
                else
                {
                    serverConnBuilder.IntegratedSecurity = false;
                    serverConnBuilder.UserID = connUzytkownik;
                    serverConnBuilder.Password = connHaslo;
                }
             
                // SqlConnection rejects a new connection string while open, which is why every
                // method closes the connection in finally.
                sqlConn.ConnectionString = serverConnBuilder.ConnectionString;

                
                // The manifest must be read first, since its package list decides what
                // PobierzPakiety fetches.
                var dep = PobierzDeploymentManifest(nazwaPodmiotu);
                PobierzPakiety(dep);
            }
            catch (Exception ex)
            {
                // Only failures that escape PobierzPakiety arrive here, such as a missing manifest
                // or an empty package list; single-package failures are already caught there.
                BladDostosowywania = ex.Message;
            }
        }

        private static DeploymentManifestXML PobierzDeploymentManifest(string podmiot)
        {
            DeploymentManifestXML dep = null;

            if (string.IsNullOrWhiteSpace(podmiot))
                throw new Exception("Podana nazwa podmiotu jest pusta");

            // The podmiot name is used as a database name; doubling "]" keeps it one bracketed
            // identifier, e.g. a]b becomes [a]]b].
            string qs = "SELECT DeploymentManifest FROM [" + podmiot.Replace("]", "]]") + "].[InsLauncher].[InstalledProducts]";

            try
            {
                if (sqlConn.State == ConnectionState.Closed)
                    sqlConn.Open();

                using (var comm = new SqlCommand(qs, sqlConn))
                using (var dataReader = comm.ExecuteReader())
                {
                    // If there are several rows, the last one wins; if there are none, dep stays
                    // null and PobierzPakiety reports that there are no packages.
                    while (dataReader.Read())
                    {
                        // A new serializer is built for each row read.
                        XmlSerializer serializer = new XmlSerializer(typeof(DeploymentManifestXML));

                        // An empty manifest cell throws and aborts the whole read, even if other
                        // rows exist.
                        string depStr = dataReader["DeploymentManifest"]?.ToString();
                        if (string.IsNullOrWhiteSpace(depStr))
                            throw new Exception("DeploymentManifest tego podmiotu jest pusty");

                        using (var reader = new System.IO.StringReader(depStr))
                        {
                            dep = (DeploymentManifestXML)serializer.Deserialize(reader);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                // The error is rethrown with a prefix; Dostosuj keeps only its message.
                throw new Exception("Błąd podczas pobierania DeploymentManifest podmiotu.\n\n" + ex.Message);
            }
            finally
            {
                if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
            }

            // Null when the table had no rows.
            return dep;
        }

        /// <summary>
        /// Pobiera paczki z bazy i rozpakowuje je
        /// </summary>
        /// <param name="manifest">XML manifestu z bazy</param>
        private static void PobierzPakiety(DeploymentManifestXML manifest)
        {
            // A missing manifest or one with no packages is an error, so the podmiot binaries
            // below are not fetched either.
            if (manifest?.AdditionalPackages == null || manifest.AdditionalPackages?.AdditionalPackage == null || manifest.AdditionalPackages?.AdditionalPackage?.Count == 0)
                throw new Exception("DeploymentManifest nie zawiera żadnych danych o pakietach nexo");

            BledyPobierania = "";
            // Target folder is the directory of the executing assembly; zips are written and
            // extracted there.
            string pathModulu = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            
            // Later packages overwrite files of earlier ones, so order matters. Sorting is
            // textual: revisions "9" and "10" extract "10" first and "9" last.
            var pakietyNexo = manifest.AdditionalPackages.AdditionalPackage
                 .OrderBy(x => x.VersionRevision)
                 .ThenBy(x => x.Name)
                 .ToList();


            // A failing package is recorded and the loop moves on to the next one.
            foreach (var pN in pakietyNexo)
            {
                try
                {
                    PobierzPakiet(pN, pathModulu);
                }
                catch(Exception ex)
                {
                    BledyPobierania += "\n" + pN?.Name + ": " + ex.Message;
                }
            }

            //  Pobranie binariów podmiotu
            try
            {
                // Runs even when some nexo packages failed above.
                PobierzBinarkiPodmiotu(pathModulu);
            }
            catch (Exception ex)
            {
                BledyPobierania += "\n" + NazwaPodmiotu + ": " + ex.Message;
            }
        }

        /// <summary>
        /// Pobiera i rozpakowuje zip z SQL
        /// </summary>
        private static void PobierzPakiet(AdditionalPackage pakietNexo, string pathModulu)
        {
            // Nameless entries are skipped without any error.
            if (string.IsNullOrWhiteSpace(pakietNexo?.Name))
                return;

            try
            {
                if (sqlConn.State == ConnectionState.Closed)
                    sqlConn.Open();

                // The revision is filtered too, so only the revision the manifest names is
                // extracted.
                string sql = @"SELECT [Contents]
                                          FROM [InsERT_Launcher].[InsLauncher].[Packages]
                                          WHERE Name=@Name AND VersionMajor=@VersionMajor AND VersionMinor=@VersionMinor AND VersionBuild=@VersionBuild AND VersionRevision=@VersionRevision";

                using (var comm = new SqlCommand(sql, sqlConn))
                {
                    // Null version parts become DBNull. Under the default ANSI_NULLS setting, "=
                    // NULL" matches no row, so such a package writes nothing and reports nothing.
                    comm.Parameters.AddWithValue("@Name", pakietNexo.Name);
                    comm.Parameters.AddWithValue("@VersionMajor", (object)pakietNexo.VersionMajor ?? DBNull.Value);
                    comm.Parameters.AddWithValue("@VersionMinor", (object)pakietNexo.VersionMinor ?? DBNull.Value);
                    comm.Parameters.AddWithValue("@VersionBuild", (object)pakietNexo.VersionBuild ?? DBNull.Value);
                    comm.Parameters.AddWithValue("@VersionRevision", (object)pakietNexo.VersionRevision ?? DBNull.Value);

                    // SequentialAccess streams Contents instead of buffering the whole row, so
                    // GetBytes must read with rising offsets, as the loop below does.
                    using (var dataReader = comm.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        while (dataReader.Read())
                        {
                            // The name leaves out the revision; FileMode.Create below overwrites
                            // any file already there.
                            string fileTempName = Path.Combine(pathModulu, pakietNexo.Name + "_" + pakietNexo.VersionMajor + "_" + pakietNexo.VersionMinor + "_" + pakietNexo.VersionBuild + ".zip");

                            long startIndex = 0;
                            const int chunkSize = 1024 * 100; // 100 kB 

                            byte[] buffer = new byte[chunkSize];
                            using (FileStream fs = new FileStream(fileTempName, FileMode.Create))
                            using (BinaryWriter bw = new BinaryWriter(fs))
                            {
                                startIndex = 0;
                                // GetBytes returns the bytes actually read. For 256000 bytes it
                                // returns 102400, 102400, then 51200, which ends the loop; for an
                                // exact multiple of the chunk size, the last read returns 0.
                                long dataIndex = dataReader.GetBytes(0, startIndex, buffer, 0, chunkSize);

                                while (dataIndex == chunkSize)
                                {
                                    bw.Write(buffer);
                                    bw.Flush();
                                    startIndex += chunkSize;
                                    dataIndex = dataReader.GetBytes(0, startIndex, buffer, 0, chunkSize);
                                }

                                bw.Write(buffer, 0, (int)dataIndex); // Write the remaining buffer. 
                                bw.Flush();
                            }

                            try
                            {
                                // Extraction starts only after the using blocks have closed the
                                // file, so the zip is complete and unlocked.
                                ExtractZip(fileTempName, pathModulu);
                            }
                            catch(Exception ex)
                            {
                                // Adds the package identity; the outer catch prefixes the message
                                // again, and PobierzPakiety records it.
                                throw new Exception("Nie udało się rozpakować pakietu " + pakietNexo.Name + "_" + pakietNexo.VersionMajor + "_" + pakietNexo.VersionMinor + "_" + pakietNexo.VersionBuild + ": " + ex.Message);
                            }

                            //  Usuwa plik zip
                            try
                            {
                                // If deletion fails, the zip stays in the module folder and the
                                // error is ignored.
                                File.Delete(fileTempName);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                throw new Exception("Błąd pobierania pakietu\n\n" + ex.Message);
            }
            finally
            {
                if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
            }
        }
       
        /// <summary>
        /// Pobiera binaria podmiotu z bazy i rozpakowuje je
        /// </summary>
        private static void PobierzBinarkiPodmiotu(string pathModulu)
        {
            // Extraction errors accumulate here so the remaining rows are still processed.
            string blad = "";
            try
            {
                if (sqlConn.State == ConnectionState.Closed)
                    sqlConn.Open();

                // Takes every package of the podmiot's own Packages table, with no name or version
                // filter, unlike PobierzPakiet.
                string sql = @"SELECT [Contents] FROM [" + NazwaPodmiotu?.Replace("]", "]]") + @"].[InsLauncher].[Packages] ORDER BY VersionRevision";
                using (var comm = new SqlCommand(sql, sqlConn))
                using (var dataReader = comm.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    while (dataReader.Read())
                    {
                        // Every row reuses this one name; each zip is extracted and deleted before
                        // the next row overwrites it.
                        string fileTempName = Path.Combine(pathModulu, NazwaPodmiotu + "_.zip");

                        long startIndex = 0;
                        const int chunkSize = 1024 * 100; // 100 kB 

                        byte[] buffer = new byte[chunkSize];
                        using (FileStream fs = new FileStream(fileTempName, FileMode.Create))
                        using (BinaryWriter bw = new BinaryWriter(fs))
                        {
                            startIndex = 0;
                            long dataIndex = dataReader.GetBytes(0, startIndex, buffer, 0, chunkSize);

                            while (dataIndex == chunkSize)
                            {
                                bw.Write(buffer);
                                bw.Flush();
                                startIndex += chunkSize;
                                dataIndex = dataReader.GetBytes(0, startIndex, buffer, 0, chunkSize);
                            }

                            bw.Write(buffer, 0, (int)dataIndex); // Write the remaining buffer. 
                            bw.Flush();
                        }

                        try
                        {
                            ExtractZip(fileTempName, pathModulu);
                        }
                        catch (Exception ex)
                        {
                            blad += "\nNie udało się rozpakować pakietu binariów " + NazwaPodmiotu + "_: " + ex.Message;
                        }

                        //  Usuwa plik zip
                        try
                        {
                            File.Delete(fileTempName);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // The collected extraction errors are thrown once every row has been processed.
                if (!string.IsNullOrWhiteSpace(blad))
                    throw new Exception(blad);
            }
            catch (Exception ex)
            {
                if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                // Both extraction errors collected above and read failures leave here with the
                // same prefix.
                throw new Exception("Błąd pobierania pakietu\n\n" + ex.Message);                
            }
            finally
            {
                if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
            }

        }


        /// <summary>
        /// Extracts every non-empty entry of the zip under modulePath, overwriting existing files
        /// and reporting progress through OnPostepPrac.
        /// </summary>
        private static void ExtractZip(string zipPath, string modulePath)
        {
            using (var archive = System.IO.Compression.ZipFile.Open(zipPath, ZipArchiveMode.Read))
            {
                int idx = 0;
                // Counts every entry, including the skipped zero-length ones. With 10 entries of
                // which 2 are empty, the last report is 8 of 10.
                int sum = archive.Entries.Count;

                string basePath = Path.GetFullPath(modulePath);
                // The trailing separator stops the prefix test from accepting a sibling folder,
                // e.g. C:\app2 for base C:\app.
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    basePath += Path.DirectorySeparatorChar;

                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Directory entries and empty files are both zero length, so neither is
                    // created nor counted in progress.
                    if (entry.Length == 0)
                        continue;

                    string destinationPath = Path.GetFullPath(Path.Combine(modulePath, entry.FullName));
                    // GetFullPath resolves "..", so an entry like ../x.dll lands outside and is
                    // rejected here. This throw sits outside the try below, so it aborts the
                    // archive regardless of PomijajBledyLista.
                    if (!destinationPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                        throw new Exception("Błąd podczas rozpakowywania pliku: ścieżka " + entry.FullName + " wychodzi poza folder modułu");

                    try
                    {
                        //  Tylko jak nie jest folderem, to zapisuje
                        if (Path.GetFileName(destinationPath).Length != 0)
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                            // The true argument overwrites an existing file.
                            entry.ExtractToFile(destinationPath, true);
                        }
                        OnPostepPrac(++idx, sum);

                    }
                    catch (Exception ex)
                    {
                        // Matching is by substring. A skipped error also skips the progress report
                        // for that entry.
                        if (!PomijajBledyLista.Any(x => ex.Message.Contains(x)))
                            throw new Exception("Błąd podczas rozpakowywania pliku: " + ex.Message);
                    }
                }
            }
        }
    }

}
