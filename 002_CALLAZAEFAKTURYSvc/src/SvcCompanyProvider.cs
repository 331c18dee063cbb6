/*
 * Holds one SAPbobsCOM Company connection for the single company database this service is
 * configured for, and hands it out through m_GetCompany. The constructor only stores trimmed
 * settings; nothing connects until the first m_GetCompany call. Each call rejects a request for
 * another database, reuses the cached connection while it still responds, and otherwise releases
 * it and logs in again. A failed login throws with the connection details and, for two known error
 * codes, an explanation. Dispose releases the COM object, and m_TypServera turns configuration
 * text into the server type passed in.
 */
using System;
using System.Runtime.InteropServices;
using CALLAZA.EFAKTURY.Lib.Sap;
using SAPbobsCOM;

namespace CALLAZA.EFAKTURY.Svc
{
    /// <summary>Vlastne spojenie sluzby do SAP (SAPbobsCOM.Company).</summary>
    public class SvcCompanyProvider : ISapCompanyProvider, IDisposable
    {
        private readonly string _sCompanyDb;
        private readonly string _sServer;
        private readonly string _sLicenseServer;
        private readonly string _sSldServer;
        private readonly string _sDbUser;
        private readonly string _sDbHeslo;
        private readonly bool _bTrusted;
        private readonly string _sSapUser;
        private readonly string _sSapHeslo;
        private readonly BoDataServerTypes _typ;
        /// <summary>
        /// Cached connection; null before the first m_GetCompany call and after m_Odpoj.
        /// </summary>
        private Company _company;

        public SvcCompanyProvider(string a_sCompanyDb, string a_sServer, string a_sLicenseServer, string a_sSldServer,
                                  string a_sDbUser, string a_sDbHeslo, bool a_bTrusted,
                                  string a_sSapUser, string a_sSapHeslo, BoDataServerTypes a_typ)
        {
            // Names are trimmed, but the passwords are kept as given, so leading or trailing
            // spaces stay part of them.
            _sCompanyDb = (a_sCompanyDb ?? "").Trim();
            _sServer = (a_sServer ?? "").Trim();
            _sLicenseServer = (a_sLicenseServer ?? "").Trim();
            _sSldServer = (a_sSldServer ?? "").Trim();
            _sDbUser = (a_sDbUser ?? "").Trim();
            _sDbHeslo = a_sDbHeslo ?? "";
            _bTrusted = a_bTrusted;
            _sSapUser = (a_sSapUser ?? "").Trim();
            _sSapHeslo = a_sSapHeslo ?? "";
            _typ = a_typ;
        }

        public string p_SapUser { get { return _sSapUser; } }

