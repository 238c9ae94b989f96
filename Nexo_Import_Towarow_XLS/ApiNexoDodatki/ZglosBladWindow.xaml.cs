/*
 * Collects an error report in a WPF window and sends it through ApiZenrilor.WyslijSugestie, tagged
 * "Błąd" and joined with the program version and symbol from DaneProgramu and the NIP given to the
 * constructor. The constructor may preselect a category. The send handler checks the text, then
 * either closes the window on success or keeps it open with a warning.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ApiNexoDodatki
{
    /// <summary>
    /// Logika interakcji dla klasy ZglosBladWindow.xaml
    /// </summary>
    public partial class ZglosBladWindow : Window
    {
        string nip;
        DaneProgramu daneProgramu;

        public ZglosBladWindow(string nip, DaneProgramu daneProgramu, string kategoria = "")
        {
            InitializeComponent();
            this.nip = nip;
            this.daneProgramu = daneProgramu;

            // A null or empty category keeps the combo box's default selection. A name that
            // FindName cannot resolve gives null and is ignored, and any exception is swallowed so
            // the window still opens.
            if (kategoria!=null && kategoria != "")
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
            // Only a completely empty message is refused; whitespace-only text is still sent.
            if (this.textBoxWiadomosc.Text != "")
            {
                
                try
                {
                    // With no category selected, or a selection that is not a ComboBoxItem, the
                    // cast gives null and the dereference throws; the catch below shows that as a
                    // message box.
                    if (ApiZenrilor.WyslijSugestie(textBoxWiadomosc.Text, daneProgramu.Wersja, daneProgramu.Symbol, (comboBoxKategoria.SelectedValue as ComboBoxItem).Content.ToString(), nip, textBoxEmail.Text, textBoxTelefon.Text, "Błąd"))
                    {
                        MessageBox.Show($"Wygląda na to, że wiadomość została wysłana poprawnie.\n\nDziękujemy za zgłoszenie!", "Wysłano", MessageBoxButton.OK, MessageBoxImage.Information);
                        // The window closes only after a true result. On false or an exception it
                        // stays open, so the user can retry without retyping.
                        Close();
                    }
                    else
                    {
                        MessageBox.Show($"Niestety nie udało się wysłać zgłoszenia :(" +
                        $"\n\nSpróbuj ponownie, a jeżeli nadal będzie pojawiał się błąd, to prosimy o wysłanie bezpośrednio na nasz adres mailowy: kontakt@dostawca.example.", "Nie wysłano", MessageBoxButton.OK, MessageBoxImage.Warning);

                    }
                }
                catch(Exception ex)
                {
                    MessageBox.Show($"Wystąpił błąd przy wysyłaniu:" +
                        $"\n{ex.Message}" +
                        $"\n\nSpróbuj ponownie, a jeżeli nadal będzie pojawiał się błąd, to prosimy o wysłanie bezpośrednio na nasz adres mailowy: kontakt@dostawca.example.", "Nie wysłano", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show($"Chyba zapomniałeś wpisać treść :)", "Nie wysłano", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
