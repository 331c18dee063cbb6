/*
 * Registers the Windows service when InstallUtil runs this assembly. The constructor wires a
 * process installer and a service installer. Install and Uninstall both work out the service name,
 * display name and account from the command-line parameters just before the base class acts, so
 * both passes resolve the same name.
 */
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;

namespace CALLAZA.EFAKTURY.Svc
{
    /// <summary>
    /// Registracia sluzby cez InstallUtil (dFeInstalSluzby). Parametre:
    /// /companydb= /rola= /cesta= [/user= /password=]; bez /user bezi pod LocalSystem.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// m_Nastav fills Account, Username and Password here again on every install or uninstall
        /// pass.
        /// </summary>
        private readonly ServiceProcessInstaller _proces = new ServiceProcessInstaller();
        private readonly ServiceInstaller _sluzba = new ServiceInstaller();

        public ProjectInstaller()
        {
            // The start mode is fixed; only the name and the account depend on parameters.
            _sluzba.StartType = ServiceStartMode.Automatic;
            // Zdroj udalosti sluzby (AppLog.m_MenoZdroja = meno sluzby) patri do logu AppLog.p_Katalog.
            foreach (Installer l_i in _sluzba.Installers)
            {
                // ServiceInstaller carries its own EventLogInstaller for the service's source.
                // Setting its Log registers that source in AppLog.p_Katalog instead of the default
                // Application log.
                EventLogInstaller l_el = l_i as EventLogInstaller;
                if (l_el != null) l_el.Log = AppLog.p_Katalog;
            }
            Installers.Add(_proces);
            Installers.Add(_sluzba);
        }

        /// <summary>
        /// The name is set here rather than in the constructor, because Context and its parameters
        /// are only filled once InstallUtil starts the pass.
        /// </summary>
        public override void Install(IDictionary a_stav)
        {
            m_Nastav();
            base.Install(a_stav);
        }

        /// <summary>
        /// Uninstall resolves the name the same way, so it needs the same /companydb and /rola, or
        /// the same config, as the install did to find the service.
        /// </summary>
        public override void Uninstall(IDictionary a_stav)
        {
            m_Nastav();
            base.Uninstall(a_stav);
        }

        /// <summary>Meno a konto sluzby z parametrov; chybajuca firma/rola sa berie z .config exe na /cesta.</summary>
        private void m_Nastav()
        {
            string l_sCesta = m_Parameter("cesta", "");
            string l_sDb = m_Parameter("companydb", Nastavenia.m_ZoSuboru(l_sCesta, "CompanyDb", ""));
            string l_sRola = m_Parameter("rola", Nastavenia.m_ZoSuboru(l_sCesta, "Rola", ""));
            _sluzba.ServiceName = Nastavenia.m_MenoSluzby(l_sDb, l_sRola);
            _sluzba.DisplayName = Nastavenia.m_ZobrazovaneMeno(l_sDb, l_sRola);

            string l_sUser = m_Parameter("user", "");
            // Any non-empty /user switches to a user account with /password, which may be empty.
            // Otherwise both are cleared and LocalSystem is used.
            _proces.Account = l_sUser.Length > 0 ? ServiceAccount.User : ServiceAccount.LocalSystem;
            _proces.Username = l_sUser.Length > 0 ? l_sUser : null;
            _proces.Password = l_sUser.Length > 0 ? m_Parameter("password", "") : null;
        }

        private string m_Parameter(string a_sMeno, string a_sPredvolene)
        {
            // Without a Context every parameter gets its default. An empty value such as /rola=
            // also falls back to the default.
            string l_s = Context == null ? null : Context.Parameters[a_sMeno];
            return string.IsNullOrEmpty(l_s) ? a_sPredvolene : l_s;
        }
    }
}
