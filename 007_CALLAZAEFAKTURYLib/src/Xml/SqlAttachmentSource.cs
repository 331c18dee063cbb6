/*
 * Gathers the attachments for one document, to be sent with its XML. m_Collect first adds the
 * invoice PDF, found next to the XML or through a path pattern in the rule set. It then adds rows
 * from the document attachment table, read through SQL templates. Each file's real type is
 * detected and mapped to an allowed MIME type, or optionally converted to PDF. Finally a total
 * size limit, measured on base64 size, is applied. Every item, sent or skipped, goes into
 * _lstVsetky with a reason, and problems go into _lstWarnings. Neither list is ever cleared, so
 * repeated m_Collect calls on one instance accumulate into them.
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
    /// Zdroj priloh dokladu z databazy pre jeden doklad.
    ///
    /// <para>Limit sa pocita z velkosti priloh po base64 kodovani.</para>
    /// </summary>
    public class SqlAttachmentSource : IAttachmentSource
    {
        /// <summary>
        /// <paramref name="a_sDbName"/> je databaza firmy, <paramref name="a_sXmlFullPath"/> cesta k vytvorenemu XML.
        /// </summary>
        public SqlAttachmentSource(IDbConnection a_con, SqlSourceProvider a_sql, DocumentContext a_doc,
            string a_sDbName, string a_sXmlFullPath)
        {
            // Only the connection, SQL provider and document are required. A null database name or
            // XML path becomes "". An empty database name means unqualified table names. An empty
            // XML path means the invoice PDF can only be found through a pattern.
            if (a_con == null) { throw new ArgumentNullException("a_con"); }
            if (a_sql == null) { throw new ArgumentNullException("a_sql"); }
            if (a_doc == null) { throw new ArgumentNullException("a_doc"); }

            _con = a_con;
            _sql = a_sql;
            _doc = a_doc;
            _sDbName = a_sDbName ?? "";
            _sXmlFullPath = a_sXmlFullPath ?? "";

            // Defaults: attachments are collected, and conversion is off. With conversion off,
            // files of a type missing from _dicMime are skipped rather than converted.
            p_PrilohyPovolene = true;
            p_PrevodNaPdf = false;
        }

        /// <summary>
        /// Prilohy typu, ktory PEPPOL nepovoluje, sa skusia previest na PDF.
        /// </summary>
        public bool p_PrevodNaPdf
        {
            get;
            set;
        }

        #region efektivitu suboru

        /// <summary>
        /// Builds the FirmaDB prefix put in front of table names in SQL templates. For database
        /// FIRMA it gives "FIRMA" in double quotes followed by a dot on HANA, and [FIRMA].dbo. on
        /// other platforms.
        /// </summary>
        private string m_Prefix()
        {
            if (String.IsNullOrEmpty(_sDbName))
            {
                return "";
            }
            return _sql.p_Platform == DbPlatform.Hana
                ? "\"" + _sDbName + "\"."
                : "[" + _sDbName + "].dbo.";
        }

        #endregion

        #region kniznica

        /// <summary>
        /// Returns the live list, so callers see warnings from every m_Collect call made on this
        /// instance.
        /// </summary>
        public IList<string> p_Warnings
        {
            get
            {
                return _lstWarnings;
            }
        }

        /// <summary>
        /// Pocet skutocne pripojenych priloh po definovanom limite.
        /// </summary>
        public int p_PocetPriloh
        {
            get;
            private set;
        }

        /// <summary>
        /// Velkost SKUTOCNE pripojenych priloh v KB.
        /// </summary>
        public int p_VelkostKb
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// Vsetky prilohy - aj tie, ktore sa neodoslali, s dovodom.
        /// </summary>
        public IList<AttachmentItem> p_Posledne
        {
            get
            {
                return _lstVsetky;
            }
        }

        /// <summary>
        /// Ak je false, prilohy dokladu sa nepripajaju.
        /// </summary>
        public bool p_PrilohyPovolene
        {
            get;
            set;
        }

        /// <summary>
        /// Zozbiera prilohy podla pravidla.
        /// </summary>
        public IList<AttachmentItem> m_Collect(OverrideRuleSet a_set)
        {
            // Entry point. A null rule set returns an empty list and leaves the counters and both
            // remembered lists unchanged.
            List<AttachmentItem> o_lst = new List<AttachmentItem>();

            if (a_set == null)
            {
                return o_lst;
            }

            // A null mode counts as N. After trimming and upper-casing, only F and A add document
            // attachments; any other value adds none.
            string o_sMode = (a_set.p_Attachments ?? "N").Trim().ToUpperInvariant();

            // The invoice PDF is added before document attachments, so it sits first in the list.
            // This means the limit check reaches it first.
            if (p_PrilohyPovolene && a_set.p_AttachPdf)
            {
                m_AddPdf(a_set, o_lst);
            }
            if (p_PrilohyPovolene && (o_sMode == "F" || o_sMode == "A"))
            {
                m_AddDocAttachments(o_sMode, o_lst);
            }

            // The limit runs once both sources are in the list. It removes every item from the
            // first one that does not fit.
            m_ApplyLimit(a_set, o_lst);

            // The totals cover only the items left after the limit and use raw file sizes, not
            // base64 sizes. KB is rounded up: 1 byte gives 1, 1024 gives 1, 1025 gives 2, and 0
            // gives 0.
            long o_lSum = 0;
            foreach (AttachmentItem o_it in o_lst)
            {
                o_lSum += o_it.p_Size;
            }
            p_PocetPriloh = o_lst.Count;
            p_VelkostKb = (int)((o_lSum + 1023) / 1024);

            // Sent items are recorded here, after any skipped items already recorded during
            // collection and limiting.
            foreach (AttachmentItem o_it in o_lst)
            {
                m_Zapamataj(o_it);
            }

            return o_lst;
        }

        /// <summary>
        /// Priloha ktora do dokladu NEJDE - zapamata sa aj s dovodom, aby uzivatel vedel preco chyba.
        /// </summary>
        private void m_Vynechana(string a_sFile, string a_sFull, string a_sDovod)
        {
#pragma warning disable MA0074
            // The warning is added only if the same text is not already in the list. The same file
            // with the same reason therefore warns once per instance.
            string o_sW = "Priloha '" + a_sFile + "' ma " + a_sDovod + " - vynechana.";
#pragma warning restore MA0074
            if (!_lstWarnings.Contains(o_sW))
            {
                _lstWarnings.Add(o_sW);
            }

            // The skipped item is recorded with its reason. If this path was already recorded,
            // m_Zapamataj keeps the earlier record instead.
            AttachmentItem o_it = new AttachmentItem();
            o_it.p_FileName = a_sFile;
            o_it.p_FullPath = a_sFull;
            o_it.p_Odoslana = false;
            o_it.p_Dovod = a_sDovod;
            m_Zapamataj(o_it);
        }

        /// <summary>
        /// Zapamata kazdu prilohu raz, v poradi - kluc je cesta k suboru, inak jeho nazov.
        /// </summary>
        private void m_Zapamataj(AttachmentItem a_it)
        {
            if (a_it == null)
            {
                return;
            }

            // The key is the full path when it is not null, otherwise the file name, trimmed and
            // compared without case. An empty but non-null path is used as the key "" as it
            // stands.
            string o_sKey = (a_it.p_FullPath ?? a_it.p_FileName ?? "").Trim();
            foreach (AttachmentItem o_uz in _lstVsetky)
            {
                string o_sKey2 = (o_uz.p_FullPath ?? o_uz.p_FileName ?? "").Trim();
                if (!String.Equals(o_sKey2, o_sKey, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // ta ista priloha - nezapisuje sa dvakrat
                if (a_it.p_Odoslana)
                {
                    // odoslana priloha prepise skorsi zaznam o vynechani
                    o_uz.p_Odoslana = true;
                    o_uz.p_Dovod = "";
                }
                // A duplicate is never added again. A later skipped record leaves an earlier sent
                // one untouched, and the earlier object keeps its own file name and MIME type.
                return;
            }

            _lstVsetky.Add(a_it);
        }

        /// <summary>
        /// PDF faktury ako priloha.
        /// </summary>
        private void m_AddPdf(OverrideRuleSet a_set, List<AttachmentItem> a_lst)
        {
            // A missing or unbuildable PDF path only adds a warning. The invoice PDF is then not
            // recorded in p_Posledne either.
            string o_sPath = m_PdfPath(a_set);
            if (String.IsNullOrEmpty(o_sPath))
            {
                _lstWarnings.Add("PDF faktury: cestu sa nepodarilo zostavit.");
                return;
            }
            if (!File.Exists(o_sPath))
            {
                _lstWarnings.Add("PDF faktury sa nenaslo: " + o_sPath);
                return;
            }

            // p_Size is the raw byte length; m_ApplyLimit converts it to base64 size.
            FileInfo o_fi = new FileInfo(o_sPath);
            AttachmentItem o_it = new AttachmentItem();
            o_it.p_FileName = o_fi.Name;
            o_it.p_FullPath = o_fi.FullName;
            o_it.p_MimeType = "application/pdf";
            o_it.p_Description = "Faktura";
            o_it.p_Size = o_fi.Length;
            o_it.p_IsInvoicePdf = true;
            a_lst.Add(o_it);
        }

        /// <summary>
        /// Cesta k PDF faktury - vedla XML, alebo podla vzoru cesty z pravidla.
        /// </summary>
        private string m_PdfPath(OverrideRuleSet a_set)
        {
            // A layout with no backslash counts as no pattern, so a bare file name in the rule set
            // falls back to the XML-adjacent PDF.
            string o_sLayout = (a_set.p_PdfLayout ?? "").Trim();

            // bez vzoru cesty - PDF s rovnakym nazvom v rovnakom adresari ako XML
            if (o_sLayout.Length == 0 || o_sLayout.IndexOf('\\') < 0)
            {
                if (String.IsNullOrEmpty(_sXmlFullPath))
                {
                    return null;
                }
                // Example: XML C:\out\F123.xml gives C:\out\F123.pdf.
                return Path.Combine(
                    Path.GetDirectoryName(_sXmlFullPath),
                    Path.GetFileNameWithoutExtension(_sXmlFullPath) + ".pdf");
            }

            // vzorova cesta - {NAZOV} je nazov XML bez cesty, {DOCENTRY}, {DOCNUM}
            string o_sBase = String.IsNullOrEmpty(_sXmlFullPath) ? "" : Path.GetFileNameWithoutExtension(_sXmlFullPath);
            // Placeholders are replaced case-sensitively, so {docnum} stays as written. Example:
            // D:\pdf\{DOCNUM}.pdf with DocNum 5012 gives D:\pdf\5012.pdf. {NAZOV} becomes "" when
            // there is no XML path.
            return o_sLayout
                .Replace("{NAZOV}", o_sBase)
                .Replace("{DOCENTRY}", _doc.p_DocEntry.ToString(CultureInfo.InvariantCulture))
                .Replace("{DOCNUM}", _doc.p_DocNum.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Prilohy dokladu z ATC1. V rezime F len tie s CopyToTrgt.
        /// </summary>
        private void m_AddDocAttachments(string a_sMode, List<AttachmentItem> a_lst)
        {
            // bez stlpca CopyToTrgt sa nema podla coho filtrovat - idu vsetky prilohy
            bool o_bFilter = m_HasCopyFlag();
            // Mode A always takes every row. Mode F filters only when the column exists.
            bool o_bOnlyCopy = a_sMode == "F" && o_bFilter;
            if (a_sMode == "F" && !o_bFilter)
            {
                _lstWarnings.Add("ATC1 nema stlpec CopyToTrgt - posielaju sa vsetky prilohy dokladu.");
            }

            Dictionary<string, string> o_dic = new Dictionary<string, string>();
            // Template parameters are the company prefix, the document's table, and DocEntry in
            // invariant culture.
            o_dic["FirmaDB"] = m_Prefix();
            o_dic["TabDokl"] = _doc.m_DocTable();
            o_dic["DocEntry"] = _doc.p_DocEntry.ToString(CultureInfo.InvariantCulture);
            // The filtered template is used only when filtering applies; otherwise the unfiltered
            // one is used.
            string o_sSql = _sql.m_GetSelect(o_bOnlyCopy ? "SelectPrilohyDokladuOznacene" : "SelectPrilohyDokladu", o_dic);

            // najprv sa nacitaju vsetky riadky, subory sa spracuju az potom
            List<string[]> o_lstRiadky = new List<string[]>();
            using (IDbCommand o_cmd = _con.CreateCommand())
            {
                o_cmd.CommandText = o_sSql;
                o_cmd.CommandTimeout = 30;
                // If the query fails, a warning is added and document attachments are abandoned.
                // The invoice PDF already in the list stays.
                try
                {
                    using (IDataReader o_rd = o_cmd.ExecuteReader())
                    {
                        while (o_rd.Read())
                        {
                            // Columns are read by position as path, file name and extension. m_S
                            // turns DBNull into "" and trims the value.
                            o_lstRiadky.Add(new string[] { m_S(o_rd, 0), m_S(o_rd, 1), m_S(o_rd, 2) });
                        }
                    }
                }
                catch (Exception e_Ex)
                {
                    _lstWarnings.Add("Prilohy dokladu sa nepodarilo nacitat: " + e_Ex.Message);
                    return;
                }
            }

            foreach (string[] o_v in o_lstRiadky)
            {
                string o_sPath = o_v[0];
                string o_sFile = o_v[1];
                string o_sExt = o_v[2];

                // Rows without a file name are dropped silently, with no warning or record.
                if (String.IsNullOrEmpty(o_sFile))
                {
                    continue;
                }
                // Example: file dodaci with extension pdf and path \\srv\att gives
                // \\srv\att\dodaci.pdf. With no path, the bare name is checked against the current
                // directory.
                string o_sName = o_sFile + (String.IsNullOrEmpty(o_sExt) ? "" : "." + o_sExt);

                string o_sFull = String.IsNullOrEmpty(o_sPath) ? o_sName : Path.Combine(o_sPath, o_sName);

                if (!File.Exists(o_sFull))
                {
                    m_Vynechana(o_sName, o_sFull, "subor sa nenasiel");
                    continue;
                }

                // When detection returns nothing, the extension from the row decides the type.
                string o_sSkutocny = TypSuboru.m_Zisti(o_sFull);
                // skutocny typ podla obsahu ma prednost pred priponou
                string o_sTyp = String.IsNullOrEmpty(o_sSkutocny) ? o_sExt : o_sSkutocny;
                // A null result means the type is not in _dicMime, so it may not be sent as is.
                string o_sMime = m_Mime(o_sTyp);
                string o_sOut = o_sName;

                if (o_sMime == null)
                {
                    // PEPPOL tento typ nepovoluje - skusi sa prevod na PDF
                    string o_sPdf = m_SkusPdf(o_sFull, o_sTyp);
                    if (o_sPdf == null)
                    {
                        m_Vynechana(o_sName, o_sFull, m_PrecoNie(o_sExt, o_sSkutocny));
                        continue;
                    }
                    // After conversion the item points at the new PDF. Its size, full path and
                    // name therefore come from the PDF, not the source file.
                    o_sFull = o_sPdf;
                    o_sOut = Path.GetFileName(o_sPdf);
                    o_sMime = "application/pdf";
                }
                else if (!String.IsNullOrEmpty(o_sSkutocny) && !TypSuboru.m_JeToiste(o_sSkutocny, o_sExt))
                {
                    // pripona nesedi s obsahom - priloha odide s priponou podla skutocneho typu
                    o_sOut = Path.GetFileNameWithoutExtension(o_sName) + "." + o_sSkutocny;
                    // Example: if scan.pdf is detected as png, it is sent as scan.png with MIME
                    // image/png, and this warning explains the rename.
                    _lstWarnings.Add("Priloha '" + o_sName + "' je v skutocnosti " + TypSuboru.m_Popis(o_sSkutocny)
                        + " - odisla ako '" + o_sOut + "'. S povodnou priponou by doklad neprešiel.");
                }

                // FileInfo is taken on the final path, which is the converted PDF when conversion
                // happened.
                FileInfo o_fi = new FileInfo(o_sFull);
                AttachmentItem o_it = new AttachmentItem();
                o_it.p_FileName = o_sOut;
                o_it.p_FullPath = o_fi.FullName;
                o_it.p_MimeType = o_sMime;
                o_it.p_Size = o_fi.Length;
                o_it.p_IsInvoicePdf = false;
                a_lst.Add(o_it);
            }
        }

        /// <summary>
        /// Ma tabulka ATC1 pole CopyToTrgt? Pri chybe zistovania sa predpoklada, ze nie.
        /// </summary>
        private bool m_HasCopyFlag()
        {
            // The schema value is the raw database name with single quotes doubled, not the
            // bracketed prefix.
            Dictionary<string, string> o_dic = new Dictionary<string, string>();
            o_dic["Schema"] = (_sDbName ?? "").Replace("'", "''");
            string o_sSql = _sql.m_GetSelect("SelectMaCopyToTrgt", o_dic);

            using (IDbCommand o_cmd = _con.CreateCommand())
            {
                o_cmd.CommandText = o_sSql;
                try
                {
                    object o_v = o_cmd.ExecuteScalar();
                    // A null or DBNull result counts as no column; any count above zero counts as
                    // present.
                    return o_v != null && o_v != DBNull.Value && Convert.ToInt32(o_v) > 0;
                }
                catch
                {
                    // On any failure, mode F sends all attachments and adds the warning about the
                    // missing column.
                    return false;
                }
            }
        }

        /// <summary>
        /// Limit celkovej velkosti priloh v MB - pocita sa velkost po base64 kodovani.
        /// Prva priloha nad limit a vsetky dalsie sa vynechaju.
        /// </summary>
        private void m_ApplyLimit(OverrideRuleSet a_set, List<AttachmentItem> a_lst)
        {
            // A limit of zero or less means no limit.
            if (a_set.p_MaxMb <= 0 || a_lst.Count == 0)
            {
                return;
            }

            // Example: 2 MB gives 2097152 bytes.
            long o_lMax = a_set.p_MaxMb * 1024L * 1024L;
            long o_lSum = 0;

            for (int o_i = 0; o_i < a_lst.Count; o_i++)
            {
                // Base64 length is ceil(size/3)*4. Example: 1000 bytes gives (1002/3)*4 = 1336,
                // and 0 bytes gives 0.
                long o_lNext = ((a_lst[o_i].p_Size + 2) / 3) * 4;
                // Checking stops at the first item that does not fit, even if a later, smaller one
                // would. Example: with 1 MB (1048576), items of 600000 and 300000 bytes encode to
                // 800000 and 400000. Their sum is 1200000, so the second item and all after it are
                // dropped.
                if (o_lSum + o_lNext > o_lMax)
                {
                    string o_sW = "Limit " + a_set.p_MaxMb + " MB prekroceny - priloha '"
                        + a_lst[o_i].p_FileName + "' a dalsie sa nepripajaju.";
                    if (!_lstWarnings.Contains(o_sW))
                    {
                        _lstWarnings.Add(o_sW);
                    }
                    // aj prilohy nad limit sa zapamataju ako vynechane, s dovodom
                    for (int o_m = o_i; o_m < a_lst.Count; o_m++)
                    {
                        a_lst[o_m].p_Odoslana = false;
                        a_lst[o_m].p_Dovod = "prekroceny limit " + a_set.p_MaxMb + " MB";
                        m_Zapamataj(a_lst[o_m]);
                    }
                    // Removed items leave the returned list but stay in p_Posledne as skipped with
                    // the limit reason.
                    a_lst.RemoveRange(o_i, a_lst.Count - o_i);
                    return;
                }
                o_lSum += o_lNext;
            }
        }

        /// <summary>
        /// Priloha v type, ktory PEPPOL nepovoluje, sa skusi previest na PDF. Vrati
        /// cestu k vytvorenemu PDF, alebo null, ak prevod nie je zapnuty, typ nevieme previest alebo prevod zlyhal.
        /// </summary>
        private string m_SkusPdf(string a_sFull, string a_sTyp)
        {
            // Conversion being off, or an unsupported type, returns null without a warning. The
            // caller then records the skip via m_Vynechana.
            if (!m_JePrevodZapnuty())
            {
                return null;
            }
            if (!TextNaPdf.m_Vieme(a_sTyp))
            {
                return null;
            }
            try
            {
                // Output goes to the XML's directory when it exists, otherwise to the temp
                // directory.
                string o_sDir = String.IsNullOrEmpty(_sXmlFullPath) ? Path.GetTempPath() : Path.GetDirectoryName(_sXmlFullPath);
                if (String.IsNullOrEmpty(o_sDir) || !Directory.Exists(o_sDir))
                {
                    o_sDir = Path.GetTempPath();
                }
                string o_sPdf = Path.Combine(o_sDir, Path.GetFileNameWithoutExtension(a_sFull) + ".pdf");
                // An existing PDF of the same name is not reused. Example: note.txt gets
                // note_txt.pdf instead of note.pdf.
                if (File.Exists(o_sPdf))
                {
                    o_sPdf = Path.Combine(o_sDir, Path.GetFileNameWithoutExtension(a_sFull) + "_" + (a_sTyp ?? "").Trim().TrimStart('.').ToLowerInvariant() + ".pdf");
                }

                // The caller uses the path returned by the converter, not o_sPdf, and this warning
                // is added only after conversion succeeds.
                string o_sPath = TextNaPdf.m_Preved(a_sFull, o_sPdf, a_sTyp);
#pragma warning disable MA0074
                _lstWarnings.Add("Priloha '" + Path.GetFileName(a_sFull) + "' bola prevedena na PDF - PEPPOL tento typ nepovoluje."
                    + m_DoslovPrevodu(a_sTyp) + " (ide s @CALLAZA_FNAS.U_CALLAZA_PRIL)");
#pragma warning restore MA0074
                return o_sPath;
            }
            catch (Exception ex)
            {
#pragma warning disable MA0074
                // Any conversion failure adds this warning and returns null. The caller then adds
                // a second, skip warning for the same file.
                _lstWarnings.Add("Prilohu '" + Path.GetFileName(a_sFull) + "' sa nepodarilo previest na PDF: " + ex.Message + " - neodosle sa.");
#pragma warning restore MA0074
                return null;
            }
        }

        private bool m_JePrevodZapnuty()
        {
            return p_PrevodNaPdf;
        }

        /// <summary>
        /// Preco priloha nejde - nepovoleny typ, alebo obsah iny ako udava pripona.
        /// </summary>
        private static string m_PrecoNie(string a_sExt, string a_sTyp)
        {
            // If no type was detected, or it matches the extension, the reason is the generic
            // disallowed type. Otherwise the reason names the detected type and the declared
            // extension, as in ", nie .pdf".
            if (String.IsNullOrEmpty(a_sTyp) || TypSuboru.m_JeToiste(a_sTyp, a_sExt))
            {
                return "typ, ktory PEPPOL nepovoluje";
            }
            string o_sZadany = (a_sExt ?? "").Trim().TrimStart('.').ToLowerInvariant();
#pragma warning disable MA0074
            return "vnutri " + TypSuboru.m_Popis(a_sTyp) + (o_sZadany.Length == 0 ? "" : ", nie ." + o_sZadany);
#pragma warning restore MA0074
        }

        /// <summary>
        /// Only docx gets the extra note that images and formatting were lost.
        /// </summary>
        private static string m_DoslovPrevodu(string a_sExt)
        {
            string o_s = (a_sExt ?? "").Trim().TrimStart('.');
            return String.Equals(o_s, "docx", StringComparison.OrdinalIgnoreCase)
                ? " Z dokumentu Wordu sa prevzal len text - obrazky a formatovanie sa nezachovali."
                : "";
        }

        /// <summary>
        /// Allowed extensions and their MIME types. Keys compare without case, so PDF and pdf both
        /// match.
        /// </summary>
        private static Dictionary<string, string> m_BuildMime()
        {
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "pdf", "application/pdf" },
                { "png", "image/png" },
                { "jpg", "image/jpeg" },
                { "jpeg", "image/jpeg" },
                { "csv", "text/csv" },
                { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
                { "ods", "application/vnd.oasis.opendocument.spreadsheet" }
            };
        }

        /// <summary>
        /// A leading dot is stripped, so .png gives image/png. Empty or unknown types give null,
        /// which the caller treats as disallowed.
        /// </summary>
        private static string m_Mime(string a_sExt)
        {
            if (String.IsNullOrEmpty(a_sExt))
            {
                return null;
            }
            string o_s;
            return _dicMime.TryGetValue(a_sExt.Trim().TrimStart('.'), out o_s) ? o_s : null;
        }

        private string m_T(string a_sName)
        {
            return SqlSourceProvider.m_Objekt(_sql.p_Platform, _sDbName, a_sName);
        }

        /// <summary>
        /// DBNull becomes ""; any other value is converted to string and trimmed.
        /// </summary>
        private static string m_S(IDataReader a_rd, int a_i)
        {
            return a_rd.IsDBNull(a_i) ? "" : Convert.ToString(a_rd.GetValue(a_i)).Trim();
        }

        private readonly IDbConnection _con;
        private readonly SqlSourceProvider _sql;
        private readonly DocumentContext _doc;
        private readonly string _sDbName;
        private readonly string _sXmlFullPath;
        /// <summary>
        /// Warnings accumulate for the instance's lifetime. Messages added in m_Vynechana and
        /// m_ApplyLimit are deduplicated by exact text, but those from the other methods are not.
        /// </summary>
        private readonly List<string> _lstWarnings = new List<string>();
        // vsetky prilohy (aj neodoslane) v poradi odosielania
        private readonly List<AttachmentItem> _lstVsetky = new List<AttachmentItem>();

        // povolene pripony a ich MIME typy
        private static readonly Dictionary<string, string> _dicMime = m_BuildMime();
    }

}
