/*
 * Lets the user filter documents by date range, warehouse and status, tick some of them, and build
 * a summary of the items they contain. The constructor calls NexoHelper.UruchomSfere, fills the
 * warehouse and status lists and sets the range to the last seven days. A filter click copies the
 * controls into UstawieniaUI and starts workerDokLoader, whose result in dokumentyZM feeds the
 * grid. A generate click starts workerGenerator over the ticked rows, filling asortymentObliczony
 * and asortymentObliczonyWPodstJm, which the completion handler passes to ZestawienieWindow. Both
 * workers share the progress bar and status label, and the input controls stay disabled while
 * either one runs.
 */
namespace Nexo_Import_Towarow_XLS
{
    using ApiNexoDodatki;
    using InsERT.Mox.Core;
    using InsERT.Mox.ObiektyBiznesowe;
    using InsERT.Moria.Klienci;
    using InsERT.Moria.ModelDanych;
    using InsERT.Moria.Sfera;
    using Nexo_Import_Towarow_XLS.AiT;
    using OfficeOpenXml;
    using OfficeOpenXml.Style;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.OleDb;
    using System.Diagnostics;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using Magazyn = Nexo_Import_Towarow_XLS.AiT.Magazyn;
    using StatusDokumentu = Nexo_Import_Towarow_XLS.AiT.StatusDokumentu;

    public partial class MainWindow : Window
    {
        private OleDbConnection excelConn;
        /// <summary>
        /// When true, the first render shows a notice and the buy label, and the generator
        /// overwrites every summary row after the third with placeholder values.
        /// </summary>
        private bool demo;
        public bool bladSubiekta;
        private bool Wczytano;
        /// <summary>
        /// Set by the constructor when the published version is higher than the running one; while
        /// it is set, the error-report link shows a warning instead of opening its window.
        /// </summary>
        private bool czyJestNowszaWersja;
        /// <summary>
        /// Overwritten by the constructor argument. On first render outside demo mode its dashes
        /// are stripped before the check, and the report windows receive this field.
        /// </summary>
        private string nip = "demo";
        /// <summary>
        /// Replaced by workerDokLoader and reordered by header double-clicks. Its Zaznaczony flags,
        /// set in the grid or by the select-all labels, decide which documents the generator reads.
        /// </summary>
        public List<DgvRowDokument> dokumentyZM { get; set; } = new List<DgvRowDokument>();
        /// <summary>
        /// One row per pair of material Id and ordered unit, with the ordered quantities summed.
        /// </summary>
        public List<DgvRowAsortyment> asortymentObliczony { get; set; } = new List<DgvRowAsortyment>();
        /// <summary>
        /// One row per material Id, with quantities converted by PobierzIloscPrzeliczona and the
        /// unit taken from PobierzJmPodst.
        /// </summary>
        public List<DgvRowAsortyment> asortymentObliczonyWPodstJm { get; set; } = new List<DgvRowAsortyment>();
        private BackgroundWorker workerDokLoader = new BackgroundWorker();
        private BackgroundWorker workerGenerator = new BackgroundWorker();
        /// <summary>
        /// Generator errors, each added as a newline-prefixed line; cleared before each run and
        /// shown afterwards when not blank. An exception outside the per-document loop replaces the
        /// whole text instead of adding to it.
        /// </summary>
        private string bledyGenerowania = "";

