using System;
using System.Data;
using System.Xml;
using SAPbobsCOM;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Kurier;
using CALLAZA.EFAKTURY.Lib.Sap;

namespace CALLAZA.EFAKTURY.Lib.Api
{
    /// <summary>
    /// kontext behu, vola sa na zaciatku kazdeho dispatchu
    /// uchova spojenie, cestu k configu a vytvoreny kurierApi client
    /// </summary>
    public class EfakturaKontext : IDisposable
    {
        private readonly Company _company;
        private readonly DbPlatform _platform;

        private string _sCommonDb = string.Empty;
        private IDbConnection _con;
        private KurierApiClient _kurier;
        private SqlSourceProvider _sql;
        private Nastavenia _nastavenia;
        private Licencie _licencie;
        /// true ak je spojenie prevzate zvonku (z UI) - toto nesmie zatvarat ani uvolnovat
        private bool _bCudziePripojenie;
        /// spojovaci retazec predany do .Net/COM casti - z firemnych nastaveni alebo z configu
        /// pouzivat iba na sestavenie pripojenia, nie ako indikator, odkial prisiel
        private string _sConnectionString = string.Empty;
        /// odkial ma retazec - aby sa chybajuca konfiguracia nemuselo hadat
        private string _sZdrojSpojenia = "(zatiaľ sa nepripájalo)";
        private string _sZFirmy;
        private bool _bConfigPouzitelny;
        private bool _bDisposed;

        /// <summary>
        /// Every factory goes through here, so a null Company always fails before anything else
        /// runs; the connection may be null and is then built lazily in p_Connection.
        /// </summary>
        private EfakturaKontext(Company a_company, DbPlatform a_platform, IDbConnection a_con, bool a_bCudzie)
        {
            if (a_company == null) throw new ArgumentNullException("a_company");
            _company = a_company;
            _platform = a_platform;
            _con = a_con;
            _bCudziePripojenie = a_bCudzie;
            // jazyk slovenskych hlasok sa rovno nastavuje z jazyka Company.
            m_NastavJazyk(a_company);
        }

        /// <summary>
        /// Jazyk hlasok z jazyka Company.
        /// </summary>
        private static void m_NastavJazyk(Company a_company)
        {
            // Reading the language must never stop the context from being built, so any failure
            // leaves Texty.p_Jazyk as it was.
            try
            {
                if (a_company == null) return;
                Texty.p_Jazyk = a_company.language.ToString();
            }
            catch { }
        }

        /// <summary>Spojenie dodane z UI. Zatvorenie a uvolnenie je na volajucom.</summary>
        public static EfakturaKontext m_Prevezmi(Company a_company, IDbConnection a_con,
            string a_sCommonDb, DbPlatform a_platform)
        {
            if (a_con == null) throw new ArgumentNullException("a_con");
            if (string.IsNullOrEmpty(a_sCommonDb))
                throw new ArgumentException("Meno spolocnej databazy musi byt zadane.", "a_sCommonDb");
            // The true flag marks the connection as borrowed: Dispose and m_PrepniSpojenie will
            // never close or dispose it.
            EfakturaKontext kont = new EfakturaKontext(a_company, a_platform, a_con, true);
            kont._sCommonDb = a_sCommonDb.Trim();
            // Checked right away, so a borrowed connection pointing at another database fails here
            // rather than at the first query.
            kont.m_OverDatabazu();
            return kont;
        }

        /// <summary>
        /// Platforma je dana typom SAP servera. Zavisi od nej uplne vsetko, takze sa netipuje.
        /// HANA je len ak je povedane inak - MsSQL je to predvolene.
        /// </summary>
        public static DbPlatform m_Platforma(Company a_company)
        {
            if (a_company == null) throw new ArgumentNullException("a_company");
            // Any server type whose name contains "HANA", in any case, gives Hana; every other
            // value, including unknown ones, gives MsSql.
            string typ = a_company.DbServerType.ToString();
            return typ.IndexOf("HANA", StringComparison.OrdinalIgnoreCase) >= 0
                ? DbPlatform.Hana : DbPlatform.MsSql;
        }

