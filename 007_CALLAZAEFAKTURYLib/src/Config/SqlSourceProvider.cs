/*
 * Loads SQL statements keyed by uid from an XML resource embedded in the assembly, choosing the
 * MSSQL or HANA resource by platform. A patch file found beside the assembly or in the application
 * folder may then replace statements, but only for uids that already exist and only when the set
 * of callaza_parameter names matches. Callers fetch a statement by uid, and m_GetSelect fills in
 * the shared FirmaDB, CommonDB and column-expression properties plus caller values, throwing if
 * any placeholder is left. m_NastavSchemy sets the quoted database prefixes and checks whether
 * ECM3 and ECM2 have their columns, falling back to typed NULL expressions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Text.RegularExpressions;
using System.Data;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Config
{
    /// <summary>
    /// Zdroj SQL prikazov pre MSSQL a HANA.
    ///
    /// Prikazy su vlozene v DLL (ako embedded resource). Vedla assembly, inak v priecinku
    /// aplikacie, moze byt zaplata:
    ///     EFAKTURAS_S.xml  - MSSQL
    ///     EFAKTURAS_H.xml  - HANA
    ///
    /// Zo zaplaty sa prijme len uid, ktory uz vo vlozenom zdroji je a ma rovnake parametre
    /// ako uid v DLL. Ostatne sa odmietnu a pouziju sa prikazy z DLL.
    /// </summary>
    public class SqlSourceProvider
    {
        /// <summary>
        /// Manifest resource names looked up in the executing assembly; m_GetResourceName picks one
        /// by platform, and it also appears in error messages.
        /// </summary>
        private const string i_sResourceS = "CALLAZA.EFAKTURY.Lib.SqlSource.EFAKTURAS_S.xml";
        private const string i_sResourceH = "CALLAZA.EFAKTURY.Lib.SqlSource.EFAKTURAS_H.xml";
        /// <summary>
        /// File names m_CestaZaplaty looks for in each candidate folder, S for MSSQL and H for
        /// HANA.
        /// </summary>
        private const string i_sSuborS = "EFAKTURAS_S.xml";
        private const string i_sSuborH = "EFAKTURAS_H.xml";

        private readonly DbPlatform _platform;
        /// <summary>
        /// Uids are matched without regard to case, so "selectmastlpec" finds "SelectMaStlpec", and
        /// a patch uid differing only in case replaces the embedded statement.
        /// </summary>
        private readonly Dictionary<string, string> _dicSelects = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Version and change attributes from the embedded root element; they are used only for
        /// p_Popis.
        /// </summary>
        private string _sVerzia = "";
        private string _sZmena = "";
        /// <summary>
        /// Patch state: the path is set even when the file cannot be read, and the two lists only
        /// feed p_Popis.
        /// </summary>
        private string _sVerziaZaplaty = "";
        private string _sSuborZaplaty = "";
        private readonly List<string> _lstPrijate = new List<string>();
        private readonly List<string> _lstOdmietnute = new List<string>();

        public SqlSourceProvider(DbPlatform a_platform)
        {
            // Must be set before m_Load, because the platform chooses which resource and patch
            // file are read.
            _platform = a_platform;
            // Predvolené výrazy, kým sa nenastavia schémy firmy
            p_VyrazExportFile = "E3.\"ExportFile\"";
            p_VyrazEDocNum = "E2.\"EDocNum\"";
            // Throws InvalidOperationException when the resource is missing, so construction
            // fails; patch loading below catches its own errors.
            m_Load();
            // Must run after m_Load, because m_PrecoNeprijat checks each patch uid and its
            // parameters against the embedded statements.
            m_LoadZaplatu();
        }

        public DbPlatform p_Platform { get { return _platform; } }
        public string p_FirmaDB { get; set; }
        public string p_CommonDB { get; set; }
        public string p_VyrazExportFile { get; set; }
        public string p_VyrazEDocNum { get; set; }
        public ICollection<string> p_Uids { get { return _dicSelects.Keys; } }
        public string p_Verzia { get { return _sVerzia; } }
        /// <summary>
        /// Also true when the patch file existed but could not be read, since the catch in
        /// m_LoadZaplatu records its path too.
        /// </summary>
        public bool p_JeZaplata { get { return _sSuborZaplaty.Length > 0; } }

        /// <summary>Popis, ktory prikaz je v akcii.</summary>
        public string p_Popis
        {
            get
            {
                // Example: HANA, verzia "12", no zmena, 40 statements gives "HANA  v12  (vlozeny,
                // 40 uid)"; the patch lines follow only when a patch file was found.
                string sPopis = (_platform == DbPlatform.Hana ? "HANA" : "MSSQL")
                    + "  " + (_sVerzia.Length > 0 ? "v" + _sVerzia : "bez verzie")
                    + (_sZmena.Length > 0 ? "  " + _sZmena : "")
                    + "  (vlozeny, " + _dicSelects.Count.ToString() + " uid)";
                if (_sSuborZaplaty.Length == 0)
                {
                    return sPopis;
                }
                sPopis += Environment.NewLine + "           + zaplata " + _sSuborZaplaty
                    + (_sVerziaZaplaty.Length > 0 ? "  v" + _sVerziaZaplaty : "");
                if (_lstPrijate.Count > 0)
                {
                    sPopis += Environment.NewLine + "             prijate:   " + String.Join(", ", _lstPrijate.ToArray());
                }
                if (_lstOdmietnute.Count > 0)
                {
                    sPopis += Environment.NewLine + "             ODMIETNUTE: " + String.Join(" | ", _lstOdmietnute.ToArray());
                }
                return sPopis;
            }
        }

        /// <summary>Vráti SQL príkaz pre uid, neznámy uid je chyba.</summary>
        public string m_GetSelect(string a_sUid)
        {
            // An empty uid also throws ArgumentNullException, not only null.
            if (string.IsNullOrEmpty(a_sUid))
            {
                throw new ArgumentNullException("a_sUid");
            }
            string sSelect;
            // An unknown uid throws instead of returning null, and the message names the resource
            // that was searched.
            if (!_dicSelects.TryGetValue(a_sUid, out sSelect))
            {
                throw new KeyNotFoundException("SQL prikaz s uid '" + a_sUid + "' nie je v " + m_GetResourceName() + ".");
            }
            return sSelect;
        }

        /// <summary>
        /// Vráti SQL príkaz a dosadí do neho parametre v tvare callaza_parameter(MENO).
        /// Predvolené MENO sú FirmaDB, CommonDB, VyrazExportFile a VyrazEDocNum, ostatné posiela volajúci.
        /// Keď po dosadení nejaký zostane, je to chyba.
        /// </summary>
        public string m_GetSelect(string a_sUid, IDictionary<string, string> a_dicParams)
        {
            string sSelect = m_GetSelect(a_sUid);
            // The built-in values are replaced first and are skipped when empty, which leaves the
            // placeholder for the caller's dictionary or for the unresolved check.
            if (!String.IsNullOrEmpty(p_FirmaDB))
            {
                sSelect = sSelect.Replace("callaza_parameter(FirmaDB)", p_FirmaDB);
            }
            if (!String.IsNullOrEmpty(p_CommonDB))
            {
                sSelect = sSelect.Replace("callaza_parameter(CommonDB)", p_CommonDB);
            }
            if (!String.IsNullOrEmpty(p_VyrazExportFile))
            {
                sSelect = sSelect.Replace("callaza_parameter(VyrazExportFile)", p_VyrazExportFile);
            }
            if (!String.IsNullOrEmpty(p_VyrazEDocNum))
            {
                sSelect = sSelect.Replace("callaza_parameter(VyrazEDocNum)", p_VyrazEDocNum);
            }
            // Because the built-in values come first, a caller key such as FirmaDB only takes
            // effect when p_FirmaDB is empty. Values are inserted as written with no quoting, and
            // null becomes an empty string.
            if (a_dicParams != null)
            {
                foreach (KeyValuePair<string, string> oPar in a_dicParams)
                {
                    // String.Replace is ordinal and case-sensitive, so a key "ico" does not fill
                    // callaza_parameter(Ico), unlike the case-insensitive uid lookup.
                    sSelect = sSelect.Replace("callaza_parameter(" + oPar.Key + ")", oPar.Value ?? "");
                }
            }
            // Any placeholder left over, including a misspelled or unknown name, makes the whole
            // call fail with InvalidOperationException.
            IList<string> lstChyba = m_FindUnresolved(sSelect);
            if (lstChyba.Count > 0)
            {
                throw new InvalidOperationException("SQL prikaz '" + a_sUid + "' v " + m_GetResourceName()
                    + " ma nedosadene parametre: " + String.Join(", ", new List<string>(lstChyba).ToArray())
                    + ". Volajuci ich musi poslat v slovniku.");
            }
            return sSelect;
        }

        /// <summary>Mená parametrov callaza_parameter(...), ktoré v príkaze ostali nedosadené.</summary>
        public static IList<string> m_FindUnresolved(string a_sSelect)
        {
            List<string> lstNemena = new List<string>();
            if (String.IsNullOrEmpty(a_sSelect))
            {
                return lstNemena;
            }
            // The name is everything up to the first closing parenthesis, so
            // callaza_parameter(Ico) yields "Ico". Duplicates are listed once, with case kept as
            // written.
            foreach (Match oPar in Regex.Matches(a_sSelect, @"callaza_parameter\(([^)]*)\)"))
            {
                string sMeno = oPar.Groups[1].Value;
                // Contains is case-sensitive, so Ico and ICO are both listed; m_PrecoNeprijat then
                // compares the lists ignoring case.
                if (!lstNemena.Contains(sMeno))
                {
                    lstNemena.Add(sMeno);
                }
            }
            return lstNemena;
        }

        /// <summary>
        /// Nastaví DBSchema a vyrazy stlpcov podla toho, co v DB skutocne je.
        /// Chybajuci stlpec sa nahradi hodnotou NULL.
        /// </summary>
        public void m_NastavSchemy(System.Data.IDbConnection a_con, string a_sFirmaDb, string a_sCommonDb)
        {
            // The prefixes are set even without a connection; an empty database name gives "", so
            // its placeholder is not filled by default.
            p_FirmaDB = m_Prefix(_platform, a_sFirmaDb);
            p_CommonDB = m_Prefix(_platform, a_sCommonDb);
            // With no connection or database, the column expressions keep their earlier values,
            // which are the constructor defaults or the last check.
            if (a_con == null || String.IsNullOrEmpty(a_sFirmaDb))
            {
                return;
            }
            // Chyba v samotnom zistovani sa tu nehlasi, stlpec sa berie ako existujuci.
            if (!m_MaStlpec(a_con, a_sFirmaDb, "ECM3", "ExportFile"))
            {
                // A typed NULL stands in, so statements that select this expression still run when
                // ECM3 has no ExportFile column.
                p_VyrazExportFile = "CAST(NULL AS NVARCHAR(260))";
            }
            else
            {
                p_VyrazExportFile = "E3.\"ExportFile\"";
            }
            if (!m_MaStlpec(a_con, a_sFirmaDb, "ECM2", "EDocNum"))
            {
                p_VyrazEDocNum = "CAST(NULL AS NVARCHAR(50))";
            }
            else
            {
                p_VyrazEDocNum = "E2.\"EDocNum\"";
            }
        }

        private bool m_MaStlpec(System.Data.IDbConnection a_con, string a_sFirmaDb, string a_sTabulka, string a_sStlpec)
        {
            try
            {
                Dictionary<string, string> dicPar = new Dictionary<string, string>();
                // The raw database name, not the bracketed prefix, is passed and doubled-quote
                // escaped for use inside a string literal.
                dicPar["Schema"] = a_sFirmaDb.Replace("'", "''");
                dicPar["TabulkaMeno"] = a_sTabulka.Replace("'", "''");
                dicPar["StlpecMeno"] = a_sStlpec.Replace("'", "''");
                using (System.Data.IDbCommand oCmd = a_con.CreateCommand())
                {
                    // SelectMaStlpec goes through m_GetSelect as well, so the prefixes set just
                    // above are substituted into it too.
                    oCmd.CommandText = m_GetSelect("SelectMaStlpec", dicPar);
                    oCmd.CommandTimeout = 15;
                    object oVysl = oCmd.ExecuteScalar();
                    // A null or DBNull result counts as the column existing, the same as any
                    // exception below.
                    if (oVysl == null || oVysl == DBNull.Value)
                    {
                        return true;
                    }
                    // Any positive count means the column exists: 1 gives true and 0 gives false.
                    return Convert.ToInt32(oVysl) > 0;
                }
            }
            catch
            {
                return true;
            }
        }

        /// <summary>MSSQL: [db].dbo., HANA: "db".</summary>
        public static string m_Prefix(DbPlatform a_platform, string a_sDb)
        {
            if (String.IsNullOrEmpty(a_sDb))
            {
                return "";
            }
            // Any platform other than HANA is handled as MSSQL. Example: "A]B" gives
            // "[A]]B].dbo.", and on HANA x"y gives "x""y". with the quote doubled.
            if (a_platform != DbPlatform.Hana)
            {
                return "[" + a_sDb.Replace("]", "]]") + "].dbo.";
            }
            return "\"" + a_sDb.Replace("\"", "\"\"") + "\".";
        }

        /// <summary>[db].dbo.[Tabulka] v MSSQL, "db"."Tabulka" v HANA.</summary>
        public static string m_Objekt(DbPlatform a_platform, string a_sDb, string a_sMeno)
        {
            // A null name becomes empty; with an empty database only the quoted name is returned,
            // for example "[OCRD]".
            string sMeno = a_sMeno ?? "";
            if (a_platform != DbPlatform.Hana)
            {
                return m_Prefix(a_platform, a_sDb) + "[" + sMeno.Replace("]", "]]") + "]";
            }
            return m_Prefix(a_platform, a_sDb) + "\"" + sMeno.Replace("\"", "\"\"") + "\"";
        }

        private string m_GetResourceName()
        {
            return (_platform == DbPlatform.Hana) ? i_sResourceH : i_sResourceS;
        }

        private void m_Load()
        {
            string sResource = m_GetResourceName();
            Assembly oAssembly = Assembly.GetExecutingAssembly();
            using (Stream stm = oAssembly.GetManifestResourceStream(sResource))
            {
                // GetManifestResourceStream returns null for a resource name that is not in the
                // assembly.
                if (stm == null)
                {
                    throw new InvalidOperationException("Vlozeny zdroj '" + sResource + "' sa v assembly nenasiel.");
                }
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(stm);
                _sVerzia = m_Atr(xDoc, "verzia");
                _sZmena = m_Atr(xDoc, "zmena");
                // If the embedded file repeats a uid, the later statement overwrites the earlier
                // one.
                foreach (KeyValuePair<string, string> oP in m_Citaj(xDoc))
                {
                    _dicSelects[oP.Key] = oP.Value;
                }
            }
        }

        /// <summary>
        /// Nacita zaplatu. Prikaz sa prijme len ak jeho uid je vo vlozenom zdroji a ma rovnake
        /// parametre (rovnake callaza_parameter(...)) ako uid v DLL, inak sa odmietne.
        /// </summary>
        private void m_LoadZaplatu()
        {
            string sCesta = m_CestaZaplaty();
            if (sCesta == null)
            {
                return;
            }
            try
            {
                XmlDocument xDoc = new XmlDocument();
                // A missing, locked or malformed patch is caught below, so it never stops
                // construction.
                xDoc.Load(sCesta);
                _sSuborZaplaty = sCesta;
                _sVerziaZaplaty = m_Atr(xDoc, "verzia");
                foreach (KeyValuePair<string, string> oP in m_Citaj(xDoc))
                {
                    // Each patch entry is checked on its own; a rejected one keeps the DLL
                    // statement, and accepted ones replace it in file order.
                    string sDovod = m_PrecoNeprijat(oP.Key, oP.Value);
                    if (sDovod != null)
                    {
                        _lstOdmietnute.Add(oP.Key + ": " + sDovod);
                        continue;
                    }
                    _dicSelects[oP.Key] = oP.Value;
                    _lstPrijate.Add(oP.Key);
                }
            }
            catch (Exception oEx)
            {
                // The path is recorded even on failure, so p_Popis and p_JeZaplata still show the
                // file together with the reason.
                _sSuborZaplaty = sCesta;
                _lstOdmietnute.Add("subor sa neda precitat: " + oEx.Message);
            }
        }

        private string m_PrecoNeprijat(string a_sUid, string a_sSql)
        {
            if (!_dicSelects.ContainsKey(a_sUid))
            {
                return "uid vo vlozenom zdroji nie je, novy prikaz vyzaduje novu DLL";
            }
            // Both directions are checked. Example: embedded {FirmaDB, Ico} against patch
            // {FirmaDB} gives "chyba parameter callaza_parameter(Ico)"; an extra name in the patch
            // is rejected as "navyse".
            IList<string> lstVlozeny = m_FindUnresolved(_dicSelects[a_sUid]);
            IList<string> lstNovy = m_FindUnresolved(a_sSql);
            foreach (string sPar in lstVlozeny)
            {
                if (!m_Obsahuje(lstNovy, sPar))
                {
                    return "chyba parameter callaza_parameter(" + sPar + ")";
                }
            }
            foreach (string sPar in lstNovy)
            {
                if (!m_Obsahuje(lstVlozeny, sPar))
                {
                    return "navyse parameter callaza_parameter(" + sPar + ")";
                }
            }
            return null;
        }

        private static bool m_Obsahuje(IList<string> a_lst, string a_s)
        {
            foreach (string sK in a_lst)
            {
                if (String.Equals(sK, a_s, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Rovnaky priecinok ako assembly, inak priecinok aplikacie.</summary>
        private string m_CestaZaplaty()
        {
            string sMeno = (_platform == DbPlatform.Hana) ? i_sSuborH : i_sSuborS;
            // The first existing file wins, and the assembly folder is checked before the
            // application base directory.
            foreach (string sDir in m_Adresare())
            {
                if (String.IsNullOrEmpty(sDir))
                {
                    continue;
                }
                try
                {
                    string sCesta = Path.Combine(sDir, sMeno);
                    // Errors from building or testing a path are ignored, and the next folder is
                    // tried.
                    if (File.Exists(sCesta))
                    {
                        return sCesta;
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        private static IEnumerable<string> m_Adresare()
        {
            string sAssemblyFile = null;
            try
            {
                // Location can be empty or can throw; either way, only the application base
                // directory is left to search.
                sAssemblyFile = Assembly.GetExecutingAssembly().Location;
            }
            catch
            {
            }
            if (!String.IsNullOrEmpty(sAssemblyFile))
            {
                string sDir = null;
                try
                {
                    sDir = Path.GetDirectoryName(sAssemblyFile);
                }
                catch
                {
                }
                if (!String.IsNullOrEmpty(sDir))
                {
                    yield return sDir;
                }
            }
            yield return AppDomain.CurrentDomain.BaseDirectory;
        }

        private static string m_Atr(XmlDocument a_xDoc, string a_sNazov)
        {
            XmlElement oRoot = a_xDoc.DocumentElement;
            if (oRoot == null)
            {
                return "";
            }
            // The attribute lookup is case-sensitive; a missing attribute or root element gives
            // "".
            XmlAttribute oAtr = oRoot.Attributes[a_sNazov];
            return (oAtr != null) ? (oAtr.Value ?? "").Trim() : "";
        }

        /// <summary>application/selects/select, uid z atributu, SQL z content.</summary>
        private static IEnumerable<KeyValuePair<string, string>> m_Citaj(XmlDocument a_xDoc)
        {
            // The path is absolute, so a file whose root element is not application yields no
            // statements.
            XmlNodeList lstNodes = a_xDoc.SelectNodes("/application/selects/select");
            if (lstNodes == null)
            {
                yield break;
            }
            foreach (XmlNode oNode in lstNodes)
            {
                XmlAttribute oUid = (oNode.Attributes != null) ? oNode.Attributes["uid"] : null;
                // A select element without a non-empty uid attribute is skipped without notice.
                if (oUid == null || String.IsNullOrEmpty(oUid.Value))
                {
                    continue;
                }
                XmlNode oContent = oNode.SelectSingleNode("content");
                // A select element without a content child is skipped; the uid and the SQL text
                // are both trimmed.
                if (oContent != null)
                {
                    yield return new KeyValuePair<string, string>(oUid.Value.Trim(), oContent.InnerText.Trim());
                }
            }
        }
    }
}
