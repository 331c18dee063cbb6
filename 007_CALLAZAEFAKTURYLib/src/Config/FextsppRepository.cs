/*
 * Loads override rule sets and their lines for one document from the database through named SQL
 * templates. m_FillKeys reads the document's header keys into the DocumentContext, and m_Load
 * calls it when p_CardCode is still null. m_Load then puts those keys, each quoted by
 * SqlValueResolver.m_Q, and today's date into the SelectRuleSets template, and turns each returned
 * row into an OverrideRuleSet. m_LoadLines fetches the lines of all loaded sets in one
 * SelectRuleLines query and attaches each line to its set by set id. Short text codes from the
 * database are mapped to enums, and a null or unknown code falls to a default member. The class
 * never opens or closes the connection, so callers must pass one that is ready for commands.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Xml;

namespace CALLAZA.EFAKTURY.Lib.Config
{
    /// <summary>
    /// Nacitanie sad pravidiel a ich riadkov zo SQL (SelectRuleSets + SelectRuleLines).
    /// </summary>
    public class FextsppRepository
    {
        private readonly IDbConnection _con;
        private readonly SqlSourceProvider _sql;
        /// <summary>
        /// Database name handed to every template under the key DB and used by m_Table to qualify
        /// the header table.
        /// </summary>
        private readonly string _sDbName;

        /// <summary>
        /// The connection and SQL source are required, but a null database name is accepted and
        /// stored as an empty string.
        /// </summary>
        public FextsppRepository(IDbConnection a_con, SqlSourceProvider a_sql, string a_sDbName)
        {
            if (a_con == null)
            {
                throw new ArgumentNullException("a_con");
            }
            if (a_sql == null)
            {
                throw new ArgumentNullException("a_sql");
            }
            _con = a_con;
            _sql = a_sql;
            _sDbName = a_sDbName ?? "";
        }

        /// <summary>
        /// Doplni do kontextu kluce dokladu (odberatel, skupina, cislo dokladu, DIC, IC DPH, endpoint).
        /// </summary>
        public void m_FillKeys(DocumentContext a_doc)
        {
            if (a_doc == null)
            {
                throw new ArgumentNullException("a_doc");
            }
            // m_DocTable maps the document's object type to its header table; null means the type
            // is unknown, and without a table no query can be built.
            string sTab = a_doc.m_DocTable();
            if (sTab == null)
            {
                throw new InvalidOperationException("Pre ObjType '" + a_doc.p_ObjType + "' nie je znama hlavickova tabulka.");
            }
            Dictionary<string, string> dicRep = new Dictionary<string, string>();
            // The table name is qualified for the current platform and database before it goes
            // into the template.
            dicRep["DocTable"] = m_Table(sTab);
            // Invariant culture keeps the entry number free of culture-specific digit grouping
            // when it is substituted into SQL.
            dicRep["DocEntry"] = a_doc.p_DocEntry.ToString(CultureInfo.InvariantCulture);
            dicRep["DB"] = _sDbName;
            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = _sql.m_GetSelect("SelectDocKeys", dicRep);
                cmd.CommandTimeout = 30;
                using (IDataReader rd = cmd.ExecuteReader())
                {
                    // Only the first row is read. A document that cannot be found is treated as an
                    // error instead of being left with empty keys.
                    if (!rd.Read())
                    {
                        throw new InvalidOperationException("Doklad " + a_doc.p_ObjType + "/" + a_doc.p_DocEntry + " sa nenasiel.");
                    }
                    // CardCode, ShipToCode, DIC, ICDPH and Endpoint must exist as columns, because
                    // m_Str throws otherwise. CardName and GroupCode may be missing from the
                    // result and then become empty.
                    a_doc.p_CardCode = m_Str(rd, "CardCode");
                    a_doc.p_CardName = m_StrVolitelny(rd, "CardName");
                    a_doc.p_GroupCode = m_StrVolitelny(rd, "GroupCode");
                    a_doc.p_DocNum = m_DocNum(rd);
                    a_doc.p_ShipToCode = m_Str(rd, "ShipToCode");
                    a_doc.p_Dic = m_Str(rd, "DIC");
                    a_doc.p_IcDph = m_Str(rd, "ICDPH");
                    a_doc.p_Endpoint = m_Str(rd, "Endpoint");
                    // Returning inside the using blocks still disposes the reader and the command.
                    return;
                }
            }
        }

        /// <summary>
        /// Returns DocNum as an int. The result is 0 when the value is NULL, when the column is
        /// absent, or when conversion fails, because every exception is caught.
        /// </summary>
        private static int m_DocNum(IDataReader a_rd)
        {
            try
            {
                int i = a_rd.GetOrdinal("DocNum");
                if (a_rd.IsDBNull(i))
                {
                    return 0;
                }
                return Convert.ToInt32(a_rd.GetValue(i), CultureInfo.InvariantCulture);
            }
            catch
            {
                // Dopyt ho nemusi mat.
                return 0;
            }
        }

        /// <summary>
        /// Returns the sets matched by SelectRuleSets for this document, each with its lines, or an
        /// empty list when no set matches.
        /// </summary>
        public IList<OverrideRuleSet> m_Load(DocumentContext a_doc)
        {
            if (a_doc == null)
            {
                throw new ArgumentNullException("a_doc");
            }
            // A null p_CardCode is the sign that keys were not yet filled. An empty string counts
            // as filled, so m_FillKeys is not run again.
            if (a_doc.p_CardCode == null)
            {
                m_FillKeys(a_doc);
            }
            List<OverrideRuleSet> lst = new List<OverrideRuleSet>();
            Dictionary<string, string> dicRep = new Dictionary<string, string>();
            dicRep["DB"] = _sDbName;
            // Every document value passes through SqlValueResolver.m_Q before substitution, while
            // DB is inserted as it is.
            dicRep["ObjType"] = SqlValueResolver.m_Q(a_doc.p_ObjType);
            dicRep["Epost"] = SqlValueResolver.m_Q(a_doc.p_Postman);
            dicRep["CardCode"] = SqlValueResolver.m_Q(a_doc.p_CardCode);
            dicRep["DIC"] = SqlValueResolver.m_Q(a_doc.p_Dic);
            dicRep["ICDPH"] = SqlValueResolver.m_Q(a_doc.p_IcDph);
            dicRep["Endpoint"] = SqlValueResolver.m_Q(a_doc.p_Endpoint);
            dicRep["GroupCode"] = SqlValueResolver.m_Q(a_doc.p_GroupCode);
            // Today's local date in invariant eight-digit year, month, day form.
            dicRep["Datum"] = SqlValueResolver.m_Q(DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = _sql.m_GetSelect("SelectRuleSets", dicRep);
                cmd.CommandTimeout = 30;
                using (IDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        OverrideRuleSet set = new OverrideRuleSet();
                        set.p_Id = m_Int(rd, "Id");
                        set.p_Code = m_Str(rd, "Kod");
                        set.p_Name = m_Str(rd, "Nazov");
                        set.p_KeyType = m_KeyType(m_Str(rd, "KlucTyp"));
                        set.p_Key = m_Str(rd, "Kluc");
                        set.p_ObjType = m_Str(rd, "ObjTyp");
                        set.p_Format = m_Str(rd, "Format");
                        set.p_Postman = m_Str(rd, "Epost");
                        set.p_Priority = m_Int(rd, "Priorita");
                        set.p_Version = m_Int(rd, "Verzia");
                        // Every loaded set is marked active, and no active column is read here.
                        set.p_Active = true;
                        // True when the column holds A or Y in any case, with surrounding spaces
                        // ignored; any other text or NULL gives false.
                        set.p_AttachPdf = Prepinac.m_Ano(m_Str(rd, "Pdf"));
                        set.p_PdfLayout = m_Str(rd, "PdfLay");
                        set.p_Attachments = m_Str(rd, "Prilohy");
                        set.p_MaxMb = m_Int(rd, "MaxMb");
                        set.p_Note = m_Str(rd, "Pozn");
                        lst.Add(set);
                    }
                }
            }
            // With no sets, the lines query is skipped, which also avoids building it with an
            // empty SetIds list.
            if (lst.Count == 0)
            {
                return lst;
            }
            m_LoadLines(lst);
            return lst;
        }

        /// <summary>
        /// Builds an id lookup and a comma-separated id list; for example, sets with ids 4, 7 and
        /// 12 give SetIds "4,7,12". One query then loads the lines of all sets. If two sets share
        /// an id, the lookup keeps the later one.
        /// </summary>
        private void m_LoadLines(List<OverrideRuleSet> a_lstSets)
        {
            Dictionary<int, OverrideRuleSet> dic = new Dictionary<int, OverrideRuleSet>();
            List<string> lstIds = new List<string>();
            foreach (OverrideRuleSet set in a_lstSets)
            {
                dic[set.p_Id] = set;
                lstIds.Add(set.p_Id.ToString(CultureInfo.InvariantCulture));
            }
            Dictionary<string, string> dicRep = new Dictionary<string, string>();
            dicRep["DB"] = _sDbName;
            dicRep["SetIds"] = string.Join(",", lstIds.ToArray());
            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = _sql.m_GetSelect("SelectRuleLines", dicRep);
                cmd.CommandTimeout = 30;
                using (IDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        int iSetId = m_Int(rd, "SetId");
                        OverrideRuleSet set;
                        // Rows whose SetId matches no loaded set are skipped.
                        if (!dic.TryGetValue(iSetId, out set))
                        {
                            continue;
                        }
                        OverrideRule pr = new OverrideRule();
                        pr.p_Id = m_Int(rd, "Id");
                        pr.p_SetId = iSetId;
                        pr.p_Order = m_Int(rd, "Poradie");
                        pr.p_Action = m_Action(m_Str(rd, "Akcia"));
                        pr.p_Target = m_Str(rd, "Ciel");
                        pr.p_Occurrence = m_Str(rd, "Vyskyt");
                        pr.p_SequenceIndex = m_Int(rd, "SeqIdx");
                        pr.p_AttributeName = m_Str(rd, "Atribut");
                        pr.p_Source = m_Source(m_Str(rd, "Zdroj"));
                        pr.p_Value = m_Str(rd, "Hodnota");
                        pr.p_SapTable = m_Str(rd, "SapTab");
                        pr.p_SapField = m_Str(rd, "SapPole");
                        pr.p_Format = m_Str(rd, "Format");
                        pr.p_MimeType = m_Str(rd, "Mime");
                        pr.p_Condition = m_Str(rd, "Podmienka");
                        pr.p_Overwrite = Prepinac.m_Ano(m_Str(rd, "Prepis"));
                        pr.p_Prevodnik = m_StrVolitelny(rd, "Prevodnik");
                        pr.p_Active = true;
                        // The description combines the set code and the line order; code ABC and
                        // order 3 give "sada ABC, riadok 3".
                        pr.p_Popis = "sada " + set.p_Code + ", riadok " + pr.p_Order;
                        // Lines are appended in the order the reader returns them. They are not
                        // sorted by p_Order here.
                        set.p_Rules.Add(pr);
                    }
                }
            }
        }

        /// <summary>
        /// Null is read as "*", which, like any unlisted code, gives All. Codes are trimmed and
        /// compared in upper case, so " c " gives CardCode.
        /// </summary>
        private static RuleKeyType m_KeyType(string a_s)
        {
            switch ((a_s ?? "*").Trim().ToUpperInvariant())
            {
                case "C": return RuleKeyType.CardCode;
                case "V": return RuleKeyType.VatId;
                case "I": return RuleKeyType.CompanyId;
                case "E": return RuleKeyType.Endpoint;
                case "G": return RuleKeyType.Group;
                case "L": return RuleKeyType.List;
                default: return RuleKeyType.All;
            }
        }

        /// <summary>
        /// Null or any unlisted text gives Set. Matching is exact after trimming, so "PROPS" maps
        /// to Props and not to Prop.
        /// </summary>
        private static OverrideAction m_Action(string a_s)
        {
            switch ((a_s ?? "SET").Trim().ToUpperInvariant())
            {
                case "ADD": return OverrideAction.Add;
                case "DEL": return OverrideAction.Delete;
                case "ATTR": return OverrideAction.Attribute;
                case "FRAG": return OverrideAction.Fragment;
                case "PROP": return OverrideAction.Prop;
                case "PROPS": return OverrideAction.Props;
                case "ATT": return OverrideAction.Attachment;
                case "APP": return OverrideAction.Append;
                default: return OverrideAction.Set;
            }
        }

        /// <summary>
        /// Null or any unlisted code gives Constant, and "x" in lower case gives XmlValue.
        /// </summary>
        private static ValueSource m_Source(string a_s)
        {
            switch ((a_s ?? "C").Trim().ToUpperInvariant())
            {
                case "F": return ValueSource.SapField;
                case "S": return ValueSource.Sql;
                case "R": return ValueSource.SqlRiadky;
                case "X": return ValueSource.XmlValue;
                case "P": return ValueSource.FilePath;
                case "A": return ValueSource.Attachment;
                default: return ValueSource.Constant;
            }
        }

        /// <summary>
        /// GetOrdinal throws when the column is absent. NULL becomes an empty string, and any other
        /// value is converted to text and trimmed.
        /// </summary>
        private static string m_Str(IDataReader a_rd, string a_sName)
        {
            int iOrd = a_rd.GetOrdinal(a_sName);
            return a_rd.IsDBNull(iOrd) ? "" : Convert.ToString(a_rd.GetValue(iOrd)).Trim();
        }

        /// <summary>
        /// Same as m_Str, but any exception, including a missing column, gives an empty string.
        /// </summary>
        private static string m_StrVolitelny(IDataReader a_rd, string a_sName)
        {
            try
            {
                return m_Str(a_rd, a_sName);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// NULL, or a value whose text is not a plain integer, gives 0. For example, "42" gives 42,
        /// while text with a fractional part or one that overflows int gives 0.
        /// </summary>
        private static int m_Int(IDataReader a_rd, string a_sName)
        {
            int iOrd = a_rd.GetOrdinal(a_sName);
            if (a_rd.IsDBNull(iOrd))
            {
                return 0;
            }
            int i;
            return int.TryParse(Convert.ToString(a_rd.GetValue(iOrd)), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
        }

        /// <summary>
        /// Delegates to SqlSourceProvider.m_Objekt with the platform, the stored database name and
        /// the bare table name.
        /// </summary>
        private string m_Table(string a_sName)
        {
            return SqlSourceProvider.m_Objekt(_sql.p_Platform, _sDbName, a_sName);
        }
    }
}