        public static EfakturaKontext m_ZConfigu(Company a_company)
        {
            return m_ZConfigu(a_company, m_Platforma(a_company), null);
        }

        public static EfakturaKontext m_ZConfigu(Company a_company, DbPlatform a_platform)
        {
            return m_ZConfigu(a_company, a_platform, null);
        }

        /// <summary>a_fDesifruj - delegat na desifrovanie hesla z configu. Bez neho skusi interne.</summary>
        public static EfakturaKontext m_ZConfigu(Company a_company, DbPlatform a_platform,
            Func<string, string> a_fDesifruj)
        {
            // No connection is opened here; the config only prepares the connection string, and
            // the first use of p_Connection opens it.
            EfakturaKontext kont = new EfakturaKontext(a_company, a_platform, null, false);
            kont.m_NacitajKonfiguraciu(a_fDesifruj);
            return kont;
        }

        /// <summary>
        /// Kontext pre eFAKTURA DLL. So spojenim z UI sa spojenie prevezme,
        /// inak sa nacita z configu.
        ///
        /// Ak je meno spolocnej databazy zadane, ma prednost pred configom.
        /// </summary>
        public static EfakturaKontext m_Vytvor(Company a_company, DbPlatform a_platform,
            IDbConnection a_con, string a_sCommonDb)
        {
            if (a_con != null)
            {
                // With a borrowed connection the config file is never read, so the shared database
                // name can only come from the caller.
                if (string.IsNullOrEmpty(a_sCommonDb))
                    throw new ArgumentException(
                        "Pri prevzatom spojeni musi byt meno spolocnej databazy zadane - z configu sa necita.",
                        "a_sCommonDb");
                return m_Prevezmi(a_company, a_con, a_sCommonDb, a_platform);
            }
            EfakturaKontext kont = m_ZConfigu(a_company, a_platform, null);
            // The caller's name replaces the CommonDb attribute read from the config, but only
            // when it is not empty.
            if (!string.IsNullOrEmpty(a_sCommonDb))
                kont._sCommonDb = a_sCommonDb.Trim();
            return kont;
        }

        // sekcia FIRMA ======================================
        /// <summary>
        /// Meno spolocnej databazy.
        /// </summary>
        public string p_CommonDb
        {
            get { return _sCommonDb; }
        }

        /// <summary>Odkial je spojovaci retazec - len k diagnostike.</summary>
        public string p_ZdrojSpojenia
        {
            get { return _sZdrojSpojenia; }
        }

        /// <summary>
        /// meno firemnej databazy - z objektoveho modelu
        /// </summary>
        public string p_CompanyDb
        {
            get { return _company.CompanyDB; }
        }

        /// <summary>navratenie SAPbobsCOM.Company objekt</summary>
        public Company p_Company
        {
            get { return _company; }
        }

        /// <summary>navratenie SAP licenčný server</summary>
        public string p_LicencnyServer
        {
            // DI API getters can throw when the company is not connected, so every failure gives
            // "" instead.
            get { try { return _company == null ? "" : (_company.LicenseServer ?? "").Trim(); } catch { return ""; } }
        }

        /// <summary>navratenie SAP SLD server</summary>
        public string p_SldServer
        {
            get { try { return _company == null ? "" : (_company.SLDServer ?? "").Trim(); } catch { return ""; } }
        }

        /// <summary>Pristup k firemným dátam cez DI-API</summary>
        public IFirmaPristup m_FirmaPristup()
        {
            if (_company == null)
                throw new InvalidOperationException("Pristup cez DI-API nie je k dispozicii - chyba Company.");
            return new DiApiFirmaPristup(_company);
        }

        /// <summary>Oprávnenia prihláseného užívateľa SAP - čítajú sa pri každom volaní znova.</summary>
        public Opravnenia m_Opravnenia()
        {
            string sUzivatel;
            try { sUzivatel = (_company.UserName ?? "").Trim(); }
            catch { sUzivatel = ""; }
            return new Opravnenia(m_FirmaPristup(), sUzivatel);
        }