        public MainWindow(bool demo, string nip,
            string nazwaPodmiotu = "",
            string wersjaNexo = "")
        {
            // Must run first, because every later step writes to controls declared in the XAML.
            InitializeComponent();

            labelWersja.Text = "Wersja: " + UstawieniaGlobalne.Wersja;

            // Called before the status and warehouse lists below are loaded through NexoHelper.
            NexoHelper.UruchomSfere(DanePolaczeniaZeStartu.Serwer,
                DanePolaczeniaZeStartu.Baza,
                DanePolaczeniaZeStartu.LoginNexo,
                DanePolaczeniaZeStartu.HasloNexo,
                DanePolaczeniaZeStartu.Autentykacja,
                DanePolaczeniaZeStartu.BazaUser,
                DanePolaczeniaZeStartu.BazaPassword);

            this.demo = demo;
            this.nip = nip;

            // Both workers report progress and accept CancelAsync from the stop button, but only
            // the generator's loops check CancellationPending.
            workerDokLoader.DoWork += workerDokLoader_DoWork;
            workerDokLoader.RunWorkerCompleted += workerDokLoader_RunWorkerCompleted;
            workerDokLoader.ProgressChanged += workerDokLoader_ProgressChanged;
            workerDokLoader.WorkerReportsProgress = true;
            workerDokLoader.WorkerSupportsCancellation = true;

            workerGenerator.DoWork += workerGenerator_DoWork;
            workerGenerator.RunWorkerCompleted += workerGenerator_RunWorkerCompleted;
            workerGenerator.ProgressChanged += workerGenerator_ProgressChanged;
            workerGenerator.WorkerReportsProgress = true;
            workerGenerator.WorkerSupportsCancellation = true;

            //
            // Trzeba sprawdzić czy nie jest dostepna nowsza wersja programu
            //
            if (UstawieniaGlobalne.InfoOWersji != null)
                if (UstawieniaGlobalne.InfoOWersji[0] != null)
                {
                    try
                    {
                        // Compared segment by segment, so "1.10.0" is newer than "1.9.0"; a
                        // version that fails to parse leaves the label in its default colour.
                        Version wersja = Version.Parse(UstawieniaGlobalne.Wersja);
                        Version wersjaWWeb = Version.Parse(UstawieniaGlobalne.InfoOWersji[0]);

                        // A running version equal to the published one turns the label green.
                        if (wersjaWWeb == wersja)
                        {
                            labelWersja.Foreground = Brushes.DarkGreen;
                        }
                        else if (wersja < wersjaWWeb)
                        {
                            // An older running version turns the label red, appends the published
                            // version to it and sets the flag that blocks error reports.
                            labelWersja.Foreground = Brushes.DarkRed;
                            labelWersja.Text += " (jest już " + UstawieniaGlobalne.InfoOWersji[0] + ")";

                            czyJestNowszaWersja = true;
                        }
                    }
                    catch
                    {
                    }
                }


            try
            {
                // Appends the entity name and the nexo version passed in to the title set in XAML;
                // any exception leaves the title unchanged.
                this.Title = Title + " (" + nazwaPodmiotu + ", wersja: " + wersjaNexo + ")";
            }
            catch (Exception)
            {
            }

            List<StatusDokumentu> statusyDokZPM = NexoHelper.StatusyZPM();
            // SelectedValuePath is Id, but the filter reads IdNexo from the selected object
            // itself, and it skips status filtering when that value is 0 or less.
            comboBoxStatusDokumentu.ItemsSource = statusyDokZPM;
            comboBoxStatusDokumentu.DisplayMemberPath = "Nazwa";
            comboBoxStatusDokumentu.SelectedValuePath = "Id";
            comboBoxStatusDokumentu.SelectedIndex = 0;

            List<Magazyn> mag = NexoHelper.Magazyny();
            // Index 0 is selected by default; the filter applies a warehouse only when the
            // selected item's Id is greater than 0.
            comboBoxMagazyny.ItemsSource = mag;
            comboBoxMagazyny.DisplayMemberPath = "Symbol";
            comboBoxMagazyny.SelectedValuePath = "Id";
            comboBoxMagazyny.SelectedIndex = 0;

            // These dates are only the starting values; PobierzUstawieniaUI reads the pickers
            // again on each filter click.
            datePickerOd.SelectedDate = DateTime.Now.AddDays(-7);
            datePickerDo.SelectedDate = DateTime.Now;

            Wczytano = true;

            // Called without await. Its failures are caught inside it, so they never reach the
            // constructor.
            WyslijLog();
        }

        

