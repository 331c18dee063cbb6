/*
 * Runs one diagnostic step per call against the ECM2 register and its ECM3 log through an
 * EcmTracker over a single company. Each public method returns a plain-text report and catches
 * failures instead of throwing. m_Zisti and m_Zaloz remember the last document type and entry,
 * which m_Zmaz uses afterwards to verify deletion. p_ZalozeneActionId records only an entry this
 * instance created and gates deletion. p_PosledneActionId holds the latest found or created
 * ActionID so a following m_Log can use it. m_NajdiBezEcm bypasses the tracker and queries the
 * database directly, so it works only when a connection was passed in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace CALLAZA.EFAKTURY.Lib.Sap
{
    /// <summary>
    /// Diagnostika evidencie ECM2/ECM3 - jedna skúška na jedno stlačenie:
    ///   \u2022 m_Zisti      \u2013 len číta stav záznamu
    ///   \u2022 m_Zaloz      \u2013 založí záznam ECM2, ak ešte neexistuje
    ///   \u2022 m_Log        \u2013 zapíše poznámku do ECM3
    ///   \u2022 m_Zmaz       \u2013 zmaže len záznam, ktorý založila táto skúška,
    ///                   a overí, či naozaj zmizol
    /// ECM2 typ dokladu = DocumentAR.
    /// </summary>
    public class EcmSkuska
    {
        /// <summary>
        /// Performs every ECM2 and ECM3 read and write in this class, bound to the company given to
        /// the constructor.
        /// </summary>
        private readonly EcmTracker _tracker;
        private readonly string _sCompanyDb;
        private readonly string _sProtokol;
        /// <summary>
        /// Set together with _sPoslednyObjType by m_Zisti and m_Zaloz. m_Zmaz reads both to look
        /// the document up again after deleting.
        /// </summary>
        private int _iPoslednyDocEntry;
        private readonly IDbConnection _con;
        /// <summary>
        /// Non-zero only after m_Zaloz created a new entry and the tracker returned it. Reset to 0
        /// once m_Zmaz confirms that entry is gone.
        /// </summary>
        public int p_ZalozeneActionId { get; private set; }
        /// <summary>ActionID posledného záznamu (založený ALEBO už existujúci), aby sa dalo
        /// rovno pokračovať krokom Log.</summary>
        public int p_PosledneActionId { get; private set; }
        /// <summary>
        /// Without a connection, every step except m_NajdiBezEcm still works; that method then only
        /// reports that search is unavailable.
        /// </summary>
        public EcmSkuska(SAPbobsCOM.Company a_company, string a_sCompanyDb, string a_sProtokol)
            : this(a_company, a_sCompanyDb, a_sProtokol, null) { }

        /// <summary>
        /// Stays empty until m_Zisti or m_Zaloz runs. m_Zmaz cannot reach its lookup before that,
        /// because p_ZalozeneActionId is still 0.
        /// </summary>
        private string _sPoslednyObjType = "";

        public EcmSkuska(SAPbobsCOM.Company a_company, string a_sCompanyDb, string a_sProtokol, IDbConnection a_con)
        {
            // Only the company is required. A null database name becomes empty, which makes m_Tab
            // emit unqualified table names.
            if (a_company == null) { throw new ArgumentNullException("a_company"); }
            _tracker = new EcmTracker(new SingleCompanyProvider(a_company));
            _sCompanyDb = a_sCompanyDb ?? "";
            // A null or empty protocol falls back to "L". That value is then used for every lookup
            // by document.
            _sProtokol = String.IsNullOrEmpty(a_sProtokol) ? "L" : a_sProtokol;
            _con = a_con;
        }

        /// <summary>Doklady daného typu, ktoré ešte nemajú záznam v ECM2. Len číta.</summary>
        public string m_NajdiBezEcm(string a_sObjType)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("DOKLADY BEZ ZAZNAMU V ECM2");
            sb.AppendLine("  typ       : " + a_sObjType);
            sb.AppendLine();

            // The direct query needs the optional connection, so without one the report ends here.
            if (_con == null)
            {
                sb.AppendLine("  Nemam pripojenie na databazu - hladanie nie je k dispozicii.");
                return sb.ToString();
            }

            string sTabulka;
            // The trimmed object type must be a key of c_dicHlavicka, which supplies the header
            // table. Any other type returns a hint and no query runs.
            if (!c_dicHlavicka.TryGetValue((a_sObjType ?? "").Trim(), out sTabulka))
            {
                sb.AppendLine("  Typ dokladu " + a_sObjType + " neviem - skus 13, 14 alebo 203.");
                return sb.ToString();
            }

            try
            {
                // Lists up to 15 header rows, newest DocEntry first, for which no ECM2 row has the
                // same SrcObjType and a SrcObjAbs equal to the DocEntry. The type inserted into
                // the SQL is the trimmed string that just matched a dictionary key.
                string sSql =
                              @"SELECT TOP 15 T0.""DocEntry"", T0.""DocNum"", T0.""DocDate"", T0.""CardCode"" "
                            + " FROM " + m_Tab(sTabulka) + @" T0 WITH (NOLOCK) "
                            + @"WHERE NOT EXISTS (SELECT 1 FROM " + m_Tab("ECM2") + @" E WITH (NOLOCK) "
                            + @"                   WHERE E.""SrcObjType"" = '" + a_sObjType.Trim() + @"' "
                            + @"                     AND E.""SrcObjAbs"" = T0.""DocEntry"") "
                            + "ORDER BY T0.\"DocEntry\" DESC";

                using (IDbCommand cmd = _con.CreateCommand())
                {
                    cmd.CommandText = sSql;
                    // Allows the NOT EXISTS scan up to 60 seconds before the command fails into
                    // the catch below.
                    cmd.CommandTimeout = 60;
                    using (IDataReader rd = cmd.ExecuteReader())
                    {
                        int iPocet = 0;
                        while (rd.Read())
                        {
                            // The column header is written only once a first row arrives, so an
                            // empty result shows just the explanation below.
                            if (iPocet == 0)
                            {
                                sb.AppendLine("  DocEntry    DocNum       datum       partner");
                            }
                            // Fixed pad widths of 12, 13 and 12 keep the columns aligned under the
                            // header line.
                            sb.AppendLine("  " + m_S(rd, 0).PadRight(12) + m_S(rd, 1).PadRight(13)
                                         + m_Datum(rd, 2).PadRight(12) + m_S(rd, 3));
                            iPocet++;
                        }
                        if (iPocet == 0)
                        {
                            sb.AppendLine("  Ziadny taky doklad - vsetky maju zaznam.");
                            sb.AppendLine();
                            sb.AppendLine("  Potom sa zalozenie da vyskusat len na novom doklade,");
                            sb.AppendLine("  ktory v SAP dostane generovanie 'nerelevantne'.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A query failure becomes part of the returned text; the method never throws.
                m_Chyba(sb, "Hladanie dokladu", ex);
            }
            return sb.ToString();
        }

        /// <summary>Názov tabuľky s DB kvalifikátorom ([DB]..[tabulka]), ak je databáza zadaná.</summary>
        private string m_Tab(string a_sMeno)
        {
            // Example: database "SBO]X" gives [SBO]]X]..[ECM2], with the closing bracket doubled
            // so it stays inside the bracketed name. An empty database name gives "ECM2" in double
            // quotes.
            return String.IsNullOrEmpty(_sCompanyDb)
                ? "\"" + a_sMeno + "\""
                : "[" + _sCompanyDb.Replace("]", "]]") + "]..[" + a_sMeno + "]";
        }

        private static string m_S(IDataReader a_rd, int a_i)
        {
            // NULL becomes an empty string; any other value is converted to text and trimmed.
            return a_rd.IsDBNull(a_i) ? "" : Convert.ToString(a_rd.GetValue(a_i)).Trim();
        }

        private static string m_Datum(IDataReader a_rd, int a_i)
        {
            // A NULL date prints empty; a value that cannot be converted to DateTime falls back to
            // its raw text instead of failing the row.
            if (a_rd.IsDBNull(a_i)) { return ""; }
            try
            {
                DateTime d = Convert.ToDateTime(a_rd.GetValue(a_i));
                return d.ToString("dd.MM.yyyy");
            }
            catch { return m_S(a_rd, a_i); }
        }

        public string m_Zisti(string a_sObjType, int a_iDocEntry)
        {
            StringBuilder sb = new StringBuilder();
            // Remembered before the lookup so m_Zmaz can verify against this document even if the
            // lookup below fails.
            _sPoslednyObjType = a_sObjType;
            _iPoslednyDocEntry = a_iDocEntry;
            sb.AppendLine("ZISTENIE STAVU");
            sb.AppendLine("  databaza  : " + _sCompanyDb);
            sb.AppendLine("  protokol  : " + _sProtokol);
            sb.AppendLine("  doklad    : " + a_sObjType + " / " + a_iDocEntry.ToString());
            sb.AppendLine();

            try
            {
                // The record is found by database, protocol, object type and DocEntry, not by
                // ActionID.
                EDocEntry e = _tracker.m_FindByDocument(_sCompanyDb, _sProtokol, a_sObjType, a_iDocEntry);
                if (e == null)
                {
                    // Cleared so callers reading p_PosledneActionId do not pick up the ActionID of
                    // a previously checked document.
                    p_PosledneActionId = 0;
                    sb.AppendLine("  ECM2      : ZAZNAM NEEXISTUJE");
                    sb.AppendLine();
                    sb.AppendLine("  To je stav, v ktorom skoncime pri U_CALLAZA_GENXML = 'Y',");
                    sb.AppendLine("  lebo EDS nebezal. Tlacidlom nizsie sa da skusit, ci");
                    sb.AppendLine("  si ho vieme zalozit sami.");
                    return sb.ToString();
                }

                p_PosledneActionId = e.p_ActionId;
                sb.AppendLine("  ECM2      : ActionID " + e.p_ActionId.ToString());
                sb.AppendLine("  typ       : " + e.p_Type.ToString());
                sb.AppendLine("  stav      : " + e.p_Status.ToString());
                sb.AppendLine("  generov.  : " + e.p_GenerationType.ToString());
                sb.AppendLine("  IsRemoved : " + (e.p_IsRemoved ? "Y" : "N") + "    IsCanceled: " + (e.p_IsCanceled ? "Y" : "N"));
                sb.AppendLine("  sprava    : " + e.p_Message);
                sb.AppendLine("  ObjectID  : " + e.p_ObjectId);
                sb.AppendLine("  AssignedID: " + e.p_AssignedId);
                sb.AppendLine();

                // Each of these helpers catches its own errors, so a failing ECM3 or UDF read
                // leaves the ECM2 details above intact.
                m_PridajLogy(sb, e.p_ActionId);
                m_PridajUdf(sb, e.p_ActionId);
            }
            catch (Exception ex)
            {
                m_Chyba(sb, "Citanie evidencie", ex);
            }
            return sb.ToString();
        }

        public string m_Zaloz(string a_sObjType, int a_iDocEntry)
        {
            StringBuilder sb = new StringBuilder();
            // Remembered so m_Zmaz can later confirm that the entry created for this document has
            // disappeared.
            _sPoslednyObjType = a_sObjType;
            _iPoslednyDocEntry = a_iDocEntry;
            sb.AppendLine("ZALOZENIE ZAZNAMU ECM2");
            sb.AppendLine("  doklad    : " + a_sObjType + " / " + a_iDocEntry.ToString());
            sb.AppendLine();

            try
            {
                // Checking first prevents a second record for the same document. An existing
                // record's ActionID goes only into p_PosledneActionId, so m_Zmaz will refuse to
                // delete it.
                EDocEntry existujuci = _tracker.m_FindByDocument(_sCompanyDb, _sProtokol, a_sObjType, a_iDocEntry);
                if (existujuci != null)
                {
                    p_PosledneActionId = existujuci.p_ActionId;
                    sb.AppendLine("  ZAZNAM UZ EXISTUJE - ActionID " + existujuci.p_ActionId.ToString() + ", nic sa nezakladalo.");
                    return sb.ToString();
                }

                // The test record is of type DocumentAR, with status New and generation
                // NotRelevant, and points at the given source type and DocEntry.
                EDocEntry novy = new EDocEntry();
                novy.p_Protocol = _sProtokol;
                novy.p_Type = EDocEntryType.DocumentAR;
                novy.p_SourceType = a_sObjType;
                novy.p_SourceObject = a_iDocEntry;
                novy.p_Status = EDocStatus.New;
                novy.p_GenerationType = EDocGenerationType.NotRelevant;
                novy.p_Message = "jalmeDex - skuska zapisu do evidencie";

                EDocEntry z = _tracker.m_CreateEntry(_sCompanyDb, novy);
                // If the tracker returns null, both IDs become 0, the report shows "?", and m_Zmaz
                // will refuse any deletion.
                p_ZalozeneActionId = z != null ? z.p_ActionId : 0;
                p_PosledneActionId = p_ZalozeneActionId;

                sb.AppendLine("  PRESLO. ActionID " + p_ZalozeneActionId.ToString());
                sb.AppendLine("  stav      : " + (z != null ? z.p_Status.ToString() : "?"));
                sb.AppendLine("  generov.  : " + (z != null ? z.p_GenerationType.ToString() : "?"));
                sb.AppendLine();
                sb.AppendLine("  Zaznam zostava v databaze, kym ho nezmazes tlacidlom nizsie.");
            }
            catch (Exception ex)
            {
                m_Chyba(sb, "Zalozenie zaznamu", ex);
            }
            return sb.ToString();
        }

        public string m_Log(int a_iActionId, string a_sText)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("ZAPIS DO ECM3");
            sb.AppendLine("  ActionID  : " + a_iActionId.ToString());
            sb.AppendLine();

            try
            {
                // Adds a Note entry, using a default text when none is given. The ActionID is not
                // checked here; the tracker decides whether it is valid.
                _tracker.m_AddLog(_sCompanyDb, a_iActionId, EDocLogType.Note,
                    a_sText ?? "jalmeDex - skuska", "");
                sb.AppendLine("  PRESLO.");
                sb.AppendLine();
                // Re-reads the log afterwards so the report shows whether the new row actually
                // appears.
                m_PridajLogy(sb, a_iActionId);
            }
            catch (Exception ex)
            {
                m_Chyba(sb, "Zapis do ECM3", ex);
            }
            return sb.ToString();
        }

        public string m_Zmaz(int a_iActionId)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("ZMAZANIE ZAZNAMU ECM2");
            sb.AppendLine("  ActionID  : " + a_iActionId.ToString());
            sb.AppendLine();

            // Deletes only the ActionID this instance created. Example: after m_Zaloz yields
            // ActionID 40, m_Zmaz(40) proceeds, while m_Zmaz(39) is refused. So is a repeat
            // m_Zmaz(40) after a confirmed delete, because p_ZalozeneActionId is then 0.
            if (a_iActionId != p_ZalozeneActionId || p_ZalozeneActionId == 0)
            {
                sb.AppendLine("  NEROBIM NIC. Tento zaznam nezalozila skuska, takze");
                sb.AppendLine("  nie je co upratovat - a evidencia dokladu, ktory uz");
                sb.AppendLine("  niekam odisiel, sa nemaze.");
                return sb.ToString();
            }

            try
            {
                _tracker.m_DeleteEntry(_sCompanyDb, a_iActionId);

                // overenie, či záznam naozaj zmizol
                EDocEntry po = _tracker.m_FindByDocument(_sCompanyDb, _sProtokol, _sPoslednyObjType, _iPoslednyDocEntry);
                // The deletion counts only if the lookup by remembered document finds nothing.
                // Clearing both IDs then makes a repeated m_Zmaz do nothing.
                if (po == null)
                {
                    if (p_ZalozeneActionId == a_iActionId) { p_ZalozeneActionId = 0; }
                    if (p_PosledneActionId == a_iActionId) { p_PosledneActionId = 0; }
                    sb.AppendLine("  PRESLO - zaznam je prec.");
                }
                else
                {
                    // The flags are printed because the record can still be found after a delete
                    // call that reported success.
                    sb.AppendLine("  Sluzba vratila OK, ale ZAZNAM TAM STALE JE - ActionID " + po.p_ActionId.ToString());
                    sb.AppendLine("  IsRemoved : " + (po.p_IsRemoved ? "Y" : "N") + "    IsCanceled: " + (po.p_IsCanceled ? "Y" : "N"));
                    sb.AppendLine();
                    sb.AppendLine("  Cize DeleteEcmAction cez DI-API zaznam NEODSTRANI.");
                }
            }
            catch (Exception ex)
            {
                m_Chyba(sb, "Zmazanie zaznamu", ex);
            }
            return sb.ToString();
        }

        private void m_PridajLogy(StringBuilder a_sb, int a_iActionId)
        {
            try
            {
                // Any read error is written into the report as one line, so the caller's report
                // continues.
                IList<EDocLog> lst = _tracker.m_GetLogs(_sCompanyDb, a_iActionId);
                a_sb.AppendLine("  ECM3      : " + lst.Count.ToString() + " zaznamov");
                foreach (EDocLog l in lst)
                {
                    a_sb.AppendLine("    " + l.p_LogId.ToString() + "  " + l.p_Type.ToString()
                        + "  " + l.p_LogDate.ToString("dd.MM.yyyy") + "  " + l.p_Message);
                }
            }
            catch (Exception ex)
            {
                a_sb.AppendLine("  ECM3      : nedalo sa precitat - " + ex.Message);
            }
        }

        private void m_PridajUdf(StringBuilder a_sb, int a_iActionId)
        {
            try
            {
                // Lists the user-defined field names the tracker reports for this ActionID, with
                // the same error handling as the log listing.
                IList<string> lst = _tracker.m_GetUserFieldNames(_sCompanyDb, a_iActionId);
                a_sb.AppendLine("  UDF na ECM2: " + lst.Count.ToString());
                foreach (string s in lst)
                {
                    a_sb.AppendLine("    " + s);
                }
            }
            catch (Exception ex)
            {
                a_sb.AppendLine("  UDF na ECM2: nedalo sa precitat - " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the full exception text, including inner exceptions and stack trace, beneath the
        /// name of the failed step.
        /// </summary>
        private static void m_Chyba(StringBuilder a_sb, string a_sKrok, Exception a_ex)
        {
            a_sb.AppendLine("  NEPRESLO - " + a_sKrok);
            a_sb.AppendLine();
            a_sb.AppendLine(a_ex.ToString());
        }
		/// <summary>
		/// Maps each object type accepted by m_NajdiBezEcm to its header table, for example "13" to
		/// OINV. Types not listed here cannot be searched.
		/// </summary>
		private static readonly Dictionary<string, string> c_dicHlavicka =
            new Dictionary<string, string>
            {
                { "13",  "OINV" },
                { "14",  "ORIN" },
                { "203", "ODPI" },
                { "165", "OCSI" },
                { "166", "OCSV" }
            };
    }
}
