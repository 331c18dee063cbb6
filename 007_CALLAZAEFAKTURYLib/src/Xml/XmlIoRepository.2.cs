/*
 * Writes and reads audit records of XML documents in a header table and an attachment table. Every
 * statement is built by putting pre-quoted SQL literals into named templates from
 * SqlSourceProvider. m_Insert creates the header row and returns its Code, and the other public
 * methods take that Code to add attachments, set validation, partner, document, sent, received or
 * error data, or read the content back. On HANA and on SQL Server the quoting of table names, the
 * date format and the way the new Code is obtained differ.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Xml {

    //
    //  Zaznam pre @CALLAZA_FXMLIO.
    //
    public class XmlIoRecord {
        /// <summary>
        /// Defaults to direction O and status N, so a record whose callers never set them is
        /// written as outgoing with status N.
        /// </summary>
        public XmlIoRecord() {
            p_Smer = "O";
            p_Stav = "N";
        }

        public string p_Code { get; set; }
        public string p_Nazov { get; set; }      //U_CALLAZA_NAME
        public string p_Smer { get; set; }      //O odoslane
        public string p_ObjType { get; set; }
        public int p_DocEntry { get; set; }
        public int p_DocNum { get; set; }
        public string p_CardCode { get; set; }
        public string p_Postman { get; set; }
        public string p_Stav { get; set; }

        public string p_Chyba { get; set; }
        public string p_PathIn { get; set; }
        public string p_PathOut { get; set; }
        public string p_XmlIn { get; set; }
        public string p_XmlOut { get; set; }
        public string p_Sady { get; set; }
        public int p_PocetZmien { get; set; }
        public string p_Zmeny { get; set; }
        public string p_Varovania { get; set; }

        //Pocet priloh v XML a ich celkova velkost v KB.
        public int p_PocetPriloh { get; set; }
        public int p_PrilohyKb { get; set; }

        //Celkova velkost vystupneho XML v KB.
        public int p_VystupKb { get; set; }
    }

    //
    //  Obsah XML zaznamu vratane ciest k suborom.
    //
    public class XmlIoObsah {
        public string p_Code { get; set; }
        public string p_Smer { get; set; }
        public string p_ObjType { get; set; }
        public int p_DocEntry { get; set; }
        public int p_DocNum { get; set; }
        public bool p_Orezane { get; set; }      //XML presiahlo 400 000 znakov - obsah sa neulozil
        public string p_CestaIn { get; set; }
        public string p_CestaOut { get; set; }
        public string p_XmlIn { get; set; }
        public string p_XmlOut { get; set; }
    }

    //
    //  Zapis do tabuliek @CALLAZA_FXMLIO (hlavicka) a @CALLAZA_FXMLIO1 (prilohy).
    //
    public class XmlIoRepository {
        //Maximalna dlzka ukladaneho XML.
        public const int i_iMaxObsah = 400000;

        private const string i_sTable = "@CALLAZA_FXMLIO";
        private const string i_sTablePril = "@CALLAZA_FXMLIO1";

        /// <summary>
        /// Commands are created on this connection but it is never opened or disposed here, so the
        /// caller must keep it open for every call.
        /// </summary>
        private readonly IDbConnection _con;
        private readonly DbPlatform _platform;
        private readonly string _sDbName;
        private readonly SqlSourceProvider _sql;

        /// <summary>
        /// Content mode read by m_Insert after trimming and upper-casing, with null treated as V. N
        /// stores no XML, and Z stores content only when p_PocetZmien is above zero. The input XML
        /// is kept only in mode A or Z with changes above zero.
        /// </summary>
        public string p_ObsahRezim { get; set; }

        //Posledny novy Code (viz m_DalsiKod).
        private string _sPoslednyKod = "";

        /// <summary>
        /// Connection and SQL provider are required. A null database name becomes empty, so m_T
        /// emits only the quoted table name.
        /// </summary>
        public XmlIoRepository(IDbConnection a_con, SqlSourceProvider a_sql
            , DbPlatform a_platform, string a_sDbName) {

            if (a_con == null) { throw new ArgumentNullException("a_con"); }
            if (a_sql == null) { throw new ArgumentNullException("a_sql"); }
            _con = a_con;
            _sql = a_sql;
            _platform = a_platform;
            _sDbName = a_sDbName ?? "";
            p_ObsahRezim = "V";
        }

        /// <summary>
        /// Gives a fresh parameter set that already holds the platform-qualified header table under
        /// Tab.
        /// </summary>
        private Dictionary<string, string> m_Dic() {
            return new Dictionary<string, string>() { { "Tab", m_T(i_sTable) } };
        }

        //
        //  Insert zaznamu. Vrati Code noveho zaznamu.
        //
        public string m_Insert(XmlIoRecord a_rec) {
            if (a_rec == null) { throw new ArgumentNullException("a_rec"); }

            bool bOriez = false;

            string sObsahRezim = (p_ObsahRezim ?? "V").Trim().ToUpperInvariant();
            bool bPrilohy = (a_rec.p_PocetZmien > 0);
            bool bVyhodene = false;
            // Example with p_PocetZmien = 3: mode V stores output only, and A or Z store input and
            // output. With p_PocetZmien = 0, mode Z stores nothing, and V or A store output only.
            bool bObsah = sObsahRezim != "N" && (sObsahRezim != "Z" || bPrilohy);
            bool bOrezat = bObsah && (sObsahRezim == "A" || sObsahRezim == "Z") && bPrilohy;
            bool bUlozit = bObsah;

            // Output XML always has its attachments emptied when it is stored. Input XML is
            // processed only in the bOrezat case and otherwise becomes NULL. Both calls share
            // bVyhodene and bOriez, so a hit in either XML marks the whole record.
            string sIn = bOrezat ? m_BezPriloh(a_rec.p_XmlIn, ref bVyhodene) : null;
            string sOut = bUlozit ? m_BezPriloh(a_rec.p_XmlOut, ref bVyhodene) : null;

            sIn = bOrezat ? m_Trim(sIn, ref bOriez) : null;
            sOut = bUlozit ? m_Trim(sOut, ref bOriez) : null;

            //Velkost vystupu v KB
            if (a_rec.p_VystupKb <= 0 && !string.IsNullOrEmpty(a_rec.p_XmlOut)) {
                // Size is counted from the original output, attachments included, in UTF-8 bytes
                // rounded up. For example, 1025 bytes gives (1025+1023)/1024 = 2 KB. A positive
                // value set by the caller is kept as it is.
                long iBytes = Encoding.UTF8.GetByteCount(a_rec.p_XmlOut);
                a_rec.p_VystupKb = (int)((iBytes + 1023) / 1024);
            }

            // Local clock time, formatted later by m_D for the platform.
            DateTime dtNow = DateTime.Now;

            //Nazov dialogu : pri SQL Servri @CALLAZA_FXMLIO.U_CALLAZA_NAME je nvarchar(100),
            //teda literal musi byt <= 100.
            string sNazov = (a_rec.p_Nazov ?? "").Trim();
            // An empty name falls back to ObjType/DocEntry, for example 13/245. A null ObjType
            // gives /245.
            if (sNazov.Length == 0) {
                sNazov = a_rec.p_ObjType + "/" + a_rec.p_DocEntry.ToString(CultureInfo.InvariantCulture);
            } else if (sNazov.Length > 100) {
                sNazov = sNazov.Substring(0, 100);
            }

            // Every value becomes a ready SQL text: strings go through m_Q, where null gives NULL,
            // numbers through m_N, and the timestamp through m_D. The template inserts these texts
            // as they are.
            Dictionary<string, string> dicParam = m_Dic();
            dicParam["NameLit"] = m_Q(sNazov);
            dicParam["SmerLit"] = m_Q(a_rec.p_Smer);
            dicParam["ObjTypLit"] = m_Q(a_rec.p_ObjType);
            dicParam["DocEntLit"] = m_N(a_rec.p_DocEntry);
            dicParam["DocNumLit"] = m_N(a_rec.p_DocNum);
            dicParam["CardLit"] = m_Q(a_rec.p_CardCode);
            dicParam["EpostLit"] = m_Q(a_rec.p_Postman);
            dicParam["DatumLit"] = m_D(dtNow);
            dicParam["StavLit"] = m_Q(a_rec.p_Stav);
            dicParam["ChybaLit"] = m_Q(a_rec.p_Chyba);
            dicParam["VstupLit"] = m_Q(a_rec.p_PathIn);
            dicParam["VystupLit"] = m_Q(a_rec.p_PathOut);
            dicParam["XmlInLit"] = m_Q(sIn);
            dicParam["XmlOutLit"] = m_Q(sOut);
            // Records which content reduction happened; see m_Oriez.
            dicParam["OriezLit"] = m_Q(m_Oriez(bOriez, bObsah, bVyhodene));
            dicParam["SadyLit"] = m_Q(a_rec.p_Sady);
            dicParam["ZmienLit"] = m_N(a_rec.p_PocetZmien);
            dicParam["ZmenyLit"] = m_Q(a_rec.p_Zmeny);
            dicParam["VarovLit"] = m_Q(a_rec.p_Varovania);
            dicParam["PrilohLit"] = m_N(a_rec.p_PocetPriloh);
            dicParam["PrilMbLit"] = m_N(a_rec.p_PrilohyKb);
            dicParam["VelKbLit"] = m_N(a_rec.p_VystupKb);

            //HANA : Code sa generuje pred vlozenim.
            if (_platform == DbPlatform.Hana) {
                // On HANA the Code is read here before the insert and kept in _sPoslednyKod, and
                // m_InsertReturningCode returns that value. On SQL Server CodeLit stays unset, and
                // the Code comes back from the wrapping statement.
                dicParam["CodeLit"] = m_DalsiKod();
            }

            string sInsert = _sql.m_GetSelect("InsertXmlIo", dicParam);
            // The Code is written back into a_rec as well as returned.
            a_rec.p_Code = m_InsertReturningCode(sInsert);
            return a_rec.p_Code;
        }

        //
        //  Ulozi kazdu prilohu XML, podla a_bAjObsah aj s jej Base64 obsahom, do @CALLAZA_FXMLIO1.
        //
        public string m_InsertPrilohy(string a_sCode, IList<string> a_lstNazvy
            , IList<string> a_lstObsah, IList<bool> a_lstOdoslane, bool a_bAjObsah) {

            // Returns an empty string on success or when there is nothing to insert, and otherwise
            // a message. Database errors are returned as text, not thrown.
            if (string.IsNullOrEmpty(a_sCode)) {
                return "";
            }
            if (a_lstNazvy == null || a_lstNazvy.Count == 0) {
                return "";
            }

            int iInsertov = 0;
            for (int i = 0; i < a_lstNazvy.Count; i++) {
                string sNazov = a_lstNazvy[i] ?? "";
                // A missing flag counts as sent: a null list, or an index past its end, gives Y.
                bool bSend = (a_lstOdoslane == null || i >= a_lstOdoslane.Count || a_lstOdoslane[i]);

                //pri SQL Servri je U_CALLAZA_NAME / U_CALLAZA_ID nvarchar(100)
                if (sNazov.Length > 100) { sNazov = sNazov.Substring(0, 100); }

                string sB64 = null;
                // Base64 content is stored only when a_bAjObsah is set and a matching entry
                // exists; otherwise the column gets NULL.
                if (a_bAjObsah && a_lstObsah != null && i < a_lstObsah.Count) {
                    sB64 = a_lstObsah[i];
                }

                // Each attachment runs as its own statement. The first failure returns at once,
                // and rows inserted before it are not removed here.
                try {
                    Dictionary<string, string> dicPar = new Dictionary<string, string>();
                    dicPar["Tab"] = m_T(i_sTablePril);
                    dicPar["NameLit"] = m_Q(sNazov);
                    dicPar["CodeLit"] = m_Q(a_sCode);
                    dicPar["B64Lit"] = m_Q(sB64);
                    dicPar["SendLit"] = m_Q(bSend ? "Y" : "N");

                    m_Exec(_sql.m_GetSelect("InsertXmlIoPriloha", dicPar));
                    iInsertov++;
                } catch (Exception e) {
                    return "Prilohy sa do " + i_sTablePril + " nezapisali: " + e.Message;
                }
            }

            if (iInsertov != a_lstNazvy.Count) {
                return "Do " + i_sTablePril + " sa zapisalo " + iInsertov
                    + " z " + a_lstNazvy.Count + " priloh.";
            }
            return "";
        }

        //
        //  Posledny zaznam daneho dokladu v danom smere. Prazdny retazec = zaznam neexistuje.
        //
        public string m_FindLast(string a_sSmer, string a_sObjType, int a_iDocEntry) {
            Dictionary<string, string> dicParam = m_Dic();
            // Direction and object type have their apostrophes doubled but get no surrounding
            // quotes, so the template supplies them. An empty result means no record exists.
            dicParam["Smer"] = m_Hodnota(a_sSmer);
            dicParam["ObjType"] = m_Hodnota(a_sObjType);
            dicParam["DocEntry"] = m_N(a_iDocEntry);
            return m_Scalar(_sql.m_GetSelect("SelectXmlIoPosledny", dicParam));
        }

        //
        //  Obsah zaznamu vratane ciest k suborom. Vrati null, ak zaznam neexistuje.
        //
        public XmlIoObsah m_Obsah(string a_sCode) {
            if (string.IsNullOrEmpty(a_sCode)) { return null; }

            int iCode;
            // Surrounding spaces are trimmed, so " 12 " is looked up as 12. A non-numeric Code
            // such as ABC returns null without any query.
            if (!int.TryParse(a_sCode.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out iCode)) {
                //Neciselny Code neexistuje
                return null;
            }

            Dictionary<string, string> dicParam = m_Dic();
            dicParam["Code"] = m_N(iCode);

            using (IDbCommand cmd = _con.CreateCommand()) {
                cmd.CommandText = _sql.m_GetSelect("SelectXmlIoObsah", dicParam);
                cmd.CommandTimeout = 60;

                using (IDataReader rd = cmd.ExecuteReader()) {
                    // Only the first row is read; an empty result gives null.
                    if (!rd.Read()) { return null; }

                    XmlIoObsah obsah = new XmlIoObsah();
                    obsah.p_Code = m_Str(rd, "Code");
                    obsah.p_Smer = m_Str(rd, "Smer");
                    obsah.p_ObjType = m_Str(rd, "ObjTyp");
                    obsah.p_DocEntry = m_Int(rd, "DocEntry");
                    obsah.p_DocNum = m_Int(rd, "DocNum");
                    // Only the stored flag Y counts as truncated. P, V, N and NULL all give false.
                    obsah.p_Orezane = (m_Str(rd, "Oriez") == "Y");
                    obsah.p_CestaIn = m_Str(rd, "CestaIn");
                    obsah.p_CestaOut = m_Str(rd, "CestaOut");
                    obsah.p_XmlIn = m_Str(rd, "XmlIn");
                    obsah.p_XmlOut = m_Str(rd, "XmlOut");

                    return obsah;
                }
            }
        }

        //
        //  Citanie hodnoty z readera : NULL sa mapuje na prazdny retazec.
        //
        private static string m_Str(IDataReader a_rd, string a_sStlpec) {
            // GetOrdinal throws if the template result lacks the column. Values are trimmed.
            int idx = a_rd.GetOrdinal(a_sStlpec);
            if (!a_rd.IsDBNull(idx)) {
                return Convert.ToString(a_rd.GetValue(idx)).Trim();
            }
            return "";
        }

        //
        //  Citanie cisla z readera : NULL sa mapuje na 0.
        //
        private static int m_Int(IDataReader a_rd, string a_sStlpec) {
            int idx = a_rd.GetOrdinal(a_sStlpec);
            if (a_rd.IsDBNull(idx)) { return 0; }

            try {
                // Any conversion failure, such as non-numeric text or a number out of Int32 range,
                // gives 0 instead of throwing.
                return Convert.ToInt32(a_rd.GetValue(idx), CultureInfo.InvariantCulture);
            } catch {
                return 0;
            }
        }

        /// <summary>
        /// Stores the validation flag, hash, message and current time. The status becomes V only
        /// when a_sValid is exactly Y, so null or a lowercase y give E. An empty Code does nothing.
        /// </summary>
        public void m_SetValidation(string a_sCode, string a_sValid, string a_sHash
            , string a_sMsg) {

            if (string.IsNullOrEmpty(a_sCode)) { return; }

            DateTime dtNow = DateTime.Now;

            Dictionary<string, string> dicParam = m_Dic();
            dicParam["ValidLit"] = m_Q(a_sValid);
            dicParam["DatumLit"] = m_D(dtNow);
            dicParam["HashLit"] = m_Q(a_sHash);
            dicParam["MsgLit"] = m_Q(a_sMsg);
            dicParam["StavLit"] = m_Q(a_sValid == "Y" ? "V" : "E");
            dicParam["CodeLit"] = m_QCode(a_sCode);

            m_Exec(_sql.m_GetSelect("UpdateXmlIoValidacia", dicParam));
        }

        //
        //  Partner a nazov firmy dokladu. Nazov sa oreze na 200 znakov. Chyba zapisu
        //  nesmie zhodit export.
        //
        public string m_SetPartner(string a_sCode, string a_sCardCode
            , string a_sNazov) {

            if (string.IsNullOrEmpty(a_sCode)) { return ""; }

            try {
                Dictionary<string, string> dicParam = m_Dic();
                dicParam["CardLit"] = m_Q(a_sCardCode);
                // The name is trimmed and cut to 200 characters. Null becomes the empty literal
                // N'' rather than NULL.
                dicParam["NazovLit"] = m_Q(m_Orez(a_sNazov, 200));
                dicParam["CodeLit"] = m_QCode(a_sCode);
                m_Exec(_sql.m_GetSelect("UpdateXmlIoPartner", dicParam));
                return "";
            } catch (Exception e) {
                return "Dodavatela sa do " + i_sTable + " nepodarilo zapisat "
                    + "(je zalozene U_CALLAZA_CNAME?): " + e.Message;
            }
        }

        //
        //  Zapise doklad k uz existujucemu zaznamu. Koriguje sa ObjType aj DocEntry.
        //
        public string m_SetDoklad(string a_sCode, string a_sObjType, int a_iDocEntry) {
            if (string.IsNullOrEmpty(a_sCode)) { return ""; }

            // Like m_SetPartner, a database error is returned as a message instead of being
            // thrown.
            try {
                Dictionary<string, string> dicParam = m_Dic();
                dicParam["ObjTypLit"] = m_Q(a_sObjType);
                dicParam["DocEntLit"] = m_N(a_iDocEntry);
                dicParam["CodeLit"] = m_QCode(a_sCode);
                m_Exec(_sql.m_GetSelect("UpdateXmlIoDoklad", dicParam));
                return "";
            } catch (Exception e) {
                return "Doklad sa do " + i_sTable + " nepodarilo zapisat: " + e.Message;
            }
        }

        /// <summary>
        /// Trims first, then cuts: with a maximum of 200, a 250-character text keeps its first 200
        /// characters.
        /// </summary>
        private static string m_Orez(string a_s, int a_iMax) {
            string sIn = (a_s ?? "").Trim();
            return sIn.Length <= a_iMax ? sIn : sIn.Substring(0, a_iMax);
        }

        //
        //  Odoslane, Dátum odoslania + identifikátor odoslaného dokladu.
        //
        public void m_SetSent(string a_sCode, string a_sIdDokl) {
            // An empty Code is ignored silently. Unlike m_SetPartner, database errors propagate to
            // the caller, and the same holds for m_SetPrijate and m_SetError.
            if (string.IsNullOrEmpty(a_sCode)) { return; }

            DateTime dtNow = DateTime.Now;

            Dictionary<string, string> dicParam = m_Dic();
            dicParam["DatumLit"] = m_D(dtNow);
            dicParam["IdDoklLit"] = m_Q(a_sIdDokl);
            dicParam["CodeLit"] = m_QCode(a_sCode);

            m_Exec(_sql.m_GetSelect("UpdateXmlIoOdoslane", dicParam));
        }

        //
        //  Prijaté : identifikátor dokladu.
        //
        public void m_SetPrijate(string a_sCode, string a_sIdDokl) {
            if (string.IsNullOrEmpty(a_sCode)) { return; }

            Dictionary<string, string> dicParam = m_Dic();
            dicParam["IdDoklLit"] = m_Q(a_sIdDokl);
            dicParam["CodeLit"] = m_QCode(a_sCode);

            m_Exec(_sql.m_GetSelect("UpdateXmlIoPrijate", dicParam));
        }

        //
        //  Stav chyba.
        //
        public void m_SetError(string a_sCode, string a_sChyba) {
            if (string.IsNullOrEmpty(a_sCode)) { return; }

            Dictionary<string, string> dicParam = m_Dic();
            dicParam["ChybaLit"] = m_Q(a_sChyba);
            dicParam["CodeLit"] = m_QCode(a_sCode);

            m_Exec(_sql.m_GetSelect("UpdateXmlIoChyba", dicParam));
        }

        //
        //  Vlozi zaznam a vrati jeho Code.
        //
        private string m_InsertReturningCode(string a_sInsert) {
            // The finished insert statement is nested as plain text under Insert in the wrapping
            // template.
            Dictionary<string, string> dicParam = new Dictionary<string, string>();
            dicParam["Insert"] = a_sInsert;

            // This relies on m_DalsiKod having run for this same insert. _sPoslednyKod is instance
            // state, so inserts must not interleave on one instance.
            if (_platform == DbPlatform.Hana) {
                //HANA : Code bol vygenerovany vopred v m_DalsiKod.
                m_Exec(_sql.m_GetSelect("InsertXmlIoSCode", dicParam));
                return _sPoslednyKod;
            }

            // On SQL Server the wrapper must return the new Code in the first column of the first
            // row. No row, or NULL, gives an empty string.
            return m_Scalar(_sql.m_GetSelect("InsertXmlIoSCode", dicParam));
        }

        //
        //  Dalsi Code pre novy zaznam. Ak dotaz nic nevrati, zacina sa od 1.
        //
        private string m_DalsiKod() {
            Dictionary<string, string> dicParam = new Dictionary<string, string>();
            dicParam["Tab"] = m_T(i_sTable);

            // An empty or NULL result becomes 1, so the first row of an empty table gets Code 1.
            string sKod = m_Scalar(_sql.m_GetSelect("SelectXmlIoDalsiCode", dicParam));
            _sPoslednyKod = (sKod ?? "").Trim();
            if (_sPoslednyKod.Length == 0) { _sPoslednyKod = "1"; }
            return _sPoslednyKod;
        }

        //
        //  Hodnota do uvodzoviek vo WHERE podmienke : apostrof zdvojime.
        //
        private static string m_Hodnota(string a_s) {
            // Null becomes an empty string, and O'Neil becomes O''Neil.
            return (a_s ?? "").Replace("'", "''");
        }

        //
        //  Spustenie prikazu a vrátenie prveho stlpca prveho riadka.
        //
        private string m_Scalar(string a_sSql) {
            using (IDbCommand cmd = _con.CreateCommand()) {
                cmd.CommandText = a_sSql;
                cmd.CommandTimeout = 60;

                object obj = cmd.ExecuteScalar();
                // No row and DBNull both map to an empty string, and the text is trimmed.
                return (obj == null || obj == DBNull.Value) ? "" : Convert.ToString(obj).Trim();
            }
        }

        //
        //  Spustenie prikazu bez citania vysledku.
        //
        private void m_Exec(string a_sSql) {
            using (IDbCommand cmd = _con.CreateCommand()) {
                cmd.CommandText = a_sSql;
                cmd.CommandTimeout = 60;
                cmd.ExecuteNonQuery();
            }
        }

        //
        //  V = obsah sa vobec neukladal, P = z obsahu boli vyhodene prilohy,
        //  Y = XML presiahlo i_iMaxObsah, N = obsah ulozeny cely.
        //
        private static string m_Oriez(bool a_bOriez, bool a_bObsah, bool a_bPrilohy) {
            // The checks run in order. Content that was not stored wins over everything else, and
            // stripped attachments win over excess length. So an XML that lost its attachments and
            // was still too long is marked P, not Y.
            if (!a_bObsah) { return "V"; }
            if (a_bPrilohy) { return "P"; }     //vo vystupe chybaju prílohy (režim A alebo Z)
            return a_bOriez ? "Y" : "N";        //Y = XML presiahlo maximum
        }

        //
        //  Vyprazdni obsah elementov EmbeddedDocumentBinaryObject (Base64 prilohy);
        //  samotne tagy a ich atributy zostavaju.
        //
        private static string m_BezPriloh(string a_sXml, ref bool a_bVyhodene) {
            if (string.IsNullOrEmpty(a_sXml)) { return a_sXml; }

            // Keeps the opening tag and the closing tag (groups 1 and 2) and drops the text
            // between them. A match always removes at least one character, so a change in length
            // reliably detects it. The flag is only set here, never cleared.
            string sOut = i_rxPriloha.Replace(a_sXml, "$1$2");
            if (sOut.Length != a_sXml.Length) { a_bVyhodene = true; }
            return sOut;
        }

        //
        //  XML dlhsie ako i_iMaxObsah sa neulozi.
        //  Orezanie sa zaznamena, aby bolo v tabulke jasne, ze obsah nie je uplny.
        //
        private string m_Trim(string a_sXml, ref bool a_bOriez) {
            // Over-long XML is dropped entirely, not shortened. 400001 characters gives null and
            // sets the flag, while exactly 400000 is kept. An empty string also becomes null, but
            // without setting the flag.
            if (string.IsNullOrEmpty(a_sXml)) { return null; }

            if (a_sXml.Length <= i_iMaxObsah) { return a_sXml; }

            a_bOriez = true;
            return null;
        }

        //
        //  Unicode literal do uvodzoviek (prefix N). Null = SQL NULL.
        //
        private static string m_Q(string a_s) {
            // Null gives an unquoted NULL. Apostrophes are doubled, so It's becomes N'It''s'.
            if (a_s == null) { return "NULL"; }
            return "N'" + a_s.Replace("'", "''") + "'";
        }

        private static string m_N(int a_i) {
            return a_i.ToString(CultureInfo.InvariantCulture);
        }

        //
        //  Ciselny Code sa zapise ako cislo, neciselny ako literal - dotaz
        //  vtedy nic nenajde a update nic neupravi.
        //
        private static string m_QCode(string a_sCode) {
            int iCode;
            // "12" becomes 12, while "A1" becomes N'A1', which matches no numeric Code.
            if (!int.TryParse(a_sCode, NumberStyles.Integer, CultureInfo.InvariantCulture, out iCode)) {
                return m_Q(a_sCode);
            }
            return iCode.ToString(CultureInfo.InvariantCulture);
        }

        //
        //  Datum v ISO formate : HANA s medzerou, MSSQL s oddelovacom T.
        //
        private string m_D(DateTime a_dt) {
            // Seconds are the finest unit kept; milliseconds are dropped. Neither form carries a
            // time zone.
            if (_platform == DbPlatform.Hana) {
                return "'" + a_dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            }
            return "'" + a_dt.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        //
        //  Identifikátor stlpca (v HANA v uvodzovkach).
        //
        private string m_C(string a_sName) {
            // Outside HANA the name is returned unchanged, without brackets.
            if (_platform != DbPlatform.Hana) {
                return a_sName;
            }
            return "\"" + a_sName + "\"";
        }

        //
        //  Plne kvalifikované pomenovanie tabulky podla platformy pripojenia.
        //
        private string m_T(string a_sName) {
            // HANA gives "DB"."TABLE", and SQL Server gives [DB].dbo.[TABLE] with the schema fixed
            // to dbo. Without a database name, only the quoted table name is returned.
            if (_platform == DbPlatform.Hana) {
                if (!string.IsNullOrEmpty(_sDbName)) {
                    return "\"" + _sDbName + "\".\"" + a_sName + "\"";
                }
                return "\"" + a_sName + "\"";
            }
            if (!string.IsNullOrEmpty(_sDbName)) {
                return "[" + _sDbName + "].dbo.[" + a_sName + "]";
            }
            return "[" + a_sName + "]";
        }

        /// <summary>
        /// Matches an EmbeddedDocumentBinaryObject element with any namespace prefix,
        /// case-insensitively, and captures the opening tag with its attributes and the closing
        /// tag. The content between them must be at least one character and contain no '&lt;'.
        /// </summary>
        private static readonly Regex i_rxPriloha = new Regex(
            "(<(?:\\w+:)?EmbeddedDocumentBinaryObject\\b[^>]*>)[^<]+(</(?:\\w+:)?EmbeddedDocumentBinaryObject>)"
            , RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }

}
