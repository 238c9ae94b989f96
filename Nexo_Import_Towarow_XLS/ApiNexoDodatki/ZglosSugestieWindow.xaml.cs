/*
 * Collects a suggestion in a WPF window and passes it to ApiZenrilor.WyslijSugestie with the type
 * "Sugestia", along with the NIP from the constructor and the version and symbol held in
 * DaneProgramu. A category named by the caller is preselected when the combo box can find it.
 * Sending refuses empty text and closes the window only when the call reports success; otherwise
 * the user sees a warning and the form keeps its contents.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ApiNexoDodatki
{
    /// <summary>
    /// Logika interakcji dla klasy ZglosSugestieWindow.xaml
    /// </summary>
    public partial class ZglosSugestieWindow : Window
    {
        string nip;
        DaneProgramu daneProgramu;

        public ZglosSugestieWindow(string nip, DaneProgramu daneProgramu, string kategoria = "")
        {
            InitializeComponent();
            this.nip = nip;
            this.daneProgramu = daneProgramu;

            // A null or empty category leaves the default selection. An unknown name makes
            // FindName return null, and any exception is swallowed, so opening never fails here.
            if (kategoria != null && kategoria != "")
            {
                try
                {
                    var wybrana = comboBoxKategoria.FindName(kategoria);
                    if (wybrana != null)
                        comboBoxKategoria.SelectedItem = wybrana;
                }
                catch { }
            }
        }

        private void buttonAnuluj_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonWyslij_Click(object sender, RoutedEventArgs e)
        {
            // Only the empty string is rejected; text of spaces alone passes this check.
            if (this.textBoxWiadomosc.Text != "")
            {

                try
                {
                    // If nothing is selected, or the selected value is not a ComboBoxItem, the
                    // "as" cast gives null and the dereference throws into the catch below.
                    if (ApiZenrilor.WyslijSugestie(textBoxWiadomosc.Text, daneProgramu.Wersja, daneProgramu.Symbol, (comboBoxKategoria.SelectedValue as ComboBoxItem).Content.ToString(), nip, textBoxEmail.Text, textBoxTelefon.Text, "Sugestia"))
                    {
                        MessageBox.Show($"Wygląda na to, że wiadomość została wysłana poprawnie.\n\nDziękujemy za zgłoszenie!", "Wysłano", MessageBoxButton.OK, MessageBoxImage.Information);
                        // Closing happens only on a true result; a false result or an exception
                        // leaves the typed text in place for another attempt.
                        Close();
                    }
                    else
                    {
                        MessageBox.Show($"Niestety nie udało się wysłać zgłoszenia :(" +
                        $"\n\nSpróbuj ponownie, a jeżeli nadal będzie pojawiał się błąd, to prosimy o wysłanie sugestii na nasz adres mailowy: kontakt@dostawca.example.", "Nie wysłano", MessageBoxButton.OK, MessageBoxImage.Warning);

                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Wystąpił błąd przy wysyłaniu:" +
                        $"\n{ex.Message}" +
                        $"\n\nSpróbuj ponownie, a jeżeli nadal będzie pojawiał się błąd, to prosimy o wysłanie sugestii na nasz adres mailowy: kontakt@dostawca.example.", "Nie wysłano", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show($"Chyba zapomniałeś wpisać treść :)", "Nie wysłano", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