        /// <summary>
        /// Outside demo mode the NIP is checked after the window is first drawn, and a mismatch
        /// ends the whole process with exit code 0.
        /// </summary>
        private void kreatorWindow_ContentRendered(object sender, EventArgs e)
        {
            if (demo)
            {
                System.Windows.MessageBox.Show("Program działa w wersji demo. \n\nTo znaczy, że informacje na zestawieniu będą ograniczone. \nJeśli chcesz skorzystać z pełnej funkcjonalności musisz zakupić licencję." , "Wersja demo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                kupLabel.Visibility = Visibility.Visible;
            }
            else
            {
                // Dashes are removed before the check, so 123-456-78-90 becomes 1234567890.
                nip = nip.Replace("-", "");
                if (!NexoHelper.CzyNipPoprawny(nip))
                {
                    System.Windows.MessageBox.Show("Podany NIP nie odpowiada numerowi NIP wybranego podmiotu w Subiekcie nexo. Sprawdź poprawność numeru NIP. \n\nAby skorzystaj z wersji demonstracyjnej wpisz \"demo\" w pola NIP i Klucz.", "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                    Environment.Exit(0);
                }
            }
            
        }

        /// <summary>
        /// Reports usage. It first tries the public IP from ApiZenrilor and falls back to the first
        /// IPv4 address of the local host, keeping "nie pobrano" if there is none. It then sends
        /// the add-on symbol, NIP, version, IP, host name and database name, and swallows any
        /// failure.
        /// </summary>
        private async void WyslijLog()
        {
            string publicIp = "nie pobrano";
            try
            {
                publicIp = ApiZenrilor.GetPublicIP();
            }
            catch
            {
                // Only reached when the public IP call throws; IPv6 addresses are skipped.
                IPAddress ip = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Where(
                                    adres => adres.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).FirstOrDefault();
                if (ip != null)
                {
                    publicIp = ip.ToString();
                }
            }

            try
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());

                string nazwaBazy = NexoHelper.sfera.PodajPolaczenie().Database;
                try
                {
                    IPodmioty mojaFirma = NexoHelper.sfera.PodajObiektTypu<IPodmioty>();
                    string nip = mojaFirma.ZnajdzMojaFirme().Dane.NIPSformatowany;
                    // A company NIP that differs from the entered one is appended without a space,
                    // so base Firma with NIP X is sent as Firma(X); a failed lookup sends the
                    // plain name.
                    if (nip != this.nip)
                        nazwaBazy += "(" + nip + ")";
                }
                catch { }

                ApiZenrilor.WyslijLog(UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol,
                                    nip,
                                    UstawieniaGlobalne.Wersja,
                                    publicIp,
                                    hostEntry.HostName,
                                    nazwaBazy);
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Ends the session, disposes the connection when one exists and exits the process, so
        /// closing this window always ends the program.
        /// </summary>
        private void kreatorWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            NexoHelper.ZakonczSfere();

            if (excelConn != null)
                excelConn.Dispose();

            Environment.Exit(0);
        }

        private void buttonFiltruj_Click(object sender, RoutedEventArgs e)
        {
            // Settings are copied even when a load is already running, but a new load starts only
            // when the loader is idle.
            PobierzUstawieniaUI();

            if (!workerDokLoader.IsBusy)
            {
                ZmienStanUI(false);
                workerDokLoader.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on a worker thread, so it reads filters from UstawieniaUI rather than from the
        /// controls; the grid receives the result only in RunWorkerCompleted.
        /// </summary>
        private void workerDokLoader_DoWork(object sender, DoWorkEventArgs e)
        {
            workerDokLoader.ReportProgress(0, "Wczytywanie dokumentów...");

            dokumentyZM = new List<DgvRowDokument>();

            // The end date counts as a whole day: the picker gives its midnight.
            DateTime dataDoWlacznie = UstawieniaUI.Filtr_DataDo.Date.AddDays(1);
            // The start bound is inclusive and keeps its time of day; a picker date is midnight,
            // while the fallback DateTime.Now.AddDays(-7) keeps the current time.
            var query = NexoHelper.zpmManager.Dane.Wszystkie()
                        .Where(x => x.DataWprowadzenia >= UstawieniaUI.Filtr_DataOd &&
                                x.DataWprowadzenia < dataDoWlacznie);

            // With nothing selected, ?. yields null and null > 0 is false, so no warehouse filter
            // is added; the status check below works the same way.
            if (UstawieniaUI.Filtr_Magazyn?.Id > 0)
                query = query.Where(x => x.MagazynId == UstawieniaUI.Filtr_Magazyn.Id);

            if (UstawieniaUI.Filtr_Status?.IdNexo > 0)
                query = query.Where(x => x.StatusDokumentuId == UstawieniaUI.Filtr_Status.IdNexo);

            // Newest first; rows from the same moment are ordered by full signature, descending.
            dokumentyZM = query
                    .OrderByDescending(x => x.DataWprowadzenia)
                    .ThenByDescending(x => x.NumerWewnetrzny.PelnaSygnatura)
                    .Select(x => new DgvRowDokument()
                    {
                        Id = x.Id,
                        DataWystawienia = x.DataWprowadzenia,
                        Kontrahent = x.Podmiot.NazwaSkrocona,
                        Numer = x.NumerWewnetrzny.PelnaSygnatura,
                        Wartosc = x.Wartosc.BruttoPoRabacie,
                        Zaznaczony = false
                    }).ToList();
        }

        /// <summary>
        /// Runs on the UI thread. Values outside 0 to 100 leave the bar unchanged, and a blank
        /// message keeps the previous label.
        /// </summary>
        private void workerDokLoader_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage >= 0 && e.ProgressPercentage <= 100)
            {
                progressBar.Value = e.ProgressPercentage;
            }

            string wiadomosc = e.UserState?.ToString();
            if (!string.IsNullOrWhiteSpace(wiadomosc))
                labelOpisPrac.Content = wiadomosc;
        }

        /// <summary>
        /// Clearing ItemsSource first forces the grid to re-read its rows even if the same list
        /// instance were assigned again.
        /// </summary>
        private void workerDokLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            labelOpisPrac.Content = "Zakończono";

            dgv.ItemsSource = null;
            dgv.ItemsSource = dokumentyZM;
            dgv.Refresh();

            ZmienStanUI(true);
        }