        /// <summary>Licencie segmentu pre túto firmu - lazy.</summary>
        public Licencie m_Licencie()
        {
            if (_licencie == null)
                _licencie = new Licencie(this);
            return _licencie;
        }

        /// <summary>nazov servera na ktorom sa nachadza SAP databaza</summary>
        public string p_SqlServer
        {
            get { try { return _company == null ? "" : (_company.Server ?? "").Trim(); } catch { return ""; } }
        }

        /// <summary>typ databazy udany v SAP (napr: MSSQL2014)</summary>
        public string p_SapDbTyp
        {
            get { try { return _company != null ? _company.DbServerType.ToString() : ""; } catch { return ""; } }
        }

        /// <summary>
        /// Platforma, zadana pri vytvoreni kontextu.
        /// </summary>
        public DbPlatform p_Platform
        {
            get { return _platform; }
        }

        /// <summary>typ databazy</summary>
        public string p_DbServerType
        {
            get { try { return _company.DbServerType.ToString(); } catch { return ""; } }
        }

        /// <summary>Licencny server zadefinovany v SAP bez portu (napr: http://192.168.1.1:50000 prejde na server 192.168.1.1)</summary>
        public string p_AppServer
        {
            get
            {
                // The server part comes from PeppolPaths.m_BezPortu applied to LicenseServer; any
                // error, and a null Company, gives "".
                try { return _company == null ? "" : CALLAZA.EFAKTURY.Lib.Flow.PeppolPaths.m_BezPortu(_company.LicenseServer); }
                catch { return ""; }
            }
        }

        /// <summary>
        /// Spolocna databaza z @CALLAZA_FNAS.U_CALLAZA_DBN, inak z configu, inak predvolba.
        /// </summary>
        public string p_CommonDbZakaznika
        {
            get
            {
                // This lookup may open the connection lazily; any failure turns into "" and falls
                // through to the next source.
                string dbn = m_DbnZFnas();
                if (dbn.Length > 0) return dbn;
                if (!string.IsNullOrEmpty(_sCommonDb)) return _sCommonDb;
                // The fixed default applies only when neither @CALLAZA_FNAS nor the config gives a
                // name.
                return "DF_Common";
            }
        }

        /// <summary>Odkial je p_CommonDbZakaznika - len k diagnostike v okne.</summary>
        public string p_CommonDbZdroj
        {
            get
            {
                bool bDostupna = true;
                string sDbn;
                // The strict variant is used so an unreachable database can be told apart from an
                // empty field.
                try { sDbn = m_PoleZFnasPrisne("U_CALLAZA_DBN"); }
                catch { sDbn = ""; bDostupna = false; }

                if (sDbn.Length > 0) return "@CALLAZA_FNAS.U_CALLAZA_DBN";
                if (!bDostupna) return "PREDVOLBA - DB NEDOSTUPNA";  // databaza nie je dostupna - pouzije sa predvolba
                if (!string.IsNullOrEmpty(_sCommonDb)) return "CALLAZA_KurierApi.config";
                return "PREDVOLBA v kode";
            }
        }

        /// <summary>Pole @CALLAZA_FNAS, chyba sa nezachytava - na diagnostiku.</summary>
        private string m_PoleZFnasPrisne(string a_sPole)
        {
            // The company database name is always used as an explicit prefix, so without it no
            // query is built.
            if (string.IsNullOrEmpty(p_CompanyDb)) return "";
            using (IDbCommand cmd = p_Connection.CreateCommand())
            {
                // Doubling quotes and brackets keeps the field name valid inside both the outer
                // string literal and the bracketed identifier.
                string poleLit = a_sPole.Replace("'", "''").Replace("]", "]]");
                cmd.CommandText = _platform == DbPlatform.Hana
                    ? "SELECT TOP 1 LTRIM(RTRIM(COALESCE(\"" + a_sPole.Replace("\"", "\"\"")
                      + "\", ''))) FROM \"" + p_CompanyDb.Replace("\"", "\"\"") + "\".\"@CALLAZA_FNAS\""
                    : "IF COL_LENGTH('" + p_CompanyDb.Replace("'", "''") + "..@CALLAZA_FNAS', '" + poleLit
                      + "') IS NOT NULL"
                      + " EXEC('SELECT TOP 1 LTRIM(RTRIM(ISNULL([" + poleLit + "], '''')))"
                      + " FROM [" + p_CompanyDb.Replace("]", "]]") + "]..[@CALLAZA_FNAS]')";
                cmd.CommandTimeout = 15;
                object v = cmd.ExecuteScalar();
                return v == null || v == DBNull.Value ? "" : Convert.ToString(v).Trim();
            }
        }