        public Company m_GetCompany(string a_sCompanyDb)
        {
            // A null or empty database name means the configured one; the comparison ignores case,
            // so "sbodemo" matches "SBODemo".
            if (!string.IsNullOrEmpty(a_sCompanyDb) &&
                !string.Equals(a_sCompanyDb, _sCompanyDb, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Sluzba je nastavena na firmu '" + _sCompanyDb +
                    "', ziadana bola '" + a_sCompanyDb + "'.");

            // Liveness is checked on every call; a dead connection is disconnected and released
            // before a new one replaces it.
            if (_company != null && m_Zije(_company)) return _company;

            m_Odpoj();
            _company = m_Pripoj();
            return _company;
        }

        private static bool m_Zije(Company a_company)
        {
            try
            {
                // Any exception from either COM call is treated as a dead connection.
                if (!a_company.Connected) return false;
                // Connected nestaci, spojenie sa overi aj cez GetCompanyService.
                SAPbobsCOM.CompanyService l_svc = a_company.GetCompanyService();
                return l_svc != null;
            }
            catch
            {
                return false;
            }
        }

        private Company m_Pripoj()
        {
            // Checked before any COM object is created, so a missing user fails without touching
            // SAP.
            if (_sSapUser.Length == 0)
                throw new InvalidOperationException(
                    "Nie je vyplnene @CALLAZA_FSERV.U_CALLAZA_USR - sluzba sa nema ako prihlasit do SAP. " +
                    "Bez toho sa neda zapisat do ECM2/ECM3 ani poslat notifikacia.");

            // Interop typ Company vytvori COM objekt cez svoj CoClass (CLSID 632F4591-AA62-4219-8FB6-22BCF5F60100).
            Company l_comp = new Company();
            l_comp.Server = _sServer;
            l_comp.CompanyDB = _sCompanyDb;
            l_comp.DbServerType = _typ;
            l_comp.UseTrusted = _bTrusted;
            // With trusted login the database user and password are left unset and the account of
            // the running process is used.
            if (!_bTrusted)
            {
                l_comp.DbUserName = _sDbUser;
                l_comp.DbPassword = _sDbHeslo;
            }
            l_comp.UserName = _sSapUser;
            l_comp.Password = _sSapHeslo;

            // License and SLD servers are set only when configured; otherwise the Company object's
            // own values stay.
            if (_sLicenseServer.Length > 0) l_comp.LicenseServer = _sLicenseServer;
            if (_sSldServer.Length > 0) l_comp.SLDServer = _sSldServer;

            // Connect returns 0 on success; any other value is treated as a failed login.
            int l_iRet = l_comp.Connect();
            if (l_iRet != 0)
            {
                // GetLastError vie sam spadnut COM vynimkou - vtedy sa zapise aspon navratovy kod.
                string l_sErr;
                // Starts as the return code, so if GetLastError throws, m_Vysvetlenie still gets a
                // code to match.
                int l_iErrCode = l_iRet;
                try
                {
                    l_comp.GetLastError(out l_iErrCode, out l_sErr);
                    l_sErr = l_iErrCode + ": " + l_sErr;
                }
                catch
                {
                    l_sErr = "navratovy kod " + l_iRet;
                }
                // The failed COM object is released before throwing so it is not kept alive;
                // release errors are ignored.
                try { Marshal.ReleaseComObject(l_comp); } catch { }
                // The message lists company, server, type, license server and SAP user, but
                // neither password.
                throw new InvalidOperationException(
                    "Prihlasenie do SAP zlyhalo (" + l_sErr + ").  firma=" + _sCompanyDb + "  server=" + _sServer +
                    "  typ=" + _typ + "  licencny server=" + (_sLicenseServer.Length > 0 ? _sLicenseServer : "(nezadany)") +
                    "  pouzivatel=" + _sSapUser + m_Vysvetlenie(l_iErrCode));
            }
            return l_comp;
        }

        /// <summary>Vysvetlenie k znamym chybovym kodom prihlasenia.</summary>
        private string m_Vysvetlenie(int a_iKod)
        {
            // Only these two codes get extra text; every other code adds nothing to the message.
            if (a_iKod == -4009)
                return Environment.NewLine +
                    "  CO TO ZNAMENA: nenaslo sa SLD. Skontroluj SldServer v configu - je to INA adresa a INY" +
                    " port nez licencny server v AppServer.";

            if (a_iKod == -111)
                return Environment.NewLine +
                    "  CO TO ZNAMENA: DI-API sa nedostalo do databazy SBO-COMMON. Nejde o licenciu ani o SAP" +
                    " pouzivatela - SBO-COMMON si otvara SQL KONTOM z configu, uz predtym, nez sa k SAP" +
                    " pouzivatelovi vobec dostane." + Environment.NewLine +
                    "  POUZITE KONTO: " + (_bTrusted ? "prihlasenie Windows (IntegratedSecurity = Y), teda ucet, pod ktorym bezi sluzba"
                                : "UserID = '" + _sDbUser + "' z dFeFakturaSvc.exe.config") + Environment.NewLine +
                    "  CO S TYM: dat tomu kontu pristup na SBO-COMMON, alebo do configu zadat konto, ktore" +
                    " ho uz ma.";

            return "";
        }

        private void m_Odpoj()
        {
            if (_company == null) return;
            // Each step has its own try, so a failing Disconnect still lets the object be released
            // and the field is always cleared.
            try { if (_company.Connected) _company.Disconnect(); } catch { }
            try { Marshal.ReleaseComObject(_company); } catch { }
            _company = null;
        }

        public void Dispose() { m_Odpoj(); }

        /// <summary>Z textu typu "dst_MSSQL2019"</summary>
        public static BoDataServerTypes m_TypServera(string a_sHodnota)
        {
            string l_s = (a_sHodnota ?? "").Trim();
            // Empty text defaults to dst_MSSQL2019; parsing ignores case, so "DST_MSSQL2019" works
            // too.
            if (l_s.Length == 0) l_s = "dst_MSSQL2019";
            try { return (BoDataServerTypes)Enum.Parse(typeof(BoDataServerTypes), l_s, true); }
            catch { throw new ArgumentException("SapDbServerType ma neznamu hodnotu '" + l_s +
                    "'. Povolene su: " + string.Join(", ", Enum.GetNames(typeof(BoDataServerTypes)))); }
        }
    }
}
