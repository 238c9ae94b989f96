/// <summary>
/// Holds one process-wide set of connection data: SQL server, database, nexo login and password,
/// authentication flag, and database user and password. The setters are internal, so code in this
/// assembly fills them, typically through Ustaw. Ustaw overwrites all seven values at once;
/// authentication defaults to true and the user to "sa".
/// </summary>
static class DanePolaczeniaZeStartu
{
    public static string Serwer { get; internal set; }
    public static string Baza { get; internal set; }
    public static string LoginNexo { get; internal set; }
    public static string HasloNexo { get; internal set; }
    public static bool Autentykacja { get; internal set; }
    public static string BazaUser { get; internal set; }
    public static string BazaPassword { get; internal set; }

    public static void Ustaw(string serwer, string baza, string login, string loginPass, bool autentykacja = true, string user = "sa", string pass = "")
    {
        DanePolaczeniaZeStartu.Serwer = serwer;
        DanePolaczeniaZeStartu.Baza = baza;
        DanePolaczeniaZeStartu.LoginNexo = login;
        DanePolaczeniaZeStartu.HasloNexo = loginPass;
        DanePolaczeniaZeStartu.Autentykacja = autentykacja;
        DanePolaczeniaZeStartu.BazaUser = user;
        DanePolaczeniaZeStartu.BazaPassword = pass;
    }
}