        /// <summary>
        /// z firemnych nastaveni sa berie true/false (povolenie generovania XML)
        /// </summary>
        public bool p_GenerujeXml
        {
            get
            {
                // A null setting counts as "no"; besides the values Prepinac.m_Ano accepts, "T" in
                // any case also means yes.
                string v = (p_GenXml ?? "").Trim();
                return Prepinac.m_Ano(v) || v.Equals("T", StringComparison.OrdinalIgnoreCase);
            }
        }
        public string p_GenXml { get { return m_Nastavenia().p_GenXml; } }

        public string p_SppMarketing { get { return m_Nastavenia().p_SppMarketing; } }
        /// <summary>atribút pre dobropis</summary>
        public string p_SppDobropis { get { return m_Nastavenia().p_SppDobropis; } }
        public string p_Ef100R { get { return m_Nastavenia().p_Ef100R; } }
        public string p_Ef0Jc { get { return m_Nastavenia().p_Ef0Jc; } }
        public string p_EfZak { get { return m_Nastavenia().p_EfZak; } }
        public string p_EfSns { get { return m_Nastavenia().p_EfSns; } }

        //sekcia CESTY ======================================
        /// <summary>
        /// cesta k miestu kam sa zapisu subory na odoslanie
        /// </summary>
        public string p_CestaOdoslanie { get { return m_Nastavenia().p_CestaOdoslanie; } }

        /// <summary>
        /// Cesta k uložisku prijatých správ.
        /// </summary>
        public string p_CestaPrijem { get { return m_Nastavenia().p_CestaPrijem; } }

        /// <summary>
        /// cesta k miestu logov eFaktury
        /// </summary>
        public string p_CestaLog { get { return m_Nastavenia().p_CestaLog; } }

        /// <summary>Samostatne logy pre API volania</summary>
        public string p_CestaApiLog { get { return m_Nastavenia().p_CestaApiLog; } }

        // sekcia SKUŠKA ECM ======================================
        public EcmSkuska m_EcmSkuska(string a_sProtokol)
        {
            return new EcmSkuska(p_Company, p_CompanyDb, a_sProtokol, p_Connection);
        }

        /// <summary>
        /// spojovaci retazec pre serverovy proces generatora (Host).
        ///
        /// Vracia nastaveny retazec, ked nie je, tak retazec otvoreneho spojenia.
        /// </summary>
        public string p_ConnectionStringPreGen
        {
            // Set by the company settings, the config file, m_RetazecPreGenerator or
            // m_PrepniSpojenie; when none of these has run, it falls back to the open connection's
            // own string.
            get { return !string.IsNullOrEmpty(_sConnectionString) ? _sConnectionString : (_con != null ? _con.ConnectionString : string.Empty); }
        }

        /// <summary>
        /// Retazec poslany volajucim - ekvivalent firemnych nastaveni.
        /// Prazdny retazec sa ignoruje.
        /// </summary>
        public void m_RetazecPreGenerator(string a_sRetazec)
        {
            if (string.IsNullOrEmpty(a_sRetazec)) return;
            _sConnectionString = a_sRetazec;
        }

        /// <summary>Pole @CALLAZA_FNAS pre aktualnu firmu, "" ked tabulka/pole neexistuje.</summary>
        private string m_DbnZFnas()
        {
            return m_PoleZFnas("U_CALLAZA_DBN");
        }

