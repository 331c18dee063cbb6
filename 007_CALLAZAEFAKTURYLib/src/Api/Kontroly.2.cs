/*
 * Runs diagnostic checks over partner data, the company's own identifiers, tax groups, document
 * volumes, service heartbeats, the retry register and the document queues, and returns each result
 * as a KontrolaVysledok with a title, header lines, warnings, columns and string rows. Most checks
 * fill a placeholder dictionary, get a named select from SqlSourceProvider, and hand it to
 * m_Citaj, which runs the query and copies column names and trimmed row values into the result.
 * The volume, service and register checks instead build their columns and rows in code. Settings
 * from Nastavenia choose which columns or expressions go into the SQL. When a setting does not
 * name an existing column, which m_JeStlpec checks against the database, the default is used and a
 * warning is added. Quoting, literals, the database prefix and NOLOCK hints depend on whether the
 * platform is Hana. The public p_ properties are read when a check runs, so they must be set
 * before the call, and m_Partneri may clear p_Zoradenie.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;
namespace CALLAZA.EFAKTURY.Lib.Api
{
    /// <summary>
    /// Every check reuses the one connection it was given, and nothing in this class opens or
    /// closes it.
    /// </summary>
    public class Kontroly : IDisposable
    {
        private readonly IDbConnection _con;
        private readonly SqlSourceProvider _sql;
        /// <summary>
        /// May be null when the second constructor is used, so every read of it is guarded and
        /// falls back to an empty string or a default.
        /// </summary>
        private readonly Nastavenia _nas;
        /// <summary>
        /// An empty value means tables are referenced without a database prefix, so they resolve in
        /// the connection's current database.
        /// </summary>
        private readonly string _sCompanyDb;
        private readonly DbPlatform _platform;
        /// <summary>
        /// Only the context is null-checked here, and the defaults are set so that all partners are
        /// included and the partner check lists only rows with findings.
        /// </summary>
        public Kontroly(EfakturaKontext a_kontext)
        {
            if (a_kontext == null)
                throw new ArgumentNullException("a_kontext");
            _con = a_kontext.p_Connection;
            _sql = a_kontext.m_SqlSource();
            _nas = a_kontext.m_Nastavenia();
            _sCompanyDb = a_kontext.p_CompanyDb;
            _platform = a_kontext.p_Platform;
            p_Rozsah = "A";
            p_Vypis = "C";
            p_NasIban = "";
        }
        /// <summary>
        /// a_nas is not checked and may be null, and a null company name is stored as an empty
        /// string.
        /// </summary>
        public Kontroly(IDbConnection a_con, SqlSourceProvider a_sql, Nastavenia a_nas, string a_sCompanyDb, DbPlatform a_platform)
        {
            if (a_con == null)
                throw new ArgumentNullException("a_con");
            if (a_sql == null)
                throw new ArgumentNullException("a_sql");
            _con = a_con;
            _sql = a_sql;
            _nas = a_nas;
            _sCompanyDb = a_sCompanyDb ?? "";
            _platform = a_platform;
            p_Rozsah = "A";
            p_Vypis = "C";
            p_NasIban = "";
        }
        public string p_Rozsah { get; set; }
        /// <summary>
        /// A value of "V" lists every row. Any other value adds m_KdeVypis so that only rows with
        /// at least one error or warning counter are returned.
        /// </summary>
        public string p_Vypis { get; set; }
        /// <summary>
        /// Goes into the SQL as a quoted literal. It must not be null, because m_Partneri reads its
        /// Length.
        /// </summary>
        public string p_NasIban { get; set; }
        /// <summary>
        /// Names a result column to sort the partner check by. Double quotes are stripped, and
        /// empty or whitespace means the default severity order.
        /// </summary>
        public string p_Zoradenie { get; set; }
        public bool p_ZoradenieZostupne { get; set; }
        /// <summary>
        /// "M" groups by month, "Y" compares the same part of each year, and anything else,
        /// including null, groups by year ("R").
        /// </summary>
        public string p_ObjemyRezim { get; set; }
        /// <summary>
        /// Expected as eight digits in yyyyMMdd form. Otherwise the volume check starts at 1
        /// January three years back.
        /// </summary>
        public string p_ObjemyOd { get; set; }
        /// <summary>
        /// Resolves which OCRD columns supply the two partner identifiers, fills the
        /// SelectKontrolaOP placeholders and runs the query. If a custom sort makes the query fail,
        /// it retries once in the default order.
        /// </summary>
        public KontrolaVysledok m_Partneri()
        {
            KontrolaVysledok res = new KontrolaVysledok();
            res.p_Nazov = "Obchodní partneri";
            string sPopisDic;
            string sPopisIco;
            // The setting's prefix and quotes are removed, and it is checked against the real OCRD
            // columns. An unknown column falls back to the given default and adds a warning to
            // res.
            string sPriesDic = m_Stlpec(_nas == null ? "" : _nas.p_PartnerDic, "VatIdUnCmp", "U_CALLAZA_PDICP", out sPopisDic, res);
            string sPriesIco = m_Stlpec(_nas == null ? "" : _nas.p_PartnerIco, "AddID", "U_CALLAZA_PICOP", out sPopisIco, res);
            res.p_Hlavicka.Add("DIČ sa berie z: " + sPopisDic);
            res.p_Hlavicka.Add("IČO sa berie z: " + sPopisIco);
            res.p_Hlavicka.Add("Náš IBAN: " + (p_NasIban.Length == 0 ? "nezadaný — kontrola banky sa preskakuje" : p_NasIban));
            res.p_Hlavicka.Add("Rozsah: " + (m_JeT() ? "len partneri s prevádzkou v @CALLAZA_FXMLIO" : "všetci odberatelia v rozsahu"));
            // These keys are the placeholder names passed to m_GetSelect for SelectKontrolaOP, and
            // the partner columns are quoted with m_Meno.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["FirmaDB"] = m_Prefix();
            dic["ColDic"] = m_Meno(sPriesDic);
            dic["ColIco"] = m_Meno(sPriesIco);
            dic["IbanLit"] = m_Lit(p_NasIban);
            dic["KdeRozsah"] = m_JeT() ? m_KdeRozsah() : "";
            // KdeVypis is empty when everything is listed, and otherwise carries the findings-only
            // filter.
            dic["KdeVypis"] = m_JeV() ? "" : m_KdeVypis();
            dic["Zoradenie"] = m_Zoradenie();
            res.p_Sql = _sql.m_GetSelect("SelectKontrolaOP", dic);
            // The error is swallowed only when a custom sort column was set, and otherwise it is
            // rethrown as is. On retry the partly filled columns and rows are cleared, because
            // m_Citaj appends. A second failure propagates. p_Zoradenie stays cleared on the
            // object, so later calls also use the default order.
            try
            {
                m_Citaj(res);
            }
            catch (Exception e)
            {
                if ((p_Zoradenie ?? "").Trim().Length == 0)
                    throw;
                res.p_Varovania.Add("Zoradiť podľa \"" + p_Zoradenie + "\" sa nedalo (" + e.Message.Trim() + "). Použilo sa predvolené poradie.");
                p_Zoradenie = "";
                dic["Zoradenie"] = m_Zoradenie();
                res.p_Sql = _sql.m_GetSelect("SelectKontrolaOP", dic);
                res.p_Stlpce.Clear();
                res.p_Riadky.Clear();
                m_Citaj(res);
            }
            return res;
        }
        /// <summary>
        /// Turns a settings value into a bare OCRD column name. For example, "[OCRD].[LicTradNum]"
        /// loses the "[OCRD]." prefix and then the brackets, leaving "LicTradNum", which is
        /// accepted only if m_JeStlpecOcrd finds it. An empty value yields the default silently,
        /// and an unknown column yields the default plus a warning. a_sPopis receives the text
        /// shown in the header.
        /// </summary>
        private string m_Stlpec(string a_sPokyn, string a_sPredvolba, string a_sPole, out string a_sPopis, KontrolaVysledok a_res)
        {
            string s = (a_sPokyn ?? "").Trim();
            // Only the first matching prefix is removed. The comparison ignores case, so "ocrd."
            // also matches.
            foreach (string predpona in new string[] { "OCRD.", "\"OCRD\".", "[OCRD]." })
                if (s.StartsWith(predpona, StringComparison.OrdinalIgnoreCase))
                {
                    s = s.Substring(predpona.Length).Trim();
                    break;
                }
            s = m_Odobal(s);
            if (s.Length == 0)
            {
                a_sPopis = "OCRD." + a_sPredvolba + "   (predvoľba — @CALLAZA_FNAS." + a_sPole + " je prázdne)";
                return a_sPredvolba;
            }
            if (m_JeStlpecOcrd(s))
            {
                a_sPopis = "OCRD." + s + "   (@CALLAZA_FNAS." + a_sPole + ")";
                return s;
            }
            a_sPopis = "OCRD." + a_sPredvolba + "   (predvoľba — nastavenie \"" + a_sPokyn + "\" nie je stĺpec OCRD, ignoruje sa)";
            a_res.p_Varovania.Add("@CALLAZA_FNAS." + a_sPole + " = \"" + a_sPokyn + "\" nie je stĺpec tabuľky OCRD. Použila sa predvoľba " + a_sPredvolba + ".");
            return a_sPredvolba;
        }
        private bool m_JeStlpecOcrd(string a_sStlpec)
        {
            return m_JeStlpec("OCRD", a_sStlpec);
        }
        /// <summary>
        /// Removes one enclosing pair of double quotes, square brackets or backticks and trims what
        /// is inside. For example, "\"U_PDIC\"" becomes "U_PDIC". Strings shorter than two
        /// characters, or with unmatched ends such as "[x\"", are returned only trimmed.
        /// </summary>
        private static string m_Odobal(string a_s)
        {
            string s = (a_s ?? "").Trim();
            if (s.Length < 2)
                return s;
            char c1 = s[0];
            char c2 = s[s.Length - 1];
            if ((c1 == '"' && c2 == '"') || (c1 == '[' && c2 == ']') || (c1 == '`' && c2 == '`'))
                return s.Substring(1, s.Length - 2).Trim();
            return s;
        }
        /// <summary>
        /// Runs SelectMapperColumns for the table and reports whether any returned row's first
        /// column equals the name, ignoring case. Any exception, such as a failed query or missing
        /// permission, gives false, so callers then fall back to their default column.
        /// </summary>
        private bool m_JeStlpec(string a_sTab, string a_sStlpec)
        {
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic["DB"] = m_DbHole();
                dic["TabName"] = m_Lit(a_sTab);
                // The quoted table name carries the same database prefix that the data queries
                // use.
                dic["TabQ"] = m_Lit(m_Prefix() + "\"" + a_sTab + "\"");
                dic["SchemaQ"] = m_Lit(_sCompanyDb ?? "");
                using (IDbCommand cmd = _con.CreateCommand())
                {
                    cmd.CommandText = _sql.m_GetSelect("SelectMapperColumns", dic);
                    // Short timeout, because this is only a column-list lookup done once per
                    // checked setting.
                    cmd.CommandTimeout = 30;
                    using (IDataReader rd = cmd.ExecuteReader())
                        while (rd.Read())
                        {
                            string s = rd.IsDBNull(0) ? "" : Convert.ToString(rd.GetValue(0)).Trim();
                            if (string.Equals(s, a_sStlpec, StringComparison.OrdinalIgnoreCase))
                                return true;
                        }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Runs a_res.p_Sql and appends one KontrolaStlpec per result field and one string array
        /// per row, with NULL as "" and every other value trimmed text. Because it appends rather
        /// than replaces, a caller that reruns it must clear both lists first.
        /// </summary>
        private void m_Citaj(KontrolaVysledok a_res)
        {
            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = a_res.p_Sql;
                // Long timeout, because the check queries may scan whole document tables.
                cmd.CommandTimeout = 300;
                using (IDataReader rd = cmd.ExecuteReader())
                {
                    for (int i = 0; i < rd.FieldCount; i++)
                        a_res.p_Stlpce.Add(new KontrolaStlpec(rd.GetName(i)));
                    while (rd.Read())
                    {
                        string[] arr = new string[rd.FieldCount];
                        for (int i = 0; i < rd.FieldCount; i++)
                            arr[i] = rd.IsDBNull(i) ? "" : Convert.ToString(rd.GetValue(i)).Trim();
                        a_res.p_Riadky.Add(arr);
                    }
                }
            }
        }
        /// <summary>
        /// Builds one SQL expression and one source description for each of four company
        /// identifiers, stored under Vyraz and Zdroj keys, then runs SelectKontrolaNase.
        /// </summary>
        public KontrolaVysledok m_NaseUdaje()
        {
            KontrolaVysledok res = new KontrolaVysledok();
            res.p_Nazov = "Naše údaje";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["FirmaDB"] = m_Prefix();
            m_Nase(dic, "Dic", _nas == null ? "" : _nas.p_NaseDic, "OADM", "TaxIdNum2", "U_CALLAZA_DIC", res);
            m_Nase(dic, "IcDph", _nas == null ? "" : _nas.p_NaseIcDph, "OADM", "TaxIdNum", "U_CALLAZA_ICDPH", res);
            m_Nase(dic, "Ico", _nas == null ? "" : _nas.p_NaseIco, "OADM", "FreeZoneNo", "U_CALLAZA_ICO", res);
            m_Nase(dic, "Orsr", _nas == null ? "" : _nas.p_NasOrsr, "OADM", "DdctOffice", "U_CALLAZA_ORSR", res);
            res.p_Hlavicka.Add("Firma: " + (_sCompanyDb.Length == 0 ? "(aktuálne spojenie)" : _sCompanyDb));
            res.p_Hlavicka.Add("Prázdny stĺpec \"Premapovaná\" znamená, že sa nič nepremapovalo a platí \"Hodnota\".");
            res.p_Sql = _sql.m_GetSelect("SelectKontrolaNase", dic);
            m_Citaj(res);
            return res;
        }
        /// <summary>
        /// Decides how one identifier is read. An empty setting gives the default OADM column. A
        /// value without a dot, or with a dot in first position such as ".X", is used as a literal
        /// constant, so "SK2020" becomes 'SK2020'. "OADM.col" or "ADM1.col" with an existing column
        /// becomes a column expression. Anything else falls back to the default and adds a warning.
        /// </summary>
        private void m_Nase(Dictionary<string, string> a_dic, string a_sKluc, string a_sPokyn, string a_sTabPred, string a_sColPred, string a_sPole, KontrolaVysledok a_res)
        {
            // The default expression reads from alias A, casts to text, turns NULL into an empty
            // string and trims both sides, so the select must alias OADM as A.
            string sPred = "LTRIM(RTRIM(COALESCE(CAST(A." + m_Meno(a_sColPred) + " AS NVARCHAR(254)), " + m_Lit("") + ")))";
            string s = (a_sPokyn ?? "").Trim();
            if (s.Length == 0)
            {
                a_dic["Vyraz" + a_sKluc] = sPred;
                a_dic["Zdroj" + a_sKluc] = m_Lit(a_sTabPred + "." + a_sColPred + "   (predvoľba — @CALLAZA_FNAS." + a_sPole + " je prázdne)");
                return;
            }
            int iBod = s.IndexOf('.');
            if (iBod <= 0)
            {
                a_dic["Vyraz" + a_sKluc] = m_Lit(s);
                a_dic["Zdroj" + a_sKluc] = m_Lit("konštanta   (@CALLAZA_FNAS." + a_sPole + ")");
                return;
            }
            // Only the table part is upper-cased for the comparison. The column part keeps its
            // spelling and is matched against the database ignoring case.
            string sTab = s.Substring(0, iBod).Trim().ToUpperInvariant();
            string sCol = s.Substring(iBod + 1).Trim();
            if ((sTab == "OADM" || sTab == "ADM1") && m_JeStlpec(sTab, sCol))
            {
                a_dic["Vyraz" + a_sKluc] = sTab == "OADM"
                    ? "LTRIM(RTRIM(COALESCE(CAST(A." + m_Meno(sCol) + " AS NVARCHAR(254)), " + m_Lit("") + ")))"
                    : "COALESCE((SELECT TOP 1 LTRIM(RTRIM(COALESCE(CAST(M." + m_Meno(sCol) + " AS NVARCHAR(254)), " + m_Lit("") + "))) FROM " + m_Prefix() + "\"ADM1\" M" + (m_Hana() ? "" : " WITH (NOLOCK)") + "), " + m_Lit("") + ")";
                a_dic["Zdroj" + a_sKluc] = m_Lit(sTab + "." + sCol + "   (@CALLAZA_FNAS." + a_sPole + ")");
                return;
            }
            a_dic["Vyraz" + a_sKluc] = sPred;
            a_dic["Zdroj" + a_sKluc] = m_Lit(a_sTabPred + "." + a_sColPred + "   (predvoľba — \"" + s + "\" sa nedá použiť)");
            a_res.p_Varovania.Add("@CALLAZA_FNAS." + a_sPole + " = \"" + s + "\" nie je stĺpec tabuľky OADM ani ADM1. Použila sa predvoľba " + a_sTabPred + "." + a_sColPred + ".");
        }
        /// <summary>
        /// Runs SelectKontrolaDph. Unless everything is listed, only rows whose X."Chyb" count is
        /// above zero are returned.
        /// </summary>
        public KontrolaVysledok m_DanoveSkupiny()
        {
            KontrolaVysledok res = new KontrolaVysledok();
            res.p_Nazov = "Daňové skupiny";
            res.p_Hlavicka.Add("Rozsah: odchádzajúce, nie EÚ, aktívne (OVTG.Category = 'O', IsEC = 'N', Inactive = 'N')");
            res.p_Hlavicka.Add("Kategórie UNCL5305: S  Z  E  AE  K  G  O  L  M");
            res.p_Hlavicka.Add("Dôvod oslobodenia vyžadujú AE, E, K, G — pri O ho žiada EN 16931, ale TN procedúra nie.");
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["FirmaDB"] = m_Prefix();
            dic["KdeVypis"] = m_JeV() ? "" : "AND X.\"Chyb\" > 0";
            res.p_Sql = _sql.m_GetSelect("SelectKontrolaDph", dic);
            m_Citaj(res);
            return res;
        }
        /// <summary>
        /// Each entry holds the document type code as it appears in the query's Typ column, the
        /// column header, and the direction, either P or N. All P entries precede all N entries,
        /// and both the header builder and m_RiadokObjemy rely on this, inserting SPOLU O at the
        /// first N entry. Reordering the array reorders both in step.
        /// </summary>
        private static readonly string[][] c_aTypy = new string[][]
        {
            new string[] { "13",  "13-OFA",   "P" },
            new string[] { "14",  "14-ODOB",  "P" },
            new string[] { "165", "165-OOFA", "P" },
            new string[] { "166", "166-SOOFA","P" },
            new string[] { "203", "203-OZFA", "P" },
            new string[] { "18",  "18-DFA",   "N" },
            new string[] { "19",  "19-DDOB",  "N" },
            new string[] { "163", "163-DOFA", "N" },
            new string[] { "164", "164-SDOFA","N" },
            new string[] { "204", "204-DZFA", "N" },
        };
        private const string c_sSpoluO = "SPOLU O";
        private const string c_sSpoluD = "SPOLU D";
        private const string c_sSpolu = "SPOLU";
        /// <summary>
        /// Reads counts per period and document type, then pivots them into one row per period with
        /// subtotal columns. In month mode it adds a subtotal row per year, and it ends with a
        /// CELKOM row.
        /// </summary>
        public KontrolaVysledok m_Objemy()
        {
            KontrolaVysledok res = new KontrolaVysledok();
            string sRezim = (p_ObjemyRezim ?? "R").Trim().ToUpperInvariant();
            if (sRezim != "M" && sRezim != "Y")
                sRezim = "R";
            res.p_Nazov = "Objemy dokladov";
            string sPopisDic;
            string sPopisIco;
            string sPriesDic = m_Stlpec(_nas == null ? "" : _nas.p_PartnerDic, "VatIdUnCmp", "U_CALLAZA_PDICP", out sPopisDic, res);
            // Only the description is used here, because the IČO column does not enter the query
            // condition.
            m_Stlpec(_nas == null ? "" : _nas.p_PartnerIco, "AddID", "U_CALLAZA_PICOP", out sPopisIco, res);
            res.p_Hlavicka.Add("Len tuzemskí partneri (OCRD.Country = 'SK') s IČ DPH alebo DIČ — teda tí, ktorých sa eFaktúra týka.");
            res.p_Hlavicka.Add("DIČ z: " + sPopisDic + "   •   IČ DPH z: OCRD.LicTradNum (nepremapúva sa)   •   IČO z: " + sPopisIco + " — do podmienky NEVSTUPUJE");
            res.p_Hlavicka.Add("Od: " + m_ObjemyOd() + (sRezim == "Y" ? "   •   porovnávajú sa ROVNAKÉ OBDOBIA: v každom roku len 1.1. až " + DateTime.Now.ToString("d.M.") : (sRezim == "M" ? "   •   po mesiacoch" : "   •   po rokoch")));
            res.p_Hlavicka.Add("Stornované doklady sa NEVYNECHÁVAJÚ — je to počet dokladov, ktoré vznikli.");
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["FirmaDB"] = m_Prefix();
            dic["ColDic"] = m_Meno(sPriesDic);
            dic["OdDatumu"] = m_ObjemyOdSql();
            // The period key length, six characters for yyyyMM and four for yyyy, which
            // m_ObdobieText relies on when it formats the label.
            dic["DlzkaObdobia"] = sRezim == "M" ? "6" : "4";
            string sDnes = _platform == DbPlatform.Hana ? "CURRENT_DATE" : "GETDATE()";
            string sDen = _platform == DbPlatform.Hana ? "DAYOFMONTH" : "DAY";
            // Compares month*100+day against today's value. On 15 March, today is 315, so a
            // document dated 2 April (402) is excluded and one dated 28 February (228) is kept, in
            // every year.
            dic["KdeRovnake"] = sRezim != "Y" ? "" :
                "AND (MONTH(X.\"DocDate\") * 100 + " + sDen + "(X.\"DocDate\")) <= (MONTH(" + sDnes + ") * 100 + " + sDen + "(" + sDnes + "))";
            res.p_Sql = _sql.m_GetSelect("SelectKontrolaObjemy", dic);
            // Maps period to type code to count. If the query returns the same period and type
            // twice, the later count overwrites the earlier one.
            Dictionary<string, Dictionary<string, int>> aStats = new Dictionary<string, Dictionary<string, int>>();
            // Any query failure returns the result with only a warning, without columns or rows.
            try
            {
                using (IDbCommand cmd = _con.CreateCommand())
                {
                    cmd.CommandText = res.p_Sql;
                    cmd.CommandTimeout = 300;
                    using (IDataReader rd = cmd.ExecuteReader())
                        while (rd.Read())
                        {
                            string sObdobi = m_S(rd, "Obdobie");
                            string sTyp = m_S(rd, "Typ");
                            int iPocet = m_I(rd, "Pocet");
                            if (!aStats.ContainsKey(sObdobi))
                                aStats[sObdobi] = new Dictionary<string, int>();
                            aStats[sObdobi][sTyp] = iPocet;
                        }
                }
            }
            catch (Exception e)
            {
                res.p_Varovania.Add("Objemy sa nepodarilo zistiť: " + e.Message);
                return res;
            }
            // Headers come out as Obdobie, the five P types, SPOLU O, the five N types, SPOLU D
            // and SPOLU, which is 14 columns. This matches the 14 cells m_RiadokObjemy produces.
            res.p_Stlpce.Add(new KontrolaStlpec("Obdobie"));
            foreach (string[] arr in c_aTypy)
            {
                if (arr[2] == "N" && !m_MaStlpec(res, c_sSpoluO))
                    res.p_Stlpce.Add(new KontrolaStlpec(c_sSpoluO));
                res.p_Stlpce.Add(new KontrolaStlpec(arr[1]));
            }
            res.p_Stlpce.Add(new KontrolaStlpec(c_sSpoluD));
            res.p_Stlpce.Add(new KontrolaStlpec(c_sSpolu));
            List<string> aObdobia = new List<string>(aStats.Keys);
            // For digit keys of the same length, such as 2023 or 202311, ordinal order is
            // chronological.
            aObdobia.Sort(StringComparer.Ordinal);
            Dictionary<string, int> sumaCelkom = new Dictionary<string, int>();
            Dictionary<string, int> sumaRoka = new Dictionary<string, int>();
            string sRokAktualny = "";
            // In month mode a change of year first emits the previous year's subtotal. For
            // example, periods 202311, 202312 and 202401 give rows 2023-11, 2023-12, "2023 spolu"
            // and 2024-01. After the loop come "2024 spolu" and then CELKOM.
            foreach (string sObdobi in aObdobia)
            {
                if (sRezim == "M")
                {
                    string sRok = sObdobi.Length >= 4 ? sObdobi.Substring(0, 4) : sObdobi;
                    if (sRokAktualny.Length > 0 && sRok != sRokAktualny)
                    {
                        m_RiadokObjemy(res, sRokAktualny + " spolu", sumaRoka);
                        sumaRoka = new Dictionary<string, int>();
                    }
                    sRokAktualny = sRok;
                }
                Dictionary<string, int> dicObdobie = aStats[sObdobi];
                m_RiadokObjemy(res, m_ObdobieText(sObdobi), dicObdobie);
                // All type keys are summed, but m_RiadokObjemy reads only the codes listed in
                // c_aTypy, so other types never show in any row.
                foreach (KeyValuePair<string, int> kv in dicObdobie)
                {
                    m_Pripocitaj(sumaRoka, kv.Key, kv.Value);
                    m_Pripocitaj(sumaCelkom, kv.Key, kv.Value);
                }
            }
            if (sRezim == "M" && sRokAktualny.Length > 0)
                m_RiadokObjemy(res, sRokAktualny + " spolu", sumaRoka);
            // CELKOM is added only when some period row exists, so the warning below fires exactly
            // when the query returned no periods.
            if (res.p_Riadky.Count > 0)
                m_RiadokObjemy(res, "CELKOM", sumaCelkom);
            if (res.p_Riadky.Count == 0)
                res.p_Varovania.Add("Za zadané obdobie nie je ani jeden doklad partnera s IČ DPH alebo DIČ.");
            return res;
        }
        private static void m_Pripocitaj(Dictionary<string, int> a_dic, string a_sKluc, int a_iPocet)
        {
            if (a_dic.ContainsKey(a_sKluc))
                a_dic[a_sKluc] = a_dic[a_sKluc] + a_iPocet;
            else
                a_dic[a_sKluc] = a_iPocet;
        }
        /// <summary>
        /// Keeps SPOLU O from being added more than once while the types are iterated, matching by
        /// exact name.
        /// </summary>
        private static bool m_MaStlpec(KontrolaVysledok a_res, string a_sMeno)
        {
            foreach (KontrolaStlpec stl in a_res.p_Stlpce)
                if (stl.p_Meno == a_sMeno)
                    return true;
            return false;
        }
        /// <summary>
        /// Builds one 14-cell row from a type-to-count map, with zero counts shown as empty cells.
        /// For example, {"13":2,"18":1} puts 2 under 13-OFA and in SPOLU O, 1 under 18-DFA and in
        /// SPOLU D, and 3 in SPOLU. SPOLU always shows a number, even 0.
        /// </summary>
        private static void m_RiadokObjemy(KontrolaVysledok a_res, string a_sObdobie, Dictionary<string, int> a_dic)
        {
            List<string> aRiadok = new List<string>();
            aRiadok.Add(a_sObdobie);
            int iOut = 0;
            int iIn = 0;
            bool bSpoluOVlozene = false;
            foreach (string[] arr in c_aTypy)
            {
                if (arr[2] == "N" && !bSpoluOVlozene)
                {
                    bSpoluOVlozene = true;
                    // At this point iOut holds the sum of all P types, because they all come
                    // before the first N entry.
                    aRiadok.Add(m_Pocet(iOut));
                }
                int iPocet;
                if (!a_dic.TryGetValue(arr[0], out iPocet))
                    iPocet = 0;
                aRiadok.Add(m_Pocet(iPocet));
                if (arr[2] == "P")
                    iOut += iPocet;
                else
                    iIn += iPocet;
            }
            aRiadok.Add(m_Pocet(iIn));
            int iCelkom = iOut + iIn;
            aRiadok.Add(iCelkom.ToString(CultureInfo.InvariantCulture));
            a_res.p_Riadky.Add(aRiadok.ToArray());
        }
        private static string m_Pocet(int a_i)
        {
            return a_i == 0 ? "" : a_i.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// "202403" becomes "2024-03". Any other length, such as a year "2024", is returned
        /// unchanged.
        /// </summary>
        private static string m_ObdobieText(string a_sOb)
        {
            string s = (a_sOb ?? "").Trim();
            if (s.Length != 6)
                return s;
            return s.Substring(0, 4) + "-" + s.Substring(4, 2);
        }
        /// <summary>
        /// Header text only. It checks just the length, so "20240115" shows as "15.01.2024". The
        /// SQL value additionally requires digits.
        /// </summary>
        private string m_ObjemyOd()
        {
            string s = (p_ObjemyOd ?? "").Trim();
            if (s.Length == 8)
                return s.Substring(6, 2) + "." + s.Substring(4, 2) + "." + s.Substring(0, 4);
            return "(nezadané - berú sa 3 roky dozadu)";
        }
        /// <summary>
        /// The returned value is placed into the SQL, so only exactly eight digits pass. Otherwise
        /// it returns 1 January three years before the current year, which in 2025 gives
        /// "20220101".
        /// </summary>
        private string m_ObjemyOdSql()
        {
            string s = (p_ObjemyOd ?? "").Trim();
            if (s.Length == 8)
            {
                bool bDigit = true;
                foreach (char c in s)
                    if (!char.IsDigit(c))
                    {
                        bDigit = false;
                        break;
                    }
                if (bDigit)
                    return s;
            }
            return new DateTime(DateTime.Now.Year - 3, 1, 1).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Returns 0 when the column is missing, NULL or not convertible to int, so a bad row is
        /// counted as zero rather than failing the check.
        /// </summary>
        private static int m_I(IDataReader a_rd, string a_sMeno)
        {
            try
            {
                int iOrd = a_rd.GetOrdinal(a_sMeno);
                return a_rd.IsDBNull(iOrd) ? 0 : Convert.ToInt32(a_rd.GetValue(iOrd), CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0;
            }
        }
        private static string m_S(IDataReader a_rd, string a_sMeno)
        {
            try
            {
                int iOrd = a_rd.GetOrdinal(a_sMeno);
                return a_rd.IsDBNull(iOrd) ? "" : Convert.ToString(a_rd.GetValue(iOrd)).Trim();
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Loads the heartbeat rows the services write about themselves and rates each one. dTo is
        /// the reference time returned with them and is used to measure how long a run has lasted.
        /// </summary>
        public KontrolaVysledok m_Sluzby()
        {
            KontrolaVysledok res = new KontrolaVysledok();
            res.p_Nazov = "Stav služieb";
            res.p_Hlavicka.Add("Číta sa tep, ktorý si služba sama zapisuje (@CALLAZA_FSBEH) — nie stav vo Windows. Zaseknutá služba sa navonok tvári, že beží.");
            res.p_Stlpce.Add(new KontrolaStlpec("Závažnosť"));
            res.p_Stlpce.Add(new KontrolaStlpec("Rola"));
            res.p_Stlpce.Add(new KontrolaStlpec("Stav"));
            res.p_Stlpce.Add(new KontrolaStlpec("Ticho (min)"));
            res.p_Stlpce.Add(new KontrolaStlpec("Čo robí"));
            res.p_Stlpce.Add(new KontrolaStlpec("Stroj"));
            res.p_Stlpce.Add(new KontrolaStlpec("Verzia"));
            res.p_Stlpce.Add(new KontrolaStlpec("Posledný beh"));
            IList<SvcBeh> aBehy;
            DateTime dTo;
            try
            {
                BehRepository repo = new BehRepository(_con, _sql, _sCompanyDb);
                aBehy = repo.m_Nacitaj(out dTo);
            }
            catch (Exception e)
            {
                res.p_Varovania.Add("Stav služieb sa nedá zistiť: " + e.Message);
                res.p_Varovania.Add("Tabuľku @CALLAZA_FSBEH zakladá AddOn (na testy Tools\\B1UP\\SETUP_UDT_FSVC.cs.txt). Keď firma službu nepoužíva, je to v poriadku.");
                return res;
            }
            if (aBehy.Count == 0)
            {
                // The eight cells of this row match the eight columns added above.
                res.p_Riadky.Add(new string[] { "CHYBA", "(žiadna)", "neprihlásila sa", "", "V @CALLAZA_FSBEH nie je ani jeden riadok — žiadna služba sa o sebe nikdy neprihlásila.", "", "", "" });
                return res;
            }
            foreach (SvcBeh b in aBehy)
            {
                // A service counts as stuck after at least 30 minutes, or three intervals if that
                // is longer. An interval of 5 gives 30, and an interval of 20 gives 60.
                int iZaseknutaOd = Math.Max(30, b.p_IntervalMin * 3);
                string sZavaznost = "OK";
                string sStav;
                // The order of the tests decides the severity. For example, a stopped service
                // ("Z") that has been silent beyond the threshold reports an error, because the
                // silence test comes before the stopped test.
                if (string.Equals(b.p_Stav, "X", StringComparison.OrdinalIgnoreCase))
                {
                    sZavaznost = "CHYBA";
                    sStav = "ZASEKNUTÁ — strážca ju ukončil";
                }
                else if (string.Equals(b.p_Stav, "B", StringComparison.OrdinalIgnoreCase) && b.p_BehOd != DateTime.MinValue && (dTo - b.p_BehOd).TotalMinutes > iZaseknutaOd)
                {
                    sZavaznost = "CHYBA";
                    sStav = "VISÍ — beh trvá " + ((int)(dTo - b.p_BehOd).TotalMinutes).ToString() + " min";
                }
                else if (b.p_TichoMinut > iZaseknutaOd)
                {
                    sZavaznost = "CHYBA";
                    sStav = "NEŽIJE — mlčí " + b.p_TichoMinut.ToString() + " min";
                }
                else if (string.Equals(b.p_Stav, "Z", StringComparison.OrdinalIgnoreCase))
                {
                    sZavaznost = "VAROVANIE";
                    sStav = "zastavená";
                }
                else
                    sStav = string.Equals(b.p_Stav, "B", StringComparison.OrdinalIgnoreCase) ? "beží" : "čaká na ďalší beh";
                res.p_Riadky.Add(new string[] {
                    sZavaznost,
                    b.m_Rola(),
                    sStav,
                    b.p_TichoMinut.ToString(CultureInfo.InvariantCulture),
                    b.p_CoRobi.Length > 0 ? b.p_CoRobi : (b.p_Poznamka.Length > 0 ? b.p_Poznamka : ""),
                    b.p_Stroj,
                    b.p_Verzia,
                    b.p_BehDo == DateTime.MinValue ? "(ešte žiadny)" : b.p_BehDo.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture)
                });
            }
            return res;
        }
        public KontrolaVysledok m_Pokusy()
        {
            KontrolaVysledok res = new KontrolaVysledok();
            res.p_Nazov = "Register pokusov";
            res.p_Hlavicka.Add("Doklady, ktoré službe zlyhali (@CALLAZA_FSPOK). Prázdny zoznam je v poriadku — znamená, že nič nezlyháva. Odložený doklad nikam nejde a v logu je pritom ticho.");
            res.p_Stlpce.Add(new KontrolaStlpec("Závažnosť"));
            res.p_Stlpce.Add(new KontrolaStlpec("Operácia"));
            res.p_Stlpce.Add(new KontrolaStlpec("Typ dokladu"));
            res.p_Stlpce.Add(new KontrolaStlpec("DocEntry"));
            res.p_Stlpce.Add(new KontrolaStlpec("Pokusov"));
            res.p_Stlpce.Add(new KontrolaStlpec("Ďalší pokus"));
            res.p_Stlpce.Add(new KontrolaStlpec("Posledná chyba"));
            try
            {
                string sWith = m_Hana() ? "" : " WITH (NOLOCK)";
                string sSql =
                    "SELECT " + (m_Hana() ? "CURRENT_TIMESTAMP" : "GETDATE()") + " AS \"Teraz\", " +
                    "\"U_CALLAZA_OPER\" AS \"Oper\", \"U_CALLAZA_OBJTYP\" AS \"ObjType\", \"U_CALLAZA_DOCENT\" AS \"DocEntry\", " +
                    "\"U_CALLAZA_POKUSOV\" AS \"Pokusov\", \"U_CALLAZA_DALSIAZ\" AS \"DalsiAz\", " +
                    "\"U_CALLAZA_ODLOZ\" AS \"Odlozene\", \"U_CALLAZA_CHYBA\" AS \"Chyba\" " +
                    "FROM " + m_Prefix() + "\"@CALLAZA_FSPOK\"" + sWith + " " +
                    "ORDER BY \"U_CALLAZA_ODLOZ\" DESC, \"U_CALLAZA_POKUSOV\" DESC, \"U_CALLAZA_OPER\", \"U_CALLAZA_DOCENT\"";
                using (IDbCommand cmd = _con.CreateCommand())
                {
                    cmd.CommandText = sSql;
                    cmd.CommandTimeout = 30;
                    using (IDataReader rd = cmd.ExecuteReader())
                        while (rd.Read())
                        {
                            bool bOdlozeny = m_Txt(rd, "Odlozene").Equals("A", StringComparison.OrdinalIgnoreCase);
                            res.p_Riadky.Add(new string[] {
                                bOdlozeny ? "CHYBA" : "VAROVANIE",
                                m_Txt(rd, "Oper"),
                                m_Txt(rd, "ObjType"),
                                m_Txt(rd, "DocEntry"),
                                m_Txt(rd, "Pokusov"),
                                bOdlozeny ? "ODLOŽENÝ — raz za deň" : m_Txt(rd, "DalsiAz"),
                                m_Txt(rd, "Chyba")
                            });
                        }
                }
                // An empty register is reported through the warnings list, even though the header
                // calls it the desired state.
                if (res.p_Riadky.Count == 0)
                    res.p_Varovania.Add("Register je prázdny — žiadny doklad službe nezlyhal. To je stav, aký chceme.");
            }
            catch (Exception e)
            {
                res.p_Varovania.Add("Register pokusov sa nedá prečítať: " + e.Message);
                res.p_Varovania.Add("Tabuľku @CALLAZA_FSPOK zakladá AddOn. Keď firma službu nepoužíva, je to v poriadku.");
            }
            return res;
        }
        /// <summary>
        /// Only the title, header and SQL are set here. No query runs, so p_Stlpce and p_Riadky
        /// stay empty until the caller executes p_Sql.
        /// </summary>
        public KontrolaVysledok m_NaGenerovanie()
        {
            return new KontrolaVysledok
            {
                p_Nazov = "Doklady na generovanie XML",
                p_Hlavicka =
                {
                    "Doklady, ktorým sa pri najbližšom behu vygeneruje XML — ešte ho nemajú.",
                    "Ten istý dotaz, aký používa služba (SelectDocsToSend), zúžený na doklady bez XML.",
                    m_PopisDatumu()
                },
                p_Sql = m_SqlSluzby("SelectDocsToSend", "AND X.\"MaXml\" = 0")
            };
        }
        /// <summary>
        /// Same service query as m_NaGenerovanie, narrowed to documents that already have XML.
        /// </summary>
        public KontrolaVysledok m_NaOdoslanie()
        {
            return new KontrolaVysledok
            {
                p_Nazov = "Doklady na odoslanie",
                p_Hlavicka =
                {
                    "Doklady, ktoré sa pri najbližšom behu odošlú — XML už majú, generovať sa nebude.",
                    "Ten istý dotaz, aký používa služba (SelectDocsToSend), zúžený na doklady s XML.",
                    m_PopisDatumu()
                },
                p_Sql = m_SqlSluzby("SelectDocsToSend", "AND X.\"MaXml\" = 1")
            };
        }
        /// <summary>
        /// Uses SelectDocsForStatus without any extra XML filter.
        /// </summary>
        public KontrolaVysledok m_NaZistenieStavu()
        {
            return new KontrolaVysledok
            {
                p_Nazov = "Doklady na zistenie stavu",
                p_Hlavicka =
                {
                    "Doklady, ktorým sa pri najbližšom behu zisťuje stav — už svoju cestu začali a ešte nedobehli.",
                    "Ten istý dotaz, aký používa služba (SelectDocsForStatus): stav S, Q, P, W alebo A v ECM2.",
                    m_PopisDatumu()
                },
                p_Sql = m_SqlSluzby("SelectDocsForStatus", "")
            };
        }
        /// <summary>
        /// "19000101" is the value m_OdDatumu returns when no usable date is set, so a setting of
        /// exactly 19000101 is also described as the whole history.
        /// </summary>
        private string m_PopisDatumu()
        {
            string s = m_OdDatumu();
            return s == "19000101"
                ? "@CALLAZA_FNAS.U_CALLAZA_DT nie je vyplnené — berie sa celá história."
                : "Len doklady od " + s.Substring(6, 2) + "." + s.Substring(4, 2) + "." + s.Substring(0, 4) + " (@CALLAZA_FNAS.U_CALLAZA_DT).";
        }
        /// <summary>
        /// Fills the same placeholders for the service queries. GenXml and OfPlatba are upper-cased
        /// with single quotes doubled so they can sit inside a SQL string literal, and OfPlatba
        /// defaults to "N". FiltrXml is inserted as given.
        /// </summary>
        private string m_SqlSluzby(string a_sUid, string a_sFiltrXml)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["FirmaDB"] = m_Prefix();
            dic["GenXml"] = (_nas == null ? "" : (_nas.p_GenXml ?? "")).Trim().ToUpperInvariant().Replace("'", "''");
            dic["OfPlatba"] = (_nas == null ? "N" : (_nas.p_OfPlatba ?? "N")).Trim().ToUpperInvariant().Replace("'", "''");
            dic["PartnerDic"] = m_StlpecDic();
            dic["OdDatumu"] = m_OdDatumu();
            dic["FiltrXml"] = a_sFiltrXml ?? "";
            return _sql.m_GetSelect(a_sUid, dic);
        }
        /// <summary>
        /// Accepts the setting only if it has 1 to 40 letters, digits or underscores, and does not
        /// strip prefixes or check that the column exists. "OCRD.VatIdUnCmp" contains a dot and so
        /// falls back to VatIdUnCmp. The result is always quoted and qualified with alias C0.
        /// </summary>
        private string m_StlpecDic()
        {
            string s = _nas == null ? "" : (_nas.p_PartnerDic ?? "").Trim();
            bool bNazov = s.Length > 0 && s.Length <= 40;
            if (bNazov)
                foreach (char c in s)
                    if (!char.IsLetterOrDigit(c) && c != '_')
                    {
                        bNazov = false;
                        break;
                    }
            return "C0.\"" + (bNazov ? s : "VatIdUnCmp") + "\"";
        }
        /// <summary>
        /// Accepts only exactly eight digits. Anything else, including a null setting, gives
        /// "19000101".
        /// </summary>
        private string m_OdDatumu()
        {
            string s = _nas == null ? "" : (_nas.p_DatumOd ?? "").Trim();
            if (s.Length != 8)
                return "19000101";
            foreach (char c in s)
                if (!char.IsDigit(c))
                    return "19000101";
            return s;
        }
        /// <summary>
        /// Like m_S, but formats dates as dd.MM.yyyy HH:mm and converts other values with the
        /// invariant culture.
        /// </summary>
        private static string m_Txt(IDataReader a_rd, string a_sStlpec)
        {
            try
            {
                int iOrd = a_rd.GetOrdinal(a_sStlpec);
                if (a_rd.IsDBNull(iOrd))
                    return "";
                object o = a_rd.GetValue(iOrd);
                if (o is DateTime)
                    return ((DateTime)o).ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
                return Convert.ToString(o, CultureInfo.InvariantCulture).Trim();
            }
            catch
            {
                return "";
            }
        }
        private bool m_JeT() { return string.Equals((p_Rozsah ?? "A").Trim(), "T", StringComparison.OrdinalIgnoreCase); }
        private bool m_JeV() { return string.Equals((p_Vypis ?? "C").Trim(), "V", StringComparison.OrdinalIgnoreCase); }
        private string m_KdeRozsah()
        {
            string sCol = m_Hana() ? "" : " COLLATE DATABASE_DEFAULT";
            return "AND EXISTS (SELECT 1 FROM " + m_Prefix() + "\"@CALLAZA_FXMLIO\" X" + (m_Hana() ? "" : " WITH (NOLOCK)") +
                " WHERE X.\"U_CALLAZA_CARD\"" + sCol + " = C.\"CardCode\"" + sCol + ")";
        }
        /// <summary>
        /// The default order puts rows with any e-counter first, then rows with the highest sum of
        /// all counters, then sorts by name. A custom column has its double quotes removed, is
        /// wrapped in new ones, and is sorted ASC or DESC according to p_ZoradenieZostupne.
        /// </summary>
        private string m_Zoradenie()
        {
            string s = (p_Zoradenie ?? "").Trim().Replace("\"", "");
            if (s.Length == 0)
                return
                    "ORDER BY " +
                    "CASE WHEN (\"eNazov\" + \"eDic\" + \"eIban\" + \"eFak\" + \"eDod\") > 0 THEN 0 ELSE 1 END, " +
                    "(\"eNazov\" + \"eDic\" + \"eIban\" + \"eFak\" + \"eDod\" + \"wIco\" + \"wIcDph\" + \"wMedzera\" + \"wPodm\" + \"wMetoda\" + \"wGln\") DESC, " +
                    "\"Nazov\"";
            return "ORDER BY \"" + s + "\"" + (p_ZoradenieZostupne ? " DESC" : " ASC");
        }
        private static string m_KdeVypis()
        {
            return "AND (\"eNazov\" + \"eDic\" + \"eIban\" + \"eFak\" + \"eDod\" + \"wIco\" + \"wIcDph\" + \"wMedzera\" + \"wPodm\" + \"wMetoda\" + \"wGln\") > 0";
        }
        /// <summary>
        /// Both ] and " are doubled whatever the platform, then the name is wrapped in double
        /// quotes on Hana or brackets elsewhere. "A]b" becomes "[A]]b]".
        /// </summary>
        private string m_Meno(string a_s) { string s = (a_s ?? "").Replace("]", "]]").Replace("\"", "\"\""); return m_Hana() ? "\"" + s + "\"" : "[" + s + "]"; }
        /// <summary>
        /// Single quotes are doubled, and the text is wrapped as 'x' on Hana or as a Unicode N'x'
        /// literal elsewhere. O'Neil becomes N'O''Neil'.
        /// </summary>
        private string m_Lit(string a_s) { string s = (a_s ?? "").Replace("'", "''"); return m_Hana() ? "'" + s + "'" : "N'" + s + "'"; }
        private bool m_Hana() { return _platform == DbPlatform.Hana; }
        /// <summary>
        /// An empty company name yields no prefix. Otherwise "SBO_X" becomes "SBO_X". on Hana or
        /// [SBO_X].dbo. elsewhere, ready to be followed by a quoted table name.
        /// </summary>
        private string m_Prefix()
        {
            if (String.IsNullOrEmpty(_sCompanyDb))
                return "";
            return m_Hana() ? "\"" + _sCompanyDb.Replace("\"", "\"\"") + "\"." : "[" + _sCompanyDb.Replace("]", "]]") + "].dbo.";
        }
        /// <summary>
        /// The DB placeholder for the column lookup. It is the raw name on Hana and bracketed
        /// elsewhere.
        /// </summary>
        private string m_DbHole()
        {
            if (String.IsNullOrEmpty(_sCompanyDb))
                return "";
            return m_Hana() ? _sCompanyDb : "[" + _sCompanyDb.Replace("]", "]]") + "]";
        }
        /// <summary>
        /// Does nothing, so the connection passed in remains the caller's to close.
        /// </summary>
        public void Dispose() { }
    }
}
