/*
 * Resolves the values that document-generation rules ask for, all for one document: SAP fields,
 * SQL results, conditions, value conversions and formats. A null result means the value could not
 * be determined, and failures become entries in p_Warnings instead of exceptions. SAP tables are
 * read once per document and kept in _dicTabulky. The logical names ODOC/DOCn are first mapped to
 * real tables through DocumentContext. All rule SQL has its tokens substituted by a lazily created
 * EfmTokeny, which receives the current p_Doplnky on every call. Conversions are cached in
 * _dicPrevody by group and value, so each pair hits the database at most once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Efm;

namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>
    /// Hodnoty pre pravidla: pole SAP, SQL, podmienka, prevod a format.
    /// null znamena "nezistene".
    /// </summary>
    public interface IValueResolver
    {
        /// <summary>
        /// Returns true when the rule's condition holds. An empty condition counts as true.
        /// </summary>
        bool m_EvaluateCondition(string a_sCondition);

        /// <summary>True, ked ma tabulka jeden riadok na kazdy riadok dokladu.</summary>
        bool m_JeRiadkova(string a_sSapTable);

        /// <summary>Cislo riadku -> zoznam [meno, hodnota].</summary>
        IDictionary<string, IList<string[]>> m_GetSqlRiadkyViac(string a_sSql);

        /// <summary>Cislo riadku -> hodnota.</summary>
        IDictionary<string, string> m_GetSqlRiadky(string a_sSql);

        /// <summary>Cislo riadku -> hodnota pola.</summary>
        IDictionary<string, string> m_GetSapFieldRiadky(string a_sSapTable, string a_sSapField);

        /// <summary>
        /// Maps a value through a named conversion group and returns the input when no mapping
        /// exists.
        /// </summary>
        string m_Preved(string a_sPrevodnik, string a_sHodnota);

        /// <summary>
        /// Applies a .NET date or number mask and leaves values that do not fit unchanged.
        /// </summary>
        string m_Format(string a_sHodnota, string a_sFormat);

        /// <summary>
        /// Single value of a field, taken from the first row of the table.
        /// </summary>
        string m_GetSapField(string a_sSapTable, string a_sSapField);

        /// <summary>
        /// Scalar result of a rule SQL as text, or null.
        /// </summary>
        string m_GetSqlValue(string a_sSql);
    }

    /// <summary>
    /// Hodnoty pravidiel z databazy pre jeden doklad.
    ///
    /// <para>Polia SAP sa citaju z tabuliek dokladu podla <see cref="DocumentContext"/>:
    /// ODOC / DOCn su logicke mena hlavicky a riadkov (napr. pri faktúre OINV a INV1).
    /// Tabulka sa nacita raz a pri dalsom poli sa berie z pamate.</para>
    ///
    /// <para>SQL z pravidiel ide cez <see cref="EfmTokeny"/> ({H}, {L}, {SRC1L}, {DocEntry}, {S}, {NL},
    /// {D:...} a prepinace z <see cref="p_Doplnky"/>).</para>
    ///
    /// <para>Riadok dokladu v XML (cbc:ID riadku) je VisOrder + 1 z riadkovej tabulky.</para>
    /// </summary>
    public class SqlValueResolver : IValueResolver
    {
        /// <summary>Skupina prevodu sa hlada v @CALLAZA_FPREV cez tento select.</summary>
        private const string c_sSelectPrevod = "SelectPrevod";
        /// <summary>
        /// Command timeout in seconds, applied to every query this class runs.
        /// </summary>
        private const int c_iTimeout = 60;

        private readonly IDbConnection _con;
        private readonly SqlSourceProvider _sql;
        private readonly DocumentContext _doc;
        private readonly string _sDb;
        /// <summary>
        /// Accumulated warnings without duplicates, exposed through p_Warnings.
        /// </summary>
        private readonly List<string> _lstVarovania = new List<string>();

        // Nacitane tabulky: skutocne meno -> riadky (stlpec -> hodnota).
        private readonly Dictionary<string, List<Dictionary<string, object>>> _dicTabulky =
            new Dictionary<string, List<Dictionary<string, object>>>(StringComparer.OrdinalIgnoreCase);
        // Prevody: skupina + hodnota -> vysledok.
        private readonly Dictionary<string, string> _dicPrevody = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// Created on the first substitution and reused for the whole document.
        /// </summary>
        private EfmTokeny _tokeny;

        /// <summary>
        /// Connection, select provider and document context are required. A null database name is
        /// stored as empty.
        /// </summary>
        public SqlValueResolver(IDbConnection a_con, SqlSourceProvider a_sql, DocumentContext a_doc, string a_sDbName)
        {
            if (a_con == null) { throw new ArgumentNullException("a_con"); }
            if (a_sql == null) { throw new ArgumentNullException("a_sql"); }
            if (a_doc == null) { throw new ArgumentNullException("a_doc"); }
            _con = a_con;
            _sql = a_sql;
            _doc = a_doc;
            _sDb = a_sDbName ?? "";
        }

        /// <summary>Dalsie tokeny {kluc} do SQL pravidiel (prepinace @CALLAZA_FNAS).</summary>
        public IDictionary<string, string> p_Doplnky { get; set; }

        /// <summary>Varovania zo zistovania hodnot; kazde len raz.</summary>
        public IList<string> p_Warnings
        {
            // Returns the live list, so warnings added later show up to earlier callers too.
            get { return _lstVarovania; }
        }

        /// <summary>
        /// Textovy literal pre SQL skladane nahradou: N'...' so zdvojenymi apostrofmi.
        /// null sa berie ako prazdny text.
        /// </summary>
        public static string m_Q(string a_s)
        {
            // For example, O'Neil becomes N'O''Neil'.
            return "N'" + (a_s ?? "").Replace("'", "''") + "'";
        }

        /// <summary>
        /// Prepinace @CALLAZA_FNAS ako tokeny SQL - rovnake hodnoty, ake dostava generator XML:
        /// EF100R a EF0JC su pri prazdnom nastaveni Y.
        /// </summary>
        public static IDictionary<string, string> m_Prepinace(string a_sEf0Jc, string a_sEf100R, string a_sEfZak, string a_sEfSns)
        {
            // Keys are case-insensitive, so {ef100r} and {EF100R} resolve the same way.
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // EF100R and EF0JC default to Y when blank. EFZAK and EFSNS are only trimmed and may
            // stay empty.
            dic["EF100R"] = m_AnoKedPrazdne(a_sEf100R);
            dic["EF0JC"] = m_AnoKedPrazdne(a_sEf0Jc);
            dic["EFZAK"] = (a_sEfZak ?? "").Trim();
            dic["EFSNS"] = (a_sEfSns ?? "").Trim();
            return dic;
        }

        private static string m_AnoKedPrazdne(string a_s)
        {
            string s = (a_s ?? "").Trim();
            return s.Length == 0 ? "Y" : s;
        }

        #region Podmienka a SQL

        /// <summary>
        /// Podmienka pravidla: SELECT, ktory vrati hodnotu, alebo SQL vyraz typu boolean.
        /// Pravda je neprazdna hodnota okrem 0, N a false. Chyba v podmienke = nesplnena.
        /// </summary>
        public bool m_EvaluateCondition(string a_sCondition)
        {
            string s = (a_sCondition ?? "").Trim();
            if (s.Length == 0)
            {
                return true;
            }

            // Tokens are substituted first. The SELECT check looks at the original text, which
            // begins the same way.
            string sSql = m_Dosad(s);
            if (!s.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
            {
                // A bare expression such as "A = 1" is wrapped in a CASE that yields 1 or 0. HANA
                // needs FROM DUMMY for a select without a table.
                sSql = "SELECT CASE WHEN (" + sSql + ") THEN 1 ELSE 0 END" + (m_Hana() ? " FROM DUMMY" : "");
            }

            try
            {
                object o = m_Skalar(sSql);
                // No row or a NULL result comes back as null, which counts as false.
                return m_JePravda(o);
            }
            catch (Exception e)
            {
                // A failing condition is reported and the rule is skipped instead of stopping the
                // whole document.
                m_Varuj("Podmienku '" + m_Skrat(s) + "' sa nepodarilo vyhodnotiť (pravidlo sa neuplatní): " + e.Message);
                return false;
            }
        }

        public string m_GetSqlValue(string a_sSql)
        {
            // Blank SQL returns null without a warning.
            if (string.IsNullOrEmpty(a_sSql) || a_sSql.Trim().Length == 0)
            {
                return null;
            }
            try
            {
                object o = m_Skalar(m_Dosad(a_sSql));
                // The first column of the first row, converted through m_Text. No row or NULL
                // gives null.
                return m_Text(o);
            }
            catch (Exception e)
            {
                m_Varuj("SQL '" + m_Skrat(a_sSql) + "' zlyhalo: " + e.Message);
                return null;
            }
        }

        /// <summary>SQL vracia [cislo riadku, hodnota]; opakovany riadok sa berie prvy.</summary>
        public IDictionary<string, string> m_GetSqlRiadky(string a_sSql)
        {
            if (string.IsNullOrEmpty(a_sSql) || a_sSql.Trim().Length == 0)
            {
                return null;
            }
            // Keys are line numbers as text, compared exactly, so "1" and "01" are different
            // lines.
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.Ordinal);
            try
            {
                using (IDbCommand cmd = _con.CreateCommand())
                {
                    cmd.CommandText = m_Dosad(a_sSql);
                    cmd.CommandTimeout = c_iTimeout;
                    using (IDataReader rd = cmd.ExecuteReader())
                    {
                        // Fewer than two columns cannot give both a line number and a value, so
                        // the whole result is discarded.
                        if (rd.FieldCount < 2)
                        {
                            m_Varuj("Riadkové SQL '" + m_Skrat(a_sSql) + "' musí vrátiť 2 stĺpce: číslo riadku a hodnotu.");
                            return null;
                        }
                        while (rd.Read())
                        {
                            string sKluc = m_Text(rd.IsDBNull(0) ? null : rd.GetValue(0));
                            // Rows without a line number are skipped. When a line number repeats,
                            // only its first row counts.
                            if (string.IsNullOrEmpty(sKluc) || dic.ContainsKey(sKluc))
                            {
                                continue;
                            }
                            // A NULL value becomes empty text, so the line is still present.
                            dic[sKluc] = m_Text(rd.IsDBNull(1) ? null : rd.GetValue(1)) ?? "";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_Varuj("Riadkové SQL '" + m_Skrat(a_sSql) + "' zlyhalo: " + e.Message);
                return null;
            }
            return dic;
        }

        /// <summary>SQL vracia [cislo riadku, meno, hodnota]; riadok moze mat viac dvojic.</summary>
        public IDictionary<string, IList<string[]>> m_GetSqlRiadkyViac(string a_sSql)
        {
            if (string.IsNullOrEmpty(a_sSql) || a_sSql.Trim().Length == 0)
            {
                return null;
            }
            Dictionary<string, IList<string[]>> dic = new Dictionary<string, IList<string[]>>(StringComparer.Ordinal);
            try
            {
                using (IDbCommand cmd = _con.CreateCommand())
                {
                    cmd.CommandText = m_Dosad(a_sSql);
                    cmd.CommandTimeout = c_iTimeout;
                    using (IDataReader rd = cmd.ExecuteReader())
                    {
                        // At least three columns are needed: line, name and value.
                        if (rd.FieldCount < 3)
                        {
                            m_Varuj("SQL vlastností '" + m_Skrat(a_sSql) + "' musí vrátiť 3 stĺpce: číslo riadku, meno a hodnotu.");
                            return null;
                        }
                        while (rd.Read())
                        {
                            string sKluc = m_Text(rd.IsDBNull(0) ? null : rd.GetValue(0));
                            string sMeno = m_Text(rd.IsDBNull(1) ? null : rd.GetValue(1));
                            // A row needs both a line number and a name. Several rows for the same
                            // line are all kept in the order they were read.
                            if (string.IsNullOrEmpty(sKluc) || string.IsNullOrEmpty(sMeno))
                            {
                                continue;
                            }
                            IList<string[]> lst;
                            if (!dic.TryGetValue(sKluc, out lst))
                            {
                                lst = new List<string[]>();
                                dic[sKluc] = lst;
                            }
                            // A NULL value is stored as empty text, so the name-value pair is
                            // still kept.
                            lst.Add(new string[] { sMeno, m_Text(rd.IsDBNull(2) ? null : rd.GetValue(2)) ?? "" });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_Varuj("SQL vlastností '" + m_Skrat(a_sSql) + "' zlyhalo: " + e.Message);
                return null;
            }
            return dic;
        }

        private string m_Dosad(string a_sSql)
        {
            // Substitution needs the document type and entry from the context, and the platform,
            // because tokens may differ on HANA.
            if (_tokeny == null)
            {
                _tokeny = new EfmTokeny(_con, _doc.p_ObjType, _doc.p_DocEntry, m_Hana(), _sDb);
            }
            // Reassigned on every call, so a change to p_Doplnky after the first query still
            // applies to the next one.
            _tokeny.p_Doplnky = p_Doplnky;
            return _tokeny.m_Dosad(a_sSql);
        }

        private object m_Skalar(string a_sSql)
        {
            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                cmd.CommandTimeout = c_iTimeout;
                using (IDataReader rd = cmd.ExecuteReader())
                {
                    // Ziadny riadok aj NULL su "nezistene".
                    if (!rd.Read() || rd.FieldCount == 0 || rd.IsDBNull(0))
                    {
                        // Callers turn null into "not determined" or false.
                        return null;
                    }
                    return rd.GetValue(0);
                }
            }
        }

        private static bool m_JePravda(object a_o)
        {
            if (a_o == null || a_o == DBNull.Value)
            {
                return false;
            }
            // A boolean column is used directly. Any other value is judged by its text form.
            if (a_o is bool)
            {
                return (bool)a_o;
            }
            string s = (m_Text(a_o) ?? "").Trim();
            if (s.Length == 0)
            {
                return false;
            }
            decimal d;
            // Numbers are true when they are not zero, so "0.00" is false and "2" is true.
            if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d))
            {
                return d != 0m;
            }
            string u = s.ToUpperInvariant();
            // Of the texts that are not numbers, only N, NO and FALSE count as false, in any
            // letter case. "Y" or "A" is true.
            return u != "N" && u != "NO" && u != "FALSE";
        }

        #endregion

        #region Polia SAP

        public bool m_JeRiadkova(string a_sSapTable)
        {
            // A name counts as a line table only when it resolves to the document's first line
            // table. "DOC1" and the real name both match, but other line tables do not.
            string sTab = m_Realna(a_sSapTable);
            string sRiadky = _doc.m_LineTable(1);
            return sTab.Length > 0 && sRiadky != null && string.Equals(sTab, sRiadky, StringComparison.OrdinalIgnoreCase);
        }

        public string m_GetSapField(string a_sSapTable, string a_sSapField)
        {
            // A blank field name is rejected before any table is loaded.
            string sPole = (a_sSapField ?? "").Trim();
            if (sPole.Length == 0)
            {
                return null;
            }
            List<Dictionary<string, object>> lst = m_Tabulka(a_sSapTable);
            if (lst == null || lst.Count == 0)
            {
                return null;
            }
            object o;
            // Column lookup ignores case because m_Citaj builds each row with a case-insensitive
            // dictionary. Only the first row is consulted.
            if (!lst[0].TryGetValue(sPole, out o))
            {
                m_Varuj("Tabuľka " + m_Realna(a_sSapTable) + " nemá stĺpec " + sPole + ".");
                return null;
            }
            return m_Text(o);
        }

        public IDictionary<string, string> m_GetSapFieldRiadky(string a_sSapTable, string a_sSapField)
        {
            string sPole = (a_sSapField ?? "").Trim();
            if (sPole.Length == 0)
            {
                return null;
            }
            List<Dictionary<string, object>> lst = m_Tabulka(a_sSapTable);
            // A table that could not be read gives null. A table with no rows gives an empty
            // dictionary.
            if (lst == null)
            {
                return null;
            }
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (Dictionary<string, object> r in lst)
            {
                object o;
                // One missing column invalidates the whole result, not just the current row.
                if (!r.TryGetValue(sPole, out o))
                {
                    m_Varuj("Tabuľka " + m_Realna(a_sSapTable) + " nemá stĺpec " + sPole + ".");
                    return null;
                }
                // Rows with no usable line number, and any later row with the same number, are
                // skipped.
                string sKluc = m_CisloRiadku(r);
                if (sKluc == null || dic.ContainsKey(sKluc))
                {
                    continue;
                }
                // NULL v riadku je prazdna hodnota, nie chybajuci riadok.
                dic[sKluc] = m_Text(o) ?? "";
            }
            return dic;
        }

        /// <summary>Cislo riadku v XML: VisOrder + 1, bez neho LineNum + 1.</summary>
        private static string m_CisloRiadku(Dictionary<string, object> a_r)
        {
            object o;
            // VisOrder is preferred. LineNum is used only when VisOrder is absent or NULL.
            if (!a_r.TryGetValue("VisOrder", out o) || o == null || o == DBNull.Value)
            {
                if (!a_r.TryGetValue("LineNum", out o) || o == null || o == DBNull.Value)
                {
                    return null;
                }
            }
            try
            {
                // Line numbers start at one in the output, so VisOrder 0 becomes "1". A value that
                // cannot be converted gives null and the row is skipped.
                return (Convert.ToInt64(o, CultureInfo.InvariantCulture) + 1).ToString(CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Logicke meno ODOC / DOCn na skutocnu tabulku dokladu; ine meno ostava.</summary>
        private string m_Realna(string a_sTab)
        {
            // Matching ignores case. "odoc" maps to the header table.
            string s = (a_sTab ?? "").Trim();
            string u = s.ToUpperInvariant();
            if (u == "ODOC")
            {
                return _doc.m_DocTable() ?? "";
            }
            int n;
            // "DOC2" maps to line table 2. "DOC" alone or "DOCX" is kept as a literal table name.
            // NumberStyles.None allows digits only, with no sign or spaces.
            if (u.StartsWith("DOC", StringComparison.Ordinal) && u.Length > 3
                && int.TryParse(u.Substring(3), NumberStyles.None, CultureInfo.InvariantCulture, out n))
            {
                // An unknown line table gives empty text, which m_Tabulka reports as a table that
                // cannot be determined.
                return _doc.m_LineTable(n) ?? "";
            }
            return s;
        }

        /// <summary>Riadky tabulky pre doklad; null, ked sa tabulka pre doklad citat nevie alebo zlyhala.</summary>
        private List<Dictionary<string, object>> m_Tabulka(string a_sTab)
        {
            // The cache key is the real table name, so "ODOC" and the real header name share one
            // entry.
            string sTab = m_Realna(a_sTab);
            if (sTab.Length == 0)
            {
                m_Varuj("Tabuľka '" + (a_sTab ?? "") + "' sa pre typ dokladu " + (_doc.p_ObjType ?? "?") + " nedá určiť.");
                return null;
            }
            List<Dictionary<string, object>> lst;
            // A null stored after an earlier failure is also returned from here, so the failure is
            // not retried.
            if (_dicTabulky.TryGetValue(sTab, out lst))
            {
                return lst;
            }

            lst = null;
            try
            {
                // m_Citaj returns null for unsupported tables after warning, and that null is
                // cached too.
                lst = m_Citaj(sTab);
            }
            catch (Exception e)
            {
                m_Varuj("Tabuľku " + sTab + " sa nepodarilo prečítať: " + e.Message);
            }
            // Aj neuspech sa pamata, aby sa ta ista chyba neopakovala pri kazdom poli.
            _dicTabulky[sTab] = lst;
            return lst;
        }

        private List<Dictionary<string, object>> m_Citaj(string a_sTab)
        {
            // Parameter names depend on the platform, because providers mark parameters
            // differently.
            DbPlatform platform = DbTovaren.m_Platforma(_con);
            string pDoc = DbTovaren.m_NazovParametra(platform, "DocEntry");
            string pKarta = DbTovaren.m_NazovParametra(platform, "CardCode");
            string sHlavicka = _doc.m_DocTable();
            string sRiadky = _doc.m_LineTable(1);
            string sPredpona = DocumentContext.m_Prefix(_doc.p_ObjType);
            string u = a_sTab.ToUpperInvariant();

            string sKde;
            bool bDoc = false;
            bool bKarta = false;
            // Header table: exactly the one row for this DocEntry.
            if (sHlavicka != null && u == sHlavicka.ToUpperInvariant())
            {
                sKde = " WHERE T0." + m_C("DocEntry") + " = " + pDoc;
                bDoc = true;
            }
            else if (sPredpona != null && u.StartsWith(sPredpona, StringComparison.Ordinal) && u.Length > sPredpona.Length
                && m_LenCislice(u.Substring(sPredpona.Length)))
            {
                // Any table named with the document prefix followed by digits is treated as a line
                // table of the document. Only the first line table is sorted by LineNum.
                sKde = " WHERE T0." + m_C("DocEntry") + " = " + pDoc;
                if (sRiadky != null && u == sRiadky.ToUpperInvariant())
                {
                    sKde += " ORDER BY T0." + m_C("LineNum");
                }
                bDoc = true;
            }
            else if (u == "OCRD" || u == "CRD1" || u == "OCPR")
            {
                // Business partner tables are filtered by the document's CardCode. Addresses come
                // sorted so the first row is stable.
                sKde = " WHERE T0." + m_C("CardCode") + " = " + pKarta + (u == "CRD1" ? " ORDER BY T0." + m_C("Address") : "");
                bKarta = true;
            }
            else if (u == "OADM" || u == "ADM1" || u == "OPYM")
            {
                // Firma a sposoby uhrady sa citaju bez filtra, plati prvy riadok.
                sKde = "";
            }
            else if ((u == "OVTG" || u == "VTG1") && sRiadky != null)
            {
                // Danove skupiny pouzite na riadkoch dokladu.
                sKde = " WHERE T0." + m_C("Code") + " IN (SELECT L." + m_C("VatGroup") + " FROM " + m_T(sRiadky)
                    + " L WHERE L." + m_C("DocEntry") + " = " + pDoc + ") ORDER BY T0." + m_C("Code");
                // The VAT query uses DocEntry inside the subquery, so the DocEntry parameter must
                // be bound.
                bDoc = true;
            }
            else
            {
                // Any other table is refused with a warning and null.
                m_Varuj("Tabuľka " + a_sTab + " sa k dokladu vyhľadať nevie (podporované sú tabuľky dokladu, OCRD, CRD1, OCPR, OADM, ADM1, OPYM, OVTG, VTG1).");
                return null;
            }

            List<Dictionary<string, object>> lst = new List<Dictionary<string, object>>();
            using (IDbCommand cmd = _con.CreateCommand())
            {
                // The table name is written into the SQL text. Only DocEntry and CardCode are
                // passed as parameters.
                cmd.CommandText = "SELECT T0.* FROM " + m_T(a_sTab) + " T0" + sKde;
                cmd.CommandTimeout = c_iTimeout;
                // Parameters are bound only for the filters that use them, so OADM-style queries
                // carry none.
                if (bDoc) { DbTovaren.m_Parameter(cmd, "DocEntry", _doc.p_DocEntry); }
                // A missing CardCode is bound as empty text, which in SQL matches only rows whose
                // code is empty.
                if (bKarta) { DbTovaren.m_Parameter(cmd, "CardCode", _doc.p_CardCode ?? ""); }
                using (IDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        Dictionary<string, object> r = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < rd.FieldCount; i++)
                        {
                            // DBNull is stored as null, which m_Text later reports as no value.
                            r[rd.GetName(i)] = rd.IsDBNull(i) ? null : rd.GetValue(i);
                        }
                        lst.Add(r);
                    }
                }
            }
            return lst;
        }

        private static bool m_LenCislice(string a_s)
        {
            foreach (char c in a_s)
            {
                if (c < '0' || c > '9') { return false; }
            }
            // An empty suffix is not a number, so a bare prefix is not a line table.
            return a_s.Length > 0;
        }

        private string m_T(string a_sTab)
        {
            return SqlSourceProvider.m_Objekt(_sql.p_Platform, _sDb, a_sTab);
        }

        private string m_C(string a_sStlpec)
        {
            // Column names are quoted with double quotes on HANA and with square brackets
            // otherwise.
            return m_Hana() ? "\"" + a_sStlpec + "\"" : "[" + a_sStlpec + "]";
        }

        private bool m_Hana()
        {
            return _sql.p_Platform == DbPlatform.Hana;
        }

        #endregion

        #region Prevod a format

        /// <summary>
        /// Prevod hodnoty cez skupinu @CALLAZA_FPREV (select SelectPrevod).
        /// Bez zaznamu ostava hodnota nezmenena.
        /// </summary>
        public string m_Preved(string a_sPrevodnik, string a_sHodnota)
        {
            // A blank group or a null value is returned unchanged without a query.
            string sSkupina = (a_sPrevodnik ?? "").Trim();
            if (sSkupina.Length == 0 || a_sHodnota == null)
            {
                return a_sHodnota;
            }
            string sZdroj = a_sHodnota.Trim();
            string sKluc = sSkupina + "\u0001" + sZdroj;
            string sVysl;
            if (_dicPrevody.TryGetValue(sKluc, out sVysl))
            {
                return sVysl;
            }

            // Falls back to the original, untrimmed value. The trimmed form is used only for the
            // lookup.
            sVysl = a_sHodnota;
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // Apostrophes are doubled because these values are substituted into the select's
                // text, not bound as parameters.
                dic["Skupina"] = sSkupina.Replace("'", "''");
                dic["Zdroj"] = sZdroj.Replace("'", "''");
                dic["CardCode"] = (_doc.p_CardCode ?? "").Replace("'", "''");
                dic["GroupCode"] = (_doc.p_GroupCode ?? "").Replace("'", "''");
                dic["DIC"] = (_doc.p_Dic ?? "").Replace("'", "''");
                using (IDbCommand cmd = _con.CreateCommand())
                {
                    cmd.CommandText = _sql.m_GetSelect(c_sSelectPrevod, dic);
                    cmd.CommandTimeout = c_iTimeout;
                    object o = cmd.ExecuteScalar();
                    if (o != null && o != DBNull.Value)
                    {
                        // A result that is blank after trimming counts as no mapping, and the
                        // original value is kept.
                        string s = Convert.ToString(o, CultureInfo.InvariantCulture).Trim();
                        if (s.Length > 0)
                        {
                            sVysl = s;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_Varuj("Prevod '" + sSkupina + "' sa nepodarilo prečítať, hodnota ostáva bez prevodu: " + e.Message);
            }
            // The result is cached even after a failure, so the same warning does not lead to
            // repeated queries.
            _dicPrevody[sKluc] = sVysl;
            return sVysl;
        }

        /// <summary>
        /// Format hodnoty podla .NET masky: s y, M alebo d ako datum (napr. yyyy-MM-dd),
        /// inak ako cislo (napr. 0.00). Hodnota, na ktoru maska nesedi, ostava.
        /// </summary>
        public string m_Format(string a_sHodnota, string a_sFormat)
        {
            // A null value, or a blank or missing mask, passes through unchanged.
            if (a_sHodnota == null || string.IsNullOrEmpty(a_sFormat) || a_sFormat.Trim().Length == 0)
            {
                return a_sHodnota;
            }
            string sMaska = a_sFormat.Trim();
            string sHodnota = a_sHodnota.Trim();
            try
            {
                // The match is case-sensitive on y, M and d. A mask such as "0.00" is treated as
                // numeric, while "yyyy-MM-dd" is treated as a date.
                if (sMaska.IndexOfAny(new char[] { 'y', 'M', 'd' }) >= 0)
                {
                    DateTime dt;
                    // Only the exact input layouts in i_asDatumy are accepted. Any other date text
                    // is returned as it came.
                    if (DateTime.TryParseExact(sHodnota, i_asDatumy, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    {
                        return dt.ToString(sMaska, CultureInfo.InvariantCulture);
                    }
                    return a_sHodnota;
                }

                decimal d;
                if (decimal.TryParse(sHodnota, NumberStyles.Number, CultureInfo.InvariantCulture, out d))
                {
                    // For example, "12.5" with mask "0.00" gives "12.50". Text that is not a
                    // number is returned unchanged.
                    return d.ToString(sMaska, CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException e)
            {
                // Only a FormatException from the mask is caught. The value is then returned
                // unchanged.
                m_Varuj("Formát '" + sMaska + "' sa nedá použiť: " + e.Message);
            }
            return a_sHodnota;
        }

        /// <summary>
        /// Input layouts accepted for date formatting. They include the yyyy-MM-dd and
        /// yyyy-MM-ddTHH:mm:ss forms that m_Text produces.
        /// </summary>
        private static readonly string[] i_asDatumy =
        {
            "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss", "yyyyMMdd", "dd.MM.yyyy"
        };

        #endregion

        /// <summary>Hodnota z databazy ako text pre XML: datum yyyy-MM-dd, cislo s bodkou bez zbytocnych nul.</summary>
        private static string m_Text(object a_o)
        {
            if (a_o == null || a_o == DBNull.Value)
            {
                return null;
            }
            if (a_o is DateTime)
            {
                DateTime dt = (DateTime)a_o;
                // Midnight values are written as a date only, and any other time is kept as a full
                // timestamp.
                return dt.TimeOfDay == TimeSpan.Zero
                    ? dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                    : dt.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            }
            if (a_o is decimal)
            {
                // Trailing zeros are dropped, so 12.3400 gives "12.34" and 5.00 gives "5". At most
                // ten decimals are kept.
                return ((decimal)a_o).ToString("0.##########", CultureInfo.InvariantCulture);
            }
            if (a_o is double)
            {
                return ((double)a_o).ToString("0.##########", CultureInfo.InvariantCulture);
            }
            if (a_o is float)
            {
                return ((float)a_o).ToString("0.######", CultureInfo.InvariantCulture);
            }
            // Any other type goes through invariant conversion and is trimmed.
            return Convert.ToString(a_o, CultureInfo.InvariantCulture).Trim();
        }

        private void m_Varuj(string a_s)
        {
            // Identical texts are recorded once, even when the same problem is hit for every field
            // or line.
            if (!_lstVarovania.Contains(a_s))
            {
                _lstVarovania.Add(a_s);
            }
        }

        private static string m_Skrat(string a_s)
        {
            string s = (a_s ?? "").Replace("\r", " ").Replace("\n", " ").Trim();
            // Line breaks become spaces and long text is cut to 80 characters plus an ellipsis, so
            // warnings stay on one line.
            return s.Length > 80 ? s.Substring(0, 80) + "…" : s;
        }
    }
}