        private string m_PoleZFnas(string a_sPole)
        {
            try
            {
                // This is the tolerant twin of m_PoleZFnasPrisne: it runs the same query, but
                // every error, including one from opening the connection, gives "".
                if (string.IsNullOrEmpty(p_CompanyDb)) return "";
                using (IDbCommand cmd = p_Connection.CreateCommand())
                {
                    // IF COL_LENGTH podmienuje aj EXEC.
                    string poleLit = a_sPole.Replace("'", "''").Replace("]", "]]");
                    cmd.CommandText = _platform == DbPlatform.Hana
                        ? "SELECT TOP 1 LTRIM(RTRIM(COALESCE(\"" + a_sPole.Replace("\"", "\"\"")
                          + "\", ''))) FROM \"" + p_CompanyDb.Replace("\"", "\"\"") + "\".\"@CALLAZA_FNAS\""
                        : "IF COL_LENGTH('" + p_CompanyDb.Replace("'", "''") + "..@CALLAZA_FNAS', '" + poleLit
                          + "') IS NOT NULL"
                          + " EXEC('SELECT TOP 1 LTRIM(RTRIM(ISNULL([" + poleLit + "], '''')))"
                          + " FROM [" + p_CompanyDb.Replace("]", "]]") + "]..[@CALLAZA_FNAS]')";
                    cmd.CommandTimeout = 15;

                    object v = cmd.ExecuteScalar();
                    return v == null || v == DBNull.Value ? "" : Convert.ToString(v).Trim();
                }
            }
            catch { return ""; }
        }

        /// <summary>True ak sme dostali spojenie z volajuceho, nezatvarame ho a neuvolnujeme</summary>
        public bool p_CudziePripojenie
        {
            get { return _bCudziePripojenie; }
        }

        /// <summary>
        /// Prevezme spojenie z UI formulara. Doterajsie vlastne spojenie sa uvolni.
        /// </summary>
        public void m_PrepniSpojenie(IDbConnection a_con)
        {
            if (a_con == null) throw new ArgumentNullException("a_con");
            // The new connection is disposed only when it is a different object that this context
            // owns; the same instance passed again is kept.
            if (!Object.ReferenceEquals(_con, a_con) && _con != null && !_bCudziePripojenie)
            {
                try { _con.Dispose(); }
                catch { }
            }
            _con = a_con;
            // From here on the connection belongs to the caller, so Dispose will leave it open.
            _bCudziePripojenie = true;
            _sZdrojSpojenia = "zadané v okne";
            // Some providers can throw when the string is read; the old string is kept in that
            // case.
            try { _sConnectionString = a_con.ConnectionString; }
            catch { }
        }

        /// <summary>connection objekt (get lazy) - ked neexistuje vytvori ho, a ked nie je otvoreny, otvori ho</summary>
        public IDbConnection p_Connection
        {
            get
            {
                // Disposed contexts refuse access instead of silently opening a new connection.
                if (_bDisposed) throw new ObjectDisposedException("EfakturaKontext");
                if (_con == null)
                {
                    if (_bCudziePripojenie)
                        throw new InvalidOperationException("Externe pripojenie uz nie je k dispozicii.");
                    // The connection string is built only on first use, so the company settings
                    // and the config are read no earlier than needed.
                    _con = DbTovaren.m_Spojenie(_platform, m_RetazecSpojenia());
                }
                if (_con.State == ConnectionState.Broken)
                {
                    if (_bCudziePripojenie)
                        // Obnovit ma ten kto to vytvoril.
                        throw new InvalidOperationException("Externe pripojenie je v stave Broken. Obnovit ho musi ten, kto ho vytvoril.");
                    // A Broken connection has to be closed before Open can be called on it again.
                    _con.Close();
                }
                if (_con.State != ConnectionState.Open)
                    _con.Open();
                return _con;
            }
        }


