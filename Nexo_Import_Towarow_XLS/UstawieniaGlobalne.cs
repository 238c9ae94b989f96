/*
 * Holds the add-on's global state and helpers: the version and add-on descriptor, the key the user
 * typed in, a license check and a way to restart the program with administrator rights.
 * CzyWaznaLicencja gets the descriptor from Pobierz_DaneDodatku, asks the license API for the
 * record of the given tax number and compares that record with PodanyKlucz, so PodanyKlucz must be
 * set before the check. ElevateApp relaunches the entry assembly through RunAsElevated with the
 * argument that App startup looks for, then closes the current instance.
 */
using ApiNexoDodatki;
using System.Security;
using System.Security.Principal;
using System.Diagnostics;
using System.Windows;
using System.Reflection;
using System.Threading;

namespace Nexo_Import_Towarow_XLS
{
    public static  class UstawieniaGlobalne
    {
        public static string Wersja = "1.0.2";
        public static string[] InfoOWersji;
        public static string PromoLink = "http://www.dodatki-erp.example/promo_launcher/nexo.php?dodatek=imp_tw_nexo";
        public static string LinkPobierz = "https://www.dodatki-erp.example/moduly/nexo/wyliczanie_surowcow_z_zm.html#pobieranie";
        public static string LinkKup = "https://www.dodatki-erp.example/moduly/nexo/wyliczanie_surowcow_z_zm.html#kup";
        /// <summary>
        /// Key typed in by the user; CzyWaznaLicencja accepts a license only when the stored key
        /// equals this value exactly, case included.
        /// </summary>
        public static string PodanyKlucz = "";
        static DaneProgramu DaneDodatku = new DaneProgramu(); // Przechowuje Dane dodatku
        /// <summary>
        /// Refills the one shared static instance and returns it, so every caller gets the same
        /// object.
        /// </summary>
        public static DaneProgramu Pobierz_DaneDodatku()
        {
            DaneDodatku.Symbol = "genZestSurZM_NEXO";
            DaneDodatku.Wersja = Wersja;                                                                           //[3.17.4] wersja oprogramowania, Określaj ją następująco: AA.BB.CC (Np: "4.2.15").
            DaneDodatku.Nazwa = "Subiekt nexo - Generator Zestawienia Surowców z ZM";
            return DaneDodatku;                                                          //[3.0.0] Zwraca dane dodatku
        }
        /// <summary>
        /// Returns true only when the license record has a non-empty key equal to PodanyKlucz, a
        /// WaznaDo not earlier than the record's own DataDzis, and is not blocked; "demo" and any
        /// exception, such as a failed API call, give false.
        /// </summary>
        public static bool CzyWaznaLicencja(string nip)
        {
            bool licencja = false;
            try
            {
                if (nip != "demo")
                {
                    DaneProgramu DaneDodatku = UstawieniaGlobalne.Pobierz_DaneDodatku(); //[3.17.5] Sprawdzenie, czy licencja klienta jest ważna.
                    if (DaneDodatku != null) // jeżeli poprawnie wczytano dane aktualnego dodatku, to:
                    {
                        Licencja lic = ApiZenrilor.PobierzLicencje(nip, DaneDodatku.Symbol); //[3.17.5]
                        if (lic.Klucz != null && lic.Klucz != "" && lic.Klucz == PodanyKlucz && lic.WaznaDo >= lic.DataDzis) //[3.17.5] Sprawdzanie wymagań licencji
                        {
                            if (!lic.Zablokowana)//[3.17.5]
                            {
                                licencja = true;
                            }
                            else
                            {
                                licencja = false;
                            }
                        }
                    }
                }
            }
            catch { }
            return licencja;
        }

        public static bool IsAdministrator()
        {
            return (new WindowsPrincipal(WindowsIdentity.GetCurrent()))
                    .IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static void ElevateApp()
        {
            RunAsElevated(Assembly.GetEntryAssembly().Location, "dostosuj");
            Thread.Sleep(1000);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Output is redirected only when the shell is not used, because redirection requires
        /// UseShellExecute to be false.
        /// </summary>
        static Process RunAsElevated(string path, string args = "", bool UseShellExecute = true)
        {
            return Process.Start(new ProcessStartInfo(path)
            {
                UseShellExecute = UseShellExecute,
                Verb = "runas",
                Arguments = args,
                RedirectStandardError = !UseShellExecute,
                RedirectStandardOutput = !UseShellExecute
            });
        }
    }
}
