/*
 * Installs the service for one or more roles from command-line parameters, and can prompt for
 * missing values when run in an interactive console. Main wraps m_Rob, which reads the parameters
 * and fills licence server and SLD from the SAP client configuration. In a console it then
 * re-prompts for missing values through m_Dopytaj and validates again. It then requires
 * administrator rights unless p_LenOver is set, asks for missing passwords, and runs a new
 * Instalator per role. Each path ends in one of the c_i exit codes.
 */
using System;
using System.Collections.Generic;
using CALLAZA.EFAKTURY.Lib.Install;

namespace CALLAZA.EFAKTURY.InstalSluzby
{
    public static class Program
    {
        public const int c_iHotovo      = 0;
        public const int c_iZleParametre = 1;
        public const int c_iNieSpravca  = 2;
        public const int c_iZlyhalo     = 3;
        public const int c_iPredpoklady = 4;   // zastavené na predpokladoch (Exchange, ...)

        /// <summary>
        /// Bez parametrov a v konzole sa spýta na chýbajúce údaje.
        /// </summary>
        public static int Main(string[] a_args)
        {
            // Setting the output encoding can throw when no real console is attached, so the
            // failure is ignored and output keeps its default encoding.
            try
            {
                Console.OutputEncoding = System.Text.Encoding.UTF8;
            }
            catch
            {
            }
            var log = new LogInstalacie();
            // Any exception escaping m_Rob is logged and turned into c_iZlyhalo, so the process
            // always ends with one of the declared codes.
            try
            {
                return m_Rob(a_args, log);
            }
            catch (Exception e)
            {
                log.m_Chyba("Neočakávaná chyba", e);
                return c_iZlyhalo;
            }
        }

        private static int m_Rob(string[] a_args, LogInstalacie a_log)
        {
            bool bKonzola = m_JeKonzola();

            // With no arguments and no interactive console there is nothing to read and no one to
            // ask, so only the usage text is printed.
            if ((a_args == null || a_args.Length == 0) && !bKonzola)
            {
                Console.WriteLine(Parametre.m_Navod());
                return c_iZleParametre;
            }

            a_log.m_Hlavicka("dFeInstalSluzby");
            if (a_log.p_Subor.Length > 0)
                a_log.m_Riadok("log: " + a_log.p_Subor);

            var lstChyby = new List<string>();
            Parametre par = Parametre.m_Precitaj(a_args ?? new string[0], lstChyby);
            // This runs before any prompting, so values taken from the SAP client appear as the
            // bracketed defaults in m_Dopytaj.
            m_ZoSapKlienta(par, a_log);

            // In a console the parse errors are discarded, not reported: the user is prompted and
            // m_Skontroluj rebuilds the list, so only problems left after prompting stop the run.
            if (lstChyby.Count > 0 && bKonzola)
            {
                a_log.m_Riadok("");
                a_log.m_Riadok("Chýbajú údaje - dopýtam sa na ne. Enter potvrdí hodnotu v zátvorke.");
                lstChyby.Clear();
                m_Dopytaj(par, a_log, lstChyby);
                par.m_Skontroluj(lstChyby);
                a_log.m_Blok(par.m_Popis());
            }

            if (lstChyby.Count > 0)
            {
                foreach (string s in lstChyby)
                    a_log.m_Chyba(s);
                Console.WriteLine();
                Console.WriteLine(Parametre.m_Navod());
                return c_iZleParametre;
            }

            // Passwords are asked only after this check, so a non-elevated run never prompts for
            // secrets it could not use.
            if (!par.p_LenOver && !InstalaciaSluzby.m_SmeSpravca())
            {
                a_log.m_Chyba("dFeInstalSluzby NEBEŽÍ AKO SPRÁVCA, takže sa nerobí nič.");
                a_log.m_Riadok("       Zápis služby do systému potrebuje práva správcu. Spusti to znova cez pravý klik -> Spustiť ako správca.");
                a_log.m_Riadok("       Z AddOnu: elevácia bola odmietnutá alebo sa nepodarila.");
                a_log.m_Riadok("       Čo by sa inštalovalo, povie to isté s /over - to práva nepotrebuje.");
                return c_iNieSpravca;
            }

            m_DoplnHesla(par);
            a_log.m_Blok(par.m_Popis());

            bool bHotovo = true;
            bool bPredpoklady = false;   // jedna rola spadla na predpokladoch, tie ostatné môžu ísť ďalej
            // p_Rola is overwritten on the shared Parametre before each Instalator is built, so
            // each installer sees the current role. A failure in one role does not stop the later
            // ones.
            foreach (string sRola in par.p_Roly)
            {
                par.p_Rola = sRola;
                if (par.p_Roly.Count > 1)
                {
                    a_log.m_Riadok("");
                    a_log.m_Riadok("--- rola " + InstalaciaSluzby.m_PopisRoly(sRola) + " -> " + par.m_MenoSluzby() + " ---");
                }
                var ins = new Instalator(par, a_log);
                if (!ins.m_Vykonaj()) bHotovo = false;
                if (ins.p_ZastaveneNaPredpokladoch) bPredpoklady = true;
            }

            // A prerequisite stop outranks a plain failure. With roles SEND, STAT and RECV, if
            // STAT stops on prerequisites and RECV fails, the result is c_iPredpoklady (4), not
            // c_iZlyhalo (3).
            if (bPredpoklady) return c_iPredpoklady;
            return bHotovo ? c_iHotovo : c_iZlyhalo;
        }