        /// <summary>
        /// KurierApi client - vytvara sa lazy pri prvom volani.
        /// </summary>
        public KurierApiClient m_Kurier()
        {
            if (_kurier == null)
            {
                // pre HANA sa pouziva samostatna DLL
                string sDllNazov = _platform == DbPlatform.Hana ? "KurierApiDllvDotNet4H.dll" : "KurierApiDllvDotNet4.dll";
                string sDllCesta = System.IO.Path.Combine(
                    AppDomain.CurrentDomain.BaseDirectory, sDllNazov);
                if (!System.IO.File.Exists(sDllCesta))
                    throw new InvalidOperationException(
                        "Kniznica " + sDllNazov + " sa nenasla: " + sDllCesta);

                // The connection is opened before the shared database check because opening it can
                // fill _sCommonDb from @CALLAZA_FNAS.U_CALLAZA_DBN.
                IDbConnection con = p_Connection;
                // spolocna databaza je povinny udaj - bez nej kurier nevie, kde su jeho tabulky.
                if (_sCommonDb.Length == 0)
                    throw new InvalidOperationException(
                        "Nie je známe meno spoločnej databázy. Vyplň @CALLAZA_FNAS.U_CALLAZA_DBN" +
                        " - bez neho KurierApi nevie, kde má svoje tabuľky.");
                _kurier = new KurierApiClient(sDllCesta, _sCommonDb, con);

                // Reading the settings can fail, but the client is still returned, just without a
                // log path.
                try { _kurier.p_CestaDllLog = m_Nastavenia().p_CestaDllLog; }
                catch { _kurier.p_CestaDllLog = ""; }
            }
            return _kurier;
        }

        /// <summary>Zdroj SQL - lazy, nastavi mu schemy zo spojenia</summary>
        public SqlSourceProvider m_SqlSource()
        {
            if (_sql == null)
            {
                _sql = new SqlSourceProvider(_platform);
                // Setting up the schemas needs the open connection and p_CommonDbZakaznika, which
                // may run its own query.
                _sql.m_NastavSchemy(p_Connection, p_CompanyDb, p_CommonDbZakaznika);
            }
            return _sql;
        }

        /// <summary>Nastavenia - lazy, nacitaju sa pre aktualnu firmu</summary>
        public Nastavenia m_Nastavenia()
        {
            if (_nastavenia == null)
                _nastavenia = Nastavenia.m_Nacitaj(p_Connection, m_SqlSource(), _platform, p_CompanyDb);
            return _nastavenia;
        }

        public void Dispose()
        {
            if (_bDisposed) return;
            try
            {
                // A borrowed connection is only dropped from this context here, never closed; any
                // cleanup error is swallowed so the rest of Dispose still runs.
                if (_con != null && !_bCudziePripojenie)
                {
                    if (_con.State != ConnectionState.Closed) _con.Close();
                    _con.Dispose();
                }
            }
            catch { }
            _con = null;
            // The courier client and SQL source are only dropped, not disposed, because they held
            // the same connection.
            _kurier = null;
            // _nastavenia is not cleared, but p_Connection refuses all access after this point
            // anyway.
            _sql = null;
            _bDisposed = true;
        }

        // INTERNALS ==========================================================