        private void buttonGeneruj_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while either worker runs, so generation never reads dokumentyZM while it is
            // being replaced.
            if (workerDokLoader.IsBusy || workerGenerator.IsBusy)
                return;

            // At least one ticked document is required; otherwise a warning is shown and no work
            // starts.
            if (this.dokumentyZM.Where(x => x.Zaznaczony).Count() == 0)
            {
                System.Windows.MessageBox.Show("Nie zaznaczono żadnego dokumentu", "Należy wybrać dokumenty", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            ZmienStanUI(false);

            bledyGenerowania = "";

            workerGenerator.RunWorkerAsync();            
        }

        /// <summary>
        /// Steps in order: read the items of each ticked document, fetch stock for every item row,
        /// group by material and unit, total per material in its base unit, then mask rows in demo
        /// mode. Cancelling cuts the loops short, but the later steps still run on whatever was
        /// collected.
        /// </summary>
        private void workerGenerator_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                workerGenerator.ReportProgress(0, "Wczytywanie dokumentów...");

                List<DgvRowAsortyment> asortymentWszystkieDok = new List<DgvRowAsortyment>();

                // A snapshot of the ticked rows, so later ticks in the grid do not change this
                // run.
                List<DgvRowDokument> zaznaczoneDokumenty = dokumentyZM.Where(x => x.Zaznaczony).ToList();

                for (int i = 0; i < zaznaczoneDokumenty.Count; i++)
                {
                    if (workerGenerator.CancellationPending)
                        break;

                    // For the second of four documents, LiczProcent(1, 4) gives 50.
                    workerGenerator.ReportProgress(LiczProcent(i, zaznaczoneDokumenty.Count), "Wczytywanie pozycji z " + zaznaczoneDokumenty[i].Numer);

                    try
                    {
                        // A document that fails is recorded in bledyGenerowania, and the loop
                        // moves on to the next one.
                        asortymentWszystkieDok.AddRange(NexoHelper.WczytajZM(zaznaczoneDokumenty[i].Id));
                    }
                    catch (Exception ex)
                    {
                        bledyGenerowania += "\nBłąd podczas wyliczania dokumentu [" + zaznaczoneDokumenty[i].Numer + "]: " + ex.Message;
                    }

                }

                for (int i = 0; i < asortymentWszystkieDok.Count; i++)
                {
                    if (workerGenerator.CancellationPending)
                        break;

                    workerGenerator.ReportProgress(LiczProcent(i, asortymentWszystkieDok.Count), "Pobieranie stanów asortymentów...");

                    // Called once per item row, so a material that appears in three documents is
                    // looked up three times.
                    asortymentWszystkieDok[i].IloscNaStanie = NexoHelper.PobierzStan(asortymentWszystkieDok[i].Id);
                }

                workerGenerator.ReportProgress(0, "Grupowanie listy pozycji...");

                // Rows are grouped by material and ordered unit together, so one material ordered
                // in two units gives two rows. Aggregate adds the quantities and keeps the stock. A
                // group with one row returns that row itself.
                asortymentObliczony = (from x in asortymentWszystkieDok
                                           group x by new { x.Id, x.IloscZamowionaJm } into g
                                           select g.Aggregate((r1, r2) => new DgvRowAsortyment()
                                           {
                                               Id = r1.Id,
                                               Nazwa = r1.Nazwa,
                                               Symbol = r1.Symbol,
                                               IloscZamowiona = r1.IloscZamowiona + r2.IloscZamowiona,
                                               IloscNaStanie = r1.IloscNaStanie,
                                               IloscZamowionaJm = r1.IloscZamowionaJm
                                           })).ToList();

                workerGenerator.ReportProgress(0, "Przeliczanie pozycji na liście...");

                // Each material Id keeps the first row it meets and adds later converted
                // quantities to it. For example, 2 boxes that convert to 20 pieces plus 5 pieces
                // give 25 pieces, with the stock taken from the first row.
                this.asortymentObliczonyWPodstJm = new List<DgvRowAsortyment>();
               
                foreach (DgvRowAsortyment poz in asortymentWszystkieDok)
                {
                    if (workerGenerator.CancellationPending)
                        break;

                    // A linear search of the list built so far, keyed on Id only, so different
                    // order units merge here.
                    DgvRowAsortyment poz2 = asortymentObliczonyWPodstJm.FirstOrDefault(x => x.Id == poz.Id);

                    if (poz2 != null)
                    {
                        poz2.IloscZamowiona += poz.PobierzIloscPrzeliczona();
                        continue;
                    }

                    asortymentObliczonyWPodstJm.Add(new DgvRowAsortyment()
                    {
                        Id = poz.Id,
                        IloscZamowiona = poz.PobierzIloscPrzeliczona(),
                        IloscZamowionaJm = poz.PobierzJmPodst(),
                        Symbol = poz.Symbol,
                        Nazwa = poz.Nazwa,
                        IloscNaStanie = poz.IloscNaStanie
                    });
                }
                
                /////// GENEROWANIE DEMO

                if (demo)
                {
                    // Starting at index 3 keeps the first three rows real; every later row gets
                    // placeholder text and zero stock.
                    for (int i = 3; i < asortymentObliczony.Count; i++)
                    {
                        if (workerGenerator.CancellationPending)
                            break;

                        workerGenerator.ReportProgress(LiczProcent(i, asortymentObliczony.Count), "Przeliczanie pozycji na liście...");

                        asortymentObliczony[i].Symbol = "demo";
                        asortymentObliczony[i].Nazwa = "demo";
                        asortymentObliczony[i].IloscZamowionaJm = "demo";
                        asortymentObliczony[i].IloscNaStanie = 0;
                    }

                    for (int i = 3; i < asortymentObliczonyWPodstJm.Count; i++)
                    {
                        if (workerGenerator.CancellationPending)
                            break;

                        workerGenerator.ReportProgress(LiczProcent(i, asortymentObliczonyWPodstJm.Count), "Przeliczanie pozycji na liście...");

                        asortymentObliczonyWPodstJm[i].Symbol = "demo";
                        asortymentObliczonyWPodstJm[i].Nazwa = "demo";
                        asortymentObliczonyWPodstJm[i].IloscZamowionaJm = "demo";
                        asortymentObliczonyWPodstJm[i].IloscNaStanie = 0;
                    }
                }
                
                /////// KONIEC GENEROWANIA DEMO
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-document loop, such as stock lookups, and
                // replaces any messages collected so far.
                bledyGenerowania = ex.Message;
            }
        }

