/*
 * Creates connections, commands and parameters for MS SQL or SAP HANA. MS SQL goes through
 * SqlClient directly. For HANA, the provider assembly is located on disk the first time it is
 * needed (m_TypHana calls m_NajdiProvidera), its native folder is prepended to PATH, and it is
 * loaded with LoadFrom. The connection type and assembly are then cached in static fields under a
 * lock. The AssemblyResolve handler registered by the static constructor returns that cached
 * assembly whenever the runtime asks for Sap.Data.Hana. Once the type is cached no search runs
 * again, so m_NastavCestuProvidera only has an effect before the first HANA use.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;

namespace CALLAZA.EFAKTURY.Lib.Data
{
    /// <summary>
    /// Pripojenie na databazu - MS SQL nativne, SAP HANA cez provider <c>Sap.Data.Hana.v4.5.dll</c>
    /// nacitany za behu. Provider sa hlada v ceste z nastaveni, v environment premennej CALLAZA_HANA_PROVIDER,
    /// v adresari tejto assembly, pod HDBCLIENT a v beznych instalacnych cestach SAP HANA clienta
    /// (ado.net/v4.5 alebo dotnet/v4.5).
    /// </summary>
    public static class DbTovaren
    {
        private const string AssemblyHana = "Sap.Data.Hana";
        private const string TypHana = "Sap.Data.Hana.HanaConnection";
        private const string SuborHana = "Sap.Data.Hana.v4.5.dll";
        private const string Premenna = "CALLAZA_HANA_PROVIDER";
        /// <summary>
        /// Subfolders tried, in this order, under each HANA client root by m_VKoreni.
        /// </summary>
        private static readonly string[] Podadresare = { @"ado.net\v4.5", @"dotnet\v4.5" };
        private const int Timeout = 15;
        /// <summary>
        /// Appended by m_RetazecHana when the server part has no colon.
        /// </summary>
        private const int PortHana = 30015;
        /// <summary>
        /// Guards both the one-time resolver registration and the one-time provider load.
        /// </summary>
        private static readonly object Zamok = new object();
        /// <summary>
        /// Set together with _asmHana only after a successful load; non-null means the provider is
        /// usable.
        /// </summary>
        private static Type _typHana;
        private static Assembly _asmHana;
        private static bool _bRiesitel;
        [ThreadStatic]
        private static bool _bVRiesitelovi;
        private static string _sCestaPouzita = "";
        private static string _sCestaZadana = "";
        /// <summary>
        /// Last failure text, shown by p_Popis; a successful load clears it.
        /// </summary>
        private static string _sChyba = "";

        static DbTovaren()
        {
            // Registering here means the resolver exists before any code touches HANA types.
            m_ZarucRiesitela();
        }

        /// <summary>Co je dostupne a odkial sa to nacitava - pre log.</summary>
        public static string p_Popis
        {
            get
            {
                // Bitness is reported because m_PredvoleneKorene picks different install roots for
                // 64-bit and 32-bit processes.
                string s = (IntPtr.Size == 8 ? "x64" : "x86") + " proces";
                // A successful load takes precedence over any earlier error text.
                if (_sCestaPouzita.Length > 0)
                    return s + "  HANA provider: " + _sCestaPouzita;
                if (_sChyba.Length > 0)
                    return s + "  HANA provider: NENAČÍTANÝ - " + _sChyba;
                return s + "  HANA provider: zatiaľ nebol potrebný";
            }
        }

        /// <summary>True, ak sa v procese uz nacital Sap.Data.Hana.</summary>
        public static bool p_JeHanaNacitana
        {
            get { return _typHana != null; }
        }

        /// <summary>
        /// Cesta k <c>Sap.Data.Hana.v4.5.dll</c> z konfiguracie - preferuje sa pred environment premennou.
        /// Musi sa nastavit pred prvym pripojenim.
        /// </summary>
        public static void m_NastavCestuProvidera(string a_sCesta)
        {
            // Read only by m_NajdiProvidera, which runs only while _typHana is still null.
            _sCestaZadana = (a_sCesta ?? "").Trim();
        }

        /// <summary>Vytvori spojenie podla platformy; HANA ide cez provider nacitany za behu.</summary>
        public static IDbConnection m_Spojenie(DbPlatform a_platform, string a_sRetazec)
        {
            if (string.IsNullOrEmpty(a_sRetazec))
                throw new ArgumentException("Connection string nesmie byť prázdny.", "a_sRetazec");
            if (a_platform == DbPlatform.Hana)
            {
                // Passing the string selects the constructor that takes a connection string; the
                // first call triggers the provider search and load, and any exception from it
                // propagates.
                var obj = Activator.CreateInstance(m_TypHana(), new object[] { a_sRetazec });
                var con = obj as IDbConnection;
                if (con == null)
                    throw new InvalidOperationException(TypHana + " neimplementuje IDbConnection. Načítaný súbor: " + _sCestaPouzita);
                return con;
            }
            // Returned unopened; the caller opens it.
            return new SqlConnection(a_sRetazec);
        }

        /// <summary>Platforma zivého spojenia; nespoznane typy sa neposudzuju ako MS SQL.</summary>
        public static DbPlatform m_Platforma(IDbConnection a_con)
        {
            // Anything that isn't a SqlConnection, including null, is classed as HANA.
            return a_con is SqlConnection ? DbPlatform.MsSql : DbPlatform.Hana;
        }

        /// <summary>Command rovnakej platformy ako spojenie.</summary>
        public static IDbCommand m_Prikaz(IDbConnection a_con, string a_sSql)
        {
            if (a_con == null)
                throw new ArgumentNullException("a_con");
            IDbCommand cmd = a_con.CreateCommand();
            cmd.CommandText = a_sSql ?? "";
            cmd.CommandTimeout = 60;
            return cmd;
        }

        /// <summary>Pridanie parametra; MS SQL pouziva @meno a HANA :meno.</summary>
        public static IDbDataParameter m_Parameter(IDbCommand a_cmd, string a_sNazov, object a_oHodnota)
        {
            if (a_cmd == null)
                throw new ArgumentNullException("a_cmd");
            IDbDataParameter p = a_cmd.CreateParameter();
            p.ParameterName = m_NazovParametra(m_PlatformaPrikazu(a_cmd), a_sNazov);
            // null becomes DBNull.Value, so the provider sends an SQL NULL.
            p.Value = a_oHodnota ?? DBNull.Value;
            a_cmd.Parameters.Add(p);
            return p;
        }

        /// <summary>Normalizuje pomenovany parameter podla databazy.</summary>
        public static string m_NazovParametra(DbPlatform a_platform, string a_sNazov)
        {
            // Strips one leading @ or : and adds the platform prefix: (Hana, "@id") gives ":id",
            // (MsSql, " :id ") gives "@id", and an empty name stays "".
            string s = (a_sNazov ?? "").Trim();
            if (s.Length == 0)
                return s;
            if (s[0] == '@' || s[0] == ':')
                s = s.Substring(1);
            return (a_platform == DbPlatform.Hana ? ":" : "@") + s;
        }

        public static string m_RetazecMsSql(string a_sServer, string a_sDb, string a_sUser, string a_sHeslo)
        {
            // An empty user selects Windows integrated security with no credentials; otherwise a
            // SQL login with user and password is used.
            bool bW = string.IsNullOrEmpty(a_sUser);
            var b = new SqlConnectionStringBuilder();
            b.DataSource = a_sServer ?? "";
            b.InitialCatalog = a_sDb ?? "";
            b.IntegratedSecurity = bW;
            b.ConnectTimeout = Timeout;
            if (!bW)
            {
                b.UserID = a_sUser;
                b.Password = a_sHeslo ?? "";
            }
            return b.ConnectionString;
        }

        /// <summary>
        /// HANA retazec. Server "Host[:Port]" alebo "Db@Host[:Port]".
        /// </summary>
        public static string m_RetazecHana(string a_sServer, string a_sSchema, string a_sUser, string a_sHeslo)
        {
            string sServer = (a_sServer ?? "").Trim();
            string sDb = "";
            int n = sServer.IndexOf('@');
            // n > 0, so a leading "@" is not treated as a database separator and stays part of the
            // server.
            if (n > 0)
            {
                sDb = sServer.Substring(0, n).Trim();
                sServer = sServer.Substring(n + 1).Trim();
            }
            // "HDB@srv" becomes DatabaseName HDB on "srv:30015", while "srv:30041" keeps its own
            // port.
            if (sServer.Length > 0 && sServer.IndexOf(':') < 0)
                sServer = sServer + ":" + PortHana;
            string sSchema = (a_sSchema ?? "").Trim();
            // Each value passes through m_Hodnota, so a ';' or '"' in a password is quoted;
            // DatabaseName and Current Schema appear only when non-empty.
            return "Server=" + m_Hodnota(sServer) + (sDb.Length > 0 ? ";DatabaseName=" + m_Hodnota(sDb) : "") +
                ";UserID=" + m_Hodnota(a_sUser) + ";Password=" + m_Hodnota(a_sHeslo) +
                (sSchema.Length > 0 ? ";Current Schema=" + m_Hodnota(sSchema) : "") +
                ";Connection Timeout=" + Timeout + ";";
        }

        /// <summary>
        /// Z connection stringu vrati server v tvare <c>{DB}@{Server}</c>, ak je v nom zadana databaza;
        /// inak len server.
        /// </summary>
        public static string m_ServerZRetazca(string a_sRetazec)
        {
            string s = a_sRetazec ?? "";
            if (s.Length == 0)
                return "";

            string sServer = "";
            string sDb = "";
            foreach (string sCiast in s.Split(';'))
            {
                int n = sCiast.IndexOf('=');
                // Skips fragments that have no '=' or that start with '='.
                if (n <= 0)
                    continue;
                string sKluc = sCiast.Substring(0, n).Trim().ToLowerInvariant();
                string sHodnota = sCiast.Substring(n + 1).Trim();
                // Removes one pair of surrounding double quotes from the value.
                if (sHodnota.Length >= 2 && sHodnota[0] == '"' && sHodnota[sHodnota.Length - 1] == '"')
                    sHodnota = sHodnota.Substring(1, sHodnota.Length - 2);
                if (sKluc == "server" || sKluc == "data source" || sKluc == "datasource" ||
                    sKluc == "addr" || sKluc == "address" || sKluc == "network address")
                {
                    // The first server-like key wins; for DatabaseName the last occurrence wins.
                    if (sServer.Length == 0)
                        sServer = sHodnota;
                }
                else if (sKluc == "databasename" || sKluc == "database name")
                    sDb = sHodnota;
            }

            // "Server=srv:30015;DatabaseName=HDB" gives "HDB@srv:30015"; a server that already
            // contains '@' is returned unchanged.
            if (sDb.Length > 0 && sServer.Length > 0 && sServer.IndexOf('@') < 0)
                return sDb + "@" + sServer;
            return sServer;
        }

        /// <summary>Vrati dovod, ak platforma nie je dostupna; prazdny retazec znamena OK.</summary>
        public static string m_Preveruj(DbPlatform a_platform)
        {
            // MS SQL is always considered available.
            if (a_platform != DbPlatform.Hana)
                return "";
            try
            {
                // Forces the provider search and load; its failure message becomes the returned
                // reason.
                m_TypHana();
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Zaregistruje (raz) riesitela assembly, ktory na poziadavku o Sap.Data.Hana vrati nacitany provider.
        /// </summary>
        public static void m_ZarucRiesitela()
        {
            lock (Zamok)
            {
                // Called from both the static constructor and m_TypHana; the flag makes every call
                // after the first a no-op.
                if (_bRiesitel)
                    return;
                AppDomain.CurrentDomain.AssemblyResolve += m_Riesitel;
                _bRiesitel = true;
            }
        }

        private static Assembly m_Riesitel(object a_odosielatel, ResolveEventArgs a_e)
        {
            string sMeno = a_e != null ? a_e.Name ?? "" : "";
            // Returning null for other assemblies lets the runtime continue its normal lookup.
            if (!sMeno.StartsWith(AssemblyHana, StringComparison.OrdinalIgnoreCase))
                return null;

            // ochrana pred rekurziou, ak nacitanie providera samo vyvola tuto udalost
            if (_asmHana == null && !_bVRiesitelovi)
            {
                _bVRiesitelovi = true;
                try
                {
                    m_TypHana();
                }
                catch
                {
                    // nechaj CLR hladat podla bindingu
                }
                finally
                {
                    _bVRiesitelovi = false;
                }
            }
            // null when the load failed, which leaves the runtime to report its own binding
            // failure.
            return _asmHana;
        }

        private static Type m_TypHana()
        {
            // Lock-free fast path; the same check is repeated after locking, in case another
            // thread finished the load.
            if (_typHana != null)
                return _typHana;

            lock (Zamok)
            {
                if (_typHana != null)
                    return _typHana;

                // Throws FileNotFoundException with _sChyba set when nothing is found; it
                // propagates out of m_TypHana.
                string sCesta = m_NajdiProvidera();

                // Must happen before LoadFrom, because the provider's native part is found through
                // PATH.
                m_PridajDoPath(sCesta);

                Assembly asm;
                try
                {
                    asm = Assembly.LoadFrom(sCesta);
                }
                catch (Exception ex)
                {
                    // A failure leaves _typHana null, so the next call searches and loads again.
                    _sChyba = "súbor " + sCesta + " sa nedal načítať: " + ex.Message;
                    throw new InvalidOperationException(_sChyba, ex);
                }

                Type t = asm.GetType(TypHana, false);
                if (t == null)
                {
                    _sChyba = "v " + sCesta + " nie je typ Sap.Data.Hana.HanaConnection.";
                    throw new InvalidOperationException(_sChyba);
                }

                _sCestaPouzita = sCesta;
                _sChyba = "";
                _typHana = t;
                _asmHana = asm;
                m_ZarucRiesitela();
                return _typHana;
            }
        }

        /// <summary>Postupne skusa cesty v poradi: z nastaveni, environment premenna, adresar assembly, HDBCLIENT a bezne instalacne cesty.</summary>
        private static string m_NajdiProvidera()
        {
            // A configured path is exclusive: if it is set but missing, the search fails without
            // trying any other location.
            if (_sCestaZadana.Length > 0)
            {
                if (File.Exists(_sCestaZadana))
                    return _sCestaZadana;
                _sChyba = "cesta z nastavení neexistuje: " + _sCestaZadana;
                throw new FileNotFoundException(_sChyba, _sCestaZadana);
            }

            // An environment variable pointing to a missing file is skipped without an error.
            string sEnv = (Environment.GetEnvironmentVariable(Premenna) ?? "").Trim();
            if (sEnv.Length > 0 && File.Exists(sEnv))
                return sEnv;

            string sObyc = Path.Combine(m_NasAdresar(), SuborHana);
            if (File.Exists(sObyc))
                return sObyc;

            string sSap = (Environment.GetEnvironmentVariable("HDBCLIENT") ?? "").Trim();
            if (sSap.Length > 0)
            {
                // Tries the HDBCLIENT root with both subfolders before falling back to the default
                // roots.
                string s = m_VKoreni(sSap);
                if (s.Length > 0)
                    return s;
            }

            foreach (string koren in m_PredvoleneKorene())
            {
                string s = m_VKoreni(koren);
                if (s.Length > 0)
                    return s;
            }

            _sChyba = SuborHana + " sa nenašiel (" + (IntPtr.Size == 8 ? "x64" : "x86") + " proces). Zadaj cestu v nastaveniach alebo nainštaluj SAP HANA client.";
            throw new FileNotFoundException(_sChyba, SuborHana);
        }

        private static string m_VKoreni(string a_sKoren)
        {
            foreach (string sPod in Podadresare)
            {
                // For root R this checks R\ado.net\v4.5\Sap.Data.Hana.v4.5.dll, then
                // R\dotnet\v4.5\Sap.Data.Hana.v4.5.dll.
                string s = Path.Combine(a_sKoren, Path.Combine(sPod, SuborHana));
                if (File.Exists(s))
                    return s;
            }
            return "";
        }

        private static string[] m_PredvoleneKorene()
        {
            // A 64-bit process searches under Program Files and a 32-bit one under Program Files
            // (x86); each also tries a fixed path on drive C.
            if (IntPtr.Size == 8)
                return new[] {Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"sap\hdbclient"),
                    @"C:\Program Files\sap\hdbclient"};
            return new[] {Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"SAP\hdbclient"),
                @"C:\Program Files (x86)\SAP\hdbclient"};
        }

        /// <summary>
        /// Provider na svoju natívnu časť <c>libadonetHDB.dll</c> hlada cez PATH procesu; zadana cesta
        /// to sama nevie a inak povie: Unable to load DLL 'libadonetHDB.dll'.
        /// </summary>
        private static void m_PridajDoPath(string a_sCestaDll)
        {
            try
            {
                string sAdresar = Path.GetDirectoryName(a_sCestaDll);
                if (sAdresar == null)
                    return;
                DirectoryInfo di = new DirectoryInfo(sAdresar);
                // Goes two levels up from the DLL's folder; for …\hdbclient\ado.net\v4.5\ that is
                // …\hdbclient, where libadonetHDB.dll is expected.
                if (di.Parent != null && di.Parent.Parent != null)
                    sAdresar = di.Parent.Parent.FullName;
                if (!File.Exists(Path.Combine(sAdresar, "libadonetHDB.dll")))
                    return;
                string sPath = Environment.GetEnvironmentVariable("PATH") ?? "";
                // Case-insensitive substring check, so the folder is not added twice.
                if (sPath.IndexOf(sAdresar, StringComparison.OrdinalIgnoreCase) >= 0)
                    return;
                // Prepends the folder so it is found first; this changes only this process's
                // environment.
                Environment.SetEnvironmentVariable("PATH", sAdresar + ";" + sPath);
            }
            catch
            {
                // nepodarilo sa - nacitanie providera potom zlyha s vlastnou vysvetlujucou chybou
            }
        }

        /// <summary>
        /// Adresar tejto assembly; ak sa neda zistit, zakladny adresar aplikacie.
        /// </summary>
        private static string m_NasAdresar()
        {
            try
            {
                // Location can be empty, for example for an assembly loaded from bytes, which is
                // why the base directory serves as the fallback.
                string sZdroj = Assembly.GetExecutingAssembly().Location;
                if (!string.IsNullOrEmpty(sZdroj))
                {
                    string sAdresar = Path.GetDirectoryName(sZdroj);
                    if (!string.IsNullOrEmpty(sAdresar))
                        return sAdresar;
                }
            }
            catch
            {
                // pouzije sa fallback nizsie
            }
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        private static DbPlatform m_PlatformaPrikazu(IDbCommand a_cmd)
        {
            // Same classification rule as m_Platforma: anything that isn't a SqlCommand counts as
            // HANA.
            return a_cmd is SqlCommand ? DbPlatform.MsSql : DbPlatform.Hana;
        }

        /// <summary>Hodnotu s ';' alebo '"' obali uvodzovkami a vnutorne uvodzovky zdvoji.</summary>
        private static string m_Hodnota(string a_s)
        {
            string s = a_s ?? "";
            // "a;b" becomes "\"a;b\"" and x"y becomes "x""y" wrapped in quotes; values containing
            // neither character are unchanged.
            return (s.IndexOf(';') < 0 && s.IndexOf('"') < 0) ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
        }
    }
}
