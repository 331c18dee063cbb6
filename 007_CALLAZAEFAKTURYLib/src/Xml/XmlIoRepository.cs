/*
 * Logs XML messages in three tables and reads them back: a header table, the table used by
 * m_InsertPrilohy, and a line table. Each statement is built by filling named placeholders in a
 * template from SqlSourceProvider.m_GetSelect. The values are SQL literal text made by m_Q, m_N,
 * m_D and m_QCode, and table names are quoted per platform by m_T. m_Insert writes the header row
 * and returns its Code, and every other method is keyed by that Code. On Hana, codes are fetched
 * by m_DalsiKod before inserting, and the header code is kept in _sPoslednyKod so
 * m_InsertReturningCode can return it. Stored XML depends on p_ObsahRezim, loses embedded base64
 * content, and is dropped when longer than i_iMaxObsah.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;

using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>
    /// One instance holds one connection and the per-instance state _sPoslednyKod. Inserts on Hana
    /// depend on m_DalsiKod and m_InsertReturningCode running back to back on the same instance.
    /// </summary>
    public class XmlIoRepository
    {
        /// <summary>
        /// Character limit used by m_Trim. Content longer than this is not shortened: it is
        /// replaced by NULL and the Oriez flag becomes Y.
        /// </summary>
        public const int i_iMaxObsah = 400000;
        /// <summary>
        /// Header table. It is always passed through m_T before use, and its name is the one
        /// compared in m_DalsiKod to decide whether _sPoslednyKod is updated.
        /// </summary>
        private const string i_sTable = "@CALLAZA_FXMLIO";
        /// <summary>
        /// Table written by m_InsertPrilohy, one row per name in its list.
        /// </summary>
        private const string i_sTablePril = "@CALLAZA_FXMLIO1";
        /// <summary>
        /// Line table used by m_RozoberRiadky, m_Riadky, m_UlozRiadok, m_UlozZalohu, m_PocetRiadkov
        /// and, as TabRiad, m_SetPocty.
        /// </summary>
        private const string i_sTableRiad = "@CALLAZA_FXMLIO2";

        private readonly IDbConnection _con;
        private readonly DbPlatform _platform;
        private readonly string _sDbName;
        private readonly SqlSourceProvider _sql;

        /// <summary>
        /// Mode read trimmed and upper-cased. N stores no content. Z stores content only when there
        /// are changes. A and Z also store the incoming XML when there are changes. Any other
        /// value, including the default V, stores only the outgoing XML.
        /// </summary>
        public string p_ObsahRezim { get; set; }
        /// <summary>
        /// When true, m_Insert acts as mode N and stores no XML. m_SetObsah ignores this flag and
        /// uses only p_ObsahRezim.
        /// </summary>
        public bool p_ObsahAzPoOdoslani { get; set; }

        /// <summary>
        /// Code most recently fetched by m_DalsiKod for the header table. It is read back only by
        /// m_InsertReturningCode on Hana.
        /// </summary>
        private string _sPoslednyKod = "";

        /// <summary>
        /// Connection and SQL provider are required. A null database name becomes "", which makes
        /// m_T emit an unqualified table name. The content mode starts as V.
        /// </summary>
        public XmlIoRepository(IDbConnection a_con, SqlSourceProvider a_sql, DbPlatform a_platform, string a_sDbName)
        {
            if (a_con == null) { throw new ArgumentNullException("a_con"); }
            if (a_sql == null) { throw new ArgumentNullException("a_sql"); }
            _con = a_con;
            _sql = a_sql;
            _platform = a_platform;
            _sDbName = a_sDbName ?? "";
            p_ObsahRezim = "V";
        }


        /// <summary>
        /// Base placeholder set for header-table statements. Statements for the other two tables
        /// build their own dictionary with their own Tab value.
        /// </summary>
        private Dictionary<string, string> m_Dic()
        {
            return new Dictionary<string, string> { { "Tab", m_T(i_sTable) } };
        }

        /// <summary>
        /// Builds the header row, stores the returned Code into a_rec.p_Code and also returns it.
        /// Example: mode Z with p_PocetZmien 0 gives bObsahAkcie false, so both XML values are NULL
        /// and Oriez is V.
        /// </summary>
        public string m_Insert(XmlIoRecord a_rec)
        {
            if (a_rec == null) { throw new ArgumentNullException("a_rec"); }

            bool bOriez = false;
            bool bZmeny = a_rec.p_PocetZmien > 0;
            string sRezim = p_ObsahAzPoOdoslani ? "N" : (p_ObsahRezim ?? "V").Trim().ToUpperInvariant();
            bool bBezPriloh = false;
            bool bObsahAkcie = sRezim != "N" && (sRezim != "Z" || bZmeny);
            bool bObsahIn = bObsahAkcie && (sRezim == "A" || sRezim == "Z") && bZmeny;
            bool bObsahOut = bObsahAkcie;
            // Base64 is stripped before the size check, so a message that is large only because of
            // embedded documents can still fit under i_iMaxObsah. Both sides share the two flags,
            // so either side can set them.
            string sIn = bObsahIn ? m_BezPriloh(a_rec.p_XmlIn, ref bBezPriloh) : null;
            string sOut = bObsahOut ? m_BezPriloh(a_rec.p_XmlOut, ref bBezPriloh) : null;
            sIn = bObsahIn ? m_Trim(sIn, ref bOriez) : null;
            sOut = bObsahOut ? m_Trim(sOut, ref bOriez) : null;

            // Size is taken from the full outgoing XML before stripping, in UTF-8 bytes rounded up
            // to whole KB, and only when the caller gave no positive value. Example: 1025 bytes
            // gives (1025 + 1023) / 1024 = 2.
            if (a_rec.p_VystupKb <= 0 && !string.IsNullOrEmpty(a_rec.p_XmlOut))
            {
                long lBajty = Encoding.UTF8.GetByteCount(a_rec.p_XmlOut);
                a_rec.p_VystupKb = (int)((lBajty + 1023) / 1024);
            }

            DateTime dtNow = DateTime.Now;

            // A blank name falls back to ObjType and DocEntry joined by a slash, for example
            // ObjType X and DocEntry 57 give X/57. A longer name is cut to 100 characters.
            string sNazov = (a_rec.p_Nazov ?? "").Trim();
            if (sNazov.Length == 0)
            {
                sNazov = a_rec.p_ObjType + "/" + a_rec.p_DocEntry.ToString(CultureInfo.InvariantCulture);
            }
            else if (sNazov.Length > 100)
            {
                sNazov = sNazov.Substring(0, 100);
            }

            // Every value is turned into literal SQL text here. m_Q renders a null string as NULL,
            // so content left out by the mode is written as NULL, not as an empty string.
            Dictionary<string, string> dic = m_Dic();
            dic.Add("NameLit", m_Q(sNazov));
            dic.Add("SmerLit", m_Q(a_rec.p_Smer));
            dic.Add("ObjTypLit", m_Q(a_rec.p_ObjType));
            dic.Add("DocEntLit", m_N(a_rec.p_DocEntry));
            dic.Add("DocNumLit", m_N(a_rec.p_DocNum));
            dic.Add("CardLit", m_Q(a_rec.p_CardCode));
            dic.Add("EpostLit", m_Q(a_rec.p_Postman));
            dic.Add("DatumLit", m_D(dtNow));
            dic.Add("StavLit", m_Q(a_rec.p_Stav));
            dic.Add("ChybaLit", m_Q(a_rec.p_Chyba));
            dic.Add("VstupLit", m_Q(a_rec.p_PathIn));
            dic.Add("VystupLit", m_Q(a_rec.p_PathOut));
            dic.Add("XmlInLit", m_Q(sIn));
            dic.Add("XmlOutLit", m_Q(sOut));
            dic.Add("OriezLit", m_Q(m_Oriez(bOriez, bObsahAkcie, bBezPriloh)));
            dic.Add("SadyLit", m_Q(a_rec.p_Sady));
            dic.Add("ZmienLit", m_N(a_rec.p_PocetZmien));
            dic.Add("ZmenyLit", m_Q(a_rec.p_Zmeny));
            dic.Add("VarovLit", m_Q(a_rec.p_Varovania));
            dic.Add("PrilohLit", m_N(a_rec.p_PocetPriloh));
            dic.Add("PrilMbLit", m_N(a_rec.p_PrilohyKb));
            dic.Add("VelKbLit", m_N(a_rec.p_VystupKb));
            // On Hana the Code is fetched before the insert and supplied as CodeLit. The same call
            // records it in _sPoslednyKod for m_InsertReturningCode.
            if (_platform == DbPlatform.Hana)
            {
                dic.Add("CodeLit", m_DalsiKod());
            }

            // The filled InsertXmlIo text is then wrapped into the InsertXmlIoSCode template by
            // m_InsertReturningCode.
            string sSql = _sql.m_GetSelect("InsertXmlIo", dic);
            a_rec.p_Code = m_InsertReturningCode(sSql);
            return a_rec.p_Code;
        }

        /// <summary>
        /// Ulozi zoznam priloh do @CALLAZA_FXMLIO1.
        /// Vracia "" ak sa zapisali vsetky, inak vysvetlenie chyby.
        /// </summary>
        public string m_InsertPrilohy(string a_sCode, IList<string> a_lstNazvy, IList<string> a_lstObsah,
                                      IList<bool> a_lstOdoslane, bool a_bAjObsah)
        {
            // An empty Code or an empty name list writes nothing and reports success as "".
            if (string.IsNullOrEmpty(a_sCode)) { return ""; }
            if (a_lstNazvy == null || a_lstNazvy.Count == 0) { return ""; }

            int iZapisane = 0;
            for (int i = 0; i < a_lstNazvy.Count; i++)
            {
                string sNazov = a_lstNazvy[i] ?? "";
                // Tam kde chyba udaj "odoslane", prilohu berieme ako odoslanu.
                bool bOdoslane = a_lstOdoslane == null || i >= a_lstOdoslane.Count || a_lstOdoslane[i];
                // Names are cut to 100 characters.
                if (sNazov.Length > 100) { sNazov = sNazov.Substring(0, 100); }

                string sB64 = null;
                // Content is written only when a_bAjObsah is set and the content list has an entry
                // at the same index. Otherwise B64Lit is NULL.
                if (a_bAjObsah && a_lstObsah != null && i < a_lstObsah.Count)
                {
                    sB64 = a_lstObsah[i];
                }

                // The first failing row ends the loop and returns its message. Rows written before
                // it are kept.
                try
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("Tab", m_T(i_sTablePril));
                    dic.Add("NameLit", m_Q(sNazov));
                    dic.Add("CodeLit", m_Q(a_sCode));
                    dic.Add("B64Lit", m_Q(sB64));
                    dic.Add("SendLit", m_Q(bOdoslane ? "Y" : "N"));
                    if (_platform == DbPlatform.Hana)
                    {
                        // Each Hana row gets the next code of the table used here. This does not
                        // change _sPoslednyKod, because m_DalsiKod updates it only for the header
                        // table.
                        dic.Add("KodLit", m_DalsiKod(i_sTablePril));
                    }
                    m_Exec(_sql.m_GetSelect("InsertXmlIoPriloha", dic));
                    iZapisane++;
                }
                catch (Exception eCh)
                {
                    return "Prilohy sa do " + i_sTablePril + " nezapisali: " + eCh.Message;
                }
            }

            if (iZapisane != a_lstNazvy.Count)
            {
                return "Do " + i_sTablePril + " sa zapisalo " + iZapisane.ToString() + " z "
                     + a_lstNazvy.Count.ToString() + " priloh.";
            }
            return "";
        }

        /// <summary>
        /// Vrati Code posledneho zaznamu dokladu, prazdne ak neexistuje.
        /// </summary>
        public string m_FindLast(string a_sSmer, string a_sObjType, int a_iDocEntry)
        {
            // m_Hodnota only doubles apostrophes and adds neither quotes nor an N prefix, unlike
            // m_Q, so these values go into the template as raw text. No matching row gives ""
            // through m_Scalar.
            Dictionary<string, string> dic = m_Dic();
            dic.Add("Smer", m_Hodnota(a_sSmer));
            dic.Add("ObjType", m_Hodnota(a_sObjType));
            dic.Add("DocEntry", m_N(a_iDocEntry));

            string sSql = _sql.m_GetSelect("SelectXmlIoPosledny", dic);
            return m_Scalar(sSql);
        }

        public XmlIoObsah m_Obsah(string a_sCode)
        {
            // The Code must parse as an integer after trimming. Otherwise no query runs and null
            // is returned, as it is when no row is found.
            if (string.IsNullOrEmpty(a_sCode)) { return null; }

            int iCode;
            if (!int.TryParse(a_sCode.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out iCode))
            {
                return null;
            }

            Dictionary<string, string> dic = m_Dic();
            dic.Add("Code", m_N(iCode));

            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = _sql.m_GetSelect("SelectXmlIoObsah", dic);
                cmd.CommandTimeout = 60;
                // Only the first row is read. GetOrdinal inside m_Str and m_Lob throws if the
                // template lacks one of these columns, and that error is not caught here.
                using (IDataReader rd = cmd.ExecuteReader())
                {
                    if (!rd.Read())
                    {
                        return null;
                    }
                    return new XmlIoObsah
                    {
                        p_Code = m_Str(rd, "Code"),
                        p_Smer = m_Str(rd, "Smer"),
                        p_ObjType = m_Str(rd, "ObjTyp"),
                        p_DocEntry = m_Int(rd, "DocEntry"),
                        p_DocNum = m_Int(rd, "DocNum"),
                        p_Orezane = m_Str(rd, "Oriez") == "Y",
                        p_CestaIn = m_Str(rd, "CestaIn"),
                        p_CestaOut = m_Str(rd, "CestaOut"),
                        p_XmlIn = m_Lob(rd, "XmlIn"),
                        p_XmlOut = m_Lob(rd, "XmlOut")
                    };
                }
            }
        }


        /// <summary>
        /// DBNull gives "", any other value is converted to text and trimmed. An unknown column
        /// name throws, unlike m_SStr.
        /// </summary>
        private static string m_Str(IDataReader a_rd, string a_sStlpec)
        {
            int i = a_rd.GetOrdinal(a_sStlpec);
            if (a_rd.IsDBNull(i))
            {
                return "";
            }
            return Convert.ToString(a_rd.GetValue(i)).Trim();
        }

        /// <summary>
        /// Public overload by column index. A non-negative index is used as given.
        /// </summary>
        public static string m_Lob(IDataReader a_rd, int a_iStlpec)
        {
            return m_Lob(a_rd, a_iStlpec, null);
        }

        /// <summary>
        /// Public overload by column name. Passing -1 as the index makes the shared method look the
        /// column up by name.
        /// </summary>
        public static string m_Lob(IDataReader a_rd, string a_sStlpec)
        {
            return m_Lob(a_rd, -1, a_sStlpec);
        }

        /// <summary>
        /// Tries three ways in turn, swallowing errors between them: GetString, then chunked
        /// GetChars, then GetValue read as string or char array. Every result is trimmed, and
        /// DBNull gives "".
        /// </summary>
        private static string m_Lob(IDataReader a_rd, int a_iStlpec, string a_sStlpec)
        {
            int i = a_iStlpec >= 0 ? a_iStlpec : a_rd.GetOrdinal(a_sStlpec);
            if (a_rd.IsDBNull(i))
            {
                return "";
            }

            try
            {
                string s = a_rd.GetString(i);
                if (s != null)
                {
                    return s.Trim();
                }
            }
            catch
            {
            }

            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                char[] buf = new char[8192];
                long lOff = 0;
                long lRead;
                // Reads 8192 characters at a time from offset lOff until the provider returns 0
                // characters.
                while ((lRead = a_rd.GetChars(i, lOff, buf, 0, buf.Length)) > 0)
                {
                    sb.Append(buf, 0, (int)lRead);
                    lOff += lRead;
                    // The cap is checked after each append, so the text can slightly exceed it.
                    // Example: 6104 full chunks reach an offset of 50,003,968 before the loop
                    // stops.
                    if (lOff >= 50000000)
                    {
                        // horna hranica 50M znakov
                        break;
                    }
                }
                // An empty builder falls through to the GetValue attempt instead of returning "".
                if (sb.Length > 0)
                {
                    return sb.ToString().Trim();
                }
            }
            catch
            {
            }

            // Posledna moznost - provider vrati CLOB uz ako string / char[] cez GetValue.
            object o = a_rd.GetValue(i);
            string s2 = o as string;
            if (s2 != null)
            {
                return s2.Trim();
            }
            char[] arr = o as char[];
            if (arr != null)
            {
                return new string(arr).Trim();
            }
            return "";
        }

        /// <summary>
        /// DBNull and values that Convert.ToInt32 rejects both give 0.
        /// </summary>
        private static int m_Int(IDataReader a_rd, string a_sStlpec)
        {
            int i = a_rd.GetOrdinal(a_sStlpec);
            if (a_rd.IsDBNull(i))
            {
                return 0;
            }
            try
            {
                return Convert.ToInt32(a_rd.GetValue(i), CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0;
            }
        }


        /// <summary>
        /// Stav is V only when a_sValid is exactly "Y" (case-sensitive). Any other value, including
        /// null, gives E. Database errors propagate to the caller.
        /// </summary>
        public void m_SetValidation(string a_sCode, string a_sValid, string a_sHash, string a_sMsg)
        {
            if (string.IsNullOrEmpty(a_sCode)) { return; }

            DateTime dtNow = DateTime.Now;
            string sStav = (a_sValid == "Y") ? "V" : "E";

            Dictionary<string, string> dic = m_Dic();
            dic.Add("ValidLit", m_Q(a_sValid));
            dic.Add("DatumLit", m_D(dtNow));
            dic.Add("HashLit", m_Q(a_sHash));
            dic.Add("MsgLit", m_Q(a_sMsg));
            dic.Add("StavLit", m_Q(sStav));
            dic.Add("CodeLit", m_QCode(a_sCode));

            string sSql = _sql.m_GetSelect("UpdateXmlIoValidacia", dic);
            m_Exec(sSql);
        }

        /// <summary>
        /// The name is trimmed and cut to 200 characters. Database errors come back as a message
        /// instead of an exception.
        /// </summary>
        public string m_SetPartner(string a_sCode, string a_sCardCode, string a_sNazov)
        {
            if (string.IsNullOrEmpty(a_sCode)) { return ""; }

            try
            {
                Dictionary<string, string> dic = m_Dic();
                dic.Add("CardLit", m_Q(a_sCardCode));
                dic.Add("NazovLit", m_Q(m_Orez(a_sNazov, 200)));
                dic.Add("CodeLit", m_QCode(a_sCode));

                string sSql = _sql.m_GetSelect("UpdateXmlIoPartner", dic);
                m_Exec(sSql);
                return "";
            }
            catch (Exception e)
            {
                return "Dodavatela sa do @CALLAZA_FXMLIO nepodarilo zapisat (je zalozene U_CALLAZA_CNAME?): " + e.Message;
            }
        }

        /// <summary>
        /// Writes ObjType and DocEntry to the header row with the given Code. Errors are returned
        /// as text.
        /// </summary>
        public string m_SetDoklad(string a_sCode, string a_sObjType, int a_iDocEntry)
        {
            if (string.IsNullOrEmpty(a_sCode)) { return ""; }

            try
            {
                Dictionary<string, string> dic = m_Dic();
                dic.Add("ObjTypLit", m_Q(a_sObjType));
                dic.Add("DocEntLit", m_N(a_iDocEntry));
                dic.Add("CodeLit", m_QCode(a_sCode));

                string sSql = _sql.m_GetSelect("UpdateXmlIoDoklad", dic);
                m_Exec(sSql);
                return "";
            }
            catch (Exception e)
            {
                return "Doklad sa do @CALLAZA_FXMLIO nepodarilo zapisat: " + e.Message;
            }
        }

        /// <summary>
        /// Returns "" for an empty Code, when there is no row, or on any error, so callers cannot
        /// tell these cases apart.
        /// </summary>
        public string m_Druh(string a_sCode)
        {
            if (string.IsNullOrEmpty(a_sCode)) { return ""; }
            try
            {
                Dictionary<string, string> dic = m_Dic();
                dic.Add("CodeLit", m_QCode(a_sCode));
                return m_Scalar(_sql.m_GetSelect("SelectDruhDokladu", dic));
            }
            catch { return ""; }
        }

        /// <summary>
        /// True only when the stored value reads Y after trimming and upper-casing, so a stored y
        /// also counts. Errors give false.
        /// </summary>
        public bool m_Rezervujuca(string a_sCode)
        {
            if (string.IsNullOrEmpty(a_sCode)) { return false; }
            try
            {
                Dictionary<string, string> dic = m_Dic();
                dic.Add("CodeLit", m_QCode(a_sCode));
                string s = m_Scalar(_sql.m_GetSelect("SelectRezervujuca", dic));
                return s.Trim().ToUpperInvariant() == "Y";
            }
            catch { return false; }
        }

        /// <summary>
        /// False writes an empty string, not N, and m_Rezervujuca treats that as false.
        /// </summary>
        public string m_SetRezervujuca(string a_sCode, bool a_bRez)
        {
            if (string.IsNullOrEmpty(a_sCode)) { return ""; }
            try
            {
                Dictionary<string, string> dic = m_Dic();
                dic.Add("RezLit", m_Q(a_bRez ? "Y" : ""));
                dic.Add("CodeLit", m_QCode(a_sCode));
                string sSql = _sql.m_GetSelect("UpdateXmlIoRezervujuca", dic);
                m_Exec(sSql);
                return "";
            }
            catch (Exception e)
            {
                return "Príznak rezervujúcej faktúry sa nepodarilo zapísať: " + e.Message;
            }
        }

        /// <summary>
        /// Ulozi druh dokladu.
        /// </summary>
        public string m_SetDruh(string a_sCode, string a_sDruh)
        {
            if (string.IsNullOrEmpty(a_sCode)) { return ""; }
            try
            {
                Dictionary<string, string> dic = m_Dic();
                // Stored trimmed and upper-cased. Null becomes "".
                dic.Add("DruhLit", m_Q((a_sDruh ?? "").Trim().ToUpperInvariant()));
                dic.Add("CodeLit", m_QCode(a_sCode));

                string sSql = _sql.m_GetSelect("UpdateXmlIoDruh", dic);
                m_Exec(sSql);
                return "";
            }
            catch (Exception e)
            {
                return "Druh dokladu sa do @CALLAZA_FXMLIO nepodarilo zapisat (je zalozene U_CALLAZA_DRUH?): " + e.Message;
            }
        }

        /// <summary>
        /// Passes the line table as TabRiad and the current local time to the template. What gets
        /// counted is defined entirely by UpdateXmlIoPocty.
        /// </summary>
        public string m_SetPocty(string a_sCode)
        {
            if (string.IsNullOrEmpty(a_sCode)) { return ""; }

            try
            {
                Dictionary<string, string> dic = m_Dic();
                dic.Add("TabRiad", m_T(i_sTableRiad));
                dic.Add("CodeLit", m_QCode(a_sCode));
                dic.Add("DatumLit", m_D(DateTime.Now));

                string sSql = _sql.m_GetSelect("UpdateXmlIoPocty", dic);
                m_Exec(sSql);
                return "";
            }
            catch (Exception e)
            {
                return "Stav sparovania sa do @CALLAZA_FXMLIO nepodarilo zapisat (su zalozene U_CALLAZA_RPOC, U_CALLAZA_RNAJ, U_CALLAZA_RDAT?): " + e.Message;
            }
        }

        public string m_RozoberRiadky(string a_sCode, string a_sXml)
        {
            if (string.IsNullOrEmpty(a_sCode)) { return ""; }

            // The sum is saved before the line count is checked, so it is stored even when no
            // lines are found. The message m_UlozSumu returns is discarded here.
            IList<RiadokZoSpravy> lstRiadky = RiadkyZoSpravy.m_Rozober(a_sXml);
            m_UlozSumu(a_sCode, RiadkyZoSpravy.m_SumaSDph(a_sXml));
            if (lstRiadky.Count == 0)
            {
                return "V sprave sa nenasli ziadne riadky dokladu.";
            }

            int iZapisane = 0;
            int iChyby = 0;
            string sPrvaChyba = "";
            // Unlike m_InsertPrilohy, a failing row does not stop the loop. Failures are counted
            // and only the first message is kept for the result.
            foreach (RiadokZoSpravy r in lstRiadky)
            {
                try
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("Tab", m_T(i_sTableRiad));
                    dic.Add("NameLit", m_Q(m_Orez(r.p_Popis, 100)));
                    dic.Add("CodeLit", m_QCode(a_sCode));
                    dic.Add("PorcLit", m_N(r.p_Poradie));
                    dic.Add("XmlIdLit", m_Q(m_Orez(r.p_XmlId, 50)));
                    dic.Add("KodDLit", m_Q(m_Orez(r.p_KodDodavatela, 50)));
                    dic.Add("KodNLit", m_Q(m_Orez(r.p_KodNas, 50)));
                    dic.Add("EanLit", m_Q(m_Orez(r.p_Ean, 254)));
                    // Text fields are trimmed and cut by m_Orez to the lengths used here, for
                    // example 254 for Ean and 1 for Zaloha.
                    dic.Add("ZalLit", m_Q(m_Orez(r.p_Zaloha, 1)));
                    dic.Add("ZalCLit", m_Q(m_Orez(r.p_ZalCislo, 100)));
                    // A sum is written only for rows whose Zaloha is exactly Z. Other rows get an
                    // empty string.
                    dic.Add("ZalSLit", m_Q(r.p_Zaloha == "Z" ? m_Orez(r.p_Suma, 20) : ""));
                    if (_platform == DbPlatform.Hana)
                    {
                        // On Hana each line row gets the next code of the line table, without
                        // touching _sPoslednyKod.
                        dic.Add("KodLit", m_DalsiKod(i_sTableRiad));
                    }
                    m_Exec(_sql.m_GetSelect("InsertRiadokIo2", dic));
                    iZapisane++;
                }
                catch (Exception e)
                {
                    iChyby++;
                    if (sPrvaChyba.Length == 0)
                    {
                        sPrvaChyba = e.Message;
                    }
                }
            }

            if (iChyby == 0)
            {
                return "";
            }
            return "Do " + i_sTableRiad + " sa nezapisalo " + iChyby.ToString() + " z "
                 + lstRiadky.Count.ToString() + " riadkov: " + sPrvaChyba;
        }

        /// <summary>
        /// Clears p_PoslednaChyba first. On an error it returns the rows read so far and stores the
        /// message, so an empty list alone does not show whether the read failed.
        /// </summary>
        public IList<RiadokIo2> m_Riadky(string a_sCode)
        {
            List<RiadokIo2> lst = new List<RiadokIo2>();
            p_PoslednaChyba = "";
            if (string.IsNullOrEmpty(a_sCode)) { return lst; }

            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("Tab", m_T(i_sTableRiad));
                dic.Add("CodeLit", m_QCode(a_sCode));

                using (IDbCommand cmd = _con.CreateCommand())
                {
                    cmd.CommandText = _sql.m_GetSelect("SelectRiadkyIo2", dic);
                    cmd.CommandTimeout = 30;
                    using (IDataReader rd = cmd.ExecuteReader())
                    {
                        // m_SStr and m_SInt return "" and 0 for missing columns or bad values, so
                        // one odd column does not stop the row from loading.
                        while (rd.Read())
                        {
                            RiadokIo2 r = new RiadokIo2();
                            r.p_Code = m_SInt(rd, "Code");
                            r.p_Poradie = m_SInt(rd, "Poradie");
                            r.p_XmlId = m_SStr(rd, "XmlId");
                            r.p_KodDodavatela = m_SStr(rd, "KodD");
                            r.p_KodNas = m_SStr(rd, "KodN");
                            r.p_Ean = m_SStr(rd, "Ean");
                            r.p_Item = m_SStr(rd, "Item");
                            r.p_Mj = m_SStr(rd, "Mj");
                            r.p_Dph = m_SStr(rd, "Dph");
                            r.p_Ucet = m_SStr(rd, "Ucet");
                            r.p_Stredisko = m_SStr(rd, "Stredisko");
                            r.p_Sklad = m_SStr(rd, "Sklad");
                            r.p_ItemZdroj = m_SStr(rd, "ItemZdroj");
                            r.p_DphZdroj = m_SStr(rd, "DphZdroj");
                            r.p_Stav = m_SStr(rd, "Stav");
                            r.p_Poznamka = m_SStr(rd, "Poznamka");
                            r.p_Zaloha = m_SStr(rd, "Zaloha");
                            r.p_ZalCislo = m_SStr(rd, "ZalCislo");
                            r.p_ZalSuma = m_SStr(rd, "ZalSuma");
                            r.p_ZalDocEntry = m_SInt(rd, "ZalDocEntry");
                            lst.Add(r);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                p_PoslednaChyba = e.Message;
            }
            return lst;
        }

        /// <summary>
        /// Set only by m_Riadky: "" after a successful read, otherwise the exception message.
        /// </summary>
        public string p_PoslednaChyba { get; private set; }

        public string m_UlozRiadok(RiadokIo2 a_r)
        {
            // Rows are addressed by their own integer Code. A null row or a Code of 0 or less is
            // skipped and reported as success.
            if (a_r == null || a_r.p_Code <= 0) { return ""; }

            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("Tab", m_T(i_sTableRiad));
                dic.Add("RiadokLit", m_N(a_r.p_Code));
                // Each text is trimmed and cut to the length used here before quoting. For
                // example, Dph over 8 characters keeps only its first 8.
                dic.Add("KodDLit", m_Q(m_Orez(a_r.p_KodDodavatela, 50)));
                dic.Add("KodNLit", m_Q(m_Orez(a_r.p_KodNas, 50)));
                dic.Add("EanLit", m_Q(m_Orez(a_r.p_Ean, 254)));
                dic.Add("ItemLit", m_Q(m_Orez(a_r.p_Item, 50)));
                dic.Add("MjLit", m_Q(m_Orez(a_r.p_Mj, 100)));
                dic.Add("DphLit", m_Q(m_Orez(a_r.p_Dph, 8)));
                dic.Add("UcetLit", m_Q(m_Orez(a_r.p_Ucet, 15)));
                dic.Add("StredLit", m_Q(m_Orez(a_r.p_Stredisko, 8)));
                dic.Add("SkladLit", m_Q(m_Orez(a_r.p_Sklad, 8)));
                dic.Add("ItemZLit", m_Q(m_Orez(a_r.p_ItemZdroj, 20)));
                dic.Add("DphZLit", m_Q(m_Orez(a_r.p_DphZdroj, 20)));
                dic.Add("StavLit", m_Q(m_Orez(a_r.p_Stav, 1)));
                dic.Add("PoznLit", m_Q(m_Orez(a_r.p_Poznamka, 254)));
                dic.Add("ZalLit", m_Q(m_Orez(a_r.p_Zaloha, 1)));
                dic.Add("ZalCLit", m_Q(m_Orez(a_r.p_ZalCislo, 100)));

                m_Exec(_sql.m_GetSelect("UpdateRiadokIo2", dic));
                return "";
            }
            catch (Exception e)
            {
                return "Riadok " + a_r.p_Code.ToString() + " sa nepodarilo ulozit: " + e.Message;
            }
        }

        public string m_UlozZalohu(RiadokIo2 a_r)
        {
            // Same guard as m_UlozRiadok. Only the sum (cut to 20 characters) and ZalDocEntry are
            // written.
            if (a_r == null || a_r.p_Code <= 0) { return ""; }

            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("Tab", m_T(i_sTableRiad));
                dic.Add("RiadokLit", m_N(a_r.p_Code));
                dic.Add("ZalSLit", m_Q(m_Orez(a_r.p_ZalSuma, 20)));
                dic.Add("ZalELit", m_N(a_r.p_ZalDocEntry));

                m_Exec(_sql.m_GetSelect("UpdateRiadokZaloha", dic));
                return "";
            }
            catch (Exception e)
            {
                return "Zálohu riadku " + a_r.p_Code.ToString() + " sa nepodarilo uložiť (sú založené U_CALLAZA_ZALS a U_CALLAZA_ZALE?): " + e.Message;
            }
        }

        public string m_UlozSumu(string a_sCode, string a_sSuma)
        {
            if (string.IsNullOrEmpty(a_sCode)) { return ""; }
            // An empty sum writes nothing and returns "". Otherwise it is trimmed and cut to 20
            // characters.
            if (string.IsNullOrEmpty(a_sSuma)) { return ""; }

            try
            {
                Dictionary<string, string> dic = m_Dic();
                dic.Add("CodeLit", m_QCode(a_sCode));
                dic.Add("SumaLit", m_Q(m_Orez(a_sSuma, 20)));

                m_Exec(_sql.m_GetSelect("UpdateXmlIoSuma", dic));
                return "";
            }
            catch (Exception e)
            {
                return "Hodnotu dokladu sa do @CALLAZA_FXMLIO nepodarilo zapísať (je založené U_CALLAZA_SUMAD?): " + e.Message;
            }
        }

        /// <summary>
        /// Returns 0 for an empty Code, for a count that does not parse as an integer, and on any
        /// error.
        /// </summary>
        public int m_PocetRiadkov(string a_sCode)
        {
            if (string.IsNullOrEmpty(a_sCode)) { return 0; }

            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("Tab", m_T(i_sTableRiad));
                dic.Add("CodeLit", m_QCode(a_sCode));

                string s = m_Scalar(_sql.m_GetSelect("SelectPocetRiadkovIo2", dic));
                int iPocet;
                return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out iPocet) ? iPocet : 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Catches the exception GetOrdinal throws for an unknown column and returns "". DBNull
        /// also gives "".
        /// </summary>
        private static string m_SStr(IDataReader a_rd, string a_sMeno)
        {
            try
            {
                int i = a_rd.GetOrdinal(a_sMeno);
                return a_rd.IsDBNull(i) ? "" : Convert.ToString(a_rd.GetValue(i)).Trim();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Parses the trimmed text as a plain integer. Example: "12" gives 12, while "12.0" or ""
        /// gives 0.
        /// </summary>
        private static int m_SInt(IDataReader a_rd, string a_sMeno)
        {
            int iHodnota;
            if (!int.TryParse(m_SStr(a_rd, a_sMeno), NumberStyles.Integer, CultureInfo.InvariantCulture, out iHodnota))
            {
                return 0;
            }
            return iHodnota;
        }

        /// <summary>
        /// Trims before measuring. Null gives "". Example: "  abcd " with limit 2 gives "ab".
        /// </summary>
        private static string m_Orez(string a_s, int a_iMax)
        {
            string s = (a_s ?? "").Trim();
            if (s.Length <= a_iMax)
            {
                return s;
            }
            return s.Substring(0, a_iMax);
        }


        /// <summary>
        /// Records the current local time and a_sIdDokl. Database errors propagate to the caller.
        /// </summary>
        public void m_SetSent(string a_sCode, string a_sIdDokl)
        {
            if (string.IsNullOrEmpty(a_sCode)) { return; }

            DateTime dtNow = DateTime.Now;
            Dictionary<string, string> dic = m_Dic();
            dic.Add("DatumLit", m_D(dtNow));
            dic.Add("IdDoklLit", m_Q(a_sIdDokl));
            dic.Add("CodeLit", m_QCode(a_sCode));

            string sSql = _sql.m_GetSelect("UpdateXmlIoOdoslane", dic);
            m_Exec(sSql);
        }

        /// <summary>
        /// Unlike m_SetSent, no date is passed. Errors propagate.
        /// </summary>
        public void m_SetPrijate(string a_sCode, string a_sIdDokl)
        {
            if (string.IsNullOrEmpty(a_sCode)) { return; }

            Dictionary<string, string> dic = m_Dic();
            dic.Add("IdDoklLit", m_Q(a_sIdDokl));
            dic.Add("CodeLit", m_QCode(a_sCode));

            string sSql = _sql.m_GetSelect("UpdateXmlIoPrijate", dic);
            m_Exec(sSql);
        }


        public string m_SetObsah(string a_sCode, string a_sXmlIn, string a_sXmlOut, int a_iPocetZmien)
        {
            if (string.IsNullOrEmpty(a_sCode)) { return ""; }

            // The sum is saved first, even in mode N and even when later steps return early.
            m_UlozSumu(a_sCode, RiadkyZoSpravy.m_SumaSDph(a_sXmlOut));

            // Only p_ObsahRezim decides here, not p_ObsahAzPoOdoslani. Mode Z with no changes
            // returns before any update, so stored content stays as it was.
            string sRezim = (p_ObsahRezim ?? "V").Trim().ToUpperInvariant();
            if (sRezim == "N") { return ""; }

            bool bZmeny = a_iPocetZmien > 0;
            bool bOriez = false;
            bool bBezPriloh = false;
            if (sRezim == "Z" && !bZmeny) { return ""; }
            bool bObsahIn = (sRezim == "A" || sRezim == "Z") && bZmeny;

            string sIn = bObsahIn ? m_BezPriloh(a_sXmlIn, ref bBezPriloh) : null;
            // Once the mode passes, outgoing XML is always processed. That is why m_Oriez gets
            // true below and never yields V here.
            string sOut = m_BezPriloh(a_sXmlOut, ref bBezPriloh);
            sIn = bObsahIn ? m_Trim(sIn, ref bOriez) : null;
            sOut = m_Trim(sOut, ref bOriez);

            Dictionary<string, string> dic = m_Dic();
            dic.Add("XmlInLit", m_Q(sIn));
            dic.Add("XmlOutLit", m_Q(sOut));
            dic.Add("OriezLit", m_Q(m_Oriez(bOriez, true, bBezPriloh)));
            dic.Add("CodeLit", m_QCode(a_sCode));

            string sSql = _sql.m_GetSelect("UpdateXmlIoObsah", dic);
            try
            {
                m_Exec(sSql);
            }
            catch (Exception e)
            {
                return "Obsah XML sa do @CALLAZA_FXMLIO nepodarilo zapisat: " + e.Message;
            }
            return "";
        }

        /// <summary>
        /// Needs a Code, an ObjType and a positive DocEntry. Otherwise nothing runs and "" is
        /// returned. What the update affects is defined by UpdateXmlIoVycistiStare.
        /// </summary>
        public string m_VycistiStare(string a_sCode, string a_sObjType, int a_iDocEntry)
        {
            if (string.IsNullOrEmpty(a_sCode)) { return ""; }
            if (string.IsNullOrEmpty(a_sObjType) || a_iDocEntry <= 0) { return ""; }

            Dictionary<string, string> dic = m_Dic();
            dic.Add("ObjType", m_Hodnota(a_sObjType));
            dic.Add("DocEntry", m_N(a_iDocEntry));
            dic.Add("CodeLit", m_QCode(a_sCode));

            try
            {
                m_Exec(_sql.m_GetSelect("UpdateXmlIoVycistiStare", dic));
                return "";
            }
            catch (Exception e)
            {
                return "Stare obsahy XML sa nepodarilo vycistit: " + e.Message;
            }
        }

        /// <summary>
        /// Writes the message to the row with the given Code. Database errors propagate.
        /// </summary>
        public void m_SetError(string a_sCode, string a_sChyba)
        {
            if (string.IsNullOrEmpty(a_sCode)) { return; }

            Dictionary<string, string> dic = m_Dic();
            dic.Add("ChybaLit", m_Q(a_sChyba));
            dic.Add("CodeLit", m_QCode(a_sCode));

            string sSql = _sql.m_GetSelect("UpdateXmlIoChyba", dic);
            m_Exec(sSql);
        }

        /// <summary>
        /// Wraps the filled insert into InsertXmlIoSCode. On Hana it runs as a non-query and
        /// returns the code m_DalsiKod stored during m_Insert. On other platforms the template's
        /// scalar result is the Code, or "" when it returns nothing.
        /// </summary>
        private string m_InsertReturningCode(string a_sInsert)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("Insert", a_sInsert);

            switch (_platform)
            {
                case DbPlatform.Hana:
                    m_Exec(_sql.m_GetSelect("InsertXmlIoSCode", dic));
                    return _sPoslednyKod;
                default:
                    return m_Scalar(_sql.m_GetSelect("InsertXmlIoSCode", dic));
            }
        }

        private string m_DalsiKod()
        {
            return m_DalsiKod(i_sTable);
        }

        /// <summary>
        /// An empty or NULL result becomes "1", so the first row of an empty table gets code 1.
        /// Only an ordinal match with the header table name updates _sPoslednyKod.
        /// </summary>
        private string m_DalsiKod(string a_sTab)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("Tab", m_T(a_sTab));
            string sKod = m_Scalar(_sql.m_GetSelect("SelectXmlIoDalsiCode", dic));
            sKod = (sKod ?? "").Trim();
            if (sKod.Length == 0)
            {
                sKod = "1";
            }
            if (string.Equals(a_sTab, i_sTable, StringComparison.Ordinal))
            {
                _sPoslednyKod = sKod;
            }
            return sKod;
        }

        private static string m_Hodnota(string a_s)
        {
            // Null becomes "", and apostrophes are doubled. Unlike m_Q, no quotes are added.
            return (a_s ?? "").Replace("'", "''");
        }

        /// <summary>
        /// NULL and DBNull both give "". Other results are converted to text and trimmed. Timeout
        /// is 60 seconds.
        /// </summary>
        private string m_Scalar(string a_sSql)
        {
            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                cmd.CommandTimeout = 60;
                object o = cmd.ExecuteScalar();
                if (o == null || o == DBNull.Value)
                {
                    return "";
                }
                return Convert.ToString(o).Trim();
            }
        }

        /// <summary>
        /// Runs a statement on _con with a 60-second timeout. Exceptions reach the caller unless
        /// the caller catches them.
        /// </summary>
        private void m_Exec(string a_sSql)
        {
            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                cmd.CommandTimeout = 60;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Order matters. V means no content was stored. P (base64 removed) wins over a size drop.
        /// Then Y or N reports whether m_Trim dropped content. Example: content stored, base64
        /// removed and too long gives P.
        /// </summary>
        private static string m_Oriez(bool a_bOriez, bool a_bObsah, bool a_bPrilohy)
        {
            if (!a_bObsah)
            {
                return "V";
            }
            if (a_bPrilohy)
            {
                return "P";
            }
            return a_bOriez ? "Y" : "N";
        }

        /// <summary>
        /// Captures the opening and closing EmbeddedDocumentBinaryObject tags, with an optional
        /// namespace prefix and any case, around text without a '&lt;'. The text between the tags
        /// is what gets removed.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex i_rxPriloha =
            new System.Text.RegularExpressions.Regex(
                @"(<(?:\w+:)?EmbeddedDocumentBinaryObject\b[^>]*>)[^<]+(</(?:\w+:)?EmbeddedDocumentBinaryObject>)",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase
                | System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Z XML vynecha obsah base64 v EmbeddedDocumentBinaryObject a oznaci,
        /// ci vynechal aspon jeden taky obsah.
        /// </summary>
        private static string m_BezPriloh(string a_sXml, ref bool a_bVyhodene)
        {
            if (string.IsNullOrEmpty(a_sXml))
            {
                return a_sXml;
            }
            // Replacement keeps both tags and drops only the text between them. A change in length
            // is the sign that something was removed.
            string s = i_rxPriloha.Replace(a_sXml, "$1$2");
            if (s.Length != a_sXml.Length)
            {
                // The flag is only ever set to true, never reset, so the caller starts it at false
                // and it stays set for both XML sides.
                a_bVyhodene = true;
            }
            return s;
        }

        private string m_Trim(string a_sXml, ref bool a_bOriez)
        {
            // Empty input becomes null, which m_Q writes as NULL.
            if (string.IsNullOrEmpty(a_sXml))
            {
                return null;
            }
            if (a_sXml.Length <= i_iMaxObsah)
            {
                return a_sXml;
            }
            // Too-long content is dropped, not cut. Example: 400,001 characters gives null and
            // sets the flag, so the row is marked Y.
            a_bOriez = true;
            return null;
        }

        private static string m_Q(string a_s)
        {
            // Null becomes the keyword NULL. Otherwise the result is an N-prefixed Unicode literal
            // with apostrophes doubled, for example a'b gives N'a''b'.
            if (a_s == null)
            {
                return "NULL";
            }
            return "N'" + a_s.Replace("'", "''") + "'";
        }

        private static string m_N(int a_i)
        {
            // Invariant culture gives digits with no group separators and a leading '-' for
            // negatives.
            return a_i.ToString(CultureInfo.InvariantCulture);
        }

        private static string m_QCode(string a_sCode)
        {
            int iCode;
            // A numeric Code is written unquoted and normalized, for example " 007" gives 7.
            // Anything else becomes a quoted literal through m_Q.
            if (!int.TryParse(a_sCode, NumberStyles.Integer, CultureInfo.InvariantCulture, out iCode))
            {
                return m_Q(a_sCode);
            }
            return iCode.ToString(CultureInfo.InvariantCulture);
        }

        private string m_D(DateTime a_dt)
        {
            // Uses local time with no offset: a space separator on Hana, an ISO 'T' separator on
            // other platforms.
            if (_platform == DbPlatform.Hana)
            {
                return "'" + a_dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            }
            return "'" + a_dt.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        /// <summary>
        /// Wraps the name in double quotes on Hana and leaves it as is on other platforms.
        /// </summary>
        private string m_C(string a_sName)
        {
            switch (_platform)
            {
                case DbPlatform.Hana:
                    return "\"" + a_sName + "\"";
                default:
                    return a_sName;
            }
        }

        /// <summary>
        /// Hana gives "db"."table", other platforms give [db].dbo.[table]. Without a database name,
        /// only the quoted table name is returned.
        /// </summary>
        private string m_T(string a_sName)
        {
            switch (_platform)
            {
                case DbPlatform.Hana:
                    if (!string.IsNullOrEmpty(_sDbName))
                    {
                        return "\"" + _sDbName + "\".\"" + a_sName + "\"";
                    }
                    return "\"" + a_sName + "\"";
                default:
                    if (!string.IsNullOrEmpty(_sDbName))
                    {
                        return "[" + _sDbName + "].dbo.[" + a_sName + "]";
                    }
                    return "[" + a_sName + "]";
            }
        }
    }
}
