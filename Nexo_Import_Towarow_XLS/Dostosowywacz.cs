/*
 * Replaces the files in the application's own folder with the SDK binaries of the named podmiot
 * database. Dostosuj stores the connection settings, and then ZaladujSDK does the work in order.
 * It reads the deployment name from SQL Server, builds the source folder from the
 * registry-configured deployments directory, and checks that folder and its Version.txt. It then
 * deletes the app folder's files with UsunSDK and copies the deployment's Binaries tree in with
 * DirectoryCopy. Everything is static, so the connection, the name lists and the result strings
 * are shared across calls, and OnPostepPrac receives per-file progress.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;

namespace Nexo_Import_Towarow_XLS
{
    public static class Dostosowywacz
    {
        /// <summary>
        /// Shared across calls: Dostosuj sets DataSource and then either integrated security or
        /// user and password, and sqlConn takes its connection string from here.
        /// </summary>
        static SqlConnectionStringBuilder serverConnBuilder = new SqlConnectionStringBuilder();
        /// <summary>
        /// Opened only inside PobierzDeploymentName, and closed there again before it returns or
        /// rethrows.
        /// </summary>
        static SqlConnection sqlConn = new SqlConnection();
        static string NazwaPodmiotu = "";

        /// <summary>
        /// Name of a file UsunSDK could not delete that is not on the skip list; with several
        /// failures only the last one remains.
        /// </summary>
        public static string nieUsunietyPlik = "";
        /// <summary>
        /// Target path of a file or subfolder DirectoryCopy could not copy; each new failure
        /// overwrites the previous one.
        /// </summary>
        public static string nieSkopiowanyPlik = "";
        /// <summary>
        /// Message of the exception Dostosuj caught; an empty string after Dostosuj means no
        /// exception reached it.
        /// </summary>
        public static string BladDostosowywania = "";
        /// <summary>
        /// Compared by exact string equality with the whole text of Version.txt, including any
        /// trailing newline; it starts empty and nothing in this class assigns it, so it must be
        /// set before Dostosuj.
        /// </summary>
        public static string PorzadanaWersja = "";
        //delegaty i zdarzenia
        public delegate void PostepPrac(int idx, int suma, string opisOperacji = null);
        /// <summary>
        /// Called directly with the zero-based index of the file in the current folder listing,
        /// that listing's count and a description, so a handler must be attached before Dostosuj
        /// runs.
        /// </summary>
        public static PostepPrac OnPostepPrac;

        /// <summary>
        /// Matched with List.Contains against bare file names, so comparison is exact and
        /// case-sensitive.
        /// </summary>
        private static List<string> NieUsuwajLista, PomijajBledyLista;


        /// <summary>
        /// The defaults point at a local named instance with the sa login. connAutentykacja true
        /// selects Windows authentication and leaves user and password unused. No exception leaves
        /// this method; the caller reads BladDostosowywania, nieUsunietyPlik and nieSkopiowanyPlik
        /// afterwards.
        /// </summary>
        public static void Dostosuj(string nazwaAplikacji, string nazwaPodmiotu, string connSerwer = @"localhost\insertnexo", 
                                    string connUzytkownik = "sa", string connHaslo = "", bool connAutentykacja = false)
        {
            // Rebuilt on every call, so the kept names follow the nazwaAplikacji given now.
            NieUsuwajLista = ListaDostosowywacza.PobierzListe(nazwaAplikacji);
            PomijajBledyLista = ListaDostosowywacza.PobierzListePomijajBlad();
            // Cleared so that results from an earlier run do not carry over into this one.
            nieUsunietyPlik = "";
            nieSkopiowanyPlik = "";
            BladDostosowywania = "";
            try
            {
                NazwaPodmiotu = nazwaPodmiotu;
                serverConnBuilder.DataSource = connSerwer;

                if (connAutentykacja)
                {
                    serverConnBuilder.IntegratedSecurity = true;
                }
                else
                {
                    serverConnBuilder.IntegratedSecurity = false;
                    serverConnBuilder.UserID = connUzytkownik;
                    serverConnBuilder.Password = connHaslo;
                }

                sqlConn.ConnectionString = serverConnBuilder.ConnectionString;

                // ZaladujSDK deletes the old files only after the company's SDK folder and version
                // pass their checks, so a failed check leaves the folder as it was.
                ZaladujSDK();
            }
            catch(Exception ex)
            {
                BladDostosowywania = ex.Message;
            }
        }


        /// <summary>
        /// Deletes every file directly in the executable's folder whose name is not in
        /// NieUsuwajLista; subfolders stay. A failure on one file is recorded and the loop goes on;
        /// only errors outside the per-file try, such as listing the folder, are rethrown with the
        /// advice text.
        /// </summary>
        private static void UsunSDK()
        {
            try
            {
                var pathAplikacjiExe = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                // Ends every other process running under this process's name, so other instances
                // of the program stop holding files in the folder before deletion.
                foreach (Process proc in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName))
                {
                    if (proc.Id != Process.GetCurrentProcess().Id)
                    {
                        proc.Kill();
                    }
                }


                DirectoryInfo di = new DirectoryInfo(pathAplikacjiExe);
                DirectoryInfo[] diArray = di.GetDirectories();
                FileInfo[] fiArray = di.GetFiles();

                int fiArrayCount = fiArray.Count();
                int fiIDX = 0;

                foreach (FileInfo fi in fiArray)
                {
                    if (!(NieUsuwajLista.Contains(fi.Name)))
                    {
                        try
                        {
                            // The read-only flag is cleared first because FileInfo.Delete throws
                            // on a read-only file.
                            if (fi.IsReadOnly)
                                fi.IsReadOnly = false;
                            fi.Delete();
                            // Reported only after a successful delete, while fiIDX also counts
                            // kept and failed files. With 10 files of which the first 3 are kept,
                            // the first report is index 3 of 10.
                            OnPostepPrac(fiIDX, fiArrayCount, "Usuwanie " + fi.Name);
                        }
                        catch (Exception ex)
                        {
                            // Failures on names in PomijajBledyLista are ignored and never reach
                            // nieUsunietyPlik.
                            if (!(PomijajBledyLista.Contains(fi.Name)))
                            {
                                nieUsunietyPlik = fi.Name;
                            }
                        }
                    }
                    fiIDX++;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Nie można dostosować, ponieważ nie można usunąć: \n\n" + ex.Message + "\nSpróbuj zamknąć program i po ponownym uruchomieniu od razu uruchomić Dostosowywanie lub usunąć ten plik ręcznie z katalogu instalacyjnego tego programu.");
            }

        }

        /// <summary>
        /// Throws on every failure, and Dostosuj catches it. A null deployment name leads to the
        /// message asking for the podmiot name and connection parameters; it comes from an empty
        /// podmiot or from a query with no rows.
        /// </summary>
        private static void ZaladujSDK()
        {
            string pathFolderDeploySDKwBazie = PobierzDeploymentName(NazwaPodmiotu);

            if (pathFolderDeploySDKwBazie != null)
            {
                var pathBinarek = PobierzPathBinarek();
                
                // Path.Combine discards LocalApplicationData when pathBinarek is rooted. An
                // absolute DeploymentsDirectory is therefore used as it stands, while the default
                // relative path lands under the user's local application data. For example,
                // registry value D:\Dep and deployment X give D:\Dep\Nexo\X\Binaries.
                string sourceDir = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    pathBinarek,
                    pathFolderDeploySDKwBazie,
                    "Binaries");
                var pathAplikacjiExe = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string targetDir = pathAplikacjiExe;
                try
                {
                    if (!Directory.Exists(sourceDir))
                    {
                        throw new Exception("Folder SDK tego podmiotu nie istnieje na tym stanowisku. Uruchom ten podmiot nexo na tym komputerze przed dostosowaniem.");
                    }
                    var WersjaSDKtamtejsza = WersjaSDKLokalnie(sourceDir);
                    // When Version.txt is missing or unreadable the value is brak informacji,
                    // which fails this check unless PorzadanaWersja holds that same text.
                    if (WersjaSDKtamtejsza != PorzadanaWersja)
                    {
                        throw new Exception("Na dysku komputera znajdują się pliki tego podmiotu w wersji: \"" + WersjaSDKtamtejsza + "\". Aby móc dostosować program należy uruchomić najpierw ten podmiot, aby pobrały się aktualne pliki na dysk tego komputera. Dopiero wtedy dostosowywanie będzie możliwe.");
                    }

                    UsunSDK();

                    // A second pass ends any instance started since UsunSDK ran, so none holds
                    // target files during the copy.
                    foreach (Process proc in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName))
                    {
                        if (proc.Id != Process.GetCurrentProcess().Id)
                        {
                            proc.Kill();
                        }
                    }

                    DirectoryCopy(sourceDir, targetDir, true);
                }
                catch (Exception ex)
                {
                    // Other instances are also stopped on failure before the error is wrapped and
                    // passed up to Dostosuj.
                    foreach (Process proc in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName))
                    {
                        if (proc.Id != Process.GetCurrentProcess().Id)
                        {
                            proc.Kill();
                        }
                    }
                    throw new Exception("Nie można dostosować, ponieważ: \n\n" + ex.Message);
                }

            }
            else
            {
                throw new Exception("Podaj nazwę podmiotu i przetestowane parametry do połączenia z serwerem");
            }
        }
        /// <summary>
        /// Reads DeploymentsDirectory first under HKLM SOFTWARE\InsERT\InsERT nexo and then under
        /// the WOW6432Node key; when both hold a non-blank value, the second wins. A found value
        /// gets a trailing backslash and Nexo\ appended. Registry errors are swallowed, and the
        /// value found so far stays.
        /// </summary>
        private static string PobierzPathBinarek()
        {
            // Relative fallback used when neither registry value is present; it is later combined
            // under LocalApplicationData.
            string ret = @"InsERT\Deployments\Nexo\";
            try
            {
                try
                {
                    using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\InsERT\InsERT nexo"))
                    {
                        if (regKey != null)
                        {
                            var regValue = regKey.GetValue("DeploymentsDirectory");

                            if (regValue != null)
                            {
                                var directory = regValue.ToString();

                                if (!string.IsNullOrWhiteSpace(directory))
                                {
                                    ret = directory;
                                    if (!ret.EndsWith(@"\"))
                                        ret += @"\";
                                    ret += @"Nexo\";
                                }
                            }
                        }
                    }
                }
                catch(Exception)
                {
                }

                try
                {
                    using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\InsERT\InsERT nexo"))
                    {
                        if (regKey != null)
                        {
                            var regValue = regKey.GetValue("DeploymentsDirectory");

                            if (regValue != null)
                            {
                                var directory = regValue.ToString();

                                if (!string.IsNullOrWhiteSpace(directory))
                                {
                                    ret = directory;
                                    if (!ret.EndsWith(@"\"))
                                        ret += @"\";
                                    ret += @"Nexo\";
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

            }
            catch (Exception)
            {
            }

            // Guarantees a trailing backslash, so Path.Combine treats the result as a folder.
            if (!ret.EndsWith(@"\"))
                ret += @"\";

            return ret;
        }
        private static string PobierzDeploymentName(string podmiot)
        {
            string deploymentName = null;
            if (podmiot != "")
            {
                // The podmiot is the database name, quoted as a bracketed identifier with each ]
                // doubled, so a]b becomes [a]]b]; null is treated as an empty name.
                string sqlString = "select DeploymentName from [" + (podmiot ?? "").Replace("]", "]]") + "].[InsLauncher].[InstalledProducts]";
                try
                {
                    if (sqlConn.State == ConnectionState.Closed)
                        sqlConn.Open();
                    SqlDataAdapter adapter = new SqlDataAdapter(new SqlCommand(sqlString, sqlConn));
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    // With several rows the last row's DeploymentName is kept; with no rows the
                    // result stays null.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        deploymentName = dt.Rows[i]["DeploymentName"].ToString();
                    }
                    adapter.Dispose();
                }
                catch(Exception ex)
                {

                    if (sqlConn.State == ConnectionState.Open)
                        sqlConn.Close();
                    throw new Exception("Nie można pobrać nazwy wdrożenia nexo.\n\n" + ex.Message);
                }
                finally
                {
                    // Closed on every outcome, so each call opens the shared connection afresh.
                    if (sqlConn.State == ConnectionState.Open)
                        sqlConn.Close();
                }
            }
            return deploymentName;
        }

        private static void KopiujZawartoscFolderow(string sourceDir, string targetDir)
        {
            Directory.CreateDirectory(targetDir);

            foreach (var file in Directory.GetFiles(sourceDir))
            {
                File.Copy(file, System.IO.Path.Combine(targetDir, System.IO.Path.GetFileName(file)), true);
            }

            foreach (var directory in Directory.GetDirectories(sourceDir))
            {
                DirectoryInfo d = new DirectoryInfo(directory);
                DirectorySecurity ds = d.GetAccessControl();
                // Remove access rule
                ds.RemoveAccessRuleAll(new FileSystemAccessRule("Administrator", FileSystemRights.FullControl, AccessControlType.Allow));
                // Write new permissions to the directory
                Directory.SetAccessControl(directory, ds);
                string d2 = System.IO.Path.Combine(targetDir, System.IO.Path.GetFileName(d.FullName));
                File.Copy(d.FullName, d2, true);
            }
        }
        /// <summary>
        /// Recursively copies sourceDirName into destDirName, overwriting existing files. A file
        /// error is recorded as its target path unless the name is on the skip list; a failing
        /// subfolder records its target path whether or not it is on the list. Progress indexes
        /// restart at 0 in each folder.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            FileInfo[] files = dir.GetFiles();


            int fiArrayCount = files.Count();
            int fiIDX = 0;


            foreach (FileInfo file in files)
            {
                string temppath = "";
                try
                {
                    temppath = System.IO.Path.Combine(destDirName, file.Name);
                    file.CopyTo(temppath, true);
                    // Reported only after a successful copy; fiIDX still advances for failed
                    // files.
                    OnPostepPrac(fiIDX, fiArrayCount, "Kopiowanie " + file.Name);
                }
                catch (Exception ex)
                {
                    if (!(PomijajBledyLista.Contains(file.Name)))
                    {
                        nieSkopiowanyPlik = temppath;
                    }
                }
                fiIDX++;
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = System.IO.Path.Combine(destDirName, subdir.Name);

                    try
                    {
                        DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                    }
                    catch (Exception ex)
                    {
                        nieSkopiowanyPlik = temppath;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the full text of Version.txt inside folderSDK. It returns brak informacji when
        /// the file is missing or reading throws.
        /// </summary>
        private static string WersjaSDKLokalnie(string folderSDK)
        {
            try
            {
                if (File.Exists(folderSDK + @"//Version.txt"))
                {
                    return File.ReadAllText(folderSDK + @"//Version.txt"); 

                }
                return @"brak informacji";
            }
            catch(Exception ex)
            {
                return @"brak informacji";
            }
        }
    }
}
