/*
 * Start-up window where the user picks a SQL Server connection, a Nexo_ database and an operator,
 * checks the licence, and then either adjusts the importer to the database's version or opens
 * MainWindow. Connection profiles are stored in settings as eight semicolon-joined strings, split
 * into parallel lists where one index across all lists is one profile. Every database query opens
 * a new connection built from the current text boxes, so an edited field takes effect on the next
 * query. The adjustment runs on a BackgroundWorker that reads inputs set on the UI thread before
 * it starts, and it reports back through Dostosowywacz2's error strings. The demo field, set by
 * the licence check, decides whether MainWindow starts in demo mode.
 */
using ApiNexoDodatki;
using System;
using System.Linq;
using System.Data;
using InsERT;
using System.Windows;
using System.Diagnostics;
using System.ComponentModel;
using System.IO.Compression;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Security.Cryptography;
using InsERT.Moria.Sfera;
using System.Threading.Tasks;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Interaction logic for StartWindow.xaml
    /// </summary>
    public partial class StartWindow : Window
    {
        /// <summary>
        /// Progress window shown while MainWindow is being created; uruchomButton_Click replaces it
        /// with a new instance on every launch and closes it after MainWindow's dialog returns.
        /// </summary>
        LoadingWindow loadW = new LoadingWindow();
        /// <summary>
        /// Set once a launch has been attempted in this process; after that,
        /// dostosujButton_Click_ver2 refuses to adjust until the program is restarted.
        /// </summary>
        private bool uruchomBylKlikniety = false;
        private static bool przekierowywac = false;
        /// <summary>
        /// Stays true until SprawdzLicencje confirms a matching, unexpired and unblocked licence;
        /// it is passed to MainWindow and triggers the demo question in uruchomButton_Click.
        /// </summary>
        private bool demo = true;
        static string BladUruchamianiaNexo = "";

        /// <summary>
        /// The eight lists below are parallel: the entry at index i in each list belongs to profile
        /// i, so every add or remove must change all of them at the same index. An empty setting
        /// splits into one empty entry, not an empty list.
        /// </summary>
        List<string> serwery = Properties.Settings.Default.serwery.Split(';').ToList();
        List<string> sqlusery = Properties.Settings.Default.sqlusery.Split(';').ToList();
        List<string> sqlpassy = Properties.Settings.Default.sqlpassy.Split(';').ToList();
        List<string> podmioty = Properties.Settings.Default.podmioty.Split(';').ToList();
        List<string> autentykacje = Properties.Settings.Default.autentykacje.Split(';').ToList();
        List<string> nipy = Properties.Settings.Default.nipy.Split(';').ToList();
        List<string> klucze = Properties.Settings.Default.klucze.Split(';').ToList();
        List<string> loginy = Properties.Settings.Default.loginy.Split(';').ToList();
        /// <summary>
        /// Operators of the selected database, rebuilt by the login loaders and bound with Nazwa
        /// shown and Login as the selected value.
        /// </summary>
        List<NexoUzytkownik> userzy = new List<NexoUzytkownik>();
        /// <summary>
        /// Copied from the constructor's dostosuj argument; when true, Window_Loaded tries an
        /// adjustment right after the settings are loaded.
        /// </summary>
        static bool uruchomDostosowanie = false;

        /// <summary>
        /// Runs the adjustment off the UI thread; progress reaches the bar through
        /// Dostosowywacz2.OnPostepPrac, not through the worker's own progress event.
        /// </summary>
        BackgroundWorker bgDostosowywania = new BackgroundWorker();
        BackgroundWorker bgUruchamiania = new BackgroundWorker();

        /// <summary>
        /// NIP captured on the UI thread before the adjustment worker starts, because the worker
        /// sends it with its error log and cannot read textBoxNip.
        /// </summary>
        string nipLicencji = "";

        /// <summary>
        /// Only wires handlers and stores the adjustment request; connecting, restoring settings
        /// and the licence check wait for Window_Loaded. PobierzInfoWersji is started here and not
        /// awaited, so the version check runs while the window loads.
        /// </summary>
        public StartWindow(bool dostosuj = false)
        {
            InitializeComponent();
            podmiotyComboBox.SelectionChanged += OnPodmiotyComboBoxChanged;
            labelWersja.Text = "Wersja importera: " + UstawieniaGlobalne.Wersja;
            PobierzInfoWersji();
            bgDostosowywania.WorkerReportsProgress = true;
            bgDostosowywania.DoWork += BgDostosowywania_DoWork;
            bgDostosowywania.RunWorkerCompleted += BgDostosowywania_RunWorkerCompleted;
            uruchomDostosowanie = dostosuj;
        }

        /// <summary>
        /// Fetches the latest published version off the UI thread, then resumes on the UI thread
        /// after the await and colours the version label: green when equal, red with an appended
        /// "!" and a tooltip when the published one is higher. A lower published version changes
        /// nothing, and any failure, including a null result array, is swallowed and leaves the
        /// label as the constructor set it.
        /// </summary>
        private async void PobierzInfoWersji()
        {
            try
            {                
                UstawieniaGlobalne.InfoOWersji = await Task.Run(() => ApiZenrilor.PobierzInfoWersji(UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol));
                if (UstawieniaGlobalne.InfoOWersji[0] != null)
                {
                    try
                    {
                        // Compared segment by segment, so "1.10.0" is newer than "1.9.0". Any
                        // parse failure leaves the label as it is.
                        Version m_wersja = Version.Parse(UstawieniaGlobalne.Wersja);
                        Version p_wersja = Version.Parse(UstawieniaGlobalne.InfoOWersji[0]);

                        // A new ToolTip is attached before comparing so that both branches below
                        // can cast it back and set its text.
                        labelWersja.ToolTip = new ToolTip();
                        if(p_wersja == m_wersja)
                        {
                            labelWersja.Foreground = Brushes.DarkGreen;
                            (labelWersja.ToolTip as ToolTip).Content = "Masz aktualna wersję importera";
                        }
                        else if (m_wersja < p_wersja)
                        {
                            labelWersja.Foreground = Brushes.DarkRed;
                            labelWersja.Text += "!";
                            (labelWersja.ToolTip as ToolTip).Content = "Dostępna jest nowsza wersja importera - " + UstawieniaGlobalne.InfoOWersji[0];
                        }
                    }
                    catch
                    {

                    }
                }
            }            
            catch (Exception exc)
            {
                
            }
        }

        /// <summary>
        /// The order matters: profiles are listed, saved fields restored, and only if an adjustment
        /// was recorded does testButton_Click connect and fill the database list. A requested
        /// adjustment runs after that connection so a database is selected, and the licence check
        /// runs last so demo reflects the restored NIP and key.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ladujNipy();

            try
            {
                //wczytanie ustwien
                serwerTextBox.Text = Properties.Settings.Default.serwer;
                autentykacjaCheckBox.IsChecked = Properties.Settings.Default.autentykacja;
                userTextBox.Text = Properties.Settings.Default.sqluser;
                hasloTextBox.Password = Properties.Settings.Default.sqlpass;
                
                // Setting Text before the list is filled keeps the saved name visible;
                // testButton_Click later matches the saved setting against the real database list.
                podmiotyComboBox.Text = Properties.Settings.Default.podmiot;
                // Matches the saved login against either the Login or the Nazwa of the operators
                // currently in userzy.
                NexoUzytkownik uzytkownik = userzy.Where(u => u.Login == Properties.Settings.Default.login || u.Nazwa == Properties.Settings.Default.login).FirstOrDefault();
                if (uzytkownik != null)
                {
                    operatorzyComboBox.SelectedItem = uzytkownik;
                }

                labelWersjaDostosowana.Content = Properties.Settings.Default.dostosowano_DoWersji;
                textBoxNip.Text = Properties.Settings.Default.nip;
                textBoxKlucz.Text = Properties.Settings.Default.klucz;                                

                if (Properties.Settings.Default.dostosowano)
                {
                    testButton_Click(null, null);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);

            }

            webBrowser.Navigate(UstawieniaGlobalne.PromoLink);

            if(uruchomDostosowanie)
            {
                // Adjustment needs administrator rights; here the user is only told when they are
                // missing, and no elevation is requested from this path.
                if(UstawieniaGlobalne.IsAdministrator())
                {
                    // Connects first so the database combo box holds the saved database before the
                    // adjustment reads its version.
                    testButton_Click(null, null);
                    MessageBox.Show("Program został uruchomiony z uprawnieniami administratora. Teraz nastąpi próba dostosowywania.", "Możesz dostosować", MessageBoxButton.OK, MessageBoxImage.Information);
                    // A null sender tells dostosujButton_Click_ver2 not to save the UI fields,
                    // which were just read from settings.
                    dostosujButton_Click_ver2(null, null);
                }
                else
                {
                    MessageBox.Show("Program NIE został uruchomiony z uprawnieniami administratora. Poproś administratora systemu o dostęp na czas dostosowywania.", "Brak uprawnień administratora", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }

            buttonSprawdzLicencje_Click(null, null);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Refills the profile list from nipy, so each profile appears as its NIP and its list
        /// position is the index into all the parallel lists.
        /// </summary>
        private void ladujNipy()
        {
            profileListBox.Items.Clear();
            for (int i = 0; i < nipy.Count; i++)
            {
                profileListBox.Items.Add(nipy[i]);
            }
        }

        /// <summary>
        /// Builds connection settings from the current UI fields on every call, with no initial
        /// catalog, so queries name tables with three-part names such as
        /// [database].[schema].[table]. With Windows authentication the user and password fields
        /// are not used.
        /// </summary>
        SqlConnectionStringBuilder PobierzDanePolaczeniaSQL()
        {
            SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder();

            sqlBuilder.DataSource = serwerTextBox.Text;
            if (autentykacjaCheckBox.IsChecked.Value)
                sqlBuilder.IntegratedSecurity = true;
            else
            {
                sqlBuilder.IntegratedSecurity = false;
                sqlBuilder.UserID = userTextBox.Text;
                sqlBuilder.Password = hasloTextBox.Password;
            }

            return sqlBuilder;
        }

        /// <summary>
        /// Opens a connection to verify the settings and fills the database combo box with
        /// databases whose names start with Nexo_. The saved database is reselected if present and
        /// its version and operators are loaded; otherwise the first entry is chosen only when the
        /// box's text is empty. Any failure marks the status as not connected and shows the
        /// message.
        /// </summary>
        private void testButton_Click(object sender, RoutedEventArgs e)
        {
            using (SqlConnection sqlConn = new SqlConnection(PobierzDanePolaczeniaSQL().ConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    statusLabel.Content = "Status: Połączony";
                    statusLabel.Foreground = new SolidColorBrush(Colors.DarkGreen);

                    // Clearing raises SelectionChanged with no added item, so
                    // OnPodmiotyComboBoxChanged gets an empty name and loads nothing.
                    podmiotyComboBox.Items.Clear();
                    using (var table = sqlConn.GetSchema("Databases"))
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            // GetSchema("Databases") returns one row per database, with its name
                            // in the database_name column.
                            string dbName = row.Field<string>("database_name");
                            if (!dbName.Equals("master") && !dbName.Equals("tempdb") && !dbName.Equals("model") && !dbName.Equals("msdb") && !dbName.Equals("InsERT_Launcher") && dbName.StartsWith("Nexo_"))
                                podmiotyComboBox.Items.Add(dbName);
                        }
                    }
                    if (podmiotyComboBox.Items.Contains(Properties.Settings.Default.podmiot))
                    {
                        // Selecting by index raises SelectionChanged, which runs
                        // OnPodmiotyComboBoxChanged for the new database as well.
                        podmiotyComboBox.SelectedIndex = podmiotyComboBox.Items.IndexOf(Properties.Settings.Default.podmiot);
                        try
                        {
                            // WersjaPodmiotu detaches the operator combo box's source, so the
                            // operators are loaded after it.
                            labelWersjaWybranegoPodmiotu.Content = WersjaPodmiotu(podmiotyComboBox.Text);
                        }
                        catch (Exception exc)
                        {
                            MessageBox.Show("Błąd podczas pobierania wersji podmiotu nexo: " + exc.Message);
                        }
                        zaladujLoginyPodmiotu(podmiotyComboBox.Text);
                    }
                    else if (podmiotyComboBox.Items.Count > 0 && podmiotyComboBox.Text == "")
                    {
                        podmiotyComboBox.SelectedIndex = 0;
                        zaladujLoginyPodmiotu(podmiotyComboBox.Text);
                    }
                }
                catch (Exception ex)
                {
                    statusLabel.Content = "Status: Niepołączony";
                    statusLabel.Foreground = new SolidColorBrush(Colors.DarkRed);
                    MessageBox.Show(ex.Message, "Nie można połączyć", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                
                try
                {
                    if (sqlConn.State == ConnectionState.Open)
                        sqlConn.Close();
                    sqlConn.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reads Login and Nazwa from the database's Uzytkownicy table and binds the operator combo
        /// box to a new list. The first operator is selected, then replaced by the one whose Login
        /// equals the saved login, if found. An empty name does nothing; a query error is
        /// swallowed, and one raised before the fill leaves the current list in place.
        /// </summary>
        void zaladujLoginyPodmiotu(string podmiot)
        {
            if (podmiot != "")
            {
                using (SqlConnection sqlConn = new SqlConnection(PobierzDanePolaczeniaSQL().ConnectionString))
                {
                    try
                    {
                        sqlConn.Open();
                        // The database name is wrapped in brackets with every ] doubled, so a name
                        // such as Nexo_A]B becomes [Nexo_A]]B] and cannot end the identifier
                        // early.
                        using (SqlCommand command = new SqlCommand("select Login, Nazwa from [" + podmiot.Replace("]", "]]") + "].[ModelDanychContainer].[Uzytkownicy]", sqlConn))
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter(command))
                        using (DataTable infoTable = new DataTable())
                        {
                            dataAdapter.Fill(infoTable);

                            operatorzyComboBox.ItemsSource = null;
                            userzy = new List<NexoUzytkownik>();

                            for (int i = 0; i < infoTable.Rows.Count; i++)
                            {
                                userzy.Add(new NexoUzytkownik(infoTable.Rows[i]["Login"].ToString(), infoTable.Rows[i]["Nazwa"].ToString()));
                            }

                            operatorzyComboBox.ItemsSource = userzy;
                            operatorzyComboBox.DisplayMemberPath = "Nazwa";
                            operatorzyComboBox.SelectedValuePath = "Login";

                            if (operatorzyComboBox.Items.Count > 0)
                            {
                                operatorzyComboBox.SelectedIndex = 0;
                            }

                            // Matched on Login only, whereas Window_Loaded also accepts a match on
                            // Nazwa.
                            NexoUzytkownik uzytkownik = userzy.Where(u => u.Login == Properties.Settings.Default.login).FirstOrDefault();
                            if (uzytkownik != null)
                            {
                                operatorzyComboBox.SelectedItem = uzytkownik;
                            }
                        }
                    }
                    catch {
                    }
                    finally
                    {
                        if (sqlConn.State == ConnectionState.Open)
                            sqlConn.Close();
                    }
                }
            }            
        }

        /// <summary>
        /// Takes the new database name from AddedItems instead of the combo box's Text. When
        /// nothing was added, as when the list is cleared, the name stays empty, no version is
        /// queried and the login loader does nothing.
        /// </summary>
        private void OnPodmiotyComboBoxChanged(object sender, SelectionChangedEventArgs e)
        {
            string podmiot = "";
            if (e.AddedItems.Count > 0)
            {
                podmiot = e.AddedItems[0] as string;

                try
                {
                    // Runs before zaladujLoginyPodmiotu because WersjaPodmiotu detaches the
                    // operator combo box's source and the loader binds it again.
                    labelWersjaWybranegoPodmiotu.Content = WersjaPodmiotu(podmiot);
                }
                catch (Exception exc) 
                {
                    MessageBox.Show("Błąd podczas pobierania wersji podmiotu nexo: " + exc.Message);
                }
            }

            zaladujLoginyPodmiotu(podmiot);
        }

        /// <summary>
        /// Launches only after an adjustment has been recorded; otherwise it shows the first-run
        /// steps. Before launching it rechecks the licence so demo is current, asks for
        /// confirmation when the database version differs from the adjusted one, requires a
        /// selected operator, and asks before starting in demo mode.
        /// </summary>
        private void uruchomButton_Click(object sender, RoutedEventArgs e)
        {

            if (Properties.Settings.Default.dostosowano)
            {
                buttonSprawdzLicencje_Click(null, null);
                MessageBoxResult czyUruchomic = MessageBoxResult.Yes;
                if (Properties.Settings.Default.dostosowano_DoWersji != null && Properties.Settings.Default.dostosowano_DoWersji != "" && !(labelWersjaWybranegoPodmiotu.Content.ToString().Contains(Properties.Settings.Default.dostosowano_DoWersji)))
                {
                   czyUruchomic = MessageBox.Show("Wersja wybranego podmiotu różni się od wersji, do której dostosowany jest Importer.\n\nAby dostosować program do wybranej wersji użyj przycisku \"Dostosuj do wersji podmiotu\".\n\nCzy na pewno chcesz kontynuować uruchamianie?", "Uwaga", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                }

                // When the question is declined or no operator is selected, the method ends with
                // no further message.
                if (czyUruchomic == MessageBoxResult.Yes && !string.IsNullOrEmpty(operatorzyComboBox.SelectedValue?.ToString()))
                {
                    if (!demo || (demo && MessageBox.Show("Brak ważnej licencji. Program zostanie uruchomiony w wersji demo. Czy chcesz kontynuować?", "Czy uruchomić demo?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes))
                    {
                        loadW = new LoadingWindow();
                        loadW.KomunikatLabel.Content = "Uruchamianie Subiekta nexo PRO.";
                        loadW.ProgressBar.Visibility = Visibility.Hidden;
                        loadW.Show();

                        try
                        {
                            // The chosen server, database, operator, operator password and SQL
                            // credentials are stored in DanePolaczeniaZeStartu before MainWindow
                            // is created.
                            DanePolaczeniaZeStartu.Ustaw(serwerTextBox.Text, podmiotyComboBox.Text, operatorzyComboBox.SelectedValue.ToString(), hasloOpTextBox.Password, autentykacjaCheckBox.IsChecked.Value, userTextBox.Text, hasloTextBox.Password);

                            ZapiszUstawieniaUI();

                            // Set before MainWindow is created, so an adjustment is refused in
                            // this process even if the launch then fails.
                            uruchomBylKlikniety = true;

                            MainWindow main = new MainWindow(demo, textBoxNip.Text, podmiotyComboBox.Text, labelWersjaWybranegoPodmiotu.Content.ToString());

                            // The start window is hidden, not closed, because closing it runs
                            // Window_Closing, which ends the process; ShowDialog blocks here until
                            // MainWindow closes.
                            Hide();
                            loadW.Hide();
                            main.ShowDialog();

                            
                        }
                        catch (Exception ex)
                        {
                            loadW.Hide();
                            MessageBox.Show(ex.Message, "Błąd uruchomienia nexo pro", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }

                    loadW.Close();
                }
            }
            else
            {
                MessageBox.Show("To Twoje pierwsze uruchomienie, więc musisz dostosować importer do wersji Nexo. Zrobisz to następujaco:\n\n1. Ustaw parametry połączenia z serwerem bazy danych (takie same, jak przy uruchamianiu nexo).\n2. Naciśnij przycisk \"Testuj połączenie\", by sprawdzić poprawność parametrów.\n3. Wybierz podmiot, do którego importer ma się podłączyć.\n4. Naciśnij przycisk \"Dostosuj do wersji podmiotu\", aby dostosować program do Twojej wersji nexo.\n\nPo tej operacji będziesz mógł już korzystać z programu.", "Dostosuj program do nexo", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        //wczytuje ustawienia sql z pol tekstowych i zapisuje do ustawien projektu
        private void ZapiszUstawieniaUI()
        {
            // The database and operator are saved through SelectedValue, so each is stored as null
            // when nothing is selected; any error while saving is ignored.
            try
            {
                Properties.Settings.Default.serwer = serwerTextBox.Text;
                Properties.Settings.Default.autentykacja = autentykacjaCheckBox.IsChecked.Value;
                Properties.Settings.Default.sqluser = userTextBox.Text;
                Properties.Settings.Default.sqlpass = hasloTextBox.Password;
                Properties.Settings.Default.podmiot = podmiotyComboBox.SelectedValue?.ToString();
                Properties.Settings.Default.login = operatorzyComboBox.SelectedValue?.ToString();                

                Properties.Settings.Default.nip = textBoxNip.Text;
                Properties.Settings.Default.klucz = textBoxKlucz.Text;

                Properties.Settings.Default.Save();

            }
            catch(Exception exc)
            {

            }
        }

        private void anulujButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();            
        }

        /// <summary>
        /// Copies profile i from every parallel list into the fields, where T in autentykacje means
        /// Windows authentication, then rechecks the licence for that profile's NIP and key.
        /// SelectedIndex is -1 while ladujNipy clears the list, so nothing is copied then.
        /// </summary>
        private void profileListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (profileListBox.SelectedIndex > -1)
            {
                serwerTextBox.Text = serwery[profileListBox.SelectedIndex];
                autentykacjaCheckBox.IsChecked = (autentykacje[profileListBox.SelectedIndex] == "T" ? true : false);
                userTextBox.Text = sqlusery[profileListBox.SelectedIndex];
                hasloTextBox.Password = sqlpassy[profileListBox.SelectedIndex];
                podmiotyComboBox.Text = podmioty[profileListBox.SelectedIndex];
                operatorzyComboBox.Text = loginy[profileListBox.SelectedIndex];
                textBoxNip.Text = nipy[profileListBox.SelectedIndex];
                textBoxKlucz.Text = klucze[profileListBox.SelectedIndex];

                buttonSprawdzLicencje_Click(null, null);
            }
        }

        /// <summary>
        /// Appends the current fields as a new profile, adding one entry to each of the eight lists
        /// so they stay aligned, and joins each list back into its setting with ;. Example: a
        /// serwery setting of a;b becomes a;b;c after adding server c. Entries are not
        /// deduplicated, so adding the same fields twice gives two profiles.
        /// </summary>
        private void dodajButton_Click(object sender, RoutedEventArgs e)
        {
            serwery.Add(serwerTextBox.Text);
            Properties.Settings.Default.serwery = String.Join(";", serwery.ToArray());
            sqlusery.Add(userTextBox.Text);
            Properties.Settings.Default.sqlusery = String.Join(";", sqlusery.ToArray());
            sqlpassy.Add(hasloTextBox.Password);
            Properties.Settings.Default.sqlpassy = String.Join(";", sqlpassy.ToArray());
            podmioty.Add(podmiotyComboBox.Text);
            Properties.Settings.Default.podmioty = String.Join(";", podmioty.ToArray());
            loginy.Add(operatorzyComboBox.Text);
            Properties.Settings.Default.loginy = String.Join(";", loginy.ToArray());
            nipy.Add(textBoxNip.Text);
            Properties.Settings.Default.nipy = String.Join(";", nipy.ToArray());
            klucze.Add(textBoxKlucz.Text);
            Properties.Settings.Default.klucze = String.Join(";", klucze.ToArray());
            if (autentykacjaCheckBox.IsChecked.Value)
                autentykacje.Add("T");
            else
                autentykacje.Add("N");
            Properties.Settings.Default.autentykacje = String.Join(";", autentykacje.ToArray());
            
            Properties.Settings.Default.Save();
            ladujNipy();
        }

        /// <summary>
        /// Removes the selected profile from all eight lists at the same index. The list box is
        /// refilled only after every removal, because ladujNipy clears it and resets SelectedIndex
        /// to -1, which later RemoveAt calls would then receive.
        /// </summary>
        private void usunButton_Click(object sender, RoutedEventArgs e)
        {
            if (profileListBox.SelectedIndex > -1)
            {
                MessageBoxResult czyUsunac = MessageBox.Show("Czy na pewno chcesz usunąć profil " + profileListBox.SelectedItem?.ToString() + "?", "Czy usunąć?", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (czyUsunac == MessageBoxResult.Yes)
                {
                    serwery.RemoveAt(profileListBox.SelectedIndex);
                    Properties.Settings.Default.serwery = String.Join(";", serwery.ToArray());
                    sqlusery.RemoveAt(profileListBox.SelectedIndex);
                    Properties.Settings.Default.sqlusery = String.Join(";", sqlusery.ToArray());
                    sqlpassy.RemoveAt(profileListBox.SelectedIndex);
                    Properties.Settings.Default.sqlpassy = String.Join(";", sqlpassy.ToArray());
                    podmioty.RemoveAt(profileListBox.SelectedIndex);
                    Properties.Settings.Default.podmioty = String.Join(";", podmioty.ToArray());
                    loginy.RemoveAt(profileListBox.SelectedIndex);
                    Properties.Settings.Default.loginy = String.Join(";", loginy.ToArray());
                    nipy.RemoveAt(profileListBox.SelectedIndex);
                    Properties.Settings.Default.nipy = String.Join(";", nipy.ToArray());
                    klucze.RemoveAt(profileListBox.SelectedIndex);
                    Properties.Settings.Default.klucze = String.Join(";", klucze.ToArray());
                    autentykacje.RemoveAt(profileListBox.SelectedIndex);
                    Properties.Settings.Default.autentykacje = String.Join(";", autentykacje.ToArray());
                    
                    Properties.Settings.Default.Save();
                    ladujNipy();
                }

            }
        }

        /// <summary>
        /// With Windows authentication PobierzDanePolaczeniaSQL ignores the SQL user and password,
        /// so their fields are disabled.
        /// </summary>
        private void autentykacjaCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            userTextBox.IsEnabled = false;
            hasloTextBox.IsEnabled = false;
        }

        private void autentykacjaCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            userTextBox.IsEnabled = true;
            hasloTextBox.IsEnabled = true;
        }        

        /// <summary>
        /// Adjusts the importer to the selected database's version through Dostosowywacz2 on
        /// bgDostosowywania. It is refused after a launch attempt in this process, and without
        /// administrator rights the settings are saved and the app is elevated instead. An
        /// exception while starting records the importer as not adjusted and stores the current
        /// database version.
        /// </summary>
        private void dostosujButton_Click_ver2(object sender, RoutedEventArgs e)
        {
            // A null sender means the call came from Window_Loaded, where the fields were just
            // read from settings, so only a button click saves them first.
            if(sender != null)
            {
                ZapiszUstawieniaUI();
            }


            if (uruchomBylKlikniety)
            {
                MessageBox.Show("Nastąpiła próba uruchomienia nexo, więc przed próbą dostosowania, należy uruchomić program ponownie.", "Uruchom ponownie", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                try
                {
                    if (UstawieniaGlobalne.IsAdministrator())
                    {
                        // Controls stay disabled until BgDostosowywania_RunWorkerCompleted enables
                        // them again, which also keeps the button from starting the busy worker a
                        // second time.
                        UI_ZmienStan(false);
                        nipLicencji = textBoxNip.Text;
                        // The target version is read here on the UI thread, since WersjaPodmiotu
                        // builds its connection from UI controls the worker cannot touch.
                        Dostosowywacz2.PorzadanaWersja = WersjaPodmiotu(podmiotyComboBox.Text);

                        // Subscribed for this run and removed in
                        // BgDostosowywania_RunWorkerCompleted, so repeated runs do not attach the
                        // handler more than once.
                        Dostosowywacz2.OnPostepPrac += Dostosowywanie_OnPostepPrac;
                        // The worker takes server, database and credentials from
                        // DanePolaczeniaZeStartu, so they must be set before RunWorkerAsync.
                        DanePolaczeniaZeStartu.Ustaw(serwerTextBox.Text, podmiotyComboBox.Text, operatorzyComboBox.SelectedValue?.ToString(), hasloOpTextBox.Password, autentykacjaCheckBox.IsChecked.Value, userTextBox.Text, hasloTextBox.Password);
                        bgDostosowywania.RunWorkerAsync();                        
                    }
                    else
                    {
                        MessageBox.Show("Do uruchomienia tej funkcji potrzebne są uprawnienia administratora systemu Windows.\n\nProgram uruchomi się teraz ponownie z żądaniem uprawnień administratora");
                        try
                        {
                            // Not marked as adjusted here: the restarted process, started with
                            // dostosuj, connects in Window_Loaded, runs the adjustment and marks it
                            // when it completes.
                            Properties.Settings.Default.Save();
                        }
                        catch
                        {

                        }
                        UstawieniaGlobalne.ElevateApp();
                    }
                }
                catch (Exception exc)
                {

                    try
                    {
                        // Any exception before the worker starts records the importer as not
                        // adjusted, so uruchomButton_Click shows the first-run steps; the database
                        // version is still stored when it can be read.
                        Properties.Settings.Default.dostosowano = false;
                        try
                        {
                            Properties.Settings.Default.dostosowano_DoWersji = WersjaPodmiotu(podmiotyComboBox.Text);
                            labelWersjaDostosowana.Content = Properties.Settings.Default.dostosowano_DoWersji;
                        }
                        catch (Exception) { }
                        Properties.Settings.Default.Save();
                    }
                    catch
                    {

                    }
                    MessageBox.Show(exc.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Passes the current process name and the connection data from DanePolaczeniaZeStartu to
        /// Dostosowywacz2.Dostosuj. When an error text is left behind, it is sent through
        /// ApiZenrilor.WyslijLog together with the add-on symbol, its version and the NIP in
        /// nipLicencji.
        /// </summary>
        private void BgDostosowywania_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Runs on a worker thread. An exception is kept in BladDostosowywania, so the
                // outcome reaches RunWorkerCompleted only through it and BledyPobierania.
                Dostosowywacz2.Dostosuj(Process.GetCurrentProcess().ProcessName, DanePolaczeniaZeStartu.Baza, DanePolaczeniaZeStartu.Serwer, DanePolaczeniaZeStartu.BazaUser, DanePolaczeniaZeStartu.BazaPassword, DanePolaczeniaZeStartu.Autentykacja);
                if(Dostosowywacz2.BladDostosowywania != "")
                {
                    ApiZenrilor.WyslijLog(UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol, nipLicencji, UstawieniaGlobalne.Pobierz_DaneDodatku().Wersja , "", "dostosowywacz", Dostosowywacz2.BladDostosowywania);
                }
            }
            catch(Exception exc)
            {
                // Only an empty error text is replaced, so an error already set by Dostosuj, for
                // example one whose logging then threw, is kept.
                if (Dostosowywacz2.BladDostosowywania == "")
                    Dostosowywacz2.BladDostosowywania = exc.Message;
            }
        }

        /// <summary>
        /// Runs on the UI thread after the worker ends. It removes the progress handler, stores the
        /// adjusted flag with the database version, reports success only when both error texts are
        /// empty, then enables the controls and refreshes the version label and operators.
        /// </summary>
        private void BgDostosowywania_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {            
            Dostosowywacz2.OnPostepPrac -= Dostosowywanie_OnPostepPrac;
            try
            {
                // The flag and version are saved before the outcome below is examined.
                Properties.Settings.Default.dostosowano = true;
                try
                {
                    Properties.Settings.Default.dostosowano_DoWersji = WersjaPodmiotu(podmiotyComboBox.Text);
                    labelWersjaDostosowana.Content = Properties.Settings.Default.dostosowano_DoWersji;
                }
                catch (Exception) { }
                Properties.Settings.Default.Save();
            }
            catch
            {

            }
            try
            {
                // Download errors are raised as an exception so they reach the catch's message,
                // with a hint about path access.
                if(Dostosowywacz2.BledyPobierania != "")
                {
                    throw new Exception("Nie udało pobrać niektórych pakietów podmiotu nexo: " + Dostosowywacz2.BledyPobierania + "\n\nSprawdź, czy program posiada dostęp do tej ścieżki i nie jest używany przez inny proces.");
                }

                if (Dostosowywacz2.BladDostosowywania == "" && Dostosowywacz2.BledyPobierania == "")
                {
                    MessageBox.Show("Wygląda na to, że dostosowano poprawnie", "Dostosowano", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Wystąpił błąd podczas dostosowywania: " + Dostosowywacz2.BladDostosowywania, "Błąd dostosowywania", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch(Exception exc)
            {
                MessageBox.Show("Wystąpił błąd podczas dostosowywania: " + exc.Message, "Błąd dostosowywania", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            UI_ZmienStan(true);
            try
            {
                // Read before the operators reload, since WersjaPodmiotu detaches the operator
                // combo box's source.
                labelWersjaWybranegoPodmiotu.Content = WersjaPodmiotu(podmiotyComboBox.Text);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Błąd podczas pobierania wersji podmiotu nexo: " + exc.Message);
            }
            ZaladujLoginyPodmiotu(podmiotyComboBox.Text);
        }

        /// <summary>
        /// Returns the installed product version from the database's InstalledProducts table as
        /// Major.Minor.Build.Revision, for example 1.2.3.4. With several rows the last one read
        /// wins; with no row, an empty name or any error the result is (nie wybrano). After a
        /// successful read it also detaches the operator combo box's source, so callers load
        /// operators afterwards.
        /// </summary>
        string WersjaPodmiotu(string podmiot)
        {
            string wersja = "(nie wybrano)";
            if (podmiot != "")
            {
                using (SqlConnection sqlConn = new SqlConnection(PobierzDanePolaczeniaSQL().ConnectionString))
                {
                    try
                    {
                        sqlConn.Open();
                        using (SqlCommand command = new SqlCommand("select VersionMajor, VersionMinor, VersionBuild, VersionRevision  from [" + podmiot.Replace("]", "]]") + "].[InsLauncher].[InstalledProducts]", sqlConn))
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter(command))
                        using (DataTable infoTable = new DataTable())
                        {
                            dataAdapter.Fill(infoTable);

                            operatorzyComboBox.ItemsSource = null;

                            for (int i = 0; i < infoTable.Rows.Count; i++)
                            {
                                wersja = infoTable.Rows[i]["VersionMajor"] + "." + infoTable.Rows[i]["VersionMinor"] + "." + infoTable.Rows[i]["VersionBuild"] + "." + infoTable.Rows[i]["VersionRevision"];
                                
                            }

                        }
                    }
                    catch (Exception exc)
                    {
                    }
                    finally
                    {
                        if (sqlConn.State == ConnectionState.Open)
                            sqlConn.Close();
                    }
                }
            }
            return wersja;
        }

        /// <summary>
        /// Runs the same query and binding as zaladujLoginyPodmiotu: operators come from
        /// Uzytkownicy, the first is selected, and the saved login, matched on Login, takes
        /// precedence. An empty name does nothing and errors are swallowed.
        /// </summary>
        void ZaladujLoginyPodmiotu(string podmiot)
        {
            if (podmiot != "")
            {
                using (SqlConnection sqlConn = new SqlConnection(PobierzDanePolaczeniaSQL().ConnectionString))
                {
                    try
                    {
                        sqlConn.Open();
                        using (SqlCommand command = new SqlCommand("select Login, Nazwa from [" + podmiot.Replace("]", "]]") + "].[ModelDanychContainer].[Uzytkownicy]", sqlConn))
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter(command))
                        using (DataTable infoTable = new DataTable())
                        {
                            dataAdapter.Fill(infoTable);

                            operatorzyComboBox.ItemsSource = null;

                            userzy = new List<NexoUzytkownik>();

                            for (int i = 0; i < infoTable.Rows.Count; i++)
                            {
                                userzy.Add(new NexoUzytkownik(infoTable.Rows[i]["Login"].ToString(), infoTable.Rows[i]["Nazwa"].ToString()));
                            }

                            operatorzyComboBox.ItemsSource = userzy;
                            operatorzyComboBox.DisplayMemberPath = "Nazwa";
                            operatorzyComboBox.SelectedValuePath = "Login";

                            if (operatorzyComboBox.Items.Count > 0)
                            {
                                operatorzyComboBox.SelectedIndex = 0;
                            }

                            NexoUzytkownik uzytkownik = userzy.Where(u => u.Login == Properties.Settings.Default.login).FirstOrDefault();
                            if (uzytkownik != null)
                            {
                                operatorzyComboBox.SelectedItem = uzytkownik;
                            }
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (sqlConn.State == ConnectionState.Open)
                            sqlConn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Enables or disables the connection, licence, database, operator and action controls;
        /// called with false while adjusting and with true when the worker completes.
        /// </summary>
        private void UI_ZmienStan(bool stan)
        {
            uruchomButton.IsEnabled = stan;
            anulujButton.IsEnabled = stan;
            testButton.IsEnabled = stan;
            hasloOpTextBox.IsEnabled = stan;
            hasloTextBox.IsEnabled = stan;
            textBoxKlucz.IsEnabled = stan;
            textBoxNip.IsEnabled = stan;
            serwerTextBox.IsEnabled = stan;
            userTextBox.IsEnabled = stan;

            dodajButton.IsEnabled = stan;
            usunButton.IsEnabled = stan;
            autentykacjaCheckBox.IsEnabled = stan;
            buttonSprawdzLicencje.IsEnabled = stan;
            dostosujButton.IsEnabled = stan;
            podmiotyComboBox.IsEnabled = stan;
            operatorzyComboBox.IsEnabled = stan;
        }

        //Postęp dostosowywania przychodzi z innego wątku, więc pasek postępu aktualizowany jest przez Dispatcher.BeginInvoke
        void Dostosowywanie_OnPostepPrac(int idx, int suma, string opis = null)
        {

            // suma > 0 prevents division by zero, and the second test keeps the bar at 100 or
            // below. Integer division truncates: idx 1 of suma 3 gives 33, idx 3 of 12 gives 25,
            // and idx 13 of 12 (108) is skipped.
            if (suma > 0 && (((100 * idx) / suma) <= 100))
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                {
                    progressBar.Value = 100 * idx / suma;
                }));
            }
        }

        /// <summary>
        /// A key of demo, in any letter case, skips the server query and shows DEMO; any other key
        /// goes to SprawdzLicencje with the labels preset to red, which only an active licence
        /// turns green. The NIP and key are saved afterwards whatever the result.
        /// </summary>
        private void buttonSprawdzLicencje_Click(object sender, RoutedEventArgs e)
        {
            labelStatusLicencji.Content = "Sprawdzanie licencji...";
            labelStatusLicencjiDo.Content = "";
            if (textBoxKlucz.Text.ToLower() != "demo")
            {
                labelStatusLicencji.Foreground = Brushes.DarkRed;
                labelStatusLicencjiDo.Foreground = Brushes.DarkRed;
                SprawdzLicencje();
            }
            else
            {
                labelStatusLicencji.Content = "DEMO";
                labelStatusLicencjiDo.Content = "";
                labelStatusLicencji.Foreground = Brushes.DarkGreen;
                labelStatusLicencjiDo.Foreground = Brushes.DarkGreen;                
            }

            try
            {
                Properties.Settings.Default.nip = textBoxNip.Text;
                Properties.Settings.Default.klucz = textBoxKlucz.Text;
                Properties.Settings.Default.Save();
            }
            catch { }

        }

        /// <summary>
        /// Fetches the licence for the NIP and add-on symbol and compares its key with the entered
        /// key with spaces removed, so AB CD matches ABCD. Expiry is judged against the licence's
        /// own DataDzis, not the local clock. Only a matching, unexpired, unblocked licence clears
        /// demo; every other outcome, including a network error, leaves it true.
        /// </summary>
        private void SprawdzLicencje()
        {
            demo = true;
            try
            {
                string klucz = textBoxKlucz.Text.Replace(" ", "");
                // Stored in UstawieniaGlobalne before the query, so it holds the entered key even
                // when the check fails.
                UstawieniaGlobalne.PodanyKlucz = klucz;

                string formatDaty = @"dd-MM-yyyy";

                ApiNexoDodatki.Licencja lic = ApiZenrilor.PobierzLicencje(textBoxNip.Text, UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol);
                // A null or empty key in the reply means no licence exists for this NIP and
                // add-on.
                if (lic.Klucz != null && lic.Klucz != "")
                {
                    if (lic.Klucz == klucz)
                    {
                        // The test is >=, so a licence valid until today still counts as active.
                        if (lic.WaznaDo >= lic.DataDzis)
                        {
                            if(lic.Zablokowana == false)
                            {
                                labelStatusLicencji.Content = "Aktywna";
                                if (lic.CzyBezterminowa)
                                {
                                    labelStatusLicencjiDo.Content = "dożywotnio";
                                }
                                else
                                {
                                    labelStatusLicencjiDo.Content = "do " + lic.WaznaDo.ToString(formatDaty);
                                }
                                demo = false;
                                labelStatusLicencji.Foreground = Brushes.DarkGreen;
                                labelStatusLicencjiDo.Foreground = Brushes.DarkGreen;
                            }
                            else
                            {
                                // A blocked licence shows its reason when one is given; the labels
                                // keep the red set by buttonSprawdzLicencje_Click.
                                labelStatusLicencji.Content = (lic.ZablokowanaPowod != "" ? "Zablokowana:" : "Zablokowana");
                                labelStatusLicencjiDo.Content = lic.ZablokowanaPowod;
                                demo = true;
                                labelStatusLicencjiDo.ToolTip = lic.ZablokowanaPowod;                                
                            }
                            
                        }
                        else
                        {
                            labelStatusLicencji.Content = "Wygasła";
                            labelStatusLicencjiDo.Content = lic.WaznaDo.ToString(formatDaty);
                        }
                    }
                    else if (lic.Klucz != klucz && lic.WaznaDo >= lic.DataDzis)
                    {
                        // A wrong key for a still valid licence is reported as a wrong key; a
                        // wrong key for an expired licence falls to the generic licence error
                        // below.
                        labelStatusLicencji.Content = "Błędny klucz";
                        labelStatusLicencjiDo.Content = "";
                    }
                    else
                    {
                        labelStatusLicencji.Content = "Błąd licencji";
                        labelStatusLicencjiDo.Content = "";
                    }
                }
                else
                {
                    labelStatusLicencji.Content = "Brak takiej licencji";
                    labelStatusLicencjiDo.Content = "";
                    MessageBox.Show("Nie odnaleziono takiej licencji.\n\n" + @"Jeżeli zakupiłeś klucz, to być może wpisujesz klucz z innego dodatku." + "Czyli np. klucz z importera towarów wpisywany w programie do importu dokumentu, albo klucz zakupiony dla dodatku pod Subiekta GT, a uruchamiany na dodaktu dla wersji nexo.", "Brak takiej licencji", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch(Exception exc)
            {
                // Reached on any exception during the check, including a failed connection to the
                // licence server; demo stays true.
                labelStatusLicencji.Content = "Błąd pobrania licencji";
                labelStatusLicencjiDo.Content = "";
                MessageBox.Show("Program nie mógł połączyć się z serwerem licencji.\n\nSprawdź połączenie z internetem.\n\nNiektóre firewalle lub antywirusy mogą blokować połączenie z serwerem licencji. Czasem przez zaawansowane konfiguracje sieci (np. proxy) również nie udaje się ustanowić połączenia. Należy wtedy skontaktować się z administratorem sieci lokalnej lub dostawcą internetu.", "Brak połączenia", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {            
            // Opens the link with its default handler, and marking the event handled keeps the
            // hyperlink from navigating inside the window.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing this window ends the whole process with exit code 0, not just the window.
            Environment.Exit(0);
        }

        private void textBoxNip_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter in the NIP box runs the same licence check as the button.
            if(e.Key == System.Windows.Input.Key.Return)
            {
                buttonSprawdzLicencje_Click(null, null);
            }
        }

        private void webBrowser_NewWindow(object sender, CancelEventArgs e)
        {
            // When sender is not a Windows Forms WebBrowser, the pop-up is neither cancelled nor
            // opened here.
            var wb = sender as System.Windows.Forms.WebBrowser;
            if (wb != null)
            {
                // Always cancel pop-ups even if you handle the URL elsewhere
                e.Cancel = true;
                // StatusText holds the link under the cursor; only an http or https address opens,
                // in the default browser.
                if (Uri.TryCreate(wb.StatusText, UriKind.Absolute, out Uri adres) && (adres.Scheme == Uri.UriSchemeHttp || adres.Scheme == Uri.UriSchemeHttps))
                    Process.Start(adres.AbsoluteUri);
            }
        }

        private void podmiotyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reads the name from the combo box's Text, unlike OnPodmiotyComboBoxChanged, which
            // uses AddedItems.
            ZaladujLoginyPodmiotu(podmiotyComboBox.Text);

        }

        private void Hyperlink_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the download link from UstawieniaGlobalne with its default handler.
            Process.Start(UstawieniaGlobalne.LinkPobierz);
        }
    }


}
