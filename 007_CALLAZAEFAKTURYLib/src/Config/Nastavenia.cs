/*
 * Loads the settings of an e-invoicing integration from two user tables, @CALLAZA_FNAS and
 * @CALLAZA_FSERV. Every property starts with a constructor default, and that default is kept
 * wherever a row, a column or a value cannot be read. m_Nacitaj creates an instance, builds a
 * FirmaDB prefix for the SQL templates and runs both queries through m_Jedna. m_Jedna passes the
 * first row to m_NaplnNas or m_NaplnServis, which read each column through tolerant helpers that
 * take the current value as their fallback. Path properties store raw text and replace the
 * {server} and {db} tokens on every read. m_DoLogu turns the result, including the collected
 * failure reasons in p_Dovod, into one log line.
 */
using System;
using System.Data;
using System.Globalization;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Config
{
    /// <summary>
    /// Nastavenia (@CALLAZA_FNAS a @CALLAZA_FSERV). Úvodné hodnoty sú FALLBACK
    /// pre prípad, že sa tabuľku alebo stĺpec nepodarí prečítať.
    /// </summary>
    public class Nastavenia
    {
        /// <summary>
        /// Table names used in failure reasons and in the m_DoLogu summary; the queries themselves
        /// come from the SQL source by template id.
        /// </summary>
        private const string i_sTabNas = "@CALLAZA_FNAS";
        private const string i_sTabServ = "@CALLAZA_FSERV";
        // Podpriečinok vlastných súborov komunikačnej DLL.
        public const string c_sPriecinokDllLog = "DLL_APILOG";
        public const string c_sDatumOdNahrada = "20270101";

        /// <summary>
        /// Backing fields for the path properties hold the raw text with tokens still in it; only
        /// the getters substitute, so changing p_NahradaDb or p_ServerProces later changes what the
        /// paths return.
        /// </summary>
        private string _sNahServer = "";
        private string _sNahDb = "";
        private string _sCestaOdoslanie = "";
        private string _sCestaPrijem = "";
        private string _sCestaLog = "";
        private string _sCestaApiLog = "";
        /// <summary>
        /// Static, so one value is shared by every instance in the process; p_NahradaServer uses it
        /// whenever the instance has no server of its own.
        /// </summary>
        private static string s_sServerProces = "";

        /// <summary>
        /// These assignments are the fallbacks that survive whenever a column is missing, NULL or,
        /// for the helpers that allow it, empty; m_NaplnServis reapplies the same import defaults
        /// after reading.
        /// </summary>
        public Nastavenia()
        {
            p_Nacitane = false;
            p_NacitaneServis = false;
            p_PostarOdoslanie = "";
            p_PostarPrijem = "";
            p_PrikladatPrilohy = true;
            p_Sifrovat = false;
            p_DatumOd = "";
            p_Mod = "";
            p_SapUser = "";
            p_SapHeslo = "";
            p_SvcRezim = "A";
            p_SvcRezimPole = false;
            p_SvcFrekvencia = "";
            // -1 means no daily time is known, so m_RazZaDen stays false until U_CALLAZA_CAD1
            // supplies one; 0 for p_SvcOpakMin likewise makes m_PeriodaMin return 0.
            p_SvcCasDenMin = -1;
            p_SvcOpakMin = 0;
            p_SvcOdosielanie = true;
            p_SvcGenerovanie = false;
            p_SvcStavy = true;
            p_SvcPrijem = false;
            p_UkladatExport = true;
            p_UkladatImport = false;
            p_UkladatPrilohy = false;
            p_Kumulacia = "N";
            p_KumulPole = false;
            p_CestaLog = "";
            p_CestaApiLog = "";
            p_NotifUzivatel = "";
            p_NotifGenerovanie = "E";
            p_NotifValidacia = "E";
            p_NotifOdoslanie = "E";
            p_NotifPrijem = "E";
            p_ZobrazitLog = "";
            p_ImpUcenie = "P";
            p_ImpKluc = "BKI";
            p_ImpSklad = "IF1";
            p_ImpRiadky = "R";
            p_ImpDoklad = "R";
            p_ImpPreviazanie = "N";
            p_ImpPreviazanieRozsah = "A";
            p_ImpLogRiadky = "E";
            p_ImpLogNavrhy = "E";
            p_ImpLogDoklady = "E";
            p_ImpLogPreviazanie = "E";
            p_ImpSeria = "";
            p_ImpDuplicita = "V";
            p_GenXml = "";
            p_SppMarketing = "";
            p_SppDobropis = "";
            p_MaskaXml = "";
            p_CestaOdoslanie = "";
            p_CestaPrijem = "";
            p_Ef100R = "";
            p_Ef0Jc = "";
            p_EfZak = "";
            p_EfSns = "";
            p_OfPlatba = "N";
            p_NaseDic = "";
            p_NaseIcDph = "";
            p_NaseIco = "";
            p_NasOrsr = "";
            p_PartnerDic = "";
            p_PartnerIco = "";
            p_ZaloznyValidator = "SFT";
        }

        /// <summary>
        /// True only when SelectNastavenia returned at least one row and the fill method finished
        /// without an exception; p_NacitaneServis is the same for SelectNastaveniaServis.
        /// </summary>
        public bool p_Nacitane { get; private set; }
        public bool p_NacitaneServis { get; private set; }

        /// <summary>
        /// The constructor leaves this null. m_Nacitaj sets it to the reasons joined by "; ", which
        /// is an empty string when both reads succeeded.
        /// </summary>
        public string p_Dovod { get; private set; }

        // --- (U_CALLAZA_IPO / U_CALLAZA_IPP) ---
        public string p_PostarOdoslanie { get; set; }
        public string p_PostarPrijem { get; set; }

        public bool p_PrikladatPrilohy { get; set; }
        public bool p_Sifrovat { get; set; }

        public string p_GenXml { get; set; }
        public string p_SppMarketing { get; set; }
        public string p_SppDobropis { get; set; }
        // Maska názvu XML (U_CALLAZA_NXML).
        public string p_MaskaXml { get; set; }

        /// <summary>
        /// The instance value wins when it is non-empty; otherwise the process-wide p_ServerProces
        /// is used, and the result is "" when neither is set.
        /// </summary>
        public string p_NahradaServer
        {
            get
            {
                string s_aS = _sNahServer ?? "";
                return s_aS.Length > 0 ? s_aS : (s_sServerProces ?? "");
            }
            // Trimming here and in the other token setters means that a value consisting only of
            // blanks counts as empty, which triggers the separator removal in m_DosadJednu.
            set { _sNahServer = (value ?? "").Trim(); }
        }

        // Server procesu — predvolba pre token {server}.
        public static string p_ServerProces
        {
            get { return s_sServerProces ?? ""; }
            set { s_sServerProces = (value ?? "").Trim(); }
        }

        /// <summary>
        /// Hodnota pre token {db} v cestách (názov /CompanyDB/).
        /// </summary>
        public string p_NahradaDb
        {
            get { return _sNahDb ?? ""; }
            set { _sNahDb = (value ?? "").Trim(); }
        }

        // Dosadí tokeny {server} a {db} do cesty.
        public string m_Dosad(string a_sCesta)
        {
            // The result is trimmed, and a path without '{' is returned early; for example,
            // "C:\Data\{db}\Out" with db "FIRMA" gives "C:\Data\FIRMA\Out".
            string s_aS = (a_sCesta ?? "").Trim();
            if (s_aS.Length == 0 || s_aS.IndexOf('{') < 0)
            {
                return s_aS;
            }
            // {server} is replaced before {db}, so a server value that itself contains "{db}" is
            // substituted again by the second pass.
            s_aS = m_DosadJednu(s_aS, "{server}", p_NahradaServer);
            s_aS = m_DosadJednu(s_aS, "{db}", p_NahradaDb);
            return s_aS;
        }

        /// <summary>
        /// Token matching ignores case, so "{DB}" and "{Db}" are replaced as well. With an empty
        /// value, "{db}\" is removed first and then "\{db}", so "C:\Data\{db}\Out" becomes
        /// "C:\Data\Out" and not "C:\Data\\Out".
        /// </summary>
        private static string m_DosadJednu(string a_s, string a_sZnacka, string a_sHodnota)
        {
            if (a_s.IndexOf(a_sZnacka, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return a_s;
            }
            string s_aS = a_s;
            if (a_sHodnota.Length == 0)
            {
                s_aS = m_Vymen(s_aS, a_sZnacka + "\\", "");
                s_aS = m_Vymen(s_aS, "\\" + a_sZnacka, "");
            }
            // Any token still left after the separator removal, such as one standing alone, is
            // replaced by the value, which here may be "".
            return m_Vymen(s_aS, a_sZnacka, a_sHodnota);
        }

        private static string m_Vymen(string a_s, string a_sCo, string a_sCim)
        {
            // náhrada bez rekurzie — hodnota môže obsahovať značku.
            for (int s_aI = a_s.IndexOf(a_sCo, StringComparison.OrdinalIgnoreCase); s_aI >= 0;
                 s_aI = a_s.IndexOf(a_sCo, s_aI + a_sCim.Length, StringComparison.OrdinalIgnoreCase))
            {
                a_s = a_s.Substring(0, s_aI) + a_sCim + a_s.Substring(s_aI + a_sCo.Length);
            }
            return a_s;
        }

        /// <summary>
        /// The getter substitutes tokens on every read; the setter stores whatever it is given,
        /// null included, which m_Dosad turns into "".
        /// </summary>
        public string p_CestaOdoslanie
        {
            get { return m_Dosad(_sCestaOdoslanie); }
            set { _sCestaOdoslanie = value; }
        }

        public string p_CestaPrijem
        {
            get { return m_Dosad(_sCestaPrijem); }
            set { _sCestaPrijem = value; }
        }

        // Surové (i s tokenmi).
        public string p_CestaOdoslanieSurova { get { return _sCestaOdoslanie ?? ""; } }
        /// <summary>
        /// Unlike the substituting getters, the raw getters do not trim; they only map null to "".
        /// </summary>
        public string p_CestaPrijemSurova { get { return _sCestaPrijem ?? ""; } }

        public string p_Ef100R { get; set; }
        public string p_Ef0Jc { get; set; }
        public string p_OfPlatba { get; set; }
        public string p_EfZak { get; set; }
        public string p_EfSns { get; set; }

        // --- Služba (U_CALLAZA_MOD, U_CALLAZA_USR / U_CALLAZA_PUSR) ---
        public string p_Mod { get; set; }
        public string p_SapUser { get; set; }
        public string p_SapHeslo { get; set; }

        // Režim služby U_CALLAZA_RS. FALLBACK "A".
        public string p_SvcRezim { get; set; }

        // Plánovanie (U_CALLAZA_FAD, U_CALLAZA_CAD1, U_CALLAZA_CAD2).
        public string p_SvcFrekvencia { get; set; }
        /// <summary>
        /// Minutes after midnight, read from U_CALLAZA_CAD1 by m_CasMinuty; p_SvcOpakMin is the
        /// repeat interval in minutes, read from U_CALLAZA_CAD2 the same way.
        /// </summary>
        public int p_SvcCasDenMin { get; set; }
        public int p_SvcOpakMin { get; set; }

        /// <summary>
        /// Daily mode needs frequency "1" and a known time; for example, FAD=1 with CAD1=730 gives
        /// 450 minutes, and this returns true.
        /// </summary>
        public bool m_RazZaDen()
        {
            return (p_SvcFrekvencia ?? "").Trim() == "1" && p_SvcCasDenMin >= 0;
        }

        /// <summary>
        /// Returns the interval only for frequency "2" and a positive value, and 0 otherwise; for
        /// example, FAD=2 with CAD2=130 is read as 90 minutes, so this returns 90.
        /// </summary>
        public int m_PeriodaMin()
        {
            return (p_SvcFrekvencia ?? "").Trim() == "2" && p_SvcOpakMin > 0
               ? p_SvcOpakMin : 0;
        }

        // Popis plánu služby do logu.
        public string m_PopisPlanu()
        {
            // Daily mode is checked first; the two modes cannot both hold because they need
            // different frequency values. With neither mode, the text points to the service's own
            // interval setting.
            if (m_RazZaDen())
            {
                return "raz za deň o " + m_HhMm(p_SvcCasDenMin)
                     + " (@CALLAZA_FSERV.U_CALLAZA_FAD=1, U_CALLAZA_CAD1)";
            }
            int s_aPer = m_PeriodaMin();
            if (s_aPer > 0)
            {
                return "každých " + m_HhMm(s_aPer)
                     + " (@CALLAZA_FSERV.U_CALLAZA_FAD=2, U_CALLAZA_CAD2)";
            }
            return "@CALLAZA_FSERV.U_CALLAZA_FAD nie je vyplnené "
                 + "— platí WatchIntervalInMin z .config služby";
        }

        /// <summary>
        /// Formats minutes as hours and minutes without wrapping at midnight: 450 gives "07:30",
        /// 1500 gives "25:00" and any negative value gives "".
        /// </summary>
        public static string m_HhMm(int a_iMin)
        {
            return a_iMin < 0
                 ? ""
                 : (a_iMin / 60).ToString("00", CultureInfo.InvariantCulture)
                 + ":" + (a_iMin % 60).ToString("00", CultureInfo.InvariantCulture);
        }

        // @CALLAZA_FSERV: U_CALLAZA_SEND/GEN/STATUS/REC.
        public bool p_SvcOdosielanie { get; set; }
        public bool p_SvcGenerovanie { get; set; }
        public bool p_SvcStavy { get; set; }
        public bool p_SvcPrijem { get; set; }

        // Stĺpec U_CALLAZA_RS nemusí byť.
        public bool p_SvcRezimPole { get; set; }

        public string p_Kumulacia { get; set; }
        /// <summary>
        /// Set by m_MaStlpec when the service row is read; when the column is absent, m_DoLogu
        /// reports cumulation as "N" with a note, whatever p_Kumulacia holds.
        /// </summary>
        public bool p_KumulPole { get; set; }

        /// <summary>
        /// Read from U_CALLAZA_LOGP1 and substituted like the other paths.
        /// </summary>
        public string p_CestaLog
        {
            get { return m_Dosad(_sCestaLog); }
            set { _sCestaLog = value; }
        }

        public string p_CestaLogSurova { get { return _sCestaLog ?? ""; } }

        /// <summary>
        /// Cesta logu komunikačnej DLL z @CALLAZA_FSERV.U_CALLAZA_LOGP2.
        /// </summary>
        public string p_CestaApiLog
        {
            get { return m_Dosad(_sCestaApiLog); }
            set { _sCestaApiLog = value; }
        }

        public string p_CestaApiLogSurova { get { return _sCestaApiLog ?? ""; } }

        /// <summary>
        /// Cesta vlastných súborov komunikačnej DLL: odvodená z p_CestaApiLog,
        /// podpriečinok c_sPriecinokDllLog.
        /// </summary>
        public string p_CestaDllLog { get { return m_OdvodDllLog(p_CestaApiLog); } }

        /// <summary>
        /// Builds a sibling folder of the API log path. "D:\Logs\Api\" is trimmed to "D:\Logs\Api",
        /// its parent is "D:\Logs", and the result is "D:\Logs\DLL_APILOG". The input has already
        /// had its tokens replaced, because the caller passes p_CestaApiLog.
        /// </summary>
        public static string m_OdvodDllLog(string a_sCestaApiLog)
        {
            string s_aC = (a_sCestaApiLog ?? "").Trim();
            // Záverečné \ alebo / treba odseknúť pred Path.GetDirectoryName.
            s_aC = s_aC.TrimEnd('\\', '/');
            if (s_aC.Length == 0)
            {
                return "";
            }
            try
            {
                string s_aAdr = System.IO.Path.GetDirectoryName(s_aC);
                // A path without a directory part, such as "api", gives an empty directory name
                // and therefore "". Invalid path characters land in the catch block and also give
                // "".
                return s_aAdr == null || s_aAdr.Length == 0
                     ? "" : System.IO.Path.Combine(s_aAdr, c_sPriecinokDllLog);
            }
            catch
            {
                return "";
            }
        }

        public string p_NotifUzivatel { get; set; }

        public string p_NotifGenerovanie { get; set; }
        public string p_NotifValidacia { get; set; }
        public string p_NotifOdoslanie { get; set; }
        public string p_NotifPrijem { get; set; }

        public string p_ZobrazitLog { get; set; }

        // --- Import ---
        public string p_ImpKluc { get; set; }
        /// <summary>
        /// m_NaplnServis uppercases every import setting except p_ImpSeria. After that method runs,
        /// any of them that is empty is reset to its constructor default, so only p_ImpSeria can
        /// end up empty.
        /// </summary>
        public string p_ImpUcenie { get; set; }
        public string p_ImpSklad { get; set; }
        public string p_ImpRiadky { get; set; }
        public string p_ImpDoklad { get; set; }
        public string p_ImpPreviazanie { get; set; }
        public string p_ImpPreviazanieRozsah { get; set; }
        public string p_ImpLogRiadky { get; set; }
        public string p_ImpLogNavrhy { get; set; }
        public string p_ImpLogDoklady { get; set; }
        public string p_ImpLogPreviazanie { get; set; }
        public string p_ImpSeria { get; set; }

        // Poradie znaku v nastavení (1-based), 0 ak tam nie je.
        public static int m_Poradie(string a_sNastavenie, char a_cZnak)
        {
            // Case-insensitive and counts only the first occurrence. For example, m_Poradie("bki",
            // 'K') looks up 'K' in "BKI" at index 1 and returns 2, while null, an empty string or
            // an absent character returns 0.
            int s_aI = (a_sNastavenie ?? "").Trim().ToUpperInvariant()
                .IndexOf(char.ToUpperInvariant(a_cZnak));
            return s_aI < 0 ? 0 : s_aI + 1;
        }

        public string p_ImpDuplicita { get; set; }

        // --- Firma (@CALLAZA_FNAS) ---
        public string p_NaseDic { get; set; }
        public string p_NaseIcDph { get; set; }
        public string p_NaseIco { get; set; }
        public string p_NasOrsr { get; set; }
        public string p_PartnerDic { get; set; }
        public string p_PartnerIco { get; set; }
        // U_CALLAZA_DT ako YYYYMMDD.
        public string p_DatumOd { get; set; }

        /// <summary>
        /// Derived from the two storage flags: "A" when both are set, "V" for export only, "P" for
        /// import only and "N" for neither. It is used in the log summary.
        /// </summary>
        public string p_ObsahRezim
        {
            get
            {
                if (p_UkladatExport && p_UkladatImport) return "A";
                if (p_UkladatExport) return "V";
                if (p_UkladatImport) return "P";
                return "N";
            }
        }

        // --- Evidencia komunikácie (@CALLAZA_FSERV) ---
        public bool p_UkladatExport { get; set; }
        public bool p_UkladatImport { get; set; }
        public bool p_UkladatPrilohy { get; set; }

        public bool p_EvidenciaZapnuta
        {
            // Equivalent to p_ObsahRezim not being "N".
            get { return p_UkladatExport || p_UkladatImport; }
        }

        /// <summary>
        /// Záložný validátor. FALLBACK 'SFT'.
        /// </summary>
        public string p_ZaloznyValidator { get; set; }

        /// <summary>
        /// Načíta @CALLAZA_FNAS (SelectNastavenia) a @CALLAZA_FSERV
        /// (SelectNastaveniaServis); pri chybe ostanú predvolby.
        /// </summary>
        public static Nastavenia m_Nacitaj(
            IDbConnection a_con, SqlSourceProvider a_sql, DbPlatform a_platform,
            string a_sCompanyDb)
        {
            var re_aN = new Nastavenia();
            re_aN.p_Dovod = "";
            // Set before the connection check, so {db} substitution works even when only defaults
            // are returned.
            re_aN.p_NahradaDb = a_sCompanyDb;
            if (a_con == null || a_sql == null)
            {
                // Without a connection or SQL source, both load flags stay false and this text
                // becomes the only reason shown by m_DoLogu.
                re_aN.p_Dovod = "nie je spojenie alebo zdroj prikazov";
                return re_aN;
            }

            var s_aPar = new System.Collections.Generic.Dictionary<string, string>();
            // The prefix quotes the company database as an identifier, doubling any embedded quote
            // characters. A database named SBO_X becomes "\"SBO_X\"." on HANA and "[SBO_X].dbo."
            // otherwise, and no company database gives an empty prefix.
            s_aPar["FirmaDB"] = string.IsNullOrEmpty(a_sCompanyDb)
                ? ""
                : a_platform == DbPlatform.Hana
                    ? "\"" + a_sCompanyDb.Replace("\"", "\"\"") + "\"."
                    : "[" + a_sCompanyDb.Replace("]", "]]") + "].dbo.";

            var s_lstDovod = new System.Collections.Generic.List<string>();
            // Both reads always run, and the second runs even if the first failed. They share the
            // parameter dictionary and the reason list, so reasons appear in table order.
            re_aN.p_Nacitane = re_aN.m_Jedna(
                a_con, a_sql, s_aPar, "SelectNastavenia", i_sTabNas, s_lstDovod,
                new Action<IDataReader>(re_aN.m_NaplnNas));
            re_aN.p_NacitaneServis = re_aN.m_Jedna(
                a_con, a_sql, s_aPar, "SelectNastaveniaServis", i_sTabServ, s_lstDovod,
                new Action<IDataReader>(re_aN.m_NaplnServis));
            re_aN.p_Dovod = string.Join("; ", s_lstDovod.ToArray());
            return re_aN;
        }

        // Načíta jednu tabuľku (prvý riadok).
        private bool m_Jedna(IDbConnection a_con, SqlSourceProvider a_sql,
            System.Collections.Generic.Dictionary<string, string> a_dic,
            string a_sUid, string a_sTab,
            System.Collections.Generic.List<string> a_lstDovod, Action<IDataReader> a_fNapln)
        {
            // Any exception, whether from building the command, resolving the SQL template,
            // executing or filling, is recorded as "table: message" and returns false. Values the
            // fill delegate assigned before it threw remain set.
            try
            {
                using (var s_adCmd = a_con.CreateCommand())
                {
                    s_adCmd.CommandText = a_sql.m_GetSelect(a_sUid, a_dic);
                    // CommandTimeout is in seconds, so each settings query may run for up to 30
                    // seconds before it fails into the catch block.
                    s_adCmd.CommandTimeout = 30;
                    using (IDataReader s_adRd = s_adCmd.ExecuteReader())
                    {
                        // Only the first row is used; an empty table is reported as a reason and
                        // leaves every default of that table in place.
                        if (!s_adRd.Read())
                        {
                            a_lstDovod.Add(a_sTab + " je prazdna");
                            return false;
                        }
                        a_fNapln(s_adRd);
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                a_lstDovod.Add(a_sTab + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Súhrn načítaných nastavení do logu.
        /// </summary>
        public string m_DoLogu()
        {
            // When neither table was read, only the reason is shown, or "necitane" if there is
            // none. Otherwise a table that was not read is marked "(-)" while its values show as
            // defaults.
            if (!p_Nacitane && !p_NacitaneServis)
            {
                return "Nastavenia: PREDVOLBY   ("
                    + (string.IsNullOrEmpty(p_Dovod) ? "necitane" : p_Dovod) + ")";
            }
            string s_aD = "Nastavenia: " + (p_Nacitane ? i_sTabNas : "@CALLAZA_FNAS(-)")
                + " + " + (p_NacitaneServis ? i_sTabServ : "@CALLAZA_FSERV(-)")
                + "   mod " + (p_Mod.Length > 0 ? p_Mod : "CHYBA")
                + ", obsah " + p_ObsahRezim
                + ", prilohy " + (p_PrikladatPrilohy ? "Y" : "N")
                + ", sifrovanie " + (p_Sifrovat ? "Y" : "N")
                + ", kumulacia "
                + (p_KumulPole
                    ? (p_Kumulacia.Length > 0 ? p_Kumulacia : "(prazdne)")
                    : "N (pole U_CALLAZA_KUMUL na @CALLAZA_FSERV nie je)")
                + "   sluzba: rezim "
                + (p_SvcRezimPole ? p_SvcRezim : p_SvcRezim + " (pole U_CALLAZA_RS nie je)")
                + ", plan " + m_PopisPlanu()
                + ", odoslanie " + (p_SvcOdosielanie ? "Y" : "N")
                + ", generovanie " + (p_SvcGenerovanie ? "Y" : "N")
                + ", stavy " + (p_SvcStavy ? "Y" : "N")
                + ", prijem " + (p_SvcPrijem ? "Y" : "N");
            // Reasons are appended even after a partial success, for example when @CALLAZA_FNAS
            // loaded and @CALLAZA_FSERV failed.
            if (!string.IsNullOrEmpty(p_Dovod))
            {
                s_aD += "   [" + p_Dovod + "]";
            }
            return s_aD;
        }

        // ------- Naplnenie polí z načítaného záznamu -------------

        private void m_NaplnNas(IDataReader a_rd)
        {
            // Every column is read with the current default as its fallback. Code-like values are
            // uppercased, while identifiers, the XML mask and the paths are kept as trimmed text.
            p_PostarOdoslanie = m_Txt(a_rd, "U_CALLAZA_IPO", p_PostarOdoslanie).ToUpperInvariant();
            p_PostarPrijem = m_Txt(a_rd, "U_CALLAZA_IPP", p_PostarPrijem).ToUpperInvariant();
            p_PrikladatPrilohy = m_Ano(a_rd, "U_CALLAZA_PRIL", p_PrikladatPrilohy);
            p_Sifrovat = m_Ano(a_rd, "U_CALLAZA_CRIP", p_Sifrovat);

            p_GenXml = m_Txt(a_rd, "U_CALLAZA_GENXML", p_GenXml).ToUpperInvariant();
            p_SppMarketing = m_Txt(a_rd, "U_CALLAZA_SPPM", p_SppMarketing);
            p_SppDobropis = m_Txt(a_rd, "U_CALLAZA_SPPD", p_SppDobropis);
            p_MaskaXml = m_Txt(a_rd, "U_CALLAZA_NXML", p_MaskaXml);

            // Paths go through the setters and are stored with their tokens, so substitution
            // happens only when they are read.
            p_CestaOdoslanie = m_Txt(a_rd, "U_CALLAZA_PATHO", p_CestaOdoslanie);
            p_CestaPrijem = m_Txt(a_rd, "U_CALLAZA_PATHP", p_CestaPrijem);

            p_Ef100R = m_Txt(a_rd, "U_CALLAZA_EF100R", p_Ef100R).ToUpperInvariant();
            p_Ef0Jc = m_Txt(a_rd, "U_CALLAZA_EF0JC", p_Ef0Jc).ToUpperInvariant();
            p_EfZak = m_Txt(a_rd, "U_CALLAZA_EFZAK", p_EfZak).ToUpperInvariant();
            p_EfSns = m_Txt(a_rd, "U_CALLAZA_EFSNS", p_EfSns).ToUpperInvariant();
            p_OfPlatba = m_Txt(a_rd, "U_CALLAZA_OFPLATBA", p_OfPlatba).ToUpperInvariant();

            // Firma (@CALLAZA_FNAS.U_CALLAZA_DIC/ICDPH/ICO/ORSR/PDICP/PICOP).
            p_NaseDic = m_Txt(a_rd, "U_CALLAZA_DIC", p_NaseDic);
            p_NaseIcDph = m_Txt(a_rd, "U_CALLAZA_ICDPH", p_NaseIcDph);
            p_NaseIco = m_Txt(a_rd, "U_CALLAZA_ICO", p_NaseIco);
            p_NasOrsr = m_Txt(a_rd, "U_CALLAZA_ORSR", p_NasOrsr);
            p_PartnerDic = m_Txt(a_rd, "U_CALLAZA_PDICP", p_PartnerDic);
            p_PartnerIco = m_Txt(a_rd, "U_CALLAZA_PICOP", p_PartnerIco);
            // The date is normalized to yyyyMMdd by m_Datum; an unparseable value keeps the
            // previous text.
            p_DatumOd = m_Datum(a_rd, "U_CALLAZA_DT", p_DatumOd);
        }

        /// <summary>
        /// Nastavenia služby @CALLAZA_FSERV vrátane importu.
        /// </summary>
        private void m_NaplnServis(IDataReader a_rd)
        {
            // Mode values are uppercased, so later comparisons against upper-case codes do not
            // depend on how the column was typed.
            p_Mod = m_Txt(a_rd, "U_CALLAZA_MOD", p_Mod).ToUpperInvariant();
            p_SapUser = m_Txt(a_rd, "U_CALLAZA_USR", p_SapUser);
            p_SapHeslo = m_Txt(a_rd, "U_CALLAZA_PUSR", p_SapHeslo);

            // Checked separately because m_Pismeno cannot tell a missing column from an empty one;
            // the log marks a missing U_CALLAZA_RS.
            p_SvcRezimPole = m_MaStlpec(a_rd, "U_CALLAZA_RS");
            p_SvcRezim = m_Pismeno(a_rd, "U_CALLAZA_RS", p_SvcRezim);
            p_SvcFrekvencia = m_Pismeno(a_rd, "U_CALLAZA_FAD", p_SvcFrekvencia);
            // Both times go through m_CasMinuty, so "07:30", a DateTime at 07:30 and the integer
            // 730 all give 450.
            p_SvcCasDenMin = m_CasMinuty(a_rd, "U_CALLAZA_CAD1", p_SvcCasDenMin);
            p_SvcOpakMin = m_CasMinuty(a_rd, "U_CALLAZA_CAD2", p_SvcOpakMin);
            p_SvcOdosielanie = m_Ano(a_rd, "U_CALLAZA_SEND", p_SvcOdosielanie);
            p_SvcGenerovanie = m_Ano(a_rd, "U_CALLAZA_GEN", p_SvcGenerovanie);
            p_SvcStavy = m_Ano(a_rd, "U_CALLAZA_STATUS", p_SvcStavy);
            p_SvcPrijem = m_Ano(a_rd, "U_CALLAZA_REC", p_SvcPrijem);

            p_UkladatExport = m_Ano(a_rd, "U_CALLAZA_SAVEO", p_UkladatExport);
            p_UkladatImport = m_Ano(a_rd, "U_CALLAZA_SAVEP", p_UkladatImport);
            p_UkladatPrilohy = m_Ano(a_rd, "U_CALLAZA_SAVEATCH", p_UkladatPrilohy);

            // As with U_CALLAZA_RS, the existence of the column is recorded separately so that the
            // log can show that it is missing.
            p_KumulPole = m_MaStlpec(a_rd, "U_CALLAZA_KUMUL");
            p_Kumulacia = m_Pismeno(a_rd, "U_CALLAZA_KUMUL", p_Kumulacia);

            p_CestaLog = m_Txt(a_rd, "U_CALLAZA_LOGP1", p_CestaLog);
            p_CestaApiLog = m_Txt(a_rd, "U_CALLAZA_LOGP2", p_CestaApiLog);

            p_NotifUzivatel = m_Txt(a_rd, "U_CALLAZA_NOTIFUSR", p_NotifUzivatel);
            p_NotifGenerovanie = m_Pismeno(a_rd, "U_CALLAZA_NOTG", p_NotifGenerovanie);
            p_NotifValidacia = m_Pismeno(a_rd, "U_CALLAZA_NOTV", p_NotifValidacia);
            p_NotifOdoslanie = m_Pismeno(a_rd, "U_CALLAZA_NOTS", p_NotifOdoslanie);
            p_NotifPrijem = m_Pismeno(a_rd, "U_CALLAZA_NOTR", p_NotifPrijem);

            p_ZobrazitLog = m_Txt(a_rd, "U_CALLAZA_LOGOP", p_ZobrazitLog);

            p_ImpUcenie = m_Txt(a_rd, "U_CALLAZA_IUCEN", p_ImpUcenie).ToUpperInvariant();
            p_ImpKluc = m_Txt(a_rd, "U_CALLAZA_IKLUC", p_ImpKluc).ToUpperInvariant();
            p_ImpSklad = m_Txt(a_rd, "U_CALLAZA_ISKLAD", p_ImpSklad).ToUpperInvariant();
            p_ImpRiadky = m_Txt(a_rd, "U_CALLAZA_IRIAD", p_ImpRiadky).ToUpperInvariant();
            p_ImpDoklad = m_Txt(a_rd, "U_CALLAZA_IDOKL", p_ImpDoklad).ToUpperInvariant();
            p_ImpPreviazanie = m_Txt(a_rd, "U_CALLAZA_IPAR", p_ImpPreviazanie).ToUpperInvariant();
            p_ImpPreviazanieRozsah = m_Txt(a_rd, "U_CALLAZA_IPARR", p_ImpPreviazanieRozsah).ToUpperInvariant();
            p_ImpLogRiadky = m_Txt(a_rd, "U_CALLAZA_ILOGR", p_ImpLogRiadky).ToUpperInvariant();
            p_ImpLogNavrhy = m_Txt(a_rd, "U_CALLAZA_ILOGP", p_ImpLogNavrhy).ToUpperInvariant();
            p_ImpLogDoklady = m_Txt(a_rd, "U_CALLAZA_ILOGO", p_ImpLogDoklady).ToUpperInvariant();
            p_ImpLogPreviazanie = m_Txt(a_rd, "U_CALLAZA_ILOGV", p_ImpLogPreviazanie).ToUpperInvariant();
            p_ImpSeria = m_Txt(a_rd, "U_CALLAZA_ISERIA", p_ImpSeria);
            p_ImpDuplicita = m_Txt(a_rd, "U_CALLAZA_IDUPL", p_ImpDuplicita).ToUpperInvariant();

            // m_Txt falls back only on NULL or a missing column and returns "" for blank text, so
            // these resets cover blank cells, and an uppercased blank stays blank.
            if (p_ImpUcenie.Length == 0) p_ImpUcenie = "P";
            if (p_ImpKluc.Length == 0) p_ImpKluc = "BKI";
            if (p_ImpSklad.Length == 0) p_ImpSklad = "IF1";
            if (p_ImpRiadky.Length == 0) p_ImpRiadky = "R";
            if (p_ImpDoklad.Length == 0) p_ImpDoklad = "R";
            if (p_ImpPreviazanie.Length == 0) p_ImpPreviazanie = "N";
            if (p_ImpPreviazanieRozsah.Length == 0) p_ImpPreviazanieRozsah = "A";
            if (p_ImpLogRiadky.Length == 0) p_ImpLogRiadky = "E";
            if (p_ImpLogNavrhy.Length == 0) p_ImpLogNavrhy = "E";
            if (p_ImpLogDoklady.Length == 0) p_ImpLogDoklady = "E";
            if (p_ImpLogPreviazanie.Length == 0) p_ImpLogPreviazanie = "E";
            if (p_ImpDuplicita.Length == 0) p_ImpDuplicita = "V";
        }

        // Text stĺpca; pri NULL alebo chýbajúcom stĺpci predvolba.
        private static string m_Txt(IDataReader a_rd, string a_sMeno, string a_sPred)
        {
            // GetOrdinal throws for an unknown column name, and the catch turns that into the
            // fallback. A NULL also gives the fallback, but blank text returns "" rather than the
            // fallback.
            try
            {
                int s_aO = a_rd.GetOrdinal(a_sMeno);
                if (a_rd.IsDBNull(s_aO))
                {
                    return a_sPred ?? "";
                }
                return Convert.ToString(a_rd.GetValue(s_aO)).Trim();
            }
            catch
            {
                return a_sPred ?? "";
            }
        }

        // Či stĺpec existuje.
        private static bool m_MaStlpec(IDataReader a_rd, string a_sMeno)
        {
            // Relies on GetOrdinal throwing for an unknown name; any other exception is also
            // reported as a missing column.
            try
            {
                a_rd.GetOrdinal(a_sMeno);
                return true;
            }
            catch
            {
                return false;
            }
        }

        // Jedno písmeno veľkým; prázdne = predvolba.
        private static string m_Pismeno(IDataReader a_rd, string a_sMeno, string a_sPred)
        {
            // Unlike m_Txt, this also returns the fallback for blank text. Non-blank text is
            // trimmed and uppercased in full.
            string s_aT = m_Txt(a_rd, a_sMeno, a_sPred);
            return s_aT.Length > 0 ? s_aT.ToUpperInvariant() : a_sPred;
        }

        // Dátum -> YYYYMMDD; inak predvolba.
        private static string m_Datum(IDataReader a_rd, string a_sMeno, string a_sPred)
        {
            // A DateTime value is formatted directly. Text is tried first as yyyyMMdd or
            // yyyy-MM-dd and then with a general invariant-culture parse, and anything
            // unparseable, NULL or missing returns the fallback unchanged.
            try
            {
                int s_aO = a_rd.GetOrdinal(a_sMeno);
                if (a_rd.IsDBNull(s_aO))
                {
                    return a_sPred;
                }
                object s_aH = a_rd.GetValue(s_aO);
                if (s_aH is DateTime)
                {
                    return ((DateTime)s_aH).ToString("yyyyMMdd",
                        CultureInfo.InvariantCulture);
                }
                string s_aT = Convert.ToString(s_aH).Trim();
                if (s_aT.Length == 0)
                {
                    return a_sPred;
                }
                DateTime s_aD;
                if (DateTime.TryParseExact(s_aT, new[] { "yyyyMMdd", "yyyy-MM-dd" },
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out s_aD)
                    || DateTime.TryParse(s_aT, CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out s_aD))
                {
                    return s_aD.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                }
                return a_sPred;
            }
            catch
            {
                return a_sPred;
            }
        }

        // Čas v minútach z DateTime, "HH:MM" alebo HHMM.
        private static int m_CasMinuty(IDataReader a_rd, string a_sMeno, int a_iPred)
        {
            // DateTime values give their time of day in minutes. Text containing a colon is read
            // as hours:minutes, so "7:30" gives 450, and other text is read as an HHMM integer.
            // Negative integers, text that does not parse and a leading colon such as ":30" all
            // return the fallback.
            try
            {
                int s_aO = a_rd.GetOrdinal(a_sMeno);
                if (a_rd.IsDBNull(s_aO))
                {
                    return a_iPred;
                }
                object s_aH = a_rd.GetValue(s_aO);

                if (s_aH is DateTime)
                {
                    var s_aDT = (DateTime)s_aH;
                    return s_aDT.Hour * 60 + s_aDT.Minute;
                }
                // Invariant conversion means a numeric column holding 730 becomes "730", while a
                // fractional value such as 7.3 fails the integer parse and returns the fallback.
                string s_aT = Convert.ToString(s_aH, CultureInfo.InvariantCulture).Trim();
                if (s_aT.Length == 0)
                {
                    return a_iPred;
                }
                int s_aC = s_aT.IndexOf(':');
                if (s_aC > 0)
                {
                    int s_aH2, s_aM2;
                    if (int.TryParse(s_aT.Substring(0, s_aC).Trim(),
                            NumberStyles.Integer, CultureInfo.InvariantCulture, out s_aH2)
                        && int.TryParse(s_aT.Substring(s_aC + 1).Trim(),
                            NumberStyles.Integer, CultureInfo.InvariantCulture, out s_aM2))
                    {
                        return s_aH2 * 60 + s_aM2;
                    }
                    return a_iPred;
                }
                if (!int.TryParse(s_aT, NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out int s_aHHMM))
                {
                    return a_iPred;
                }
                if (s_aHHMM < 0)
                {
                    return a_iPred;
                }
                // A plain integer is read as HHMM, e.g. 730 -> 7*60+30 = 450 and 130 -> 90
                // minutes. The same reading applies to the repeat interval in U_CALLAZA_CAD2.
                return s_aHHMM / 100 * 60 + s_aHHMM % 100;
            }
            catch
            {
                return a_iPred;
            }
        }

        // Celé číslo stĺpca; inak predvolba.
        private static int m_Cislo(IDataReader a_rd, string a_sMeno, int a_iPred)
        {
            try
            {
                int s_aO = a_rd.GetOrdinal(a_sMeno);
                return a_rd.IsDBNull(s_aO)
                    ? a_iPred
                    : Convert.ToInt32(a_rd.GetValue(s_aO), CultureInfo.InvariantCulture);
            }
            catch
            {
                return a_iPred;
            }
        }

        // Stĺpec áno/nie do bool; prázdny = predvolba.
        private static bool m_Ano(IDataReader a_rd, string a_sMeno, bool a_bPred)
        {
            // NULL, a missing column and blank text keep the fallback; any other text is handed to
            // Prepinac.m_Ano to decide the flag.
            try
            {
                int s_aO = a_rd.GetOrdinal(a_sMeno);
                if (a_rd.IsDBNull(s_aO))
                {
                    return a_bPred;
                }
                string s_aT = Convert.ToString(a_rd.GetValue(s_aO)).Trim();
                return s_aT.Length == 0 ? a_bPred : Prepinac.m_Ano(s_aT);
            }
            catch
            {
                return a_bPred;
            }
        }
    }
}