        private void workerGenerator_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage >= 0 && e.ProgressPercentage <= 100)
            {
                progressBar.Value = e.ProgressPercentage;
            }

            string wiadomosc = e.UserState?.ToString();
            if (!string.IsNullOrWhiteSpace(wiadomosc))
                labelOpisPrac.Content = wiadomosc;
        }

        /// <summary>
        /// Re-enables the controls and shows any collected errors. It then always opens the summary
        /// dialog, even after a cancel or an error, with whatever the lists hold at that point.
        /// </summary>
        private void workerGenerator_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            labelOpisPrac.Content = "Zakończono";

            ZmienStanUI(true);

            if (!string.IsNullOrWhiteSpace(bledyGenerowania))
            {
                System.Windows.MessageBox.Show("Wystąpiły byłędy podczas generowania zestawienia:\n" + bledyGenerowania, "Wystąpiły błędy", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            ZestawienieWindow z = new ZestawienieWindow(asortymentObliczony, asortymentObliczonyWPodstJm);
            z.ShowDialog();
        }

        #region UI

        private void PobierzUstawieniaUI()
        {
            // Without a picked date the range falls back to the last seven days up to now, the
            // same as the constructor's defaults.
            UstawieniaUI.Filtr_DataOd = datePickerOd.SelectedDate.HasValue ? datePickerOd.SelectedDate.Value : DateTime.Now.AddDays(-7);
            UstawieniaUI.Filtr_DataDo = datePickerDo.SelectedDate.HasValue ? datePickerDo.SelectedDate.Value : DateTime.Now;
            // The as casts give null for an empty selection, which the loader treats as no filter.
            UstawieniaUI.Filtr_Magazyn = comboBoxMagazyny.SelectedItem as Magazyn;
            UstawieniaUI.Filtr_Status = comboBoxStatusDokumentu.SelectedItem as StatusDokumentu;
        }

        /// <summary>
        /// The stop button is not in this list, so it stays usable while the workers run.
        /// </summary>
        private void ZmienStanUI(bool stan)
        {
            comboBoxStatusDokumentu.IsEnabled = stan;
            comboBoxMagazyny.IsEnabled = stan;
            datePickerOd.IsEnabled = stan;
            datePickerDo.IsEnabled = stan;
            dgv.IsEnabled = stan;
            buttonGeneruj.IsEnabled = stan;
            buttonFiltruj.IsEnabled = stan;
        }

        /// <summary>
        /// Opens a fixed web address with the system's default handler.
        /// </summary>
        private void Strona_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start("https://www.vendor.example");
        }

        /// <summary>
        /// Opens the default mail client with a preset subject.
        /// </summary>
        private void Email_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start("mailto:info@vendor.example?subject=W sprawie programu nexo - Generator Zestawień Surowców do ZM");
        }

        private void labelKup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the purchase link from UstawieniaGlobalne; the label is made visible only in
            // demo mode.
            Process.Start(UstawieniaGlobalne.LinkKup);
        }

        private void labelWersja_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the download link from UstawieniaGlobalne when the version label is clicked.
            Process.Start(UstawieniaGlobalne.LinkPobierz);
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // The link's absolute URI goes to the default handler; a failure is shown as a
                // message and leaves the event unhandled.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void labelWyslijSugestie_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Shows the suggestion window modally with the current nip field and the add-on data.
            ApiNexoDodatki.ZglosSugestieWindow zg =
                       new ApiNexoDodatki.ZglosSugestieWindow(this.nip, UstawieniaGlobalne.Pobierz_DaneDodatku());
            zg.ShowDialog();
        }
        private void labelZglosBlad_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Error reports are refused while a newer version is published.
            if (this.czyJestNowszaWersja)
            {
                System.Windows.MessageBox.Show("Przed zgłoszeniem błędu zaktualizuj program do najnowszej wersji", "Zaktualizuj program", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                ApiNexoDodatki.ZglosBladWindow z =
                       new ApiNexoDodatki.ZglosBladWindow(this.nip, UstawieniaGlobalne.Pobierz_DaneDodatku());
                z.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Blocks any typed text that contains a non-digit: "42" passes and "4a" is rejected.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void webBrowser_NewWindow(object sender, CancelEventArgs e)
        {
            // The new window is cancelled and the target, read from StatusText, opens in the
            // default browser instead when it is an http or https address.
            System.Windows.Forms.WebBrowser wb = sender as System.Windows.Forms.WebBrowser;
            if (wb != null)
            {
                e.Cancel = true;
                // Only absolute http or https addresses are opened; anything else is dropped,
                // because the new window has already been cancelled.
                if (Uri.TryCreate(wb.StatusText, UriKind.Absolute, out Uri adres) && (adres.Scheme == Uri.UriSchemeHttp || adres.Scheme == Uri.UriSchemeHttps))
                    Process.Start(adres.AbsoluteUri);
            }
        }

        /// <summary>
        /// Cancels both workers; each one only stops where its own code checks CancellationPending.
        /// </summary>
        private void zatrzymajButton_Click(object sender, RoutedEventArgs e)
        {
            if (workerDokLoader.IsBusy || workerGenerator.IsBusy)
            {
                labelOpisPrac.Content = "Zatrzymywanie...";
                workerDokLoader.CancelAsync();
                workerGenerator.CancelAsync();
            }
        }

        /// <summary>
        /// Ticks every loaded document and rebinds the grid so the check boxes show the new state.
        /// </summary>
        private void labelZaznaczWszystkie_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            foreach (var dok in dokumentyZM)
                dok.Zaznaczony = true;

            dgv.ItemsSource = null;
            dgv.ItemsSource = dokumentyZM;
            dgv.Refresh();
        }

        /// <summary>
        /// Clears every tick, with the same rebinding as select-all.
        /// </summary>
        private void labelOdznaczWszystkie_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            foreach (var dok in dokumentyZM)
                dok.Zaznaczony = false;

            dgv.ItemsSource = null;
            dgv.ItemsSource = dokumentyZM;
            dgv.Refresh();
        }
        /// <summary>
        /// Returns the share done after item i, truncated. With three items, i = 0 gives 33 and i =
        /// 2 gives 100; decimal.Divide avoids the zero that integer division would give.
        /// </summary>
        private int LiczProcent(int i, int suma)
        {
            return (int)(decimal.Divide(i + 1, suma) * 100);
        }

        /// <summary>
        /// Sorts dokumentyZM by the double-clicked header, matched on its visible text. Each sort
        /// flips that column's flag in UstawieniaUI, so repeated double-clicks alternate the
        /// direction. Ticks survive because the same row objects are reordered. Other headers are
        /// ignored, and any exception is swallowed.
        /// </summary>
        private void DataGridColumnHeader_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.Primitives.DataGridColumnHeader columnHeader = sender as System.Windows.Controls.Primitives.DataGridColumnHeader;
            if (columnHeader != null)
                try
                {
                    if (columnHeader.Content.ToString() == "Numer")
                    {
                        if (UstawieniaUI.NumerAsc)
                            dokumentyZM = dokumentyZM.OrderBy(x => x.Numer).ToList();
                        else
                            dokumentyZM = dokumentyZM.OrderByDescending(x => x.Numer).ToList();

                        UstawieniaUI.NumerAsc = !UstawieniaUI.NumerAsc;
                        dgv.ItemsSource = null;
                        dgv.ItemsSource = dokumentyZM;
                    }
                    else if (columnHeader.Content.ToString() == "Data wystawienia")
                    {
                        if (UstawieniaUI.DataAsc)
                            dokumentyZM = dokumentyZM.OrderBy(x => x.DataWystawienia).ToList();
                        else
                            dokumentyZM = dokumentyZM.OrderByDescending(x => x.DataWystawienia).ToList();

                        UstawieniaUI.DataAsc = !UstawieniaUI.DataAsc;
                        dgv.ItemsSource = null;
                        dgv.ItemsSource = dokumentyZM;
                    }
                    else if (columnHeader.Content.ToString() == "Kontrahent")
                    {
                        if (UstawieniaUI.KontrahentAsc)
                            dokumentyZM = dokumentyZM.OrderBy(x => x.Kontrahent).ToList();
                        else
                            dokumentyZM = dokumentyZM.OrderByDescending(x => x.Kontrahent).ToList();

                        UstawieniaUI.KontrahentAsc = !UstawieniaUI.KontrahentAsc;
                        dgv.ItemsSource = null;
                        dgv.ItemsSource = dokumentyZM;
                    }
                    else if (columnHeader.Content.ToString() == "Wartość")
                    {
                        if (UstawieniaUI.WartoscAsc)
                            dokumentyZM = dokumentyZM.OrderBy(x => x.Wartosc).ToList();
                        else
                            dokumentyZM = dokumentyZM.OrderByDescending(x => x.Wartosc).ToList();

                        UstawieniaUI.WartoscAsc = !UstawieniaUI.WartoscAsc;
                        dgv.ItemsSource = null;
                        dgv.ItemsSource = dokumentyZM;
                    }
                }
                catch (Exception)
                {
                }
        }

        #endregion

        
    }



}
