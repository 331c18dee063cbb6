/*
 * Runs a timer-driven worker that, on each tick, connects to the company database, re-reads its
 * settings, keeps a DI-API Company login and builds a fresh eFaktura context. It then runs the
 * enabled operations in a fixed order: linking received messages, sending or generating XML,
 * status queries and receiving mail. Document operations go through m_PoDavkach, which works in
 * batches up to a per-run time cap and records failures in an attempt register that defers
 * repeatedly failing documents. A background watchdog thread measures how long the current run has
 * lasted and can end the process, while m_Tep records each state change in a heartbeat table on
 * its own connection. m_Init must run before m_Start; m_Stop and Dispose end the work, and REST
 * calls share the same lock as timer runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Threading;
using System.Timers;
using CALLAZA.EFAKTURY.Lib.Api;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Flow;
using CALLAZA.EFAKTURY.Lib.Install;
using CALLAZA.EFAKTURY.Lib.Kurier;
using CALLAZA.EFAKTURY.Lib.Sap;
using CALLAZA.EFAKTURY.Lib.Xml;
using CALLAZA.Uni.GlobalCrypting;

namespace CALLAZA.EFAKTURY.Svc
{
    public partial class EFakturaWatcher : IDisposable
    {
        /// <summary>
        /// True while m_TimerElapsed is running a pass; it blocks overlapping ticks, m_Stop polls
        /// it while waiting, and p_Bezi exposes it.
        /// </summary>
        private bool _bTimerElapsed = false;
        /// <summary>
        /// Fallback tick period in milliseconds from WatchIntervalInMin; it stays 0 until m_Init
        /// succeeds, and m_Start refuses to start while it is 0.
        /// </summary>
        private int _iWatchIntervalMs = 0;

        private const int c_iTikDenneMin = 5;   // interval tiku, ked plati RAZ ZA DEN

        /// <summary>
        /// Connection of the current run, opened in m_Pripoj and closed in m_Odpoj; the context,
        /// the attempt register and the document queries all run on it.
        /// </summary>
        private IDbConnection _con = null;
        private SqlSourceProvider _sql = null;
        /// <summary>
        /// Courier client created at the end of m_Pripoj and cleared in m_Odpoj together with the
        /// connection it was built on.
        /// </summary>
        private IKurierApiClient _kurier = null;
        private DbPlatform _platform = DbPlatform.MsSql;
        /// <summary>
        /// Settings read from the company database on every connect; null when they cannot be read,
        /// in which case most checks fall back to defaults or skip the work.
        /// </summary>
        private CALLAZA.EFAKTURY.Lib.Config.Nastavenia _nastavenia = null;
        private bool _bStavZapisany = false;
        /// <summary>
        /// Once set it stays set for the life of the process, so a later change of the log path
        /// takes effect only after a restart.
        /// </summary>
        private bool _bLogPrepnuty = false;   // U_CALLAZA_LOGP1 sa pouziva len prvykrat

        /// <summary>
        /// Set by m_Stop and cleared by m_Start; the timer thread, the watchdog and the batch loop
        /// read it to end their work early.
        /// </summary>
        private volatile bool _bZastavit = false;
        /// <summary>
        /// Watchdog thread; m_StrazcaStart reuses it while it is alive.
        /// </summary>
        private Thread _strazca = null;
        /// <summary>
        /// Run length in minutes after which the watchdog treats a run as stuck; computed in
        /// m_StrazcaStart.
        /// </summary>
        private int _iZabijMinut;

        // ECM2/ECM3 - DI-API Company.
        private SvcCompanyProvider _company = null;
        /// <summary>
        /// Non-null only after a successful SAP login, so m_Process uses it as the sign that the
        /// service is logged in.
        /// </summary>
        private EcmTracker _tracker = null;

        // eFaktura nad kontextom tohto behu; kontext sa v kazdom behu stavia znova.
        private Efaktura _efa = null;
        /// <summary>
        /// Rebuilt in m_PostavKontext on each connect and disposed in m_Odpoj, because it is bound
        /// to that run's connection.
        /// </summary>
        private EfakturaKontext _kontext = null;

        // Chyba zapisu tepu sa do logu hlasi len raz.
        private volatile bool _bTepNahlaseny = false;

        /// <summary>
        /// Tick timer; m_TimerElapsed turns it off for the length of a run and turns it back on
        /// afterwards.
        /// </summary>
        private readonly System.Timers.Timer _sysTimer = new System.Timers.Timer();
        /// <summary>
        /// Time of the last once-a-day run; kept only in memory, so after a process start it is
        /// MinValue again.
        /// </summary>
        private DateTime _dtPoslednyDenny = DateTime.MinValue;
        private string _sCompanyDb = "";
        private string _sCommonDb = "";
        private string _sMod = "";
        /// <summary>
        /// Connection string cache; m_ConnectionString fills it on first use.
        /// </summary>
        private string _sConnectionString = "";
        /// <summary>
        /// Last reason for not running that was logged, so that the same reason is logged only once
        /// across consecutive ticks.
        /// </summary>
        private string _sPoslednyDovodTicha = "";

        // DateTime nemoze byt volatile, preto je zabaleny v objekte - cita ho aj strazca.
        private volatile object _oBehOd = DateTime.MinValue;
        private volatile object _oBehDo = DateTime.MinValue;
        /// <summary>
        /// Description of the current step, shown in the watchdog report and written to the
        /// heartbeat.
        /// </summary>
        private volatile string _sCoRobi = "";
        private volatile string _sPoslednyRiadok = "";
        /// <summary>
        /// Service role from the app config, written with every heartbeat.
        /// </summary>
        private string _sRola = "";
        /// <summary>
        /// Batch size, time cap, attempt limit and deferral hours; m_Init floors each of them at 1.
        /// </summary>
        private int _iDavka = 50;
        private int _iMaxMinut = 5;
        private int _iMaxPokusov = 5;
        private int _iOdlozenyHod = 24;
        /// <summary>
        /// Per-connect cache of postman settings keyed by code, case-insensitive; m_Pripoj clears
        /// it so each run sees current rows.
        /// </summary>
        private readonly Dictionary<string, CALLAZA.EFAKTURY.Lib.Config.NastaveniaPostara> _dicPostari
            = new Dictionary<string, CALLAZA.EFAKTURY.Lib.Config.NastaveniaPostara>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Serialises timer runs and REST calls, because both replace and use the same connection,
        /// context and Company.
        /// </summary>
        private readonly object _zamok = new object();

        /// <summary>
        /// Unboxes _oBehOd; the setter boxes a new object, so the watchdog always reads a complete
        /// value.
        /// </summary>
        private DateTime _dtBehOd
        {
            get { return (DateTime)_oBehOd; }
            set { _oBehOd = value; }
        }

        private DateTime _dtBehDo
        {
            get { return (DateTime)_oBehDo; }
            set { _oBehDo = value; }
        }

        /// <summary>Suhrnny riadok poslednej spracovanej operacie.</summary>
        public string p_PoslednyRiadok
        {
            // Set by m_ZapisSuhrn after each batched operation, so it holds the summary of the
            // most recent one.
            get { return _sPoslednyRiadok ?? ""; }
        }

        /// <summary>
        /// Only wires the handler; the timer does not tick until m_Start enables it.
        /// </summary>
        public EFakturaWatcher()
        {
            _sysTimer.Elapsed += new ElapsedEventHandler(m_TimerElapsed);
        }


        /// <summary>
        /// Stops the timer first so no new run can begin, then closes the connection and context,
        /// and finally logs out of the Company.
        /// </summary>
        public void Dispose()
        {
            _sysTimer.Stop();
            _sysTimer.Dispose();
            m_Odpoj();

            // Company odpajame hned, nie az vo finalizeri.
            if (_company != null)
            {
                // Errors while disposing the Company are ignored so that the fields are still
                // cleared.
                try { _company.Dispose(); }
                catch { }
                _company = null;
                _tracker = null;
            }
        }


        /// <summary>
        /// Reads the static app-config settings and prepares the timer, the database platform and
        /// the batch limits. It must run before m_Start, and it throws when the interval is not
        /// positive.
        /// </summary>
        public void m_Init()
        {
            _sysTimer.Stop();

            // Zalozne casovanie - plati, len ked v @CALLAZA_FSERV.U_CALLAZA_FAD nie je vyplnene.
            // Vyplnena perioda sa urcuje cez m_IntervalTikuMs().
            int iMin = Nastavenia.m_Cislo("WatchIntervalInMin", 10);
            // For example, WatchIntervalInMin = 10 gives 10 × 60 × 1000 = 600000 ms; 0 or a
            // negative value gives a non-positive result and the exception below.
            _iWatchIntervalMs = iMin * 60 * 1000;
            if (_iWatchIntervalMs <= 0)
            {
                throw new ArgumentException("WatchIntervalInMin musi byt vacsie ako 0.");
            }
            // Prvy beh spusti m_Start() hned; dalsie idu podla m_IntervalTikuMs().
            _sysTimer.Interval = _iWatchIntervalMs;

            _sCompanyDb = Nastavenia.p_CompanyDb;
            _sCommonDb = Nastavenia.m_Text("CommonDb", "DF_Common");
            // Sets the global language used by Texty.m_T for the messages below.
            Texty.p_Jazyk = Nastavenia.m_Text("Jazyk", "SK");

            // Platforma DB sa berie primarne z DbPlatform; SapDbServerType drzime
            // iba ako fallback pre stare instalacie.
            string sServerType = Nastavenia.m_Text("SapDbServerType", "");
            string sDbPlatform = Nastavenia.m_Text("DbPlatform", "");
            // A non-empty DbPlatform wins. Only "Hana", in any letter case, selects HANA, and any
            // other text such as "Oracle" selects MsSql.
            if (sDbPlatform.Length > 0)
            {
                _platform = string.Equals(sDbPlatform, "Hana", StringComparison.OrdinalIgnoreCase)
                    ? DbPlatform.Hana
                    : DbPlatform.MsSql;
            }
            else
            {
                // Without DbPlatform, any SapDbServerType containing "HANA" anywhere, in any case,
                // selects HANA, and an empty value selects MsSql.
                _platform = sServerType.IndexOf("HANA", StringComparison.OrdinalIgnoreCase) >= 0
                    ? DbPlatform.Hana
                    : DbPlatform.MsSql;
            }
            // The SQL provider is built once for the platform; m_Pripoj only sets its schemas on
            // each connect.
            _sql = new SqlSourceProvider(_platform);

            // m_Aspon floors each value, so SvcDavka = 0 or -5 becomes 1, and the batch loop
            // always takes at least one document.
            _iDavka = m_Aspon(Nastavenia.m_Cislo("SvcDavka", 50), 1);
            _iMaxMinut = m_Aspon(Nastavenia.m_Cislo("SvcMaxMinut", 5), 1);
            _iMaxPokusov = m_Aspon(Nastavenia.m_Cislo("SvcMaxPokusov", 5), 1);
            _iOdlozenyHod = m_Aspon(Nastavenia.m_Cislo("SvcOdlozenyHod", 24), 1);

            AppLog.WriteInfo("Init: firma=" + _sCompanyDb + " common=" + _sCommonDb + " platforma=" + _platform
                + " zaloha intervalu=" + iMin + " min (WatchIntervalInMin; plati, len ked @CALLAZA_FSERV.U_CALLAZA_FAD nie je vyplnene)");
            AppLog.WriteInfo("Davky: po " + _iDavka + " dokladoch, strop na beh " + _iMaxMinut + " min, odlozit po "
                + _iMaxPokusov + " pokusoch, odlozeny skusat raz za " + _iOdlozenyHod + " h");

            // For example, a cap of 5 minutes with an interval of 5 minutes triggers this note,
            // because a run that uses its whole cap is followed almost at once by the next tick.
            if (_iMaxMinut >= iMin)
            {
                AppLog.WriteInfo("  pozn.: strop na beh (" + _iMaxMinut + " min) nie je mensi nez interval (" + iMin
                    + " min) - behy na seba budu nadvazovat takmer bez prestavky.");
            }

            // Failures inside m_LogVerzie are caught there, so they cannot stop initialisation.
            m_LogVerzie();
        }


        /// <summary>
        /// Kniznice v procese + kniznice na disku.
        /// </summary>
        private void m_LogVerzie()
        {
            // Version logging is informational only, so any exception here is logged and ignored.
            try
            {
                AppLog.WriteInfo("Kniznice v procese:");
                AppLog.WriteInfo(Environment.NewLine + Verzie.m_Podrobne().TrimEnd());

                // A null record is reported as the DLL not being found at the configured path.
                Verzie.Zaznam oZ = Verzie.m_ZoSuboru(Nastavenia.m_Text("KurierApiDllPath", ""));
                // Ak tu chyba, sluzba spadne uz v prvom behu.
                if (oZ != null)
                {
                    AppLog.WriteInfo("KurierApi na disku: " + oZ);
                }
                else
                {
                    AppLog.WriteError("KurierApi sa na ceste z KurierApiDllPath nenasla - pri prvom behu to spadne.");
                }
            }
            catch (Exception e)
            {
                AppLog.WriteError("Vypis verzii kniznic", e);
            }
        }


        /// <summary>
        /// Returns false when m_Init has not set a valid interval. Otherwise it clears the stop
        /// flag, reads the role, starts the watchdog, writes the heartbeat and records the start.
        /// It then sets a 1 ms interval so that the first run begins almost immediately; that run's
        /// finally block switches the timer to the regular period.
        /// </summary>
        public bool m_Start()
        {
            if (_iWatchIntervalMs <= 0)
            {
                return false;
            }

            _bZastavit = false;
            // The role must be read before m_Tep and m_TepStart, because both write it.
            _sRola = Nastavenia.m_Text("Rola", "");
            m_StrazcaStart();
            m_Tep("C", "sluzba nastartovala");
            m_TepStart();
            // A 1 ms interval makes the first run start almost at once instead of after a whole
            // period.
            _sysTimer.Interval = 1;
            _sysTimer.Start();
            return true;
        }


        /// <summary>
        /// Zastavi casovac a pocka, kym dobehne rozbehnuty beh.
        /// </summary>
        public void m_Stop()
        {
            // Set before the timer is stopped, so that a tick already queued returns at once in
            // m_TimerElapsed and running batches stop after their current document.
            _bZastavit = true;

            // Casovac nesmie vytvorit dalsi beh, kym skoncime upratovanie.
            _sysTimer.Stop();

            // For example, SvcStopSekund = 30 gives up to 300 waits of 100 ms; values below 1 are
            // raised to 1 second.
            int iStopSek = m_Aspon(Nastavenia.m_Cislo("SvcStopSekund", 30), 1);
            // The loop ends as soon as the run clears _bTimerElapsed, so a quick run does not cost
            // the whole wait.
            for (int i = 0; i < iStopSek * 10 && _bTimerElapsed; i++) Thread.Sleep(100);

            // After a timeout the service still stops; the message points to the log, where
            // m_Robim's last step is recorded.
            if (_bTimerElapsed)
            {
                AppLog.WriteError("Beh sa do " + iStopSek + " s neukoncil. Sluzba sa zastavuje aj tak;"
                    + " co prave robila, stoji vyssie v logu.");
            }

            // Zapis zastavenia ide vzdy posledny.
            m_Tep("Z", _bTimerElapsed ? "zastavena, ale beh sa do " + iStopSek + " s neukoncil" : "zastavena riadne");
        }

        /// <summary>
        /// Start - ked je @CALLAZA_FSBEH nedostupna, nikto vonku o sluzbe nic nevie.
        /// </summary>
        private void m_TepStart()
        {
            // Registers the service start in the heartbeat table on its own short-lived
            // connection. Failures are swallowed because m_Tep, called just before, already
            // reports heartbeat problems.
            try
            {
                using (IDbConnection oConn = DbTovaren.m_Spojenie(_platform, m_ConnectionString()))
                {
                    oConn.Open();
                    new BehRepository(oConn, _sql, _sCompanyDb).m_Nastartovala(_sRola);
                }
            }
            catch { }   // chybu zapisu do logu hlasi m_Tep()
        }


        // -----------------------------------------------------------------------------------
        // Stopar behu

        /// <summary>
        /// Bezi prave beh sluzby?
        /// </summary>
        public bool p_Bezi { get { return _bTimerElapsed; } }


        /// <summary>
        /// Computes the stuck-run limit as cap × multiplier, with the multiplier at least 2. For
        /// example, with a cap of 5 min and the default 3 the limit is 15 min, and SvcZabijNasobok
        /// = 1 still gives 5 × 2 = 10 min. The limit is recomputed on every start, even when the
        /// existing thread is reused.
        /// </summary>
        private void m_StrazcaStart()
        {
            _iZabijMinut = _iMaxMinut * m_Aspon(Nastavenia.m_Cislo("SvcZabijNasobok", 3), 2);
            // Strazca, ktory po m_Stop skoncil, sa pri dalsom m_Start zalozi znova.
            if (_strazca != null && _strazca.IsAlive) return;

            _strazca = new Thread(m_StrazcaBeh);
            // A background thread does not keep the process alive after the service stops.
            _strazca.IsBackground = true;
            _strazca.Name = "jalmeDex-strazca";
            _strazca.Start();

            AppLog.WriteInfo("Strazca zapnuty: zaseknuty beh sa ukonci po " + _iZabijMinut + " min"
                + (m_ZabijatSa() ? "" : "  (SvcZabijPriZaseknuti = N - len sa nahlasi, neukonci sa)"));
        }


        /// <summary>
        /// Wakes every 15 s, leaves after m_Stop, and ignores times when no run is active. For
        /// example, with a limit of 15 min and a run started at 10:00, the first check after 10:15
        /// logs the stuck run. Depending on SvcZabijPriZaseknuti it then only reports, or writes
        /// heartbeat "X" and ends the process.
        /// </summary>
        private void m_StrazcaBeh()
        {
            while (true)
            {
                try
                {
                    Thread.Sleep(15000);
                    if (_bZastavit) break;

                    DateTime dtOd = _dtBehOd;
                    // MinValue is set by m_TimerElapsed when a run ends, so idle periods are never
                    // measured.
                    if (dtOd == DateTime.MinValue) continue;

                    // Elapsed minutes as a fraction; the logs show them truncated to whole
                    // minutes.
                    double iMin = (DateTime.Now - dtOd).TotalMinutes;
                    if (iMin < _iZabijMinut) continue;

                    string sCo = _sCoRobi;
                    AppLog.WriteError("ZASEKNUTY BEH. Trva uz " + ((int)iMin) + " min, strop je " + _iZabijMinut + " min." + Environment.NewLine
                        + "  robilo sa: " + (sCo.Length > 0 ? sCo : "(neznáme)") + Environment.NewLine
                        + "  zacalo o: " + dtOd.ToString("yyyy-MM-dd HH:mm:ss"));

                    // With the kill switch off, the stuck run is only reported.
                    if (!m_ZabijatSa())
                    {
                        // Vratime moznost vypisat to znova.
                        _dtBehOd = DateTime.MinValue;
                        // Because the start time was cleared, this run is not measured again; the
                        // next run sets a new start time.
                        continue;
                    }

                    // Ukoncenie procesu - Windows sluzbu podla nastavenia obnovy spusti znova.
                    AppLog.WriteError("Sluzba sa ukoncuje, aby ju Windows nastartoval znova. Rozrobene doklady sa nestratia - vie"
                        + " o nich register pokusov.");
                    // The heartbeat is written before the exit so that the table shows why the
                    // process ended.
                    m_Tep("X", "zaseknute po " + ((int)iMin) + " min pri: " + (sCo.Length > 0 ? sCo : "(neznáme)"));
                    // Exit code 1 ends the whole process, including the stuck run thread.
                    Environment.Exit(1);
                }
                catch { }
            }
        }


        /// <summary>
        /// Read on every call, so a config change applies without a restart. The default is "Y",
        /// and any other value means report only.
        /// </summary>
        private static bool m_ZabijatSa()
        {
            return string.Equals(Nastavenia.m_Text("SvcZabijPriZaseknuti", "Y"), "Y", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Co prave sluzba robi - ukaze sa v logu, ked sa nieco zasekne.</summary>
        private void m_Robim(string a_sCo)
        {
            // Null becomes an empty text, so the watchdog and the heartbeat never have to check
            // for null.
            _sCoRobi = a_sCo ?? "";
        }

        /// <summary>
        /// Tep - tabulka @CALLAZA_FSBEH. Kto nevidi spravy v logu, nech sa pozrie sem.
        /// </summary>
        private void m_Tep(string a_sStav, string a_sPoznamka)
        {
            // Writes one heartbeat row with the role, version, tick period, run times, current
            // step, state and note. States used in this file are C (idle or started), B (run
            // begins), Z (stopped) and X (ended by the watchdog). _bTepNahlaseny makes a failure
            // log once and logs the recovery once.
            try
            {
                // Vlastne spojenie - nezavisle od spojenia behu.
                using (IDbConnection con = DbTovaren.m_Spojenie(_platform, m_ConnectionString()))
                {
                    con.Open();
                    BehRepository oBeh = new BehRepository(con, _sql, _sCompanyDb);
                    // The period is sent in whole minutes; for example, 300000 ms gives 5.
                    bool bZapis = oBeh.m_Zapis(_sRola, m_VerziaSluzby(), m_IntervalTikuMs() / 60000,
                        _dtBehOd, _dtBehDo, _sCoRobi, a_sStav, a_sPoznamka);

                    // The repository reports failure with false and a reason in p_Preco instead of
                    // throwing; only the first failure is logged.
                    if (!bZapis && !_bTepNahlaseny)
                    {
                        _bTepNahlaseny = true;
                        AppLog.WriteError("Tep sa nezapisuje: " + oBeh.p_Preco
                            + "  Sluzba bezi dalej, ale zvonku sa neda zistit, ci zije. Tabulku @CALLAZA_FSBEH zaklada"
                            + " AddOn (na testy Tools\\B1UP\\SETUP_UDT_FSVC.cs.txt).");
                    }
                    else if (bZapis && _bTepNahlaseny)
                    {
                        _bTepNahlaseny = false;
                        AppLog.WriteInfo("Tep sa uz zapisuje.");
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions share the same flag, so a run of failures produces a single log entry
                // whatever its cause.
                if (_bTepNahlaseny) return;
                _bTepNahlaseny = true;
                AppLog.WriteError("Tep sa nezapisuje, sluzba bezi dalej", e);
            }
        }

        private static string m_VerziaSluzby()
        {
            // Version of the running assembly, or an empty text when it cannot be read.
            try { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
            catch { return ""; }
        }

        // -----------------------------------------------------------------------------------

        private void m_TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on pool threads, so a second tick can arrive
            // while a run is in progress; the flag makes it return without doing anything.
            if (_bTimerElapsed) return; // prevent recursion causing the APP to die
            if (_bZastavit) return;  // cakame na ukoncenie Windows sluzby

            try
            {
                _bTimerElapsed = true;
                // The timer stays off for the whole run, so the next period counts from the end of
                // this run and not from its start.
                _sysTimer.Enabled = false;

                // The start time is set before the "B" heartbeat so that the heartbeat records it,
                // and from then on the watchdog measures this run.
                _dtBehOd = DateTime.Now;
                m_Robim("start behu");
                m_Tep("B", "");

                // DI-API Company nie je bezpecne z viacerych threadov naraz - zamok zdiela aj volanie z REST API.
                lock (_zamok)
                {
                    // REST calls take the same lock, so a tick waits for a REST call that is in
                    // progress, and the reverse.
                    m_Process();
                }
            }
            catch (Exception ex)
            {
                AppLog.WriteError("EFakturaWatcher", ex);
            }
            finally
            {
                // The start time is cleared before the heartbeat so the watchdog stops measuring
                // at once, and the state is "Z" when a stop was requested during the run.
                _dtBehDo = DateTime.Now;
                _dtBehOd = DateTime.MinValue;
                m_Robim("");
                m_Tep(_bZastavit ? "Z" : "C", "");

                // Dalsi tik podla aktualnych nastaveni.
                int iTik = m_IntervalTikuMs();
                if (iTik > 0 && (int)_sysTimer.Interval != iTik)
                {
                    _sysTimer.Interval = iTik;
                }
                // Cleared just before the timer is re-enabled, so m_Stop's wait ends only when the
                // run has fully finished.
                _bTimerElapsed = false;
                _sysTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Pri rezime RAZ ZA DEN: je uz cas behu a dnes este neprebehol?
        /// Ak nie, v a_sPreco je dovod.
        /// </summary>
        private bool m_JeCasNaBeh(CALLAZA.EFAKTURY.Lib.Config.Nastavenia a_nas, out string a_sPreco)
        {
            a_sPreco = "";
            if (a_nas == null || !a_nas.m_RazZaDen()) return true;

            DateTime dtTeraz = DateTime.Now;
            // The day time is added to midnight of the current local date, in minutes.
            DateTime dtMedza = dtTeraz.Date.AddMinutes(a_nas.p_SvcCasDenMin);

            // Pred casom behu sa nerobi nic.
            if (dtTeraz < dtMedza)
            {
                a_sPreco = "Bezi sa RAZ ZA DEN o " + CALLAZA.EFAKTURY.Lib.Config.Nastavenia.m_HhMm(a_nas.p_SvcCasDenMin) + " (@CALLAZA_FSERV.U_CALLAZA_FAD=1,"
                    + " U_CALLAZA_CAD1) - este nie je cas, v tomto behu sa NEROBI NIC.";
                return false;
            }

            // Po case sa bezi len raz za den.
            if (_dtPoslednyDenny != DateTime.MinValue && _dtPoslednyDenny.Date == dtTeraz.Date)
            {
                a_sPreco = "Bezi sa RAZ ZA DEN o " + CALLAZA.EFAKTURY.Lib.Config.Nastavenia.m_HhMm(a_nas.p_SvcCasDenMin)
                    + " a dnesny beh uz prebehol o " + _dtPoslednyDenny.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture)
                    + " - v tomto behu sa NEROBI NIC.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Interval dalsieho tiku casovaca v ms - perioda z nastaveni, pri RAZ ZA DEN
        /// pevny kratky tik, inak zalozny WatchIntervalInMin.
        /// </summary>
        private int m_IntervalTikuMs()
        {
            // The field is read once so that both checks use the same object, even though m_Pripoj
            // may replace it and the watchdog calls this through m_Tep.
            CALLAZA.EFAKTURY.Lib.Config.Nastavenia nas = _nastavenia;
            if (nas != null)
            {
                // For example, a period of 15 min gives 15 × 60 × 1000 = 900000 ms.
                int iPeriodaMin = nas.m_PeriodaMin();
                if (iPeriodaMin > 0)
                {
                    return iPeriodaMin * 60 * 1000;
                }

                // Raz za den: tik casovaca ostava pevny 5 min, cas behu kontroluje m_JeCasNaBeh.
                if (nas.m_RazZaDen())
                {
                    // A short fixed tick lets m_JeCasNaBeh notice the start time within about 5
                    // minutes.
                    return 5 * 60 * 1000;
                }
            }
            // Also used before the first connect, when no settings have been read yet.
            return _iWatchIntervalMs;
        }


        /// <summary>
        /// One timer run: connect, run the gate checks, then the operations in order, each gated by
        /// the app-config permission and the settings switch. Before each later operation the stop
        /// flag is checked, so a stop skips the ones still left. Every return, including the early
        /// ones, goes through the finally block, which disconnects.
        /// </summary>
        private void m_Process()
        {
            try
            {
                // Mimo casu behu pri RAZ ZA DEN sa pripaja ticho, bez vypisov do logu.
                string sPokoj;
                // The settings of the previous run are used here because this run's settings are
                // not loaded yet. On the first run _nastavenia is null, so the connect always
                // logs.
                bool bNacitat = _nastavenia == null || !_nastavenia.m_RazZaDen() || m_JeCasNaBeh(_nastavenia, out sPokoj);

                m_Pripoj(!bNacitat);

                // Ak prave bezi instalacia do spolocnej databazy, v tomto behu sa nerobi nic.
                string sInstalator;
                string sDovod;
                int iMinCaka;
                // While an install into the common database is running, nothing else touches it in
                // this run; the finally block still disconnects.
                if (new DodavkaInstalator(_con, _sCommonDb, _platform).m_BeziInstalacia(out sInstalator, out sDovod, out iMinCaka))
                {
                    AppLog.WriteInfo(Texty.m_T("PREBIEHA INSTALACIA POSTAROV do spolocnej databazy {0} (spustil {1} z {2} pred {3} min)"
                        + " - v tomto behu sa NEROBI NIC. Skusi sa znova o {4} min.",
                        _sCommonDb, sInstalator, sDovod, iMinCaka, m_IntervalTikuMs() / 60000));
                    m_Robim(Texty.m_T("caka sa na instalaciu"));
                    return;
                }

                // The mode is part of every scenario name, so without it no scenario could be
                // found.
                if (_sMod.Length == 0)
                {
                    AppLog.WriteError("@CALLAZA_FSERV.U_CALLAZA_MOD je prazdne, takze sa nerobi nic. Doplnit TEST alebo PROD -"
                        + " z toho pola sa sklada meno scenara (SEND_SFT_TEST a podobne).");
                    return;
                }

                // Bez prihlasenia do SAP sa nerobi nic.
                if (_tracker == null)
                {
                    AppLog.WriteError("Sluzba nie je prihlasena do SAP, takze sa v tomto behu NEROBI NIC. Dovod je vyssie v logu.");
                    return;
                }

                // Bez kontextu eFaktury sa nerobi nic.
                if (_efa == null || _kontext == null)
                {
                    AppLog.WriteError("Kontext eFaktury nie je postaveny, takze sa v tomto behu NEROBI NIC. Dovod je vyssie v logu.");
                    return;
                }

                // @CALLAZA_FSERV.U_CALLAZA_RS - 'A' = automaticke spracovanie, inak rucny rezim.
                CALLAZA.EFAKTURY.Lib.Config.Nastavenia oRs = _nastavenia;
                // The mode is trimmed and upper-cased, so " a " also counts as "A"; null and empty
                // mean manual mode.
                string sRsRaw = oRs != null ? oRs.p_SvcRezim : "";
                string sRezim = sRsRaw == null ? "" : sRsRaw.Trim().ToUpperInvariant();
                if (sRezim != "A")
                {
                    AppLog.WriteInfo("@CALLAZA_FSERV.U_CALLAZA_RS = '" + (sRezim.Length == 0 ? "(prazdne)" : sRezim)
                        + "' - rucny rezim, v tomto behu sa NEROBI NIC. Automaticke spracovanie zapne 'A'.");
                    return;
                }

                // Cas behu pri RAZ ZA DEN; ten isty dovod ticha sa do logu pise len raz.
                string oOd;
                // Checked again with the settings just loaded. When the reason for waiting is the
                // same as on the previous tick, nothing is logged, so a 5-minute tick before the
                // day's start time logs once and not on every tick.
                if (!m_JeCasNaBeh(oRs, out oOd))
                {
                    if (oOd != _sPoslednyDovodTicha)
                    {
                        AppLog.WriteInfo(oOd);
                        _sPoslednyDovodTicha = oOd;
                    }
                    m_Robim("caka na cas behu");
                    return;
                }
                // Clearing the reason makes the next wait log again, and recording the time before
                // the operations counts a failed daily run as today's run too.
                _sPoslednyDovodTicha = "";
                if (oRs != null && oRs.m_RazZaDen())
                    _dtPoslednyDenny = DateTime.Now;

                // Linking received messages needs only the RECV permission from the app config;
                // unlike receiving below, it does not also check p_SvcPrijem.
                if (Nastavenia.m_SmieRobit("RECV"))
                {
                    m_Robim("dohľadanie väzieb");
                    m_ProcessPreviazanie();
                }

                if (_bZastavit) return;

                // Sending and generation exclude each other within one run: generation runs only
                // when the sending branch was not taken, and it is allowed by either the SEND or
                // the GEN permission.
                if (Nastavenia.m_SmieRobit("SEND") && oRs != null && oRs.p_SvcOdosielanie)
                {
                    m_Robim("odosielanie");
                    m_ProcessSend();
                }
                else if ((Nastavenia.m_SmieRobit("SEND") || Nastavenia.m_SmieRobit("GEN")) && oRs != null && oRs.p_SvcGenerovanie)
                {
                    m_Robim("generovanie XML");
                    m_ProcessGen();
                }

                if (_bZastavit) return;

                // Status queries use the STAT permission and the p_SvcStavy switch.
                if (Nastavenia.m_SmieRobit("STAT") && oRs != null && oRs.p_SvcStavy)
                {
                    m_Robim("zistenie stavu");
                    m_ProcessStatus();
                }

                if (_bZastavit) return;

                // Receiving runs last; m_ProcessReceive also handles the received messages
                // afterwards.
                if (Nastavenia.m_SmieRobit("RECV") && oRs != null && oRs.p_SvcPrijem)
                {
                    m_Robim("prijem posty");
                    m_ProcessReceive();
                }
            }
            finally
            {
                // The connection and context are closed after every run, while the Company login
                // stays open across runs.
                m_Odpoj();
            }
        }


        // -----------------------------------------------------------------------------------
        // Dohladanie vazieb prijatych hlaviciek

        /// <summary>
        /// Previaze prijate spravy s dokladmi. V behu ide ako prve, pred odosielanim.
        /// </summary>
        private void m_ProcessPreviazanie()
        {
            try
            {
                if (_kontext == null || _efa == null) return;

                CALLAZA.EFAKTURY.Lib.Config.Nastavenia nas = _kontext.m_Nastavenia();
                if (nas == null) return;

                // Previazanie je v nastaveniach vypnute.
                if (CALLAZA.EFAKTURY.Lib.Config.Nastavenia.m_Poradie(nas.p_ImpPreviazanie, 'S') == 0) return;

                EfakturaVysledok oRes = _efa.m_DohladajDoklady();

                // Log: N = nic, A = aj uspesne previazanie, inak len chyby.
                string sLog = (nas.p_ImpLogPreviazanie ?? "").Trim().ToUpperInvariant();
                // "N" hides failures too, so a failed link is then visible only in the result
                // itself.
                if (sLog == "N") return;

                if (!oRes.p_OK)
                {
                    AppLog.WriteError("Previazanie prijatych sprav s dokladmi zlyhalo: " + oRes.p_Sprava
                        + (string.IsNullOrEmpty(oRes.p_Log) ? "" : Environment.NewLine + oRes.p_Log));
                }
                else if (sLog == "A")
                {
                    AppLog.WriteInfo("Previazanie prijatych sprav: " + oRes.p_Sprava
                        + (string.IsNullOrEmpty(oRes.p_Log) ? "" : Environment.NewLine + oRes.p_Log));
                }
            }
            catch (Exception e)
            {
                AppLog.WriteError("Previazanie prijatych sprav spadlo - ostatne operacie behu to neovplyvnuje.", e);
            }
        }


        // -----------------------------------------------------------------------------------
        // Volanie z REST API

        /// <summary>
        /// Volanie z REST WebAPI. Ta bezi v thread pool API, zatial co beh casovaca
        /// je v svojom threade. Bez zamku by jeden doklad mohol spracovat naraz tik casovaca
        /// aj API.
        ///
        /// p_BeziVSluzbe sa na cas volania vypne a potom znova zapne.
        /// </summary>
        internal object m_VykonajPreRest(Func<Efaktura, EfakturaKontext, object> a_fn)
        {
            if (a_fn == null) throw new ArgumentNullException("a_fn");

            lock (_zamok)
            {
                try
                {
                    // Cerstve spojenie a kontext pre kazde volanie.
                    m_Pripoj(true);

                    if (_efa == null || _kontext == null)
                    {
                        throw new ApplicationException("Kontext eFaktury nie je postaveny - dovod je v logu sluzby.");
                    }

                    // Switched back in the finally block, so an exception thrown by a_fn cannot
                    // leave the context out of service mode for the next timer run.
                    _efa.p_BeziVSluzbe = false;
                    try { return a_fn(_efa, _kontext); }
                    finally { _efa.p_BeziVSluzbe = true; }
                }
                finally
                {
                    // Runs even when m_Pripoj or a_fn throws, so no connection outlives the call.
                    m_Odpoj();
                }
            }
        }


        /// <param name="a_bTicho">true = bez informacnych vypisov do logu.</param>
        private void m_Pripoj(bool a_bTicho)
        {
            // Closes any leftover connection and context first, so a previous run that failed
            // halfway leaves nothing open.
            m_Odpoj();

            _con = DbTovaren.m_Spojenie(_platform, m_ConnectionString());
            _con.Open();
            // Schemy firemnej a spolocnej databazy.
            _sql.m_NastavSchemy(_con, _sCompanyDb, _sCommonDb);

            if (!a_bTicho)
            {
                AppLog.WriteInfo("Firemná " + _sCompanyDb + " PRIPOJENÉ ako " + m_PodKym()
                    + "   (server " + Nastavenia.m_Text("DataSource", "") + ")");
            }

            // AppServer bez portu.
            CALLAZA.EFAKTURY.Lib.Config.Nastavenia.p_ServerProces = PeppolPaths.m_BezPortu(Nastavenia.m_Text("AppServer", ""));

            // May be null; every later reader of _nastavenia handles null.
            _nastavenia = CALLAZA.EFAKTURY.Lib.Config.Nastavenia.m_Nacitaj(_con, _sql, _platform, _sCompanyDb);
            // The mode is trimmed and upper-cased once here, so scenario names always use upper
            // case.
            _sMod = _nastavenia != null && _nastavenia.p_Mod != null ? _nastavenia.p_Mod.Trim().ToUpperInvariant() : "";

            // Nastavenia postarov sa v kazdom behu nacitaju znova.
            _dicPostari.Clear();

            if (!a_bTicho)
            {
                AppLog.WriteInfo("Z tabuliek: mod=" + (_sMod.Length > 0 ? _sMod : "(PRAZDNY)")
                    + "  epostar odoslanie=" + m_Alebo(m_Predvolba(true), "(ziadny)")
                    + "  prijem=" + m_Alebo(m_Predvolba(false), "(ziadny)"));
                // Plan behu z databazy, nie z app.config.
                AppLog.WriteInfo("Plan behu: " + (_nastavenia == null
                    ? "nastavenia sa nedaju precitat, plati WatchIntervalInMin"
                    : _nastavenia.m_PopisPlanu())
                    + "  (tik casovaca " + (m_IntervalTikuMs() / 60000) + " min)");
            }

            // Must follow the settings load, because the target directory comes from them.
            m_PrepniLog();
            // Must also follow the settings load, which supplies the SAP user and password.
            m_PrihlasDoSap(a_bTicho);

            m_LogStavCommon();

            // Created last, on the connection that is already open, and dropped by m_Odpoj.
            _kurier = m_Klient(a_bTicho);
        }

        /// <summary>
        /// Pod kym sa prihlasujeme do SQL - bez toho sa do logu nepozrieme, ked nieco nejde.
        /// </summary>
        private static string m_PodKym()
        {
            // The default is Windows authentication, which reports the account the process runs
            // under.
            if (string.Equals(Nastavenia.m_Text("IntegratedSecurity", "Y"), "Y", StringComparison.OrdinalIgnoreCase))
            {
                return Environment.UserDomainName + "\\" + Environment.UserName + " (overenie Windows)";
            }
            string sUser = Nastavenia.m_Text("UserID", "").Trim();
            return sUser.Length > 0 ? sUser : "(UserID nie je vyplnené)";
        }


        /// <summary>
        /// Prihlasenie do SAP cez DI-API; pri existujucej Company sa len postavi kontext.
        /// </summary>
        private void m_PrihlasDoSap(bool a_bTicho)
        {
            if (_company != null)
            {
                // Company ostala prihlasena, ale kontext z minuleho tiku je uz vyhodeny.
                m_PostavKontext(a_bTicho);
                return;
            }

            string sUser = _nastavenia == null ? "" : (_nastavenia.p_SapUser ?? "").Trim();
            // An empty user leaves _tracker null, and m_Process then stops the run.
            if (sUser.Length == 0)
            {
                AppLog.WriteError("@CALLAZA_FSERV.U_CALLAZA_USR je prazdne - sluzba sa nema ako prihlasit do SAP."
                    + " Bez toho sa NEODOSIELA ani NEPRIJIMA: doklad bez zaznamu v ECM2/ECM3 by sa"
                    + " tvaril neodoslany a niekto by ho poslal druhykrat.");
                return;
            }

            try
            {
                SvcCompanyProvider oProvider = new SvcCompanyProvider(
                    _sCompanyDb,
                    Nastavenia.m_Text("DataSource", ""),
                    Nastavenia.m_Text("AppServer", ""),
                    Nastavenia.m_Text("SldServer", ""),
                    Nastavenia.m_Text("UserID", ""),
                    m_Heslo(),
                    string.Equals(Nastavenia.m_Text("IntegratedSecurity", "Y"), "Y", StringComparison.OrdinalIgnoreCase),
                    sUser,
                    m_SapHeslo(),
                    SvcCompanyProvider.m_TypServera(Nastavenia.m_Text("SapDbServerType", "")));

                // Prihlasenie hned, nie az pri prvom doklade.
                oProvider.m_GetCompany(_sCompanyDb);

                _company = oProvider;
                _tracker = new EcmTracker(oProvider);
                // After a new login the context is built with logging on, even when the caller
                // asked for a quiet connect.
                m_PostavKontext(false);

                AppLog.WriteInfo("Prihlasene do SAP cez DI-API ako '" + sUser + "'. Zapis do ECM2/ECM3 aj notifikacie su zapnute.");
            }
            catch (Exception e)
            {
                // Failures in m_SapHeslo, including its decryption exception, also land here.
                _company = null;
                _tracker = null;
                AppLog.WriteError("Prihlasenie do SAP zlyhalo - NEODOSIELA SA a NEPRIJIMA sa", e);
            }
        }


        /// <summary>
        /// Postavi kontext eFaktury nad prihlasenou Company a spojenim tohto behu.
        /// </summary>
        private void m_PostavKontext(bool a_bTicho)
        {
            // Needs both the Company and this run's connection; otherwise the previous context,
            // already disposed by m_Odpoj, stays null and m_Process skips the run.
            if (_company == null || _con == null) return;

            try
            {
                // The context is bound to _con, which is why m_Odpoj disposes it before closing
                // that connection.
                _kontext = EfakturaKontext.m_Vytvor(_company.m_GetCompany(_sCompanyDb), _platform, _con, _sCommonDb);
                // The generator receives the same connection string as the service's own
                // connections.
                _kontext.m_RetazecPreGenerator(m_ConnectionString());

                _efa = new Efaktura(_kontext);
                _efa.p_BeziVSluzbe = true;

                if (!a_bTicho)
                {
                    AppLog.WriteInfo(_sCompanyDb + ": " + _kontext.m_Licencie().p_Popis);
                }
            }
            catch (Exception e)
            {
                // Both fields are cleared so that m_Process and m_VykonajPreRest see the missing
                // context and skip their work.
                _kontext = null;
                _efa = null;
                AppLog.WriteError("Kontext eFaktury sa nepodarilo postavit - v tomto behu sa nerobi nic", e);
            }
        }


        /// <summary>
        /// Heslo pouzivatela SAP z @CALLAZA_FSERV, podla potreby desifrovane.
        /// </summary>
        private string m_SapHeslo()
        {
            // Returns the password from the settings as stored unless the settings flag it as
            // encrypted. Encrypted values are decrypted with the "G" mode of
            // CALLAZA_GlobalCrypting. An empty value is returned without decrypting, and a failed
            // decryption throws with both possible causes in the message.
            if (_nastavenia == null) return "";

            string sHeslo = _nastavenia.p_SapHeslo ?? "";
            if (!_nastavenia.p_Sifrovat) return sHeslo;
            if (sHeslo.Length == 0) return sHeslo;

            // Heslo je v databaze zasifrovane.
            try
            {
                CALLAZA_GlobalCrypting oCrypt = new CALLAZA_GlobalCrypting("", "");
                return oCrypt.CALLAZA_m_DecryptDataG("G", sHeslo);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Heslo z @CALLAZA_FSERV.U_CALLAZA_PUSR sa nepodarilo desifrovat, hoci @CALLAZA_FNAS.U_CALLAZA_CRIP hovori,"
                    + " ze zasifrovane je. Bud je v U_CALLAZA_CRIP Y a heslo je holy text, alebo heslo nesifroval nas CALLAZA_GlobalCrypting v rezime \"G\"."
                    + Environment.NewLine + e.Message, e);
            }
        }


        /// <summary>
        /// Prepne log sluzby do adresara z @CALLAZA_FSERV.U_CALLAZA_LOGP1 - len raz, pri prvom pripojeni.
        /// </summary>
        private void m_PrepniLog()
        {
            // The flag is set before the try, so a failed switch is not retried on later connects.
            if (_bLogPrepnuty) return;
            _bLogPrepnuty = true;

            try
            {
                string sCesta = _nastavenia == null ? "" : (_nastavenia.p_CestaLog ?? "").Trim();
                if (sCesta.Length == 0) return;

                AppLog.WriteInfo("Log sluzby sa prepina do @CALLAZA_FSERV.U_CALLAZA_LOGP1: " + sCesta);

                // From here on, AppLog writes to the new directory.
                AppLog.m_Nastav(_sCompanyDb, Nastavenia.m_Text("Rola", ""), sCesta);

                // Predchadzajuce riadky tohto behu, vratane chyby pripojenia, su v povodnom adresari.
                AppLog.WriteInfo("Log sluzby pokracuje tu. Predchadzajuce riadky tohto behu su v povodnom adresari.");
            }
            catch (Exception e)
            {
                AppLog.WriteError("Prepnutie logu podla @CALLAZA_FSERV.U_CALLAZA_LOGP1 sa nepodarilo, pokracuje sa po starom", e);
            }
        }


        /// <summary>
        /// Stav spolocnej databazy do logu - len raz.
        /// </summary>
        private void m_LogStavCommon()
        {
            // Reports the state of the common database once per process, on the first successful
            // connect; errors are only logged.
            if (_bStavZapisany) return;
            _bStavZapisany = true;

            try
            {
                InstalaciaCommon oCommon = new InstalaciaCommon(_con);
                AppLog.WriteInfo("Spoločná " + _sCommonDb + " PRIPOJENÉ" + Environment.NewLine + oCommon.m_Stav(_sCommonDb).m_Popis().TrimEnd());
            }
            catch (Exception e)
            {
                AppLog.WriteError("Do spolocnej databazy " + _sCommonDb + " sa neda pozriet", e);
            }
        }

        private string m_ConnectionString()
        {
            // Built once per process, so later changes to the server or credentials in the app
            // config need a restart.
            if (_sConnectionString.Length > 0) return _sConnectionString;

            // Retazec sa sklada raz a dalej sa pouziva ulozeny.
            string sSrv = Nastavenia.m_Text("DataSource", "");
            // HANA always uses the user and password; for example, IntegratedSecurity = Y on HANA
            // still passes UserID and the password.
            bool bWin = _platform != DbPlatform.Hana && string.Equals(Nastavenia.m_Text("IntegratedSecurity", "Y"), "Y", StringComparison.OrdinalIgnoreCase);
            string sUid = bWin ? "" : Nastavenia.m_Text("UserID", "");
            string sPwd = bWin ? "" : m_Heslo();
            _sConnectionString = _platform == DbPlatform.Hana
                ? DbTovaren.m_RetazecHana(sSrv, _sCompanyDb, sUid, sPwd)
                : DbTovaren.m_RetazecMsSql(sSrv, _sCompanyDb, sUid, sPwd);
            return _sConnectionString;
        }

        /// <summary>
        /// Safe to call repeatedly: each part is released only when it exists, and errors while
        /// closing are ignored. _efa is cleared with the context it wraps, and _kurier with the
        /// connection it was built on.
        /// </summary>
        private void m_Odpoj()
        {
            // Najskor kontext - drzi referencie na spojenie, ktore sa teraz zatvara.
            if (_kontext != null)
            {
                try { _kontext.Dispose(); }
                catch { }
                _kontext = null;
                _efa = null;
            }

            if (_con == null) return;
            try
            {
                if (_con.State != ConnectionState.Closed) _con.Close();
                _con.Dispose();
            }
            catch { }
            _con = null;
            _kurier = null;
        }


        /// <summary>
        /// Password from the app config; it is decrypted with the "G" mode only when
        /// PasswordEncrypted is "Y". An empty value is returned as it is, and a failed decryption
        /// throws with the config key named in the message.
        /// </summary>
        private string m_Heslo()
        {
            string sHeslo = Nastavenia.m_Text("Password", "");
            if (!string.Equals(Nastavenia.m_Text("PasswordEncrypted", "N"), "Y", StringComparison.OrdinalIgnoreCase))
            {
                return sHeslo;
            }
            if (string.IsNullOrEmpty(sHeslo)) return sHeslo;

            try
            {
                CALLAZA_GlobalCrypting oCrypt = new CALLAZA_GlobalCrypting("", "");
                return oCrypt.CALLAZA_m_DecryptDataG("G", sHeslo);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Heslo z konfiguracie sa nepodarilo desifrovat. Skontroluj PasswordEncrypted v dorraBex.exe.config."
                    + Environment.NewLine + e.Message, e);
            }
        }


        /// <summary>
        /// Throws when KurierApiDllPath is empty, which aborts m_Pripoj and with it the run or REST
        /// call. The DLL log path comes from the settings, and an empty value is logged as
        /// undefined.
        /// </summary>
        private IKurierApiClient m_Klient(bool a_bTicho)
        {
            string sDll = Nastavenia.m_Text("KurierApiDllPath", "");
            if (string.IsNullOrEmpty(sDll)) throw new ApplicationException("V konfiguracii chyba KurierApiDllPath.");

            KurierApiClient oKlient = new KurierApiClient(sDll, _sCommonDb, _con);
            // Cesta logu kniznice posty z nastaveni.
            oKlient.p_CestaDllLog = _nastavenia == null ? "" : _nastavenia.p_CestaDllLog;

            if (!a_bTicho)
            {
                AppLog.WriteInfo("Log KurierApiDll: " + (oKlient.p_CestaDllLog.Length > 0
                    ? oKlient.p_CestaDllLog : "(neurceny - podla KurierAPIScenar.CestaLog)"));
            }
            return oKlient;
        }


        // -----------------------------------------------------------------------------------
        // Udalosti / ucely

        private void m_ProcessSend()
        {
            if (!m_PostarPripraveny("Odosielanie", "SEND")) return;

            m_PoDavkach("SEND", "Odosielanie", "SelectDocsToSend", delegate(DocumentContext doc, Suhrn sum)
            {
                EfakturaVysledok oRes = _efa.m_Odosli(doc.p_ObjType, doc.p_DocEntry, doc.p_Postman);
                m_LogDokladu(oRes);
                if (oRes.p_Odoslane)
                {
                    AppLog.WriteInfo("Odoslanie " + m_Kluc(doc) + " -> OK"
                        + (string.IsNullOrEmpty(oRes.p_IdDokladu) ? "" : "  id=" + oRes.p_IdDokladu)
                        + (string.IsNullOrEmpty(oRes.p_StavECM2) ? "" : "  ECM2=" + oRes.p_StavECM2));
                    return "";
                }
                return m_Dovod(oRes);
            });
        }


        /// <summary>
        /// Vyrobi XML dokladov, ktore ho este nemaju; s epostarom aj s validaciou.
        /// </summary>
        private void m_ProcessGen()
        {
            string sRez = _nastavenia != null ? _nastavenia.p_GenXml ?? "" : "";
            string sMod = sRez.Trim().ToUpperInvariant();
            if (sMod != "Y" && sMod != "T")
            {
                AppLog.WriteError("Generovanie sa nerobi: @CALLAZA_FSERV.U_CALLAZA_GEN je zapnute, ale @CALLAZA_FNAS.U_CALLAZA_GENXML je '"
                    + (sMod.Length == 0 ? "(prazdne)" : sMod) + "', co znamena generovanie cez EDS. Prepnut na 'Y' (generujeme my) alebo 'T' (subezne s EDS).");
                return;
            }

            // Postar pre validaciu; prazdny = bez validacie, nie chyba.
            string sPostar = m_PostarPreGenerovanie();
            AppLog.WriteInfo("Generovanie XML (U_CALLAZA_GENXML = " + sMod + "): "
                + (sPostar.Length > 0 ? "epostar " + sPostar + " - generuje sa aj s validaciou" : "bez epostara - NEVALIDUJE sa, validator sa sklada z jeho kodu"));

            // The extra condition limits the query to documents without XML, and the batch loop's
            // done-set keeps a document from being tried twice in the same run.
            m_PoDavkach("SEND", "Generovanie", "SelectDocsToSend", "AND X.\"MaXml\" = 0", delegate(DocumentContext doc, Suhrn sum)
            {
                // S epostarom generovanie s validaciou, bez neho len generovanie.
                EfakturaVysledok oRes = sPostar.Length > 0
                    ? _efa.m_Validuj(doc.p_ObjType, doc.p_DocEntry, sPostar)
                    : _efa.m_Generuj(doc.p_ObjType, doc.p_DocEntry);
                m_LogDokladu(oRes);
                if (oRes.p_OK)
                {
                    AppLog.WriteInfo("Generovanie " + m_Kluc(doc) + " -> OK");
                    return "";
                }
                return m_Dovod(oRes);
            });
        }


        /// <summary>
        /// Postar pre vyrobu XML - predvolba pre odosielanie, ak je nacitany, smie odosielat
        /// a jeho scenar SEND existuje. Inak prazdny.
        /// </summary>
        private string m_PostarPreGenerovanie()
        {
            string sOd = m_Predvolba(true);
            if (sOd.Length == 0) return "";

            CALLAZA.EFAKTURY.Lib.Config.NastaveniaPostara oPost = m_Postar(sOd);
            if (!oPost.p_Nacitane || !oPost.p_MozeOdosielat) return "";

            if (!m_ScenarExistuje("SEND_" + sOd + "_" + _sMod)) return "";

            return sOd;
        }


        /// <summary>
        /// Queries the state of the documents selected by SelectDocsForStatus. The scenario is
        /// checked with prefix STATUS, while the register uses the operation name STAT. A known
        /// final state is success, an unknown state is a failure, and no answer yet returns null
        /// and counts as neither.
        /// </summary>
        private void m_ProcessStatus()
        {
            if (!m_PostarPripraveny("Zistenie stavu", "STATUS")) return;

            m_PoDavkach("STAT", "Zistenie stavu", "SelectDocsForStatus", delegate(DocumentContext doc, Suhrn sum)
            {
                EfakturaVysledok oRes = _efa.m_ZistiStav(doc.p_ObjType, doc.p_DocEntry, doc.p_Postman);
                m_LogDokladu(oRes);

                // Stav, ktory sa neda previest na konecny - doklad sa neuzavrie.
                if (oRes.p_OK && !string.IsNullOrEmpty(oRes.p_StavNeznamy))
                {
                    return "pošta vrátila stav '" + oRes.p_StavNeznamy
                        + "', ktorý sa nedá previesť na konečný - chybník preň nemá pravidlo, alebo pravidlo hovorí 'nemeň'"
                        + " (KurierAPIChybnik, STATUS / " + doc.p_Postman + "). Doklad sa preto neuzavrie.";
                }

                if (oRes.p_OK)
                {
                    AppLog.WriteInfo("Stav " + m_Kluc(doc) + " -> " + oRes.p_Sprava
                        + (string.IsNullOrEmpty(oRes.p_StavECM2) ? "  (ECM2 sa nemeni)" : "  ECM2=" + oRes.p_StavECM2));
                    return "";
                }

                // Stav este nie je - skusi sa v dalsom behu, nepocita sa ako chyba.
                AppLog.WriteTrace("Stav " + m_Kluc(doc) + ": " + m_Dovod(oRes));
                sum.p_BezOdpovede++;
                return null;
            });
        }


        /// <summary>
        /// Najprv nacita novu postu, potom spracuje prijate spravy.
        /// </summary>
        private void m_ProcessReceive()
        {
            try
            {
                EfakturaVysledok oRes = _efa.m_NacitajPostu();
                m_LogDokladu(oRes);

                if (oRes.p_OK)
                {
                    AppLog.WriteInfo("Prijem posty: " + oRes.p_Sprava);
                }
                else
                {
                    AppLog.WriteError("Prijem posty: " + m_Dovod(oRes));
                }
            }
            catch (Exception e)
            {
                AppLog.WriteError("Prijem posty", e);
            }

            m_ProcessPrijateSpracuj();
        }

        /// <summary>
        /// Processes received messages whenever a context exists; failures are logged and do not
        /// stop the run.
        /// </summary>
        private void m_ProcessPrijateSpracuj()
        {
            try
            {
                if (_efa == null) return;

                m_Robim("spracovanie prijatych sprav");
                EfakturaVysledok oRes = _efa.m_SpracujPrijate();
                m_LogDokladu(oRes);

                if (oRes.p_OK)
                    AppLog.WriteInfo("Spracovanie prijatych: " + oRes.p_Sprava);
                else
                    AppLog.WriteError("Spracovanie prijatych: " + m_Dovod(oRes));
            }
            catch (Exception e)
            {
                AppLog.WriteError("Spracovanie prijatych sprav spadlo - ostatne operacie behu to neovplyvnuje.", e);
            }
        }


        /// <summary>
        /// Detail vysledku dokladu do trace logu sluzby.
        /// </summary>
        private static void m_LogDokladu(EfakturaVysledok a_res)
        {
            if (a_res == null) return;

            try
            {
                if (!string.IsNullOrEmpty(a_res.p_Log))
                {
                    foreach (string s in a_res.p_Log.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        AppLog.WriteTrace("  " + s);
                    }
                }
                // Cesta k logu dokladu.
                if (!string.IsNullOrEmpty(a_res.p_LogSubor))
                {
                    AppLog.WriteTrace("  log dokladu: " + a_res.p_LogSubor);
                }
            }
            catch { }
        }


        /// <summary>Dovod neuspechu - chyba, inak sprava.</summary>
        private static string m_Dovod(EfakturaVysledok a_res)
        {
            if (a_res == null) return "bez vysledku";
            string sChyba = (a_res.p_Chyba ?? "").Trim();
            if (sChyba.Length == 0) sChyba = (a_res.p_Sprava ?? "").Trim();
            return sChyba.Length > 0 ? sChyba : "nepodarilo sa, bez blizsieho dovodu";
        }


        // -----------------------------------------------------------------------------------
        // Dávky + zlyhania

        private void m_PoDavkach(string a_sOperacia, string a_sNazov, string a_sUid, Krok a_krok)
        {
            m_PoDavkach(a_sOperacia, a_sNazov, a_sUid, "", a_krok);
        }


        /// <summary>
        /// Spracuje doklady po davkach az do casoveho stropu behu.
        /// </summary>
        private void m_PoDavkach(string a_sOperacia, string a_sNazov, string a_sUid, string a_sFiltrXml, Krok a_krok)
        {
            PokusyRepository oReg = m_Register(a_sOperacia);

            Suhrn oSum = new Suhrn(a_sNazov);
            // The deadline is fixed when the operation starts, so each operation of a run gets its
            // own full cap.
            DateTime dtKonec = DateTime.Now.AddMinutes(_iMaxMinut);

            // doklady, ktore sa v tomto behu uz spracovali - inak by sa spracovali este raz
            Dictionary<string, bool> hsHotove = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

            do
            {
                // Casovy strop behu - zvysne doklady pridu v dalsom behu.
                if (_bZastavit || DateTime.Now >= dtKonec)
                {
                    oSum.p_Prerusene = true;
                    break;
                }

                IList<DocumentContext> lstDocs = m_Davka(a_sUid, oReg, hsHotove, oSum, a_sFiltrXml);
                // An empty batch means nothing is left, or the query failed; either way the loop
                // ends without marking the operation as interrupted.
                if (lstDocs.Count == 0) break; // hotovo

                foreach (DocumentContext oDoc in lstDocs)
                {
                    // Marked before the step runs, so a document that failed or threw is not
                    // picked again by the next batch query.
                    hsHotove[m_Kluc(oDoc)] = true;

                    m_Robim(a_sNazov + " " + m_Kluc(oDoc));

                    try
                    {
                        // Step contract: null means no answer, "" means success, and any other
                        // text is the failure reason.
                        string sChyba = a_krok(oDoc, oSum);
                        if (sChyba == null) continue;   // nema odpoved zo posty - neberie sa ani ako chyba

                        if (sChyba.Length == 0)
                        {
                            oSum.p_Ok++;
                            // Success resets or removes the document in the attempt register.
                            oReg.m_Podarilo(oDoc.p_ObjType, oDoc.p_DocEntry);
                            continue;
                        }
                        else
                        {
                            // chyba dokladu do logu sluzby
                            AppLog.WriteInfo(a_sNazov + " " + m_Kluc(oDoc) + " -> CHYBA  " + sChyba);
                            // Any non-empty reason is both logged and counted against the attempt
                            // limit.
                            m_Neuspech(oReg, oSum, a_sNazov, oDoc, sChyba);
                        }
                    }
                    catch (Exception e)
                    {
                        AppLog.WriteError(a_sNazov + " " + m_Kluc(oDoc), e);
                        // An exception counts as a failure with its message as the reason.
                        m_Neuspech(oReg, oSum, a_sNazov, oDoc, e.Message);
                    }

                    // Checked after each document, so a stop or the deadline ends the batch
                    // midway.
                    if (_bZastavit || DateTime.Now >= dtKonec)
                    {
                        oSum.p_Prerusene = true;
                        break;
                    }
                }
            }
            while (!oSum.p_Prerusene);

            // The summary is written even after an interruption, with the interruption noted in
            // its line.
            m_ZapisSuhrn(oSum, oReg);
        }


        /// <summary>
        /// Vyberie najviac _iDavka dokladov, ktore sa v tomto behu este nespracovali
        /// a ktore register nepreskakuje.
        /// </summary>
        private IList<DocumentContext> m_Davka(string a_sUid, PokusyRepository a_reg,
            IDictionary<string, bool> a_hsHotove, Suhrn a_sum, string a_sFiltrXml)
        {
            List<DocumentContext> oVybrane = new List<DocumentContext>();

            foreach (DocumentContext oDoc in m_Doklady(a_sUid, a_sFiltrXml))
            {
                string sKluc = m_Kluc(oDoc);
                if (a_hsHotove.ContainsKey(sKluc)) continue;

                if (a_reg.m_Preskocit(oDoc.p_ObjType, oDoc.p_DocEntry))
                {
                    // odlozeny doklad - register ho zatial preskakuje
                    a_hsHotove[sKluc] = true;
                    a_sum.p_Preskocenych++;
                    continue;
                }

                oVybrane.Add(oDoc);
                // Stops reading rows once the batch is full; the rest come in the next batch.
                if (oVybrane.Count >= _iDavka) break;
            }

            return oVybrane;
        }


        /// <summary>
        /// Zlyhanie dokladu do registra pokusov. Po prekroceni poctu pokusov sa doklad
        /// odlozi a nahlasi.
        /// </summary>
        private void m_Neuspech(PokusyRepository a_reg, Suhrn a_sum, string a_sNazov, DocumentContext a_doc, string a_sChyba)
        {
            string sChyba = (a_sChyba ?? "").Trim();
            a_sum.p_Zlyhania.Add(m_Kluc(a_doc) + "  " + sChyba);

            bool bNahlas;
            PokusyRepository.Zaznam oZ = a_reg.m_Zlyhal(a_doc.p_ObjType, a_doc.p_DocEntry, sChyba, out bNahlas);
            // A null record means the register is unavailable, so there is no counting and no
            // deferral.
            if (oZ == null)
            {
                // register nebezi - doklad sa skusa v kazdom behu
                return;
            }
            // Only when m_Zlyhal sets bNahlas is the document reported as deferred; other failures
            // just count as attempts.
            if (!bNahlas) return;

            a_sum.p_Odlozene.Add(m_Kluc(a_doc));
            AppLog.WriteError("ODLOZENY  " + a_sNazov + " " + m_Kluc(a_doc) + " zlyhal " + oZ.p_Pokusov
                + "-krat, skusa sa uz len raz za " + _iOdlozenyHod + " h.  " + sChyba);

            // Without a successful notification the record stays unreported, and the next failure
            // will try the notice again.
            if (m_Notifikuj(a_sNazov, a_doc, oZ))
            {
                a_reg.m_Nahlasene(a_doc.p_ObjType, a_doc.p_DocEntry);
            }
            // inak ostava na dalsi beh - hlasenie nesmie nahradit vlastnu operaciu
        }


        /// <summary>
        /// Notifikacia o odlozenom doklade internou postou SAP pouzivatelovi z
        /// @CALLAZA_FSERV.U_CALLAZA_NOTIFUSR. Vzdy sa zapise aj do logu.
        /// </summary>
        private bool m_Notifikuj(string a_sNazov, DocumentContext a_doc, PokusyRepository.Zaznam a_z)
        {
            string sPredmet = "eFaktura - odlozeny doklad " + m_Kluc(a_doc);

            System.Text.StringBuilder sbText = new System.Text.StringBuilder();
            sbText.AppendLine(a_sNazov + " dokladu " + m_Kluc(a_doc) + " zlyhalo " + a_z.p_Pokusov + "-krat po sebe.");
            sbText.AppendLine();
            sbText.AppendLine("Posledna chyba:");
            sbText.AppendLine("  " + a_z.p_Chyba);
            sbText.AppendLine();
            sbText.AppendLine("Sluzba ho uz neskusa v kazdom behu, ale raz za " + _iOdlozenyHod
                + " h. Po odstraneni priciny sa doklad spracuje sam; ak sa ma skusit hned, zmaz jeho riadok z tabulky @CALLAZA_FSPOK.");

            string sKomu = _nastavenia != null ? _nastavenia.p_NotifUzivatel ?? "" : "";
            AppLog.WriteInfo("Notifikacia" + Environment.NewLine
                + "  komu:    " + (sKomu.Length > 0 ? sKomu : "(v @CALLAZA_FSERV.U_CALLAZA_NOTIFUSR nikto)") + Environment.NewLine
                + "  predmet: " + sPredmet + Environment.NewLine
                + sbText.ToString().TrimEnd());

            // Bez adresata staci zapis v logu.
            if (sKomu.Trim().Length == 0) return true;

            if (_company == null)
            {
                return false;
            }

            try
            {
                string sErr = InternaPosta.m_Posli(_company.m_GetCompany(_sCompanyDb), sKomu, sPredmet, sbText.ToString(),
                    a_doc.p_ObjType, a_doc.p_DocEntry, a_doc.p_DocNum);
                if (sErr.Length == 0) return true;

                AppLog.WriteError("Notifikacia o odlozenom doklade " + m_Kluc(a_doc) + ": " + sErr);
                return false;
            }
            catch (Exception e)
            {
                AppLog.WriteError("Notifikacia o odlozenom doklade " + m_Kluc(a_doc), e);
                return false;
            }
        }


        /// <summary>
        /// Suhrn behu. Do logu sluzby riadok len ked sa nieco spracovalo; inak len do trace.
        /// </summary>
        private void m_ZapisSuhrn(Suhrn a_sum, PokusyRepository a_reg)
        {
            _sPoslednyRiadok = a_sum.m_Riadok();

            if (!a_sum.p_JeCo)
            {
                AppLog.WriteTrace(a_sum.m_Riadok());
                return;
            }

            AppLog.WriteInfo(a_sum.m_Riadok());
            foreach (string s in a_sum.p_Zlyhania)
            {
                AppLog.WriteInfo("    " + s);
            }

            // The deferred totals come from the register as a whole, not only from this run.
            if (a_reg.p_PocetOdlozenych > 0)
            {
                AppLog.WriteInfo("    odlozenych spolu: " + a_reg.p_PocetOdlozenych
                    + ", z toho neohlasenych: " + a_reg.p_NaNahlasenie.Count
                    + "  (SELECT * FROM [@CALLAZA_FSPOK] WHERE U_CALLAZA_ODLOZ = 'A')");
            }
        }


        /// <summary>
        /// Register pokusov pre operaciu. Bez neho sa zlyhany doklad skusa v kazdom behu.
        /// </summary>
        private PokusyRepository m_Register(string a_sOperacia)
        {
            PokusyRepository oReg = new PokusyRepository(_con, _sql, _sCompanyDb, a_sOperacia);
            oReg.p_MaxPokusov = _iMaxPokusov;
            oReg.p_OdlozenyHod = _iOdlozenyHod;
            oReg.m_Nacitaj();

            if (!oReg.p_Dostupna)
            {
                AppLog.WriteError("Register pokusov (CALLAZA_SvcPokusy) sa nepouzije: " + oReg.p_Preco
                    + "  Sluzba bezi dalej, ale zlyhany doklad bude skusat v kazdom behu. Tabulku @CALLAZA_FSPOK zaklada AddOn (na testy Tools\\B1UP\\SETUP_UDT_FSVC.cs.txt).");
            }
            return oReg;
        }


        // -----------------------------------------------------------------------------------

        /// <summary>
        /// Predvolba postara pre odoslanie alebo prijem, UpperCase. Prazdna = ziadny.
        /// </summary>
        private string m_Predvolba(bool a_bOdoslanie)
        {
            // Without settings there is no postman; codes are trimmed and upper-cased.
            if (_nastavenia == null) return "";
            string s = a_bOdoslanie ? _nastavenia.p_PostarOdoslanie : _nastavenia.p_PostarPrijem;
            return s == null ? "" : s.Trim().ToUpperInvariant();
        }


        /// <summary>
        /// Overi predvolbu postara, jeho nastavenia a existenciu scenara skor,
        /// nez sa zacnu vyberat doklady.
        /// </summary>
        private bool m_PostarPripraveny(string a_sNazov, string a_sPredpona)
        {
            string sKod = m_Predvolba(true);
            if (sKod.Length == 0)
            {
                AppLog.WriteError(a_sNazov + " sa nerobi: @CALLAZA_FNAS.U_CALLAZA_IPO je prazdne.");
                return false;
            }

            CALLAZA.EFAKTURY.Lib.Config.NastaveniaPostara oPost = m_Postar(sKod);
            if (!oPost.p_Nacitane)
            {
                AppLog.WriteError(a_sNazov + " sa nerobi: epostar " + sKod + " nie je v @CALLAZA_FPOSTAR tejto firmy.");
                return false;
            }
            if (!oPost.p_MozeOdosielat)
            {
                AppLog.WriteError(a_sNazov + " sa nerobi: epostar " + sKod + " je vypnuty (U_CALLAZA_TOK = '" + oPost.p_Tok
                    + "'), odosielanie nema povolene.");
                return false;
            }

            string sScenar = a_sPredpona + "_" + sKod + "_" + _sMod;
            if (!m_ScenarExistuje(sScenar))
            {
                // Nie je chyba - scenar este nie je nainstalovany.
                AppLog.WriteTrace(a_sNazov + " sa nerobi: epostar " + sKod + " scenar " + sScenar + " nema.");
                return false;
            }
            return true;
        }


        /// <summary>Existuje scenar v CommonDB? Ked sa to neda overit, pokracuje sa.</summary>
        private bool m_ScenarExistuje(string a_sNazov)
        {
            try
            {
                Dictionary<string, string> dicP = new Dictionary<string, string>();
                // For example, a common database named DF_Common becomes [DF_Common].dbo. on MsSql
                // and "DF_Common". on HANA; an empty name gives no prefix.
                dicP["CommonDB"] = string.IsNullOrEmpty(_sCommonDb) ? "" : _platform == DbPlatform.Hana ? "\"" + _sCommonDb + "\"." : "[" + _sCommonDb + "].dbo.";
                // Single quotes are doubled, because the name goes into the query text as a
                // literal.
                dicP["Nazov"] = a_sNazov.Replace("'", "''");

                using (IDbCommand cmd = _con.CreateCommand())
                {
                    cmd.CommandText = _sql.m_GetSelect("SelectScenarExistuje", dicP);
                    cmd.CommandTimeout = 30;
                    object oVal = cmd.ExecuteScalar();
                    // Null, DBNull and 0 all mean the scenario does not exist.
                    return oVal != null && oVal != DBNull.Value && Convert.ToInt32(oVal, System.Globalization.CultureInfo.InvariantCulture) > 0;
                }
            }
            catch (Exception e)
            {
                AppLog.WriteError("Overenie scenara " + a_sNazov + " sa nepodarilo, pokracuje sa", e);
                return true;
            }
        }


        /// <summary>
        /// Nastavenia postara podla kodu; v ramci behu sa drzia v cache.
        /// </summary>
        private CALLAZA.EFAKTURY.Lib.Config.NastaveniaPostara m_Postar(string a_sKod)
        {
            CALLAZA.EFAKTURY.Lib.Config.NastaveniaPostara oPostar;
            if (_dicPostari.TryGetValue(a_sKod, out oPostar)) return oPostar;

            Dictionary<string, string> dicP = new Dictionary<string, string>();
            dicP["FirmaDB"] = m_Prefix();
            dicP["Kod"] = a_sKod.Replace("'", "''");
            oPostar = CALLAZA.EFAKTURY.Lib.Config.NastaveniaPostara.m_Nacitaj(_con, _sql, dicP, a_sKod);
            _dicPostari[a_sKod] = oPostar;
            return oPostar;
        }

        /// <summary>Prefix firemnej tabulky - [Firma].dbo. / "Firma".</summary>
        private string m_Prefix()
        {
            if (string.IsNullOrEmpty(_sCompanyDb)) return "";
            return _platform == DbPlatform.Hana ? "\"" + _sCompanyDb + "\"." : "[" + _sCompanyDb + "].dbo.";
        }


        /// <summary>
        /// Stlpec DIC partnera z nastaveni. Neplatne meno sa nahradi VatIdUnCmp,
        /// aby sa nim nedalo zasahovat do dotazu.
        /// </summary>
        private string m_StlpecDic()
        {
            string sNazov = _nastavenia == null ? "" : (_nastavenia.p_PartnerDic ?? "").Trim();
            bool bPlatny = sNazov.Length > 0 && sNazov.Length <= 40;
            if (bPlatny)
            {
                foreach (char c in sNazov)
                {
                    if (!char.IsLetterOrDigit(c) && c != '_') { bPlatny = false; break; }
                }
            }
            return "C0.\"" + (bPlatny ? sNazov : "VatIdUnCmp") + "\"";
        }


        /// <summary>
        /// Dolna hranica datumu dokladov (yyyyMMdd) z nastaveni.
        /// </summary>
        private string m_OdDatumu()
        {
            string s = _nastavenia == null ? "" : (_nastavenia.p_DatumOd ?? "").Trim();
            if (s.Length == 8) return s;

            AppLog.WriteError("@CALLAZA_FNAS.U_CALLAZA_DT sa nepodarilo precitat ako datum (hodnota: '" + s
                + "') - berie sa nahradny 20270101, teda sa NEPOSIELA nic starsie. Skontroluj nastavenie.");
            return "20270101";
        }


        /// <summary>
        /// Document key used for the done-set and in log lines, e.g. "13/42".
        /// </summary>
        private static string m_Kluc(DocumentContext a_doc)
        {
            return a_doc.p_ObjType + "/" + a_doc.p_DocEntry;
        }


        private static string m_Alebo(string a_s, string a_sKedNic)
        {
            return string.IsNullOrEmpty(a_s) ? a_sKedNic : a_s;
        }


        /// <summary>
        /// Lower bound only; for example, m_Aspon(0, 1) is 1 and m_Aspon(7, 1) is 7.
        /// </summary>
        private static int m_Aspon(int a_i, int a_iMin)
        {
            return a_i < a_iMin ? a_iMin : a_i;
        }


        /// <summary>
        /// Doklady na spracovanie podla dotazu a_sUid a filtrov z nastaveni.
        /// </summary>
        private IList<DocumentContext> m_Doklady(string a_sUid, string a_sFiltrXml)
        {
            List<DocumentContext> oZoznam = new List<DocumentContext>();

            Dictionary<string, string> oFilter = new Dictionary<string, string>();
            oFilter["FirmaDB"] = m_Prefix();
            oFilter["GenXml"] = _nastavenia != null ? (_nastavenia.p_GenXml ?? "").Trim().ToUpperInvariant().Replace("'", "''") : "";
            oFilter["OfPlatba"] = _nastavenia != null ? (_nastavenia.p_OfPlatba ?? "N").Trim().ToUpperInvariant().Replace("'", "''") : "N";
            oFilter["PartnerDic"] = m_StlpecDic();
            oFilter["OdDatumu"] = m_OdDatumu();
            oFilter["FiltrXml"] = a_sFiltrXml ?? "";

            try
            {
                using (IDbCommand oCmd = _con.CreateCommand())
                {
                    oCmd.CommandText = _sql.m_GetSelect(a_sUid, oFilter);
                    // The document query gets 120 s, compared with 30 s for the scenario check.
                    oCmd.CommandTimeout = 120;
                    using (IDataReader rd = oCmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            DocumentContext oDoc = new DocumentContext();
                            oDoc.p_ObjType = m_Str(rd, "ObjType");
                            oDoc.p_DocEntry = m_Int(rd, "DocEntry");
                            oDoc.p_Postman = m_Str(rd, "Postman");
                            // Doklad bez DocEntry sa neda spracovat.
                            if (oDoc.p_DocEntry > 0) oZoznam.Add(oDoc);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AppLog.WriteError("Zoznam dokladov (" + a_sUid + ")", e);
            }

            return oZoznam;
        }


        /// <summary>
        /// Trimmed text of a column, or "" when the column is missing or DBNull.
        /// </summary>
        private static string m_Str(IDataReader a_rd, string a_sMeno)
        {
            try
            {
                int i = a_rd.GetOrdinal(a_sMeno);
                return a_rd.IsDBNull(i) ? "" : Convert.ToString(a_rd.GetValue(i)).Trim();
            }
            catch { return ""; }
        }


        /// <summary>
        /// Integer value of a column, or 0 when it is missing, DBNull or not convertible; m_Doklady
        /// then drops such rows.
        /// </summary>
        private static int m_Int(IDataReader a_rd, string a_sMeno)
        {
            try
            {
                int i = a_rd.GetOrdinal(a_sMeno);
                return a_rd.IsDBNull(i) ? 0 : Convert.ToInt32(a_rd.GetValue(i), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch { return 0; }
        }


        // -----------------------------------------------------------------------------------

        /// <summary>Krok jedneho dokladu - null = nema odpoved (nezapocita sa ani ako chyba).</summary>
        private delegate string Krok(DocumentContext a_doc, Suhrn a_sum);

        /// <summary>
        /// Per-operation counters that m_PoDavkach fills and m_ZapisSuhrn writes out.
        /// </summary>
        private class Suhrn
        {
            public readonly string p_Nazov;
            public int p_Ok = 0;
            public int p_BezOdpovede = 0;
            public int p_Preskocenych = 0;
            public bool p_Prerusene = false;
            public readonly List<string> p_Zlyhania = new List<string>();
            public readonly List<string> p_Odlozene = new List<string>();

            public Suhrn(string a_sNazov) { p_Nazov = a_sNazov; }

            /// <summary>
            /// Any activity counts, including skipped documents or an interruption without any
            /// processed document.
            /// </summary>
            public bool p_JeCo
            {
                get { return p_Ok > 0 || p_BezOdpovede > 0 || p_Preskocenych > 0 || p_Zlyhania.Count > 0 || p_Prerusene; }
            }

            /// <summary>
            /// For example, 3 OK, 2 failures of which 1 deferred, interrupted, gives "Odosielanie:
            /// OK 3, chyba 2 (z toho odlozenych 1)" followed by the interruption note.
            /// </summary>
            public string m_Riadok()
            {
                return p_Nazov + ": OK " + p_Ok + ", chyba " + p_Zlyhania.Count
                    + (p_Odlozene.Count > 0 ? " (z toho odlozenych " + p_Odlozene.Count + ")" : "")
                    + (p_BezOdpovede > 0 ? ", bez odpovede " + p_BezOdpovede : "")
                    + (p_Preskocenych > 0 ? ", preskocenych " + p_Preskocenych : "")
                    + (p_Prerusene ? "  -- PRERUSENE casovym stropom, pokracuje sa v dalsom behu" : "");
            }
        }
    }
}
