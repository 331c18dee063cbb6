/*
 * Windows service that hosts a folder watcher and a REST interface over it, one instance per
 * company database. Starting configures logging from appSettings, requires CompanyDb, optionally
 * waits a configured delay, initializes the watcher, then starts the watcher before the REST part,
 * which is handed the watcher. Stop and pause shut down REST first and then the watcher; continue
 * repeats initialization and the start order. m_DebugStart and m_DebugStop call the same handlers
 * so the service can run outside the service manager.
 */
using System;
using System.Configuration;
using System.ServiceProcess;

namespace CALLAZA.EFAKTURY.Svc
{
    /// <summary>
    /// Sluzba pre spracovanie elektronickych faktur.
    ///
    /// Sklada sa z pastiera zloziek (EFakturaWatcher) a REST rozhrania (SvcRest).
    /// </summary>
    public class EFakturaService : ServiceBase
    {
        private System.ComponentModel.IContainer _components;
        private EFakturaWatcher _clsWatcher;
        private SvcRest _clsRest;

        public EFakturaService()
        {
            m_InitializeComponent();
            // Without this the service manager never calls OnPause or OnContinue.
            this.CanPauseAndContinue = true;

            _clsWatcher = new EFakturaWatcher();
            _clsRest = new SvcRest();
        }

        private void m_InitializeComponent()
        {
            _components = new System.ComponentModel.Container();
            this.ServiceName = Nastavenia.m_MenoSluzby(
                Nastavenia.p_CompanyDb, Nastavenia.p_Rola);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (_components != null))
            {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        public void m_DebugStart(string[] args)
        {
            OnStart(args);
        }

        public void m_DebugStop()
        {
            OnStop();
        }

        protected override void OnStart(string[] args)
        {
            base.OnStart(args);
            try
            {
                // Logging is configured first so that the missing-CompanyDb error below is also
                // written to the log file.
                AppLog.LogTraceMessage = m_GetBool("LogTraceMessage", false);
                AppLog.m_Nastav(
                    Nastavenia.p_CompanyDb,
                    m_GetSetting("Rola", ""),
                    m_GetSetting("LogDirectory", ""));
                if (string.IsNullOrEmpty(Nastavenia.p_CompanyDb))
                {
                    throw new ApplicationException(
                        "V konfiguracii chyba CompanyDb. Kazda instancia sluzby patri prave jednej firemnej databaze.");
                }
                AppLog.WriteInfo("Start instancie pre databazu " + Nastavenia.p_CompanyDb
                                 + "   rola: " + Nastavenia.m_PopisRoly(Nastavenia.p_Rola));
                // Defaults to 30 seconds; zero or a negative value skips the wait.
                int iCak = m_GetInt("BeforeStartServiceDelayInSec", 30);
                if (iCak > 0)
                {
                    try
                    {
                        // Asks for the delay plus 10 seconds, e.g. 30 gives 40000 ms, so the
                        // service manager does not time out during the sleep; if the request fails
                        // the wait still happens.
                        RequestAdditionalTime((iCak + 10) * 1000);
                    }
                    catch
                    {
                    }
                    System.Threading.Thread.Sleep(iCak * 1000);
                }
                if (!m_Init())
                {
                    throw new ApplicationException(
                        "Nemozno spustit sluzbu - neuplna konfiguracia.");
                }
                // The watcher must be running before REST is started with it.
                _clsWatcher.m_Start();
                _clsRest.m_Start(_clsWatcher);
            }
            catch (Exception ex)
            {
                AppLog.WriteError(ex);
                // Rethrown after logging so the service manager sees the start as failed.
                throw;
            }
        }

        protected override void OnStop()
        {
            base.OnStop();

            try
            {
                // okno na zastavenie pre SCM
                int iOkno = (m_GetInt("SvcStopSekund", 30) + 10) * 1000;
                try
                {
                    RequestAdditionalTime(iOkno);
                }
                catch
                {
                }
                // REST stops before the watcher it was given.
                _clsRest.m_Stop();
                _clsWatcher.m_Stop();
            }
            catch
            {
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            try
            {
                _clsRest.m_Stop();
                _clsWatcher.m_Stop();
            }
            catch
            {
            }
        }

        protected override void OnContinue()
        {
            base.OnContinue();

            if (!m_Init())
            {
                throw new ApplicationException(
                    "Nemozno spustit sluzbu - neuplna konfiguracia.");
            }
            _clsWatcher.m_Start();
            _clsRest.m_Start(_clsWatcher);
        }

        /// <summary>
        /// Logs initialization errors and reports them as false instead of throwing.
        /// </summary>
        private bool m_Init()
        {
            try
            {
                _clsWatcher.m_Init();
                return true;
            }
            catch (Exception ex)
            {
                AppLog.WriteError(ex);
                return false;
            }
        }

        /// <summary>
        /// A missing or empty setting yields the default.
        /// </summary>
        internal static string m_GetSetting(string a_sName, string a_sDefault)
        {
            string sVal = ConfigurationManager.AppSettings[a_sName];
            if (!string.IsNullOrEmpty(sVal))
            {
                return sVal;
            }
            return a_sDefault;
        }

        internal static int m_GetInt(string a_sName, int a_iDefault)
        {
            int iVal;
            // Text that is missing or not a whole number, such as "abc", yields the default.
            if (!int.TryParse(m_GetSetting(a_sName, ""), out iVal))
            {
                return a_iDefault;
            }
            return iVal;
        }

        internal static bool m_GetBool(string a_sName, bool a_bDefault)
        {
            bool bVal;
            // Only "true" or "false" in any letter case parse; "1" or "yes" yields the default.
            if (!bool.TryParse(m_GetSetting(a_sName, ""), out bVal))
            {
                return a_bDefault;
            }
            return bVal;
        }
    }
}
