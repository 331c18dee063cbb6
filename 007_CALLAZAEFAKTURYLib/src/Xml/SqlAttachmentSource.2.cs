/*
 * Collects the files to attach to an outgoing document: the invoice PDF found by path, and the
 * document's stored attachments read from the database. Stored attachments are kept only if the
 * file exists and its extension is on the allowed list, and the whole set is then cut to a size
 * limit. m_Collect drives the run from an OverrideRuleSet. Rejected files become warnings and are
 * remembered in p_Posledne with a reason; accepted ones are returned. p_Posledne and p_Warnings
 * keep growing across calls on the same instance, while p_PocetPriloh and p_VelkostKb describe
 * only the last call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Xml
{

    /// <summary>
    /// Jedna priloha dokladu.
    /// </summary>
    public class AttachmentItem
    {
        /// <summary>
        /// New items count as sent with an empty reason; only m_Vynechana and the size limit set
        /// p_Odoslana to false.
        /// </summary>
        public AttachmentItem()
        {
            p_Odoslana = true;
            p_Dovod = "";
        }

        /// <summary>Nazov prilohy.</summary>
        public string p_FileName { get; set; }
        /// <summary>Cela cesta na disku - potrebna na nacitanie suboru.</summary>
        public string p_FullPath { get; set; }
        /// <summary>MIME typ (napr. application/pdf).</summary>
        public string p_MimeType { get; set; }
        /// <summary>Doplnkovy popis; pri PDF faktury je to "Faktura".</summary>
        public string p_Description { get; set; }
        /// <summary>
        /// Size in bytes from FileInfo.Length; both the size limit and the KB total are computed
        /// from it.
        /// </summary>
        public long p_Size { get; set; }
        /// <summary>True pre PDF faktury.</summary>
        public bool p_IsInvoicePdf { get; set; }
        /// <summary>Ci sa priloha pripojila k odoslanym.</summary>
        public bool p_Odoslana { get; set; }
        /// <summary>Dovod, ak sa nepripojila.</summary>
        public string p_Dovod { get; set; }
    }

    /// <summary>
    /// Zdroj priloh dokladu z databazy (SelectPrilohyDokladu / SelectPrilohyDokladuOznacene).
    /// </summary>
    public class SqlAttachmentSource : IAttachmentSource
    {
        private readonly IDbConnection _con;
        private readonly SqlSourceProvider _sql;
        private readonly DocumentContext _doc;
        private readonly string _sDbName;
        /// <summary>
        /// Path of the generated XML; its folder and base name locate the default PDF and fill
        /// {NAZOV}.
        /// </summary>
        private readonly string _sXmlFullPath;
        private readonly List<string> _lstWarnings = new List<string>();
        /// <summary>
        /// Every file seen, sent or skipped, kept unique by path with case ignored; see
        /// m_Zapamataj.
        /// </summary>
        private readonly List<AttachmentItem> _lstVsetky = new List<AttachmentItem>();

        public SqlAttachmentSource(IDbConnection a_con, SqlSourceProvider a_sql,
            DocumentContext a_doc, string a_sDbName, string a_sXmlFullPath)
        {
            if (a_con == null) { throw new ArgumentNullException("a_con"); }
            if (a_sql == null) { throw new ArgumentNullException("a_sql"); }
            if (a_doc == null) { throw new ArgumentNullException("a_doc"); }
            _con = a_con;
            _sql = a_sql;
            _doc = a_doc;
            _sDbName = a_sDbName ?? "";
            _sXmlFullPath = a_sXmlFullPath ?? "";
            // Collection is on by default; when it is off, the limit and totals still run, on an
            // empty list.
            p_PrilohyPovolene = true;
        }

        private string m_Prefix()
        {
            if (string.IsNullOrEmpty(_sDbName)) { return ""; }
            // Qualifier put before table names: "\"DB\"." on Hana, "[DB].dbo." otherwise, and
            // empty to stay in the connection's database.
            return _sql.p_Platform == DbPlatform.Hana ? "\"" + _sDbName + "\"." : "[" + _sDbName + "].dbo.";
        }

        public IList<string> p_Warnings { get { return _lstWarnings; } }
        public int p_PocetPriloh { get; private set; }
        /// <summary>
        /// Total size of the returned files in kilobytes, rounded up.
        /// </summary>
        public int p_VelkostKb { get; private set; }

        /// <summary>Vsetky prilohy posledneho zberu, aj vynechane.</summary>
        public IList<AttachmentItem> p_Posledne { get { return _lstVsetky; } }

        /// <summary>
        /// Ci sa maju prilohy dokladu vobec zbierat.
        /// </summary>
        public bool p_PrilohyPovolene { get; set; }

        /// <returns>Zoznam pripojenych priloh.</returns>
        public IList<AttachmentItem> m_Collect(OverrideRuleSet a_set)
        {
            List<AttachmentItem> lokLst = new List<AttachmentItem>();
            // A null rule set returns an empty list and leaves the counts from an earlier call
            // unchanged.
            if (a_set == null) { return lokLst; }

            // The mode defaults to "N"; only "F" and "A" read stored attachments, and any other
            // value sends at most the PDF.
            string lokMod = (a_set.p_Attachments ?? "N").Trim().ToUpperInvariant();

            if (p_PrilohyPovolene)
            {
                // The PDF is added first, so under a size limit it is kept ahead of the stored
                // attachments.
                if (a_set.p_AttachPdf) { m_AddPdf(a_set, lokLst); }
                if (lokMod == "F" || lokMod == "A")
                {
                    m_AddDocAttachments(lokMod, lokLst);
                }
            }

            // The limit runs before the totals, so p_PocetPriloh and p_VelkostKb count only what
            // is actually attached.
            m_ApplyLimit(a_set, lokLst);

            long lokSpolu = 0;
            foreach (AttachmentItem lokIt in lokLst) { lokSpolu += lokIt.p_Size; }
            p_PocetPriloh = lokLst.Count;

            // aj malinka priloha sa pocita ako 1 KB
            p_VelkostKb = (int)((lokSpolu + 1023) / 1024);

            // Accepted files are recorded after the limit, so a file skipped earlier under the
            // same path flips back to sent.
            foreach (AttachmentItem lokIt in lokLst) { m_Zapamataj(lokIt); }
            return lokLst;
        }

        /// <summary>Priloha, ktorej subor chyba alebo nevyhovuje MIME zoznamu - do XML sa nepripaja.</summary>
        private void m_Vynechana(string a_sFile, string a_sFull, string a_sDovod)
        {
            // A warning with identical text is added only once.
            string lokW = "Priloha '" + a_sFile + "' ma " + a_sDovod + " - vynechana.";
            if (!_lstWarnings.Contains(lokW)) { _lstWarnings.Add(lokW); }
            AttachmentItem lokIt = new AttachmentItem();
            lokIt.p_FileName = a_sFile;
            lokIt.p_FullPath = a_sFull;
            lokIt.p_Odoslana = false;
            lokIt.p_Dovod = a_sDovod;
            m_Zapamataj(lokIt);
        }

        /// <summary>
        /// The key is the full path if set, otherwise the file name, trimmed and compared with case
        /// ignored. A repeat never adds a second entry, and only a sent report can clear an earlier
        /// skip, never the other way round.
        /// </summary>
        private void m_Zapamataj(AttachmentItem a_it)
        {
            if (a_it == null) { return; }
            string lokKey = (a_it.p_FullPath ?? a_it.p_FileName ?? "").Trim();
            foreach (AttachmentItem lokInv in _lstVsetky)
            {
                if (!string.Equals((lokInv.p_FullPath ?? lokInv.p_FileName ?? "").Trim(),
                    lokKey, StringComparison.OrdinalIgnoreCase)) { continue; }

                if (a_it.p_Odoslana)
                {
                    lokInv.p_Odoslana = true;
                    lokInv.p_Dovod = "";
                }
                // Opakovane nahlasenie rovnakej prilohy nie je dalsia priloha.
                return;
            }
            _lstVsetky.Add(a_it);
        }

        private void m_AddPdf(OverrideRuleSet a_set, List<AttachmentItem> a_lst)
        {
            // A missing path or a missing file only adds a warning; the PDF is then absent and
            // collection goes on.
            string lokPath = m_PdfPath(a_set);
            if (string.IsNullOrEmpty(lokPath))
            {
                _lstWarnings.Add("PDF faktury: cestu sa nepodarilo zostavit.");
                return;
            }
            if (!File.Exists(lokPath))
            {
                _lstWarnings.Add("PDF faktury sa nenaslo: " + lokPath);
                return;
            }
            // Name and path come from FileInfo, so p_FullPath is absolute and matches the keys
            // used in m_Zapamataj.
            FileInfo lokFile = new FileInfo(lokPath);
            AttachmentItem lokIt = new AttachmentItem();
            lokIt.p_FileName = lokFile.Name;
            lokIt.p_FullPath = lokFile.FullName;
            lokIt.p_MimeType = "application/pdf";
            lokIt.p_Description = "Faktura";
            lokIt.p_Size = lokFile.Length;
            lokIt.p_IsInvoicePdf = true;
            a_lst.Add(lokIt);
        }

        /// <summary>
        /// [PdfLayout] je cesta so zastupnymi znakmi {NAZOV}, {DOCENTRY} a {DOCNUM}; bez cesty
        /// sa PDF hlada pod menom XML v rovnakej zlozke.
        /// </summary>
        private string m_PdfPath(OverrideRuleSet a_set)
        {
            string lokLay = (a_set.p_PdfLayout ?? "").Trim();
            // A layout without a backslash is not treated as a path; e.g. the XML "C:\out\F1.xml"
            // gives "C:\out\F1.pdf".
            if (lokLay.Length == 0 || lokLay.IndexOf('\\') < 0)
            {
                if (string.IsNullOrEmpty(_sXmlFullPath)) { return null; }
                return Path.Combine(Path.GetDirectoryName(_sXmlFullPath),
                    Path.GetFileNameWithoutExtension(_sXmlFullPath) + ".pdf");
            }

            string lokNazov = string.IsNullOrEmpty(_sXmlFullPath) ? "" : Path.GetFileNameWithoutExtension(_sXmlFullPath);
            // E.g. the layout "D:\pdf\{NAZOV}_{DOCNUM}.pdf" with F1.xml and DocNum 55 gives
            // "D:\pdf\F1_55.pdf"; the placeholders are case-sensitive.
            return lokLay.Replace("{NAZOV}", lokNazov)
                .Replace("{DOCENTRY}", _doc.p_DocEntry.ToString(CultureInfo.InvariantCulture))
                .Replace("{DOCNUM}", _doc.p_DocNum.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Prilohy ulozene v dokumente - priecinok, meno suboru a pripona z tabulky ATC1.
        /// V mode F sa pri existujucom stlpci CopyToTrgt berú len oznacene prilohy.
        /// </summary>
        private void m_AddDocAttachments(string a_sMode, List<AttachmentItem> a_lst)
        {
            bool lokHasCopyFlag = m_HasCopyFlag();
            // Only mode F with the column present switches to the marked-only query; mode F
            // without the column falls back to all attachments and adds a warning.
            bool lokMusiMatchovat = a_sMode == "F" & lokHasCopyFlag;
            if (a_sMode == "F" && !lokHasCopyFlag)
            { _lstWarnings.Add("ATC1 nema stlpec CopyToTrgt - posielaju sa vsetky prilohy dokladu."); }

            Dictionary<string, string> lokParams = new Dictionary<string, string>();
            lokParams["FirmaDB"] = m_Prefix();
            // TabDokl is the header table derived from the object type, e.g. OINV.
            lokParams["TabDokl"] = _doc.m_DocTable();
            lokParams["DocEntry"] = _doc.p_DocEntry.ToString(CultureInfo.InvariantCulture);

            string lokSql = _sql.m_GetSelect(lokMusiMatchovat
                ? "SelectPrilohyDokladuOznacene" : "SelectPrilohyDokladu", lokParams);

            // All rows are read into memory before any disk checks, so the reader is closed before
            // files are touched; each row holds folder, name and extension as trimmed strings.
            List<string[]> lokKand = new List<string[]>();
            using (IDbCommand lokCmd = _con.CreateCommand())
            {
                lokCmd.CommandText = lokSql;
                lokCmd.CommandTimeout = 30;
                try
                {
                    using (IDataReader lokRd = lokCmd.ExecuteReader())
                    {
                        while (lokRd.Read())
                        { lokKand.Add(new string[] { m_S(lokRd, 0), m_S(lokRd, 1), m_S(lokRd, 2) }); }
                    }
                }
                catch (Exception lokExc)
                {
                    // A query failure adds a warning and no stored attachments, but a PDF already
                    // in the list stays.
                    _lstWarnings.Add("Prilohy dokladu sa nepodarilo nacitat: " + lokExc.Message);
                    return;
                }
            }

            foreach (string[] lokR in lokKand)
            {
                string lokPath = lokR[0];
                string lokFile = lokR[1];
                string lokExt = lokR[2];
                // Rows without a file name are skipped with no warning and no inventory entry.
                if (string.IsNullOrEmpty(lokFile)) { continue; }

                string lokName = lokFile + (string.IsNullOrEmpty(lokExt) ? "" : "." + lokExt);
                // E.g. folder "C:\att", name "scan" and extension "png" give "C:\att\scan.png";
                // without a folder the bare name resolves against the current directory.
                string lokFull = string.IsNullOrEmpty(lokPath) ? lokName : Path.Combine(lokPath, lokName);

                if (!File.Exists(lokFull))
                {
                    m_Vynechana(lokName, lokFull, "subor sa nenasiel");
                    continue;
                }

                // Existence is checked before type, so a missing file with a disallowed extension
                // is reported as missing.
                string lokMime = m_Mime(lokExt);
                if (lokMime == null) { m_Vynechana(lokName, lokFull, "typ, ktory PEPPOL nepovoluje"); continue; }  // nie je v povolených formátoch

                FileInfo lokFi = new FileInfo(lokFull);
                AttachmentItem lokIt = new AttachmentItem();
                lokIt.p_FileName = lokFi.Name;
                lokIt.p_FullPath = lokFi.FullName;
                lokIt.p_MimeType = lokMime;
                lokIt.p_Size = lokFi.Length;
                lokIt.p_IsInvoicePdf = false;
                a_lst.Add(lokIt);
            }
        }

        /// <summary>
        /// Ci ATC1 ma stlpec [CopyToTrgt].
        /// </summary>
        private bool m_HasCopyFlag()
        {
            Dictionary<string, string> lokParams = new Dictionary<string, string>();
            // The schema name is quote-doubled for use inside a string literal; an empty database
            // name is passed as empty.
            lokParams["Schema"] = (_sDbName ?? "").Replace("'", "''");

            string lokSql = _sql.m_GetSelect("SelectMaCopyToTrgt", lokParams);
            using (IDbCommand lokCmd = _con.CreateCommand())
            {
                lokCmd.CommandText = lokSql;
                try
                {
                    object lokRes = lokCmd.ExecuteScalar();
                    // Null, DBNull and any query error all count as no column.
                    return lokRes != null && lokRes != DBNull.Value && Convert.ToInt32(lokRes) > 0;
                }
                catch { return false; }
            }
        }

        /// <remarks>
        /// Limit v MB sa porovnava s velkostou priloh po zakodovani do Base64.
        /// </remarks>
        private void m_ApplyLimit(OverrideRuleSet a_set, List<AttachmentItem> a_lst)
        {
            if (a_set.p_MaxMb <= 0 || a_lst.Count == 0) { return; }

            // E.g. p_MaxMb 2 allows 2097152 characters of Base64 text.
            long lokMax = a_set.p_MaxMb * 1024L * 1024L;
            long lokVel = 0;
            for (int i = 0; i < a_lst.Count; i++)
            {
                // Base64 - 4 znaky na kazde 3 bajty
                long lokB64 = ((a_lst[i].p_Size + 2) / 3) * 4;
                // The first file that would overflow stops the loop; it and every later file are
                // dropped even if a later one would fit.
                if (lokVel + lokB64 > lokMax)
                {
                    string lokW = "Limit " + a_set.p_MaxMb + " MB prekroceny - priloha '"
                        + a_lst[i].p_FileName + "' a dalsie sa nepripajaju.";
                    if (!_lstWarnings.Contains(lokW)) { _lstWarnings.Add(lokW); }
                    for (int j = i; j < a_lst.Count; j++)
                    {
                        a_lst[j].p_Odoslana = false;
                        a_lst[j].p_Dovod = "prekroceny limit " + a_set.p_MaxMb + " MB";
                        m_Zapamataj(a_lst[j]);
                    }
                    // Dropped files are recorded as skipped before removal, so p_Posledne still
                    // lists them with the limit as reason.
                    a_lst.RemoveRange(i, a_lst.Count - i);
                    return;
                }
                lokVel += lokB64;
            }
        }

        private static readonly Dictionary<string, string> _dicMime = m_BuildMime();

        private static Dictionary<string, string> m_BuildMime()
        {
            // Extension keys match with case ignored, so "PDF" and "pdf" map the same.
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["pdf"] = "application/pdf",
                ["png"] = "image/png",
                ["jpg"] = "image/jpeg",
                ["jpeg"] = "image/jpeg",
                ["csv"] = "text/csv",
                ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                ["ods"] = "application/vnd.oasis.opendocument.spreadsheet"
            };
        }

        private static string m_Mime(string a_sExt)
        {
            if (string.IsNullOrEmpty(a_sExt)) { return null; }
            // A leading dot is allowed, e.g. ".JPG" becomes "JPG" and gives image/jpeg; unknown or
            // empty extensions give null, which the caller treats as rejected.
            string lokKey = a_sExt.Trim().TrimStart('.');
            string lokMime;
            return _dicMime.TryGetValue(lokKey, out lokMime) ? lokMime : null;
        }

        private string m_T(string a_sName)
        {
            return SqlSourceProvider.m_Objekt(_sql.p_Platform, _sDbName, a_sName);
        }

        private static string m_S(IDataReader a_rd, int a_i)
        {
            // DBNull becomes ""; every other value is converted to text and trimmed.
            return a_rd.IsDBNull(a_i) ? "" : Convert.ToString(a_rd.GetValue(a_i)).Trim();
        }
    }
}
