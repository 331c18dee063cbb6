/*
 * Runs electronic invoice processing on a timer. Each run opens the company database connection,
 * reloads settings, logs into SAP once and builds an eFaktura context, then sends documents,
 * queries their delivery state and receives mail, each phase switched on or off by settings.
 * Sending and status queries go through m_PoDavkach, which pulls documents in batches under a time
 * cap and records successes and failures in an attempt register; that register postpones documents
 * that keep failing and triggers a notification. A watchdog thread and heartbeat rows make runs
 * visible from outside, and the watchdog ends the process when a run hangs. Timer runs and REST
 * calls share the lock _zamok, and each one ends in m_Odpoj, which closes the connection but keeps
 * the SAP login.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Threading;
using CALLAZA.EFAKTURY.Lib.Api;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Install;
using CALLAZA.EFAKTURY.Lib.Kurier;
using CALLAZA.EFAKTURY.Lib.Sap;
using CALLAZA.EFAKTURY.Lib.Xml;

namespace CALLAZA.EFAKTURY.Svc
{
	public partial class EFakturaWatcher : IDisposable
	{
		/// <summary>
		/// True while a timer run is in progress. m_TimerElapsed uses it to skip re-entrant ticks,
		/// m_Stop polls it while waiting, and p_Bezi exposes it.
		/// </summary>
		bool _bTimerElapsed = false;
		/// <summary>
		/// Stays 0 until m_Init succeeds, and m_Start refuses to start while it is 0. It is also
		/// divided by 60000 to report the interval in minutes.
		/// </summary>
		int _iWatchIntervalMs = 0;
		/// <summary>
		/// Started by m_Start with a 1 ms first interval. It is disabled for the length of each run
		/// and re-enabled in the finally block of m_TimerElapsed, so runs never overlap.
		/// </summary>
		readonly System.Timers.Timer _sysTimer = new System.Timers.Timer();

		/// <summary>Databaza firmy a spolocna databaza.</summary>
		string _sCompanyDb = "";
		/// <summary>
		/// Used for the installation check, the schema setup, the scenario lookup and the courier
		/// client. Defaults to the value given in m_Init when the setting is missing.
		/// </summary>
		string _sCommonDb = "";
		/// <summary>@CALLAZA_FSERV.U_CALLAZA_MOD - z neho sa sklada meno scenara.</summary>
		string _sMod = "";
		/// <summary>
		/// Empty until m_ConnectionString first builds it. After that the cached string is returned
		/// unchanged, so configuration changes made later have no effect on it.
		/// </summary>
		string _sConnectionString = "";

		/// <summary>
		/// Open only between m_Pripoj and m_Odpoj, that is, during a timer run or a REST call.
		/// Every repository and query in this class uses it.
		/// </summary>
		IDbConnection _con = null;
		/// <summary>
		/// Created in m_Init for the chosen platform. It turns query names such as SelectDocsToSend
		/// into SQL text, with the placeholders filled from the maps passed in.
		/// </summary>
		SqlSourceProvider _sql = null;
		/// <summary>
		/// Rebuilt by m_Klient on every connect and set to null by m_Odpoj, because it is
		/// constructed over the current _con.
		/// </summary>
		IKurierApiClient _kurier = null;
		/// <summary>
		/// Decided once in m_Init. It selects the connection string format, the schema prefix and
		/// the SQL dialect.
		/// </summary>
		DbPlatform _platform;
		/// <summary>
		/// Reloaded from the company database on every m_Pripoj. It is null when loading returned
		/// nothing, so every reader checks for null first.
		/// </summary>
		CALLAZA.EFAKTURY.Lib.Config.Nastavenia _nastavenia = null;
		/// <summary>
		/// Makes m_LogStavCommon write the common-database status only once per process, not on
		/// every connect.
		/// </summary>
		bool _bStavZapisany = false;

		/// <summary>Log sluzby sa prepne len raz.</summary>
		bool _bLogPrepnuty = false;

		/// <summary>Ci sa ma sluzba zastavit.</summary>
		volatile bool _bZastavit = false;
		/// <summary>Vlakno strazcu zaseknuteho behu.</summary>
		Thread _strazca = null;

		/// <summary>Zamok, aby v jednom case robil nieco len jeden beh.</summary>
		readonly object _zamok = new object();
		/// <summary>Nastavenia epostarov nacitane v tomto behu.</summary>
		readonly Dictionary<string, NastaveniaPostara> _dicPostari = new Dictionary<string, NastaveniaPostara>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Kolko dokladov sa nacita v jednej davke.</summary>
		int _iDavka = 50;
		/// <summary>Po tolkoto minutach beh konci aj s dokladmi, ktore este cakaju - zvysok ide v dalsom behu.</summary>
		int _iMaxMinut = 5;
		/// <summary>Kolko za sebou zlyhani dokladu vydrzi, kym sa odlozi.</summary>
		int _iMaxPokusov = 5;
		/// <summary>Ako casto sa odlozeny doklad skusa znova.</summary>
		int _iOdlozenyHod = 24;

		/// <summary>Rola zo spustenia sluzby; zapisuje sa do tepu.</summary>
		string _sRola = "";
		/// <summary>Prihlasenie do SAP.</summary>
		SvcCompanyProvider _company = null;
		/// <summary>
		/// Non-null only after a successful SAP login. m_Process skips the whole run while it is
		/// null.
		/// </summary>
		EcmTracker _tracker = null;
		/// <summary>
		/// Rebuilt by m_PostavKontext on each connect and cleared by m_Odpoj together with the
		/// context. m_Process returns early when it is null.
		/// </summary>
		Efaktura _efa = null;
		/// <summary>Kedy zacal aktualny beh.</summary>
		volatile object _oBehOd = DateTime.MinValue;
		/// <summary>Kedy skoncil posledny beh.</summary>
		volatile object _oBehDo = DateTime.MinValue;
		/// <summary>Co v tomto okamihu beh robi, aby o tom vedel aj strazca.</summary>
		volatile string _sCoRobi = "";
		/// <summary>Riadok do "Posledný beh" pre aplikáciu E-faktura (B1UP).</summary>
		volatile string _sPoslednyRiadok = "";

		/// <summary>
		/// Posledný riadok behu pre status aplikácie E-faktura (B1UP) – Posledný beh.
		/// </summary>
		public string p_PoslednyRiadok { get { return _sPoslednyRiadok ?? ""; } }

		/// <summary>
		/// Strop behu v minutach, po ktorom ho strazca ukonci.
		/// </summary>
		int _iZabijMinut = 0;
		/// <summary><c>true</c> = tep sa raz nepodarilo zapisat a uz sa o tom nehlasi znova.</summary>
		volatile bool _bTepNahlaseny = false;

		/// <summary>
		/// Reads and writes the start time through a boxed object, because C# does not allow
		/// volatile on a DateTime field. The watchdog thread can therefore read it without a lock.
		/// DateTime.MinValue means no run is in progress.
		/// </summary>
		DateTime _dtBehOd
		{
			get { return (DateTime)_oBehOd; }
			set { _oBehOd = value; }
		}

		/// <summary>
		/// Boxed for the same reason as _dtBehOd. It is only written at the end of a run and passed
		/// to the heartbeat.
		/// </summary>
		DateTime _dtBehDo
		{
			get { return (DateTime)_oBehDo; }
			set { _oBehDo = value; }
		}

		/// <summary>
		/// Či sa práve vykonáva beh.
		/// </summary>
		public bool p_Bezi { get { return _bTimerElapsed; } }

		/// <summary>
		/// Only subscribes the handler. Nothing runs until m_Init sets the interval and m_Start
		/// starts the timer.
		/// </summary>
		public EFakturaWatcher()
		{
			_sysTimer.Elapsed += m_TimerElapsed;
		}

		/// <summary>
		/// Stops the timer before disconnecting, so no new run can open a connection while it is
		/// being torn down. Errors from disposing the SAP company are swallowed so disposal always
		/// finishes.
		/// </summary>
		public void Dispose()
		{
			_sysTimer.Stop();
			_sysTimer.Dispose();
			m_Odpoj();
			if (_company != null)
			{
				try
				{
					_company.Dispose();
				}
				catch
				{
				}
				_company = null;
				_tracker = null;
			}
		}

		/// <summary>
		/// Inicializácia behu.
		/// </summary>
		public void m_Init()
		{
			// Stopped first so that a re-initialisation cannot fire with half-applied settings.
			_sysTimer.Stop();
			int iMin = Nastavenia.m_Cislo("WatchIntervalInMin", 10);
			// Converts minutes to milliseconds: the default of 10 minutes gives 600000 ms. Zero or
			// a negative value is rejected on the next line.
			_iWatchIntervalMs = iMin * 60 * 1000;
			if (_iWatchIntervalMs <= 0)
			{
				throw new ArgumentException("WatchIntervalInMin musi byt vacsie ako 0.");
			}
			_sysTimer.Interval = _iWatchIntervalMs;

			_sCompanyDb = Nastavenia.p_CompanyDb;
			_sCommonDb = Nastavenia.m_Text("CommonDb", "DF_Common");
			Texty.p_Jazyk = Nastavenia.m_Text("Jazyk", "SK");

			string sTyp = Nastavenia.m_Text("SapDbServerType", "");
			string sPlatforma = Nastavenia.m_Text("DbPlatform", "");
			// An explicit DbPlatform setting wins: "Hana" in any case selects HANA, and any other
			// non-empty value selects MSSQL. Only when it is empty does SapDbServerType decide,
			// and then any value containing "HANA" selects HANA.
			if (sPlatforma.Length > 0)
			{
				_platform = string.Equals(sPlatforma, "Hana", StringComparison.OrdinalIgnoreCase) ? DbPlatform.Hana : DbPlatform.MsSql;
			}
			else
			{
				_platform = sTyp.IndexOf("HANA", StringComparison.OrdinalIgnoreCase) >= 0 ? DbPlatform.Hana : DbPlatform.MsSql;
			}
			_sql = new SqlSourceProvider(_platform);

			// Each limit is raised to at least 1, so a setting of 0 or below cannot produce an
			// empty batch or a zero time cap.
			_iDavka = m_Aspon(Nastavenia.m_Cislo("SvcDavka", 50), 1);
			_iMaxMinut = m_Aspon(Nastavenia.m_Cislo("SvcMaxMinut", 5), 1);
			_iMaxPokusov = m_Aspon(Nastavenia.m_Cislo("SvcMaxPokusov", 5), 1);
			_iOdlozenyHod = m_Aspon(Nastavenia.m_Cislo("SvcOdlozenyHod", 24), 1);

			AppLog.WriteInfo("Init: firma=" + _sCompanyDb + " common=" + _sCommonDb + " platforma=" + _platform.ToString() + " interval=" + iMin.ToString() + " min");
			AppLog.WriteInfo("Davky: po " + _iDavka.ToString() + " dokladoch, strop na beh " + _iMaxMinut.ToString() + " min, odlozit po " + _iMaxPokusov.ToString() + " pokusoch, odlozeny skusat raz za " + _iOdlozenyHod.ToString() + " h");
			// With a 5-minute cap and a 5-minute interval the warning is logged, because a capped
			// run would be followed almost at once by the next one.
			if (_iMaxMinut >= iMin)
			{
				AppLog.WriteInfo("  pozn.: strop na beh (" + _iMaxMinut.ToString() + " min) nie je mensi nez interval (" + iMin.ToString() + " min) - behy na seba budu nadvazovat takmer bez prestavky.");
			}

			m_LogVerzie();
		}

		/// <summary>
		/// Vypise verzie kniznic do logu; chyba beh nezastavi.
		/// </summary>
		void m_LogVerzie()
		{
			// Version logging is diagnostic only, so any failure is logged and swallowed and Init
			// still completes.
			try
			{
				AppLog.WriteInfo("Kniznice v procese:");
				AppLog.WriteInfo(Environment.NewLine + Verzie.m_Podrobne().TrimEnd());

				/// Aka verzia DLL sa realne nacita na disku.
				var oVerziaKurier = Verzie.m_ZoSuboru(Nastavenia.m_Text("KurierApiDllPath", ""));
				if (oVerziaKurier != null)
				{
					AppLog.WriteInfo("KurierApi na disku: " + oVerziaKurier);
				}
				else
				{
					AppLog.WriteError("KurierApi sa na ceste z KurierApiDllPath nenasla - pri prvom behu to spadne.");
				}
			}
			catch (Exception Chyba)
			{
				AppLog.WriteError("Vypis verzii kniznic", Chyba);
			}
		}

		/// <summary>
		/// štart behu
		/// </summary>
		public bool m_Start()
		{
			// Returns false until m_Init has set a positive interval.
			if (_iWatchIntervalMs <= 0)
			{
				return false;
			}
			// Cleared here so that a restart after m_Stop lets the timer handler and the watchdog
			// work again.
			_bZastavit = false;

			_sRola = Nastavenia.m_Text("Rola", "");

			// Started before the first run so that even the first run is watched. m_StrazcaStart
			// returns early if the thread already exists, so calling m_Start again does not start
			// a second thread.
			m_StrazcaStart();

			m_Tep("C", "sluzba nastartovala");

			m_TepStart();

			/// Prvy beh sa pusti hned, nie az o cely interval.
			_sysTimer.Interval = 1;
			_sysTimer.Start();
			return true;
		}

		/// <summary>
		/// zastavenie.
		/// </summary>
		public void m_Stop()
		{
			// Setting the flag first makes a running m_PoDavkach stop after its current document,
			// and makes m_Process skip the remaining phases.
			_bZastavit = true;
			_sysTimer.Stop();

			/// Pocka sa, kym dobehne aktualny beh.
			int iStopSek = m_Aspon(Nastavenia.m_Cislo("SvcStopSekund", 30), 1);
			// Polls every 100 ms up to SvcStopSekund times 10: the default of 30 gives at most 300
			// polls, about 30 seconds. It ends early as soon as the run clears _bTimerElapsed.
			for (int iPokus = 0; iPokus < iStopSek * 10 && _bTimerElapsed; iPokus++)
			{
				Thread.Sleep(100);
			}
			if (_bTimerElapsed)
			{
				AppLog.WriteError("Beh sa do " + iStopSek.ToString() + " s neukoncil. Sluzba sa zastavuje aj tak; co prave robila, stoji vyssie v logu.");
			}

			// The stop heartbeat is written whether or not the run finished, and the note says
			// which case happened.
			m_Tep("Z", _bTimerElapsed ? "zastavena, ale beh sa do " + iStopSek.ToString() + " s neukoncil" : "zastavena riadne");
		}

		/// <summary>
		/// Po starte sluzby zapise, ze nastartovala.
		/// </summary>
		void m_TepStart()
		{
			// Opens its own short-lived connection, because at start no run has opened _con. Any
			// failure is ignored so the service still starts.
			try
			{
				using (IDbConnection Spojenie = DbTovaren.m_Spojenie(_platform, m_ConnectionString()))
				{
					Spojenie.Open();
					new BehRepository(Spojenie, _sql, _sCompanyDb).m_Nastartovala(_sRola);
				}
			}
			catch
			{
				/// Chyba tepu sa nehlasi.
			}
		}

		/// <summary>
		/// Poistka proti zaseknutemu behu. Beží v samostatnom vlákne.
		/// </summary>
		void m_StrazcaStart()
		{
			// Returns if the thread already exists, so only one watchdog thread is ever started.
			if (_strazca != null)
			{
				return;
			}
			// The hang limit is the per-run time cap times a multiplier of at least 2. With the
			// defaults, 5 minutes times 3 gives 15 minutes, and a multiplier set to 1 is raised to
			// 2.
			_iZabijMinut = _iMaxMinut * m_Aspon(Nastavenia.m_Cislo("SvcZabijNasobok", 3), 2);
			_strazca = new Thread(m_StrazcaBeh);
			// Marked as a background thread so that it does not keep the process alive after the
			// service stops.
			_strazca.IsBackground = true;
			_strazca.Name = "dFeFaktura-strazca";
			_strazca.Start();
			AppLog.WriteInfo("Strazca zapnuty: zaseknuty beh sa ukonci po " + _iZabijMinut.ToString() + " min" + (m_ZabijatSa() ? "" : "  (SvcZabijPriZaseknuti = N - len sa nahlasi, neukonci sa)"));
		}

		void m_StrazcaBeh()
		{
			while (true)
			{
				try
				{
					// Checks every 15 seconds, so a hang is detected up to about 15 seconds after
					// the limit is passed.
					Thread.Sleep(15000);
					if (_bZastavit)
					{
						break;
					}
					// Copied once into a local so that the elapsed time and the logged start time
					// come from the same value, even if the run ends meanwhile.
					DateTime dtOd = _dtBehOd;
					if (dtOd == DateTime.MinValue)
					{
						/// Beh neprebieha.
						continue;
					}
					double dMinut = (DateTime.Now - dtOd).TotalMinutes;
					// With a 15-minute limit, a run that started 14.9 minutes ago is left alone
					// until a later check.
					if (dMinut < _iZabijMinut)
					{
						continue;
					}
					string sCo = _sCoRobi;
					AppLog.WriteError("ZASEKNUTY BEH. Trva uz " + ((int)dMinut).ToString() + " min, strop je " + _iZabijMinut.ToString() + " min."
					                   + Environment.NewLine + "  robilo sa: " + (sCo.Length > 0 ? sCo : "(neznáme)")
					                   + Environment.NewLine + "  zacalo o: " + dtOd.ToString("yyyy-MM-dd HH:mm:ss"));
					if (!m_ZabijatSa())
					{
						/// Len sa hlási, aby sa ten isty beh nehlásil znova.
						_dtBehOd = DateTime.MinValue;
						continue;
					}
					AppLog.WriteError("Sluzba sa ukoncuje, aby ju Windows nastartoval znova. Rozrobene doklady sa nestratia - vie o nich register pokusov.");
					m_Tep("X", "zaseknute po " + ((int)dMinut).ToString() + " min pri: " + (sCo.Length > 0 ? sCo : "(neznáme)"));
					/// Ukonci sa len tento proces; Windows ho podla nastavenia sluzby spusti znova.
					Environment.Exit(1);
				}
				catch
				{
					/// Chyba strazcu nesmie ukoncit sluzbu.
				}
			}
		}

		/// <summary>
		/// Defaults to "Y" when the setting is missing, so the process is ended on a hang unless
		/// SvcZabijPriZaseknuti is set to something else.
		/// </summary>
		static bool m_ZabijatSa()
		{
			return string.Equals(Nastavenia.m_Text("SvcZabijPriZaseknuti", "Y"), "Y", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Co beh prave robi - pre strazcu a tep.</summary>
		void m_Robim(string a_sCo)
		{
			// Normalises null to an empty string, because the watchdog and the heartbeat read
			// .Length on this field.
			_sCoRobi = a_sCo ?? "";
		}

		/// <summary>
		/// Zapise tep sluzby do tabulky behov.
		/// </summary>
		void m_Tep(string a_sStav, string a_sPoznamka)
		{
			try
			{
				// Uses its own connection rather than _con, so heartbeats also work outside a run
				// and during m_Stop.
				using (IDbConnection Spojenie = DbTovaren.m_Spojenie(_platform, m_ConnectionString()))
				{
					Spojenie.Open();
					BehRepository Repo = new BehRepository(Spojenie, _sql, _sCompanyDb);
					bool bZapisany = Repo.m_Zapis(_sRola, m_VerziaSluzby(), _iWatchIntervalMs / 60000, _dtBehOd, _dtBehDo, _sCoRobi, a_sStav, a_sPoznamka);
					// _bTepNahlaseny makes a failing heartbeat get logged only once, and the first
					// successful write after that logs that heartbeats work again.
					if (!bZapisany && !_bTepNahlaseny)
					{
						_bTepNahlaseny = true;
						AppLog.WriteError("Tep sa nezapisuje: " + Repo.p_Preco + "  Sluzba bezi dalej, ale zvonku sa neda zistit, ci zije. Tabulku @CALLAZA_FSBEH zaklada AddOn (na testy Tools\\B1UP\\SETUP_UDT_FSVC.cs.txt).");
					}
					else if (bZapisany && _bTepNahlaseny)
					{
						_bTepNahlaseny = false;
						AppLog.WriteInfo("Tep sa uz zapisuje.");
					}
				}
			}
			catch (Exception Chyba)
			{
				// An exception is also reported only once until a write succeeds again.
				if (_bTepNahlaseny)
				{
					return;
				}
				_bTepNahlaseny = true;
				AppLog.WriteError("Tep sa nezapisuje, sluzba bezi dalej", Chyba);
			}
		}

		static string m_VerziaSluzby()
		{
			try
			{
				// Returns an empty string when the version cannot be read, so the heartbeat is
				// still written.
				return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
			catch
			{
				return "";
			}
		}

		private void m_TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Skips a tick while a run is still going or a stop is pending, so runs never overlap
			// and no new run starts during shutdown.
			if (_bTimerElapsed) return;
			if (_bZastavit) return;
			try
			{
				_bTimerElapsed = true;
				// The timer is disabled for the whole run. The finally block enables it again, so
				// the next tick comes one full interval after this run ends.
				_sysTimer.Enabled = false;
				// The start time is set before anything can hang, because the watchdog measures
				// from this value.
				_dtBehOd = DateTime.Now;
				m_Robim("start behu");
				m_Tep("B", "");

				// The same lock as m_VykonajPreRest, so a REST call waits for a running run and a
				// run waits for a REST call.
				lock (_zamok)
				{
					m_Process();
				}
			}
			catch (Exception Chyba)
			{
				// Any exception from the run, such as a failed connection or a missing courier DLL
				// path, is logged here. The timer keeps working afterwards.
				AppLog.WriteError("EFakturaWatcher", Chyba);
			}
			finally
			{
				_dtBehDo = DateTime.Now;
				// Resetting the start time to MinValue tells the watchdog that no run is in
				// progress.
				_dtBehOd = DateTime.MinValue;
				m_Robim("");
				// Writes "Z" when a stop was requested during the run and "C" otherwise.
				m_Tep(_bZastavit ? "Z" : "C", "");

				/// Po prvom behu sa vrati riadny interval.
				if (_iWatchIntervalMs > 0 && _sysTimer.Interval != _iWatchIntervalMs)
				{
					_sysTimer.Interval = _iWatchIntervalMs;
				}
				_bTimerElapsed = false;
				// Re-enabled last, after the flag is cleared, so the next tick is not rejected as
				// re-entrant.
				_sysTimer.Enabled = true;
			}
		}

		/// <summary>
		/// Jeden beh: odoslanie, zistenie stavu a prijem posty.
		/// </summary>
		void m_Process()
		{
			try
			{
				// Opens the connection, reloads settings, logs into SAP and builds the context.
				// The finally block below disconnects even if an exception is thrown here.
				m_Pripoj();

				string sKdo;
				string sScenar;
				int iZaciatok;
				// While the common-database installer reports it is running, the whole run is
				// skipped and only the installer, scenario and elapsed minutes are logged.
				if (new DodavkaInstalator(_con, _sCommonDb, _platform).m_BeziInstalacia(out sKdo, out sScenar, out iZaciatok))
				{
					AppLog.WriteInfo(Texty.m_T(
						"PREBIEHA INSTALACIA POSTAROV do spolocnej databazy {0} (spustil {1} z {2} pred {3} min) - v tomto behu sa NEROBI NIC. Skusi sa znova o {4} min.",
						_sCommonDb, sKdo, sScenar, iZaciatok, _iWatchIntervalMs / 60000));
					m_Robim(Texty.m_T("caka sa na instalaciu"));
					return;
				}
				// The mode is part of every scenario name, so an empty mode would make every
				// scenario lookup miss.
				if (_sMod.Length == 0)
				{
					AppLog.WriteError("@CALLAZA_FSERV.U_CALLAZA_MOD je prazdne, takze sa nerobi nic. Doplnit TEST alebo PROD - z toho pola sa sklada meno scenara (SEND_SFT_TEST a podobne).");
					return;
				}
				if (_tracker == null)
				{
					/// Bez prihlasenia do SAP sa doklady nespracuju.
					AppLog.WriteError("Sluzba nie je prihlasena do SAP, takze sa v tomto behu NEROBI NIC. Dovod je vyssie v logu.");
					return;
				}
				if (_efa == null)
				{
					// Bez kontextu eFaktury sa doklady nespracuju; dovod je vyssie v logu.
					return;
				}
				// Each phase needs both permission to act and its own switch. Sending and status
				// queries default to on, while receiving defaults to off.
				if (Nastavenia.m_SmieRobit("SEND") && Nastavenia.m_Ano("SvcOdosielanie", true))
				{
					m_Robim("odosielanie");
					m_ProcessSend();
				}
				// Stop is checked between phases, so a stop requested during sending skips the
				// status and receive phases.
				if (_bZastavit)
				{
					return;
				}

				/// Zistovanie stavu podania
				if (Nastavenia.m_SmieRobit("STAT") && Nastavenia.m_Ano("SvcStavy", true))
				{
					m_Robim("zistenie stavu");
					m_ProcessStatus();
				}
				if (_bZastavit)
				{
					return;
				}

				/// Prijem posty
				if (Nastavenia.m_SmieRobit("RECV") && Nastavenia.m_Ano("SvcPrijem", false))
				{
					m_Robim("prijem posty");
					m_ProcessReceive();
				}
			}
			finally
			{
				m_Odpoj();
			}
		}

		/// <summary>Vykona operaciu pre REST pod zamkom; spojenie sa vzdy zavrie.</summary>
		/// <param name="a_fn">operacia nad eFakturou a jej kontextom</param>
		internal object m_VykonajPreRest(Func<Efaktura, EfakturaKontext, object> a_fn)
		{
			// Rejects a null operation before the lock is taken.
			if (a_fn == null)
			{
				throw new ArgumentNullException("a_fn");
			}
			lock (_zamok)
			{
				try
				{
					// Connects quietly, without log lines, so that REST calls do not fill the
					// service log. The connection is always closed in the finally block.
					m_Pripoj(true);
					// The context can be missing when the SAP login or the context build failed
					// during m_Pripoj. The reason was logged there.
					if (_efa == null || _kontext == null)
					{
						throw new ApplicationException("Kontext eFaktury nie je postaveny - dovod je v logu sluzby.");
					}
					return a_fn(_efa, _kontext);
				}
				finally
				{
					m_Odpoj();
				}
			}
		}

		void m_Pripoj()
		{
			m_Pripoj(false);
		}

		/// <summary>Pripoji sa do databazy firmy a nacita nastavenia.</summary>
		/// <param name="a_bTicho">aby sa nevypisovalo do logu (kvoli REST API)</param>
		void m_Pripoj(bool a_bTicho)
		{
			/// Predchadzajuce spojenie sa zavrie.
			m_Odpoj();

			// The connection string is cached after the first call, so every later connect reuses
			// the same server and credentials.
			_con = DbTovaren.m_Spojenie(_platform, m_ConnectionString());
			_con.Open();
			// Schemas are set before any settings query runs on this connection.
			_sql.m_NastavSchemy(_con, _sCompanyDb, _sCommonDb);
			if (!a_bTicho)
			{
				AppLog.WriteInfo("Firemná " + _sCompanyDb + " PRIPOJENÉ ako "
					+ m_PodKym() + "   (server " + Nastavenia.m_Text("DataSource", "") + ")");
			}
			
			/// Cítanie z tabuliek @CALLAZA_FSERV.U_CALLAZA_xxx pre konkr. firmu CompanyDB
			_nastavenia = CALLAZA.EFAKTURY.Lib.Config.Nastavenia.m_Nacitaj(_con, _sql, _platform, _sCompanyDb);
			/// Mod je sucast mena scenara.
			_sMod = (_nastavenia != null ? (_nastavenia.p_Mod ?? "") : "").Trim().ToUpperInvariant();
			
			/// Postari sa nacitaju znova.
			_dicPostari.Clear();
			if (!a_bTicho)
			{
				AppLog.WriteInfo("Z tabuliek: mod=" + (_sMod.Length > 0 ? _sMod : "(PRAZDNY)")
					+ "  epostar odoslanie=" + m_Alebo(m_Predvolba(true), "(ziadny)") + "  prijem=" + m_Alebo(m_Predvolba(false), "(ziadny)"));
			}
			/// Nastav log.
			m_PrepniLog();
			
			/// Napojenie na SAP company.
			m_PrihlasDoSap();
			
			/// Stav spolocnej databazy do logu.
			m_LogStavCommon();
			
			// m_Klient throws when the DLL path is not configured. The exception leaves m_Pripoj,
			// so no phase runs and the caller disconnects.
			_kurier = m_Klient();
		}
		/// <summary>Pod akym uctom sa pripaja do databazy.</summary>
		static string m_PodKym()
		{
			// Reports the Windows account when integrated security is "Y", which is also the
			// default. Otherwise it reports the configured user ID or a placeholder.
			if (string.Equals(Nastavenia.m_Text("IntegratedSecurity", "Y"), "Y", StringComparison.OrdinalIgnoreCase))
			{
				return Environment.UserDomainName + "\\" + Environment.UserName + " (overenie Windows)";
			}
			string sUziv = Nastavenia.m_Text("UserID", "").Trim();
			return sUziv.Length > 0 ? sUziv : "(UserID nie je vyplnené)";
		}

		/// <summary>
		/// Prihlasenie do SAP cez DI-API s uzivatelom z @CALLAZA_FSERV.U_CALLAZA_USR.
		/// 
		/// <para>
		/// Bez prihlasenia sa nezapisuje do <c>@ECM2</c> ani do <c>@ECM3</c>, a bez záznamu v <c>@ECM2</c> sa doklad tvári,
		/// že ešte nebol odoslaný.
		/// </para>
		/// </summary>
		void m_PrihlasDoSap()
		{
			// After the first successful login the company object is reused, and only the context
			// is rebuilt over the fresh connection that m_Odpoj replaced.
			if (_company != null)
			{
				m_PostavKontext();
				return;
			}
			string sUziv = _nastavenia != null ? (_nastavenia.p_SapUser ?? "").Trim() : "";
			if (sUziv.Length == 0)
			{
				/// doklad, ktoreho zaznam neostal v ecm2 by sa tvaril ako "neodoslany" a niekto by ho poslal druhykrat
				AppLog.WriteError("@CALLAZA_FSERV.U_CALLAZA_USR je prazdne - sluzba sa nema ako prihlasit do SAP. Bez toho sa NEODOSIELA ani NEPRIJIMA: doklad bez zaznamu v "
					+ "ECM2/ECM3 by sa tvaril neodoslany a niekto by ho poslal druhykrat.");
				return;
			}
			try
			{
				// m_SapHeslo and m_Heslo can throw while these arguments are evaluated. Those
				// exceptions are caught below and logged as a failed login.
				SvcCompanyProvider Firma = new SvcCompanyProvider(
					_sCompanyDb,
					Nastavenia.m_Text("DataSource", ""),
					Nastavenia.m_Text("AppServer", ""),
					Nastavenia.m_Text("SldServer", ""),
					Nastavenia.m_Text("UserID", ""),
					m_Heslo(),
					string.Equals(Nastavenia.m_Text("IntegratedSecurity", "Y"), "Y", StringComparison.OrdinalIgnoreCase),
					sUziv, m_SapHeslo(),
					SvcCompanyProvider.m_TypServera(Nastavenia.m_Text("SapDbServerType", "")));
				/// Odskusanie spojenia do SAP.
				Firma.m_GetCompany(_sCompanyDb);

				_company = Firma;
				_tracker = new EcmTracker(Firma);
				m_PostavKontext();
				AppLog.WriteInfo("Prihlasene do SAP cez DI-API ako '" + sUziv + "'. Zapis do ECM2/ECM3 aj notifikacie su zapnute.");
			}
			catch (Exception Chyba)
			{
				// On failure both fields are cleared, so m_Process skips the run and the next
				// connect tries the login again.
				_company = null;
				_tracker = null;
				AppLog.WriteError("Prihlasenie do SAP zlyhalo - NEODOSIELA SA a NEPRIJIMA sa", Chyba);
			}
		}

		/// <summary>
		/// Postavi kontext eFaktury nad prihlasenou firmou.
		/// </summary>
		void m_PostavKontext()
		{
			if (_company == null || _con == null)
			{
				return;
			}
			try
			{
				// The context is built over the current _con. m_Odpoj disposes it, so it must be
				// rebuilt after every connect.
				_kontext = EfakturaKontext.m_Vytvor(_company.m_GetCompany(_sCompanyDb), _platform, _con, _sCommonDb);
				// The context receives the cached company connection string.
				_kontext.m_RetazecPreGenerator(_sConnectionString);
				_efa = new Efaktura(_kontext);
			}
			catch (Exception Chyba)
			{
				/// Bez kontextu sa v tomto behu nerobi nic.
				_kontext = null;
				_efa = null;
				AppLog.WriteError("Kontext eFaktury sa nepodarilo postavit - v tomto behu sa nerobi nic", Chyba);
			}
		}

		/// <summary>
		/// Heslo z @CALLAZA_FSERV.U_CALLAZA_PUSR, podla potreby rozsifrovane.
		/// </summary>
		string m_SapHeslo()
		{
			if (_nastavenia == null)
			{
				return "";
			}
			string sHeslo = _nastavenia.p_SapHeslo ?? "";
			// When encryption is off, the stored value is returned as it is, and an empty password
			// is never passed to the decryptor.
			if (!_nastavenia.p_Sifrovat)
			{
				return sHeslo;
			}
			if (sHeslo.Length == 0)
			{
				return sHeslo;
			}
			try
			{
				return new CALLAZA.Uni.GlobalCrypting.CALLAZA_GlobalCrypting("", "").CALLAZA_m_DecryptDataG("G", sHeslo);
			}
			catch (Exception Chyba)
			{
				// Rethrown with an explanation. m_PrihlasDoSap catches it and logs the failed
				// login.
				throw new ApplicationException(
					"Heslo z @CALLAZA_FSERV.U_CALLAZA_PUSR sa nepodarilo desifrovat, hoci @CALLAZA_FNAS.U_CALLAZA_CRIP hovori, ze zasifrovane je. "
					+ "Bud je v U_CALLAZA_CRIP Y a heslo je holy text, alebo heslo nesifroval nas CALLAZA_GlobalCrypting v rezime \"G\"."
					+ Environment.NewLine + Chyba.Message, Chyba);
			}
		}

		/// <summary>
		/// Prepne log sluzby do adresara z @CALLAZA_FSERV.U_CALLAZA_LOGP1, len raz.
		/// </summary>
		void m_PrepniLog()
		{
			if (_bLogPrepnuty)
			{
				return;
			}
			// The flag is set before the attempt, so a failed switch is not retried on later
			// connects and logging continues in the original location.
			_bLogPrepnuty = true;
			try
			{
				string sAdresar = _nastavenia != null ? (_nastavenia.p_CestaLog ?? "").Trim() : "";
				// An empty log path leaves logging where it was.
				if (sAdresar.Length == 0)
				{
					return;
				}
				AppLog.WriteInfo("Log sluzby sa prepina do @CALLAZA_FSERV.U_CALLAZA_LOGP1: " + sAdresar);
				AppLog.m_Nastav(_sCompanyDb, Nastavenia.m_Text("Rola", ""), sAdresar);
				AppLog.WriteInfo("Log sluzby pokracuje tu. Predchadzajuce riadky tohto behu su v povodnom adresari.");
			}
			catch (Exception Chyba)
			{
				AppLog.WriteError("Prepnutie logu podla @CALLAZA_FSERV.U_CALLAZA_LOGP1 sa nepodarilo, pokracuje sa po starom", Chyba);
			}
		}

		/// <summary>Stav spolocnej databazy do logu, len raz.</summary>
		void m_LogStavCommon()
		{
			if (_bStavZapisany)
			{
				return;
			}
			// Set before the attempt, so even a failure is logged only once per process.
			_bStavZapisany = true;
			try
			{
				InstalaciaCommon Spolocna = new InstalaciaCommon(_con);
				AppLog.WriteInfo("Spoločná " + _sCommonDb + " PRIPOJENÉ" + Environment.NewLine + Spolocna.m_Stav(_sCommonDb).m_Popis().TrimEnd());
			}
			catch (Exception Chyba)
			{
				AppLog.WriteError("Do spolocnej databazy " + _sCommonDb + " sa neda pozriet", Chyba);
			}
		}

		/// <summary>
		/// Retazec pripojenia do databazy firmy.
		/// </summary>
		/// <returns></returns>
		string m_ConnectionString()
		{
			if (_sConnectionString.Length > 0)
			{
				return _sConnectionString;
			}
			string sServer = Nastavenia.m_Text("DataSource", "");
			// Integrated security is only possible on MSSQL. On HANA the user and password are
			// always taken from the configuration.
			bool bWindows = _platform != DbPlatform.Hana && string.Equals(Nastavenia.m_Text("IntegratedSecurity", "Y"), "Y", StringComparison.OrdinalIgnoreCase);
			string sUziv = bWindows ? "" : Nastavenia.m_Text("UserID", "");
			string sHeslo = bWindows ? "" : m_Heslo();
			// Built once for the chosen platform and cached in _sConnectionString.
			_sConnectionString = _platform == DbPlatform.Hana
				? DbTovaren.m_RetazecHana(sServer, _sCompanyDb, sUziv, sHeslo)
				: DbTovaren.m_RetazecMsSql(sServer, _sCompanyDb, sUziv, sHeslo);
			return _sConnectionString;
		}

		void m_Odpoj()
		{
			// The context is disposed before the connection it was built on. Any error is ignored
			// so the connection is still closed.
			if (_kontext != null)
			{
				try
				{
					_kontext.Dispose();
				}
				catch
				{
				}
				_kontext = null;
				_efa = null;
			}
			// Safe to call repeatedly: when no connection is open it only clears the context.
			if (_con == null)
			{
				return;
			}
			try
			{
				if (_con.State != ConnectionState.Closed)
				{
					_con.Close();
				}
				_con.Dispose();
			}
			catch
			{
			}
			_con = null;
			// The courier client is cleared together with the connection, because it was created
			// over it.
			_kurier = null;
		}

		/// <summary>Heslo z konfigu; <c>PasswordEncrypted</c> hovori, či je zasifrovane.</summary>
		string m_Heslo()
		{
			string sHeslo = Nastavenia.m_Text("Password", "");
			// Only an exact "Y" in any case means the password is encrypted. A missing setting
			// defaults to "N".
			bool bSifrovane = string.Equals(Nastavenia.m_Text("PasswordEncrypted", "N"), "Y", StringComparison.OrdinalIgnoreCase);
			if (!bSifrovane)
			{
				return sHeslo;
			}
			if (string.IsNullOrEmpty(sHeslo))
			{
				return sHeslo;
			}
			try
			{
				return new CALLAZA.Uni.GlobalCrypting.CALLAZA_GlobalCrypting("", "").CALLAZA_m_DecryptDataG("G", sHeslo);
			}
			catch (Exception Chyba)
			{
				throw new ApplicationException(
					"Heslo z konfiguracie sa nepodarilo desifrovat. Skontroluj PasswordEncrypted v dFeFakturaSvc.exe.config."
					+ Environment.NewLine + Chyba.Message, Chyba);
			}
		}

		/// <summary>Klient KurierApi z cesty v konfiguracii.</summary>
		IKurierApiClient m_Klient()
		{
			string sCesta = Nastavenia.m_Text("KurierApiDllPath", "");
			if (string.IsNullOrEmpty(sCesta))
			{
				throw new ApplicationException("V konfiguracii chyba KurierApiDllPath.");
			}
			// The client is created over the current connection, so it is valid only until the
			// next m_Odpoj.
			KurierApiClient Klient = new KurierApiClient(sCesta, _sCommonDb, _con);
			
			// A null log path from the settings shows as "(neurceny…)" in the log line, and a null
			// _nastavenia gives an empty path.
			Klient.p_CestaDllLog = _nastavenia != null ? (_nastavenia.p_CestaDllLog) : "";
			AppLog.WriteInfo("Log KurierApiDll: " + (Klient.p_CestaDllLog.Length > 0 ? Klient.p_CestaDllLog : "(neurceny - podla KurierAPIScenar.CestaLog)"));
			return Klient;
		}

		void m_ProcessSend()
		{
			// Sending needs a default postman that exists, is enabled and has a SEND scenario for
			// the current mode.
			if (!m_PostarPripraveny("Odosielanie", "SEND"))
			{
				return;
			}
			// The step returns an empty string on success and the failure reason otherwise, so
			// every attempt counts as either OK or a failure in the register.
			m_PoDavkach("SEND", "Odosielanie", "SelectDocsToSend", delegate(DocumentContext doc, Suhrn sum)
			{
				EfakturaVysledok Vysledok = _efa.m_Odosli(doc.p_ObjType, doc.p_DocEntry, doc.p_Postman);
				m_LogDokladu(Vysledok);
				if (Vysledok.p_Odoslane)
				{
					AppLog.WriteInfo("Odoslanie " + m_Kluc(doc) + " -> OK"
						+ (string.IsNullOrEmpty(Vysledok.p_IdDokladu) ? "" : "  id=" + Vysledok.p_IdDokladu)
						+ (string.IsNullOrEmpty(Vysledok.p_StavECM2) ? "" : "  ECM2=" + Vysledok.p_StavECM2));
					return "";
				}
				return m_Dovod(Vysledok);
			});
		}

		void m_ProcessStatus()
		{
			// Checks for a scenario with the STATUS prefix, while the register below records
			// attempts under the operation name STAT.
			if (!m_PostarPripraveny("Zistenie stavu", "STATUS"))
			{
				return;
			}
			m_PoDavkach("STAT", "Zistenie stavu", "SelectDocsForStatus", delegate(DocumentContext doc, Suhrn sum)
			{
				EfakturaVysledok Vysledok = _efa.m_ZistiStav(doc.p_ObjType, doc.p_DocEntry, doc.p_Postman);
				m_LogDokladu(Vysledok);
				// A successful call that reports a state which cannot be mapped counts as a
				// failure, so repeated occurrences lead to postponement and a notification.
				if (Vysledok.p_OK && !string.IsNullOrEmpty(Vysledok.p_StavNeznamy))
				{
					return "pošta vrátila stav '" + Vysledok.p_StavNeznamy + "', ktorý sa nedá previesť na konečný - chybník preň nemá pravidlo, alebo pravidlo hovorí 'nemeň' (KurierAPIChybnik, STATUS / "
						+ doc.p_Postman + "). Doklad sa preto neuzavrie.";
				}
				if (Vysledok.p_OK)
				{
					AppLog.WriteInfo("Stav " + m_Kluc(doc) + " -> " + Vysledok.p_Sprava
						+ (string.IsNullOrEmpty(Vysledok.p_StavECM2) ? "  (ECM2 sa nemeni)" : "  ECM2=" + Vysledok.p_StavECM2));
					return "";
				}
				/// Bez odpovede sa nepocita ako chyba.
				AppLog.WriteTrace("Stav " + m_Kluc(doc) + ": " + m_Dovod(Vysledok));
				sum.p_BezOdpovede++;
				// Returning null leaves the document out of both the OK count and the register, so
				// a missing reply never adds to the failure count.
				return null;
			});
		}

		void m_ProcessReceive()
		{
			try
			{
				// Receiving is a single call with no batches, no register and no summary line, so
				// p_PoslednyRiadok keeps the line from the last batch operation.
				EfakturaVysledok oVysledok = _efa.m_NacitajPostu();
				m_LogDokladu(oVysledok);
				if (oVysledok.p_OK)
				{
					AppLog.WriteInfo("Prijem posty: " + oVysledok.p_Sprava);
				}
				else
				{
					AppLog.WriteError("Prijem posty: " + m_Dovod(oVysledok));
				}
			}
			catch (Exception Chyba)
			{
				AppLog.WriteError("Prijem posty", Chyba);
			}
		}

		/// <summary>
		/// Vypise log dokladu z kniznice do trace.
		/// </summary>
		static void m_LogDokladu(CALLAZA.EFAKTURY.Lib.Api.EfakturaVysledok a_res)
		{
			// Tolerates a null result and swallows any logging error, so diagnostic output can
			// never change how a document is handled.
			if (a_res == null)
			{
				return;
			}
			try
			{
				if (!string.IsNullOrEmpty(a_res.p_Log))
				{
					foreach (string sRiadok in a_res.p_Log.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
					{
						AppLog.WriteTrace("  " + sRiadok);
					}
				}
				if (!string.IsNullOrEmpty(a_res.p_LogSubor))
				{
					AppLog.WriteTrace("  log dokladu: " + a_res.p_LogSubor);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Prefers the error text, falls back to the message, and then to a fixed phrase. It never
		/// returns an empty string, so m_PoDavkach counts the result as a failure.
		/// </summary>
		static string m_Dovod(CALLAZA.EFAKTURY.Lib.Api.EfakturaVysledok a_res)
		{
			if (a_res == null)
			{
				return "bez vysledku";
			}
			string sChyba = (a_res.p_Chyba ?? "").Trim();
			if (sChyba.Length == 0)
			{
				sChyba = (a_res.p_Sprava ?? "").Trim();
			}
			return sChyba.Length > 0 ? sChyba : "nepodarilo sa, bez blizsieho dovodu";
		}

		/// <param name="a_sOperacia">SEND / STAT - operacia v registri pokusov.</param>
		void m_PoDavkach(string a_sOperacia, string a_sNazov, string a_sUid, Krok a_krok)
		{
			PokusyRepository Register = m_Register(a_sOperacia);
			Suhrn Sum = new Suhrn(a_sNazov);

			// The cap is measured from the start of this operation, not of the whole run, so
			// sending and status queries each get their own _iMaxMinut.
			DateTime dtKoniec = DateTime.Now.AddMinutes(_iMaxMinut);

			/// Doklady spracovane v tomto behu.
			Dictionary<string, bool> hsHotove = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

			do
			{
				if (_bZastavit || DateTime.Now >= dtKoniec)
				{
					Sum.p_Prerusene = true;
					break;
				}

				IList<DocumentContext> Veta = m_Davka(a_sUid, Register, hsHotove, Sum);
				if (Veta.Count == 0)
				{
					break;
				}
				foreach (DocumentContext Doc in Veta)
				{
					// Marked before the step runs, so a document that throws is not retried within
					// this run either.
					hsHotove[m_Kluc(Doc)] = true;
					m_Robim(a_sNazov + " " + m_Kluc(Doc));
					try
					{
						string sChyba = a_krok(Doc, Sum);
						if (sChyba == null)
						{
							/// Null: bez odpovede, nezapocitava sa.
							continue;
						}
						if (sChyba.Length == 0)
						{
							// Only an empty string counts as success and clears the document's
							// record in the register.
							Sum.p_Ok++;
							/// Uspech sa zapise do registra.
							Register.m_Podarilo(Doc.p_ObjType, Doc.p_DocEntry);
							continue;
						}
						AppLog.WriteInfo(a_sNazov + " " + m_Kluc(Doc) + " -> CHYBA  " + sChyba);
						m_Neuspech(Register, Sum, a_sNazov, Doc, sChyba);
					}
					catch (Exception Chyba)
					{
						AppLog.WriteError(a_sNazov + " " + m_Kluc(Doc), Chyba);
						m_Neuspech(Register, Sum, a_sNazov, Doc, Chyba.Message);
					}

					/// Casovy strop sa kontroluje aj po kazdom doklade.
					if (_bZastavit || DateTime.Now >= dtKoniec)
					{
						Sum.p_Prerusene = true;
						break;
					}
				}
			} while (!Sum.p_Prerusene);

			// The summary is always written, even when nothing was processed or the loop was
			// interrupted.
			m_ZapisSuhrn(Sum, Register);
		}

		IList<DocumentContext> m_Davka(string a_sUid, PokusyRepository a_reg, IDictionary<string, bool> a_hsHotove, Suhrn a_sum)
		{
			List<DocumentContext> Veta = new List<DocumentContext>();
			// The full query runs on every call, and documents are filtered here. A document the
			// register says to skip is marked as handled, so it is counted as skipped only once
			// per run.
			foreach (DocumentContext Doc in m_Doklady(a_sUid))
			{
				string sKluc = m_Kluc(Doc);
				if (a_hsHotove.ContainsKey(sKluc))
				{
					continue;
				}
				if (a_reg.m_Preskocit(Doc.p_ObjType, Doc.p_DocEntry))
				{
					a_hsHotove[sKluc] = true;
					a_sum.p_Preskocenych++;
					continue;
				}
				Veta.Add(Doc);

				// Stops collecting at the batch size. With a batch size of 50, the 51st eligible
				// document waits for the next call.
				if (Veta.Count >= _iDavka)
				{
					break;
				}
			}
			return Veta;
		}

		/// <summary>
		/// <para>Neúspech jedného dokladu.</para>
		/// 
		/// <para>
		/// Chyba sa zapíše do súhrnu a do registra pokusov; odložený doklad sa nahlási.
		/// </para>
		/// </summary>
		void m_Neuspech(CALLAZA.EFAKTURY.Lib.Data.PokusyRepository a_reg, Suhrn a_sum, string a_sNazov, DocumentContext a_doc, string a_sChyba)
		{
			string sChyba = (a_sChyba ?? "").Trim();
			a_sum.p_Zlyhania.Add(m_Kluc(a_doc) + "  " + sChyba);
			bool bOdlozeny;
			// The register decides whether this failure postpones the document. Only a postponed
			// document is reported and notified, so the earlier failures are only listed in the
			// summary.
			CALLAZA.EFAKTURY.Lib.Data.PokusyRepository.Zaznam Zaznam = a_reg.m_Zlyhal(a_doc.p_ObjType, a_doc.p_DocEntry, sChyba, out bOdlozeny);
			if (Zaznam == null || !bOdlozeny)
			{
				return;
			}
			a_sum.p_Odlozene.Add(m_Kluc(a_doc));
			AppLog.WriteError("ODLOZENY  " + a_sNazov + " " + m_Kluc(a_doc) + " zlyhal " + Zaznam.p_Pokusov.ToString() + "-krat, skusa sa uz len raz za " + _iOdlozenyHod.ToString() + " h.  " + sChyba);
			// The document is marked as reported only when m_Notifikuj returns true, which
			// includes the case where no recipient is set. A false result leaves it among the
			// unreported ones.
			if (m_Notifikuj(a_sNazov, a_doc, Zaznam))
			{
				a_reg.m_Nahlasene(a_doc.p_ObjType, a_doc.p_DocEntry);
			}
		}

		/// <summary>
		/// Internú poštu adresátovi z @CALLAZA_FSERV.U_CALLAZA_NOTIFUSR.
		/// <para>
		/// Prázdny adresát nie je chyba - notifikácia sa tým vypne. Telo notifikácie ostane v logu sluzby.
		/// </para>
		/// </summary>
		bool m_Notifikuj(string a_sNazov, DocumentContext a_doc, PokusyRepository.Zaznam a_z)
		{
			string sPredmet = "eFaktura - odlozeny doklad " + m_Kluc(a_doc);
			StringBuilder sbText = new StringBuilder();
			sbText.AppendLine(a_sNazov + " dokladu " + m_Kluc(a_doc) + " zlyhalo " + a_z.p_Pokusov.ToString() + "-krat po sebe.");
			sbText.AppendLine();
			sbText.AppendLine("Posledna chyba:");
			sbText.AppendLine("  " + a_z.p_Chyba);
			sbText.AppendLine();
			sbText.AppendLine("Sluzba ho uz neskusa v kazdom behu, ale raz za " + _iOdlozenyHod.ToString() + " h. Po odstraneni priciny sa doklad spracuje sam; ak sa ma skusit hned, zmaz jeho riadok z tabulky @CALLAZA_FSPOK.");

			string sKomu = _nastavenia != null ? (_nastavenia.p_NotifUzivatel ?? "") : "";
			// The whole message is logged before any sending is tried, so it exists even when no
			// recipient is set or sending fails.
			AppLog.WriteInfo("Notifikacia" + Environment.NewLine
				+ "  komu:    " + (sKomu.Length > 0 ? sKomu : "(v @CALLAZA_FSERV.U_CALLAZA_NOTIFUSR nikto)") + Environment.NewLine
				+ "  predmet: " + sPredmet + Environment.NewLine
				+ sbText.ToString().TrimEnd());
			if (sKomu.Trim().Length == 0)
			{
				/// Bez adresata je notifikacia vypnuta.
				return true;
			}
			// Returns false without SAP, so the document stays unreported in the register.
			if (_company == null)
			{
				/// Bez SAP sa notifikacia neda vlozit.
				return false;
			}
			try
			{
				string sChyba = InternaPosta.m_Posli(_company.m_GetCompany(_sCompanyDb), sKomu, sPredmet, sbText.ToString(), a_doc.p_ObjType, a_doc.p_DocEntry, a_doc.p_DocNum);
				// An empty string from the send call means success. Any other text is the error.
				if (sChyba.Length == 0)
				{
					return true;
				}
				AppLog.WriteError("Notifikacia o odlozenom doklade " + m_Kluc(a_doc) + ": " + sChyba);
				return false;
			}
			catch (Exception Chyba)
			{
				AppLog.WriteError("Notifikacia o odlozenom doklade " + m_Kluc(a_doc), Chyba);
				return false;
			}
		}

		/// <summary>Zapise suhrn operacie do logu; prazdny len do trace.</summary>
		void m_ZapisSuhrn(Suhrn a_sum, PokusyRepository a_reg)
		{
			// Each batch operation overwrites this line, so after a full run it holds the status
			// query's summary whenever that phase ran.
			_sPoslednyRiadok = a_sum.m_Riadok();
			if (!a_sum.p_JeCo)
			{
				AppLog.WriteTrace(a_sum.m_Riadok());
				return;
			}
			AppLog.WriteInfo(a_sum.m_Riadok());
			foreach (string sJeden in a_sum.p_Zlyhania)
			{
				AppLog.WriteInfo("    " + sJeden);
			}
			// The postponed totals come from the register and cover all documents for this
			// operation, not just this run.
			if (a_reg.p_PocetOdlozenych > 0)
			{
				AppLog.WriteInfo("    odlozenych spolu: " + a_reg.p_PocetOdlozenych.ToString()
				                                                   + ", z toho neohlasenych: " + a_reg.p_NaNahlasenie.Count.ToString()
				                                                   + "  (SELECT * FROM [@CALLAZA_FSPOK] WHERE U_CALLAZA_ODLOZ = 'A')");
			}
		}

		/// <summary>Register pokusov pre operaciu.</summary>
		PokusyRepository m_Register(string a_sOperacia)
		{
			PokusyRepository Register = new PokusyRepository(_con, _sql, _sCompanyDb, a_sOperacia);
			// The limits are set before m_Nacitaj, so the loaded register uses the values from
			// m_Init.
			Register.p_MaxPokusov = _iMaxPokusov;
			Register.p_OdlozenyHod = _iOdlozenyHod;
			Register.m_Nacitaj();
			// When the register table is missing the register still comes back, but failures are
			// never postponed and the failing document is retried in every run.
			if (!Register.p_Dostupna)
			{
				/// Kym nie je tabulka @CALLAZA_FSPOK zalozena, sluzba ide dalej bez odkladania.
				AppLog.WriteError("Register pokusov (CALLAZA_SvcPokusy) sa nepouzije: " + Register.p_Preco
				                                                                        + "  Sluzba bezi dalej, ale zlyhany doklad bude skusat v kazdom behu. Tabulku @CALLAZA_FSPOK zaklada AddOn (na testy Tools\\B1UP\\SETUP_UDT_FSVC.cs.txt).");
			}
			return Register;
		}

		/// <summary>Kod predvoleneho epostara pre odoslanie alebo prijem.</summary>
		string m_Predvolba(bool a_bOdoslanie)
		{
			if (_nastavenia == null)
			{
				return "";
			}
			// Trimmed and upper-cased, so it matches scenario names built with the upper-cased
			// mode. Null settings give an empty code.
			string sKod = a_bOdoslanie ? _nastavenia.p_PostarOdoslanie : _nastavenia.p_PostarPrijem;
			return (sKod ?? "").Trim().ToUpperInvariant();
		}

		/// <summary>
		/// Overi, ci je predvoleny epostar nastaveny, povoleny a ma scenar pre operaciu.
		/// </summary>
		bool m_PostarPripraveny(string a_sNazov, string a_sPredpona)
		{
			// The sending postman is checked for both sending and status queries.
			string sPostar = m_Predvolba(true);
			if (sPostar.Length == 0)
			{
				AppLog.WriteError(a_sNazov + " sa nerobi: @CALLAZA_FNAS.U_CALLAZA_IPO je prazdne.");
				return false;
			}
			NastaveniaPostara Postar = m_Postar(sPostar);
			if (!Postar.p_Nacitane)
			{
				AppLog.WriteError(a_sNazov + " sa nerobi: epostar " + sPostar + " nie je v @CALLAZA_FPOSTAR tejto firmy.");
				return false;
			}
			if (!Postar.p_MozeOdosielat)
			{
				AppLog.WriteError(a_sNazov + " sa nerobi: epostar " + sPostar + " je vypnuty (U_CALLAZA_TOK = '" + Postar.p_Tok + "'), odosielanie nema povolene.");
				return false;
			}
			// The name is prefix, postman and mode joined by underscores, for example a postman
			// ABC in mode TEST gives SEND_ABC_TEST.
			string sScenar = a_sPredpona + "_" + sPostar + "_" + _sMod;
			if (!m_ScenarExistuje(sScenar))
			{
				AppLog.WriteTrace(a_sNazov + " sa nerobi: epostar " + sPostar + " scenar " + sScenar + " nema.");
				// A missing scenario is logged only at trace level and the phase is skipped
				// quietly.
				return false;
			}
			return true;
		}

		/// <summary>Ci scenar existuje v spolocnej databaze; pri chybe overenia sa pokracuje.</summary>
		bool m_ScenarExistuje(string a_sNazov)
		{
			try
			{
				// The values are pasted into the SQL text, which is why single quotes in the name
				// are doubled.
				Dictionary<string, string> mapa = new Dictionary<string, string>();
				mapa["CommonDB"] = string.IsNullOrEmpty(_sCommonDb) ? "" : "[" + _sCommonDb + "].dbo.";
				mapa["Nazov"] = a_sNazov.Replace("'", "''");
				using (IDbCommand Dotaz = _con.CreateCommand())
				{
					Dotaz.CommandText = _sql.m_GetSelect("SelectScenarExistuje", mapa);
					Dotaz.CommandTimeout = 30;
					object oNalezeno = Dotaz.ExecuteScalar();
					return oNalezeno != null && oNalezeno != DBNull.Value && Convert.ToInt32(oNalezeno, CultureInfo.InvariantCulture) > 0;
				}
			}
			catch (Exception Chyba)
			{
				AppLog.WriteError("Overenie scenara " + a_sNazov + " sa nepodarilo, pokracuje sa", Chyba);
				// When the check itself fails the phase still runs, so an unreachable common
				// database does not block processing.
				return true;
			}
		}

		/// <summary>
		/// Nastavenia epostara z @CALLAZA_FPOSTAR, nacitane raz za beh.
		/// </summary>
		NastaveniaPostara m_Postar(string a_sKod)
		{
			NastaveniaPostara Postar;
			// The cache ignores case and is cleared in every m_Pripoj, so each postman is read at
			// most once per connection.
			if (_dicPostari.TryGetValue(a_sKod, out Postar))
			{
				return Postar;
			}
			Dictionary<string, string> mapa = new Dictionary<string, string>();
			mapa["FirmaDB"] = m_Prefix();
			mapa["Kod"] = a_sKod.Replace("'", "''");
			Postar = NastaveniaPostara.m_Nacitaj(_con, _sql, mapa, a_sKod);
			// The result is cached even when it was not found, so a missing postman is not queried
			// again in the same run.
			_dicPostari[a_sKod] = Postar;
			return Postar;
		}

		/// <summary>
		/// <para>Prefix schémy firmy pre dotazy.</para>
		///
		/// <para>
		/// <c>"FIRMA".</c> v HANA, <c>[FIRMA].dbo.</c> v MSSql
		/// </para>
		/// </summary>
		string m_Prefix()
		{
			if (string.IsNullOrEmpty(_sCompanyDb))
			{
				return "";
			}
			// An empty company name gives an empty prefix, so queries then use the connection's
			// default schema.
			return _platform == DbPlatform.Hana ? "\"" + _sCompanyDb + "\"." : "[" + _sCompanyDb + "].dbo.";
		}

		/// <summary>
		/// Stlpec s DIC partnera; neplatny nazov sa nahradi <c>VatIdUnCmp</c>.
		/// </summary>
		string m_StlpecDic()
		{
			string sStlpec = _nastavenia != null ? (_nastavenia.p_PartnerDic ?? "").Trim() : "";
			// The column name is inserted into the SQL text in quotes, so only 1 to 40 letters,
			// digits or underscores are accepted. "Dic_1" gives C0."Dic_1", while "x y" or an
			// empty value gives C0."VatIdUnCmp".
			bool bVhodny = sStlpec.Length > 0 && sStlpec.Length <= 40;
			if (bVhodny)
			{
				foreach (char cZnak in sStlpec)
				{
					if (!char.IsLetterOrDigit(cZnak) && cZnak != '_')
					{
						bVhodny = false;
						break;
					}
				}
			}
			return "C0.\"" + (bVhodny ? sStlpec : "VatIdUnCmp") + "\"";
		}

		/// <summary>Datum, od ktoreho sa doklady beru (8 znakov), inak 19000101.</summary>
		string m_OdDatumu()
		{
			string sOd = _nastavenia != null ? (_nastavenia.p_DatumOd ?? "").Trim() : "";
			// Only the length is checked, so any 8-character value is passed to the query as it
			// is. Any other length falls back to 19000101.
			return sOd.Length == 8 ? sOd : "19000101";
		}

		static string m_Kluc(CALLAZA.EFAKTURY.Lib.Xml.DocumentContext a_doc)
		{
			// The key is the object type and DocEntry joined by a slash, for example "13/1024". It
			// is used for the handled set, the log lines and the notification subject.
			return a_doc.p_ObjType + "/" + a_doc.p_DocEntry.ToString();
		}


		/// <summary>
		/// Returns the fallback for both null and empty strings.
		/// </summary>
		static string m_Alebo(string a_s, string a_sKedNic) { if (!string.IsNullOrEmpty(a_s)) return a_s; return a_sKedNic; }
		/// <summary>
		/// Raises a value to a minimum: m_Aspon(0, 1) gives 1 and m_Aspon(7, 1) gives 7.
		/// </summary>
		static int m_Aspon(int a_i, int a_iMin) { if (a_i >= a_iMin) return a_i; return a_iMin; }

		/// <summary>
		/// Zoznam dokladov z dotazu <c>a_sUid</c> (napr. SelectDocsToSend).
		/// </summary>
		/// <returns></returns>
		IList<DocumentContext> m_Doklady(string a_sUid)
		{
			List<DocumentContext> Zoznam = new List<DocumentContext>();
			Dictionary<string, string> mapa = new Dictionary<string, string>();
			mapa["FirmaDB"] = m_Prefix();
			// Every value in the map is pasted into the query text, so string values are trimmed,
			// upper-cased and have single quotes doubled.
			mapa["GenXml"] = (_nastavenia != null ? (_nastavenia.p_GenXml ?? "") : "").Trim().ToUpperInvariant().Replace("'", "''");
			mapa["OfPlatba"] = ((_nastavenia != null ? (_nastavenia.p_OfPlatba ?? "N") : "N")).Trim().ToUpperInvariant().Replace("'", "''");
			mapa["PartnerDic"] = m_StlpecDic();
			mapa["OdDatumu"] = m_OdDatumu();
			mapa["FiltrXml"] = "";
			try
			{
				using (IDbCommand Dotaz = _con.CreateCommand())
				{
					Dotaz.CommandText = _sql.m_GetSelect(a_sUid, mapa);
					// Uses a longer timeout than the scenario check, because this query selects
					// the documents.
					Dotaz.CommandTimeout = 120;
					using (IDataReader Citac = Dotaz.ExecuteReader())
					{
						while (Citac.Read())
						{
							DocumentContext Doc = new DocumentContext();
							Doc.p_ObjType = m_Str(Citac, "ObjType");
							Doc.p_DocEntry = m_Int(Citac, "DocEntry");
							Doc.p_Postman = m_Str(Citac, "Postman");
							// Rows without a positive DocEntry are dropped. That includes a
							// missing or NULL column, for which m_Int returns 0.
							if (Doc.p_DocEntry > 0)
							{
								Zoznam.Add(Doc);
							}
						}
					}
				}
			}
			catch (Exception Chyba)
			{
				// A failing query is logged and returns the rows read so far, possibly none, so
				// the operation simply ends without an exception.
				AppLog.WriteError("Zoznam dokladov (" + a_sUid + ")", Chyba);
			}
			return Zoznam;
		}

		static string m_Str(IDataReader a_rd, string a_sMeno)
		{
			try
			{
				int iIndex = a_rd.GetOrdinal(a_sMeno);
				// A missing column, NULL or conversion error gives an empty string instead of an
				// exception.
				return a_rd.IsDBNull(iIndex) ? "" : Convert.ToString(a_rd.GetValue(iIndex)).Trim();
			}
			catch
			{
				return "";
			}
		}

		static int m_Int(IDataReader a_rd, string a_sMeno)
		{
			try
			{
				int iIndex = a_rd.GetOrdinal(a_sMeno);
				// A missing column, NULL or non-numeric value gives 0, and m_Doklady then drops
				// the row.
				return a_rd.IsDBNull(iIndex) ? 0 : Convert.ToInt32(a_rd.GetValue(iIndex), CultureInfo.InvariantCulture);
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// Suhrn jednej operacie za beh.
		/// </summary>
		class Suhrn
		{
			/// <summary>
			/// Counters for one batch operation in one run, filled by m_PoDavkach and the step
			/// delegates and read by m_ZapisSuhrn.
			/// </summary>
			public readonly string p_Nazov;
			public int p_Ok = 0;
			public int p_BezOdpovede = 0;
			public int p_Preskocenych = 0;
			public bool p_Prerusene = false;
			public readonly List<string> p_Zlyhania = new List<string>();
			public readonly List<string> p_Odlozene = new List<string>();

			public Suhrn(string a_sNazov)
			{
				p_Nazov = a_sNazov;
			}

			public bool p_JeCo
			{
				// True when anything was counted or the operation was interrupted. m_ZapisSuhrn
				// then logs at info level instead of trace.
				get { return p_Ok > 0 || p_BezOdpovede > 0 || p_Preskocenych > 0 || p_Zlyhania.Count > 0 || p_Prerusene; }
			}

			public string m_Riadok()
			{
				// Optional parts appear only when they are non-zero. For example, 3 OK, one
				// failure that was postponed and 2 skipped give "…: OK 3, chyba 1 (z toho
				// odlozenych 1), preskocenych 2".
				return p_Nazov + ": OK " + p_Ok.ToString() + ", chyba " + p_Zlyhania.Count.ToString()
				                  + (p_Odlozene.Count > 0 ? " (z toho odlozenych " + p_Odlozene.Count.ToString() + ")" : "")
				                  + (p_BezOdpovede > 0 ? ", bez odpovede " + p_BezOdpovede.ToString() : "")
				                  + (p_Preskocenych > 0 ? ", preskocenych " + p_Preskocenych.ToString() : "")
				                  + (p_Prerusene ? "  -- PRERUSENE casovym stropom, pokracuje sa v dalsom behu" : "");
			}
		}

		/// <summary>Jeden krok pre doklad: "" = OK, null = bez odpovede, inak text chyby.</summary>
		delegate string Krok(DocumentContext a_doc, Suhrn a_sum);
	}
}