        /// <summary>
        /// Pripojenie musi smerovat na skutocnu databazu firmy.
        /// Prikazy segmentu eFAKTURA su bez prefixu databazy - takze
        /// na cudzej databaze by citali cudzie tabulky.
        /// </summary>
        private void m_OverDatabazu()
        {
            string sFirma = p_CompanyDb;
            // When either name is unknown, the check is skipped rather than failing.
            if (string.IsNullOrEmpty(sFirma)) return;
            string sAktualna = _con.Database;
            if (string.IsNullOrEmpty(sAktualna)) return;
            if (!sAktualna.Equals(sFirma, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(
                    "Pripojenie smeruje na databazu '" + sAktualna + "', ocakava sa firemna '" + sFirma + "'."
                    + Environment.NewLine + "Prikazy segmentu eFAKTURA su bez prefixu databazy, takze by citali cudzie tabulky.");
        }
        private string m_RetazecSpojenia()
        {
            // najprv firemne nastavenia, potom config
            string sFirma = m_SpojenieZFirmy();
            if (sFirma.Length > 0)
            {
                // The string is kept so p_ConnectionStringPreGen hands the same connection to the
                // generator.
                _sConnectionString = sFirma;
                return sFirma;
            }

            // A config string that is present but not usable (no server, or no user without
            // integrated security) is never used.
            if (_bConfigPouzitelny) return _sConnectionString;

            throw new InvalidOperationException(
                "Nie je z čoho postaviť spojenie na databázu firmy " + p_CompanyDb + "."
                + Environment.NewLine + "V @CALLAZA_FSERV.U_CALLAZA_USRS nie je SQL používateľ a CALLAZA_KurierApi.config je prázdny."
                + Environment.NewLine + "Vyplň U_CALLAZA_USRS a U_CALLAZA_PUSRS v nastaveniach segmentu "
                + "(šifrovanie určuje @CALLAZA_FNAS.U_CALLAZA_CRIP). Prázdny U_CALLAZA_USRS znamená prihlásenie Windows.");
        }

        /// <summary>Spojovaci retazec postaveny z @CALLAZA_FSERV a @CALLAZA_FNAS, "" ak sa neda.</summary>
        private string m_SpojenieZFirmy()
        {
            // Cached after the first try, including an empty result, so the settings are read at
            // most once.
            if (_sZFirmy != null) return _sZFirmy;
            _sZFirmy = "";
            // The source is preset to the config; it is overwritten only when the company settings
            // produce a string.
            _sZdrojSpojenia = "CALLAZA_KurierApi.config";
            try
            {
                IFirmaPristup fp = m_FirmaPristup();
                string usr  = m_PoleFirmy(fp, "@CALLAZA_FSERV", "U_CALLAZA_USRS");    // SQL server login, bez loginu je "" = Trusted_Connection
                string heslo = m_PoleFirmy(fp, "@CALLAZA_FSERV", "U_CALLAZA_PUSRS");
                string host  = m_PoleFirmy(fp, "@CALLAZA_FNAS", "U_CALLAZA_SQLS");
                string crip = m_PoleFirmy(fp, "@CALLAZA_FNAS", "U_CALLAZA_CRIP");

                if (host.Length == 0) host = p_SqlServer;   // DB server firmy
                // The string needs both a host and the company database; if either is missing, the
                // config is used instead.
                if (host.Length == 0 || p_CompanyDb.Length == 0) return _sZFirmy;

                // Prázdny U_CALLAZA_USRS == prihlasovanie cez login Windows - Trusted_Connection = true
                bool bWin = usr.Length == 0;
                // Decryption is only tried for SQL logins when @CALLAZA_FNAS.U_CALLAZA_CRIP is a
                // yes value; a decryption error leaves the result as "".
                if (!bWin && Prepinac.m_Ano(crip)) heslo = m_Desifruj(heslo);

                // With an empty user the string is built without credentials. The source text
                // notes that HANA does not support Windows login, so on HANA that string carries
                // no user.
                _sZFirmy = _platform == DbPlatform.Hana
                    ? DbTovaren.m_RetazecHana(host, p_CompanyDb, usr, heslo)
                    : DbTovaren.m_RetazecMsSql(host, p_CompanyDb, usr, heslo);
                _sZdrojSpojenia = "@CALLAZA_FSERV / @CALLAZA_FNAS" + (bWin
                    ? (_platform == DbPlatform.Hana
                        ? " (BEZ POUŽÍVATEĽA - HANA prihlásenie Windows nepozná)" : " (prihlásenie Windows)")
                    : " ako " + usr);

                // meno spolocnej databazy z @CALLAZA_FNAS.U_CALLAZA_DBN, ak este nie je zname
                if (_sCommonDb.Length == 0)
                {
                    // The config's CommonDb, already loaded, wins over U_CALLAZA_DBN, which fills
                    // only an empty name.
                    string dbn = m_PoleFirmy(fp, "@CALLAZA_FNAS", "U_CALLAZA_DBN");
                    if (dbn.Length > 0) _sCommonDb = dbn;
                }
            }
            catch { _sZFirmy = ""; }
            return _sZFirmy;
        }

        private static string m_PoleFirmy(IFirmaPristup a_fp, string a_sTabulka, string a_sPole)
        {
            // The table and field names are inserted without escaping, so only the fixed literals
            // above may be passed in; any error gives "".
            try { return a_fp.m_Text("SELECT \"" + a_sPole + "\" FROM \"" + a_sTabulka + "\""); }
            catch { return ""; }
        }

        /// <summary>
        /// Nacita spojovaci config CALLAZA_KurierApi.config.
        /// a_fDesifruj - delegat na desifrovanie hesla z configu.
        /// Predvoleny rezim desifruje hesla cez CALLAZA_GlobalCrypting.
        /// </summary>
        private void m_NacitajKonfiguraciu(Func<string, string> a_fDesifruj)
        {
            string sCestaConfig = System.IO.Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory, "CALLAZA_KurierApi.config");
            // A missing or unreadable file, or a missing section, leaves the config unusable
            // without throwing an error.
            if (!System.IO.File.Exists(sCestaConfig)) return;

            XmlDocument doc = new XmlDocument();
            try { doc.Load(sCestaConfig); }
            catch { return; }

            bool bHana = _platform == DbPlatform.Hana;
            XmlNode sql = doc.SelectSingleNode(bHana ? "/CALLAZA_KurierApi/HanaConnection" : "/CALLAZA_KurierApi/SqlConnection");
            if (sql == null) return;    // ← ak chýba, _sConnectionString zostane prázdny

            // Every attribute listed must exist in the section, even if empty; m_Atribut throws
            // for any missing one.
            string sDbPoskytovatel = m_Atribut(sql, bHana ? "Server" : "DataSource");
            string sPouzivatel     = m_Atribut(sql, "UserID");
            string sHeslo          = m_Atribut(sql, "Password");
            string sHesloZasifrovane = m_Atribut(sql, "PasswordEncrypted");
            // Hana: IntegratedSecurity neexistuje, HANA login je vzdy UID/PWD
            string sIntegrovana    = bHana ? "N" : m_Atribut(sql, "IntegratedSecurity");
            _sCommonDb     = m_Atribut(sql, "CommonDb");
            string sFirmaDb = p_CompanyDb;
            // The company's own database takes priority over WorkDb.
            if (string.IsNullOrEmpty(sFirmaDb)) sFirmaDb = m_Atribut(sql, "WorkDb");  // fallback ak firma nema databazu

            bool bIntegrovana = Prepinac.m_Ano(sIntegrovana);
            if (!bIntegrovana && Prepinac.m_Ano(sHesloZasifrovane))
                sHeslo = a_fDesifruj != null ? a_fDesifruj(sHeslo) : m_Desifruj(sHeslo);

            _sConnectionString = bHana
                ? DbTovaren.m_RetazecHana(sDbPoskytovatel, sFirmaDb, sPouzivatel, sHeslo)
                : DbTovaren.m_RetazecMsSql(sDbPoskytovatel, sFirmaDb, bIntegrovana ? "" : sPouzivatel, sHeslo);

            // A server is always required, plus a user, or integrated security on SQL Server.
            _bConfigPouzitelny = sDbPoskytovatel.Length > 0 && (sPouzivatel.Length > 0 || (!bHana && bIntegrovana));
        }

        private static string m_Desifruj(string a_sZasifrovane)
        {
            // null and "" are passed through, so an empty password needs no decryption.
            if (string.IsNullOrEmpty(a_sZasifrovane)) return a_sZasifrovane;
            try
            {
                Uni.GlobalCrypting.CALLAZA_GlobalCrypting decryptor =
                    new Uni.GlobalCrypting.CALLAZA_GlobalCrypting("", "");
                return decryptor.CALLAZA_m_DecryptDataG("G", a_sZasifrovane);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    "Heslo z CALLAZA_KurierApi.config sa nepodarilo desifrovat. Skontroluj PasswordEncrypted v configu."
                    + Environment.NewLine + ex.Message, ex);
            }
        }

        private static string m_Atribut(XmlNode a_xnUzol, string a_sNazov)
        {
            XmlAttribute atr = a_xnUzol.Attributes[a_sNazov];
            if (atr == null)
                throw new InvalidOperationException("V sekcii SqlConnection chyba atribut: " + a_sNazov);
            // Values are trimmed, so spaces around them in the config are ignored.
            return atr.Value.Trim();
        }
    }
}