        /// <summary>Dopýta chýbajúce heslá pre SQL konto a konto služby; pri upgrade sa nepýta.</summary>
        private static void m_DoplnHesla(Parametre a_par)
        {
            // An upgrade needs no credentials, so nothing is asked even when an account is set.
            if (a_par.p_Upgrade)
                return;
            if (a_par.p_SqlUser.Length > 0 && a_par.p_SqlHeslo.Length == 0)
                a_par.p_SqlHeslo = m_Spytaj("Heslo pre SQL konto " + a_par.p_SqlUser + ": ");
            if (a_par.p_Konto.Length > 0 && a_par.p_KontoHeslo.Length == 0)
                a_par.p_KontoHeslo = m_Spytaj("Heslo pre konto služby " + a_par.p_Konto + ": ");
        }

        private static bool m_JeKonzola()
        {
            try
            {
                // WindowWidth throws when the process has no console window, which the catch maps
                // to false. Redirected input also counts as non-interactive, because prompts could
                // not be answered.
                return Console.WindowWidth > 0 && !Console.IsInputRedirected;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Licenčný server a SLD doplní z konfigurácie SAP klienta, ak neboli zadané (/licencny= a /sld=).
        /// </summary>
        private static void m_ZoSapKlienta(Parametre a_par, LogInstalacie a_log)
        {
            // An upgrade leaves both values untouched. Otherwise nothing is read when both were
            // already given, and each field is filled only if still empty and the client returned
            // a non-empty value.
            if (a_par.p_Upgrade)
                return;
            if (a_par.p_LicencnyServer.Length > 0 && a_par.p_Sld.Length > 0)
                return;
            if (SapKlient.m_Cesta().Length == 0)
            {
                a_log.m_Riadok("! konfigurácia SAP klienta sa nenašla - licenčný server a SLD treba zadať");
                return;
            }
            if (a_par.p_LicencnyServer.Length == 0)
            {
                string sLic = SapKlient.m_LicencnyServer();
                if (sLic.Length > 0) { a_par.p_LicencnyServer = sLic; a_log.m_Riadok("  licenčný server zo SAP klienta: " + sLic); }
            }
            if (a_par.p_Sld.Length == 0)
            {
                string sSld = SapKlient.m_Sld();
                if (sSld.Length > 0) { a_par.p_Sld = sSld; a_log.m_Riadok("  SLD zo SAP klienta: " + sSld); }
            }
        }

        private static void m_Dopytaj(Parametre a_par, LogInstalacie a_log, IList<string> a_lstChyby)
        {
            // The upgrade branch asks only for the database, source, install location and roles.
            // It returns early, so SQL, licence and account questions are skipped.
            if (a_par.p_Upgrade)
            {
                a_par.p_CompanyDb    = m_Text("Firemná databáza", a_par.p_CompanyDb);
                if (a_par.p_Zdroj.Length == 0) a_par.p_Zdroj = AppDomain.CurrentDomain.BaseDirectory;
                a_par.p_Zdroj        = m_Text("Odkiaľ brať nové súbory", a_par.p_Zdroj);
                a_par.p_Zaklad       = m_Text("Kde je inštancia nainštalovaná", a_par.p_Zaklad);
                var lst = new List<string>();
                string sRolyU = string.Join(",", m_Pole(a_par.p_Roly));
                if (sRolyU.Length == 0) sRolyU = "SEND,STAT,RECV";
                a_par.m_Role(m_Text("Role na upgrade (SEND,STAT,RECV,GEN alebo VSETKO = jedna služba robí všetko)", sRolyU), lst);
                foreach (string s in lst) a_lstChyby.Add(s);
                return;
            }

            a_par.p_CompanyDb    = m_Text("Firemná databáza", a_par.p_CompanyDb);
            if (a_par.p_Zdroj.Length == 0) a_par.p_Zdroj = AppDomain.CurrentDomain.BaseDirectory;
            a_par.p_Zdroj        = m_Text("Odkiaľ kopírovať súbory služby", a_par.p_Zdroj);
            a_par.p_Zaklad       = m_Text("Kam inštalovať", a_par.p_Zaklad);
            if (a_par.p_Server.Length == 0) a_par.p_Server = Environment.MachineName;   // server musí byť
            a_par.p_Server       = m_Text("SQL server", a_par.p_Server);
            a_par.p_Platforma    = m_Text("Platforma (MsSql/Hana)", a_par.p_Platforma);
            a_par.p_SqlUser      = m_Text("SQL konto (prázdne = overenie Windows)", a_par.p_SqlUser);
            if (a_par.p_SqlUser.Length > 0 && a_par.p_SqlHeslo.Length == 0)
                a_par.p_SqlHeslo = m_Spytaj("  Heslo pre SQL konto " + a_par.p_SqlUser + ": ");

            // The settings are read after server, platform and SQL credentials have been
            // collected. Their values serve only as defaults for the common database and directory
            // prompts.
            NastaveniaZDb d = NastaveniaZDb.m_Precitaj(a_par, a_log);
            Console.WriteLine();
            if (a_par.p_CommonDb.Length == 0) a_par.p_CommonDb = d.p_CommonDb;
            a_par.p_CommonDb     = m_Text("Spoločná databáza", a_par.p_CommonDb);

            a_par.p_LicencnyServer = m_Text("Licenčný server SAP", a_par.p_LicencnyServer);
            a_par.p_Sld            = m_Text("SLD", a_par.p_Sld);
            if (a_par.p_SapDbTyp.Length == 0) a_par.p_SapDbTyp = "dst_MSSQL2019";
            a_par.p_SapDbTyp       = m_Text("Typ DB servera pre DI-API", a_par.p_SapDbTyp);

            a_par.p_Konto        = m_Text("Konto služby (prázdne = LocalSystem)", a_par.p_Konto);
            string sAdr = string.Join(";", m_Pole(a_par.p_Adresare));
            if (sAdr.Length == 0) sAdr = d.m_Adresare();
            sAdr = m_Text("Adresáre na overenie, oddelené bodkočiarkou", sAdr);
            a_par.p_Adresare.Clear();
            // The answer is split on semicolons, trimmed, and blank pieces are dropped. For
            // example, "C:\a; ;D:\b" yields two entries.
            foreach (string el in (sAdr ?? "").Split(';'))
                if (el.Trim().Length > 0) a_par.p_Adresare.Add(el.Trim());

            var lstR = new List<string>();
            string sRoly = string.Join(",", m_Pole(a_par.p_Roly));
            if (sRoly.Length == 0) sRoly = "SEND,STAT,RECV";
            // Role parse errors go into the caller's list, which m_Rob then rechecks through
            // m_Skontroluj.
            a_par.m_Role(m_Text("Role (SEND,STAT,RECV,GEN alebo VSETKO = jedna služba robí všetko)", sRoly), lstR);
            foreach (string s in lstR) a_lstChyby.Add(s);
        }

        /// <summary>
        /// Copies the list into an array for string.Join.
        /// </summary>
        private static string[] m_Pole(IList<string> a_lst)
        {
            string[] pole = new string[a_lst.Count];
            a_lst.CopyTo(pole, 0);
            return pole;
        }

        /// <summary>
        /// Riadkový vstup. Prázdna odpoveď = predvolba v zátvorke.
        /// </summary>
        private static string m_Text(string a_sVyzva, string a_sPredvolba)
        {
            try
            {
                Console.Write("  " + a_sVyzva + (string.IsNullOrEmpty(a_sPredvolba) ? ": " : " [" + a_sPredvolba + "]: "));
                string s = Console.ReadLine();
                // ReadLine returns null at end of input. The default is then used so unattended
                // input does not loop or crash.
                if (s == null) return a_sPredvolba ?? "";
                s = s.Trim();
                return s.Length > 0 ? s : (a_sPredvolba ?? "");
            }
            catch
            {
                return a_sPredvolba ?? "";
            }
        }

        /// <summary>Načíta heslo z konzoly bez zobrazenia znakov.</summary>
        private static string m_Spytaj(string a_sVyzva)
        {
            // ReadKey(true) does not echo keys. Backspace removes the last character and keys with
            // no character value (KeyChar 0) are ignored.
            var sb = new System.Text.StringBuilder();
            try
            {
                Console.Write(a_sVyzva);
                while (true)
                {
                    ConsoleKeyInfo k = Console.ReadKey(true);
                    if (k.Key == ConsoleKey.Enter) break;
                    if (k.Key == ConsoleKey.Backspace)
                    {
                        if (sb.Length > 0) sb.Remove(sb.Length - 1, 1);
                    }
                    else if (k.KeyChar != 0) sb.Append(k.KeyChar);
                }
                Console.WriteLine();
            }
            catch
            {
                // On any console error the partly typed password is discarded and an empty string
                // is returned.
                return "";
            }
            return sb.ToString();
        }
    }
}
