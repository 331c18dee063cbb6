/*
 * Extracts the plain text of a Word .docx body for TextNaPdf. m_Text validates the path and checks
 * the file's leading bytes with m_OverZip. It then opens the zip, finds word/document.xml with
 * m_NajdiDokument, and streams that entry into m_Citaj. m_Citaj walks the XML forward-only:
 * m_Preskoc drops whole subtrees that hold no body text, run text is appended to a line buffer,
 * and m_Koniec handles the ends of paragraphs, cells and rows. All state lives inside one m_Citaj
 * call (two StringBuilders and a cell-depth counter), and every finished line ends with '\n'.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>
    /// Citanie textoveho obsahu dokumentu Wordu (.docx).
    /// Otvori zip archiv a cez XmlReader cita iba telo word/document.xml.
    /// </summary>
    public static class DocxNaText
    {
        /// <summary>
        /// Only elements in this namespace are interpreted. Elements from other namespaces produce
        /// no output themselves, but the loop still descends into them, so w: text nested inside
        /// them is read.
        /// </summary>
        private const string c_sNsW = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        /// <summary>
        /// Used only to recognise mc:Fallback, whose subtree m_Preskoc drops.
        /// </summary>
        private const string c_sNsMc = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        private const string c_sDokument = "word/document.xml";

        // Priloha k fakture ma byt text - telo vacsie ako 64 MB po rozbaleni sa odmietne.
        private const long c_lMaxXml = 64L * 1024 * 1024;

        /// <summary>Vrati text tela dokumentu. Odstavce oddeluje znak noveho riadku.</summary>
        public static string m_Text(string a_sSubor)
        {
            // Null and empty paths fail here, before any file access.
            if (string.IsNullOrEmpty(a_sSubor))
            {
                throw new ArgumentException("Subor nie je zadany.", "a_sSubor");
            }
            if (!File.Exists(a_sSubor))
            {
                throw new FileNotFoundException("Subor sa nenasiel.", a_sSubor);
            }

            // Runs before the archive is parsed, so a non-zip file is reported with its own
            // message; it opens the file a separate time to read just four bytes.
            m_OverZip(a_sSubor);

            using (FileStream fs = new FileStream(a_sSubor, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (ZipArchive za = new ZipArchive(fs, ZipArchiveMode.Read))
            {
                ZipArchiveEntry ze = m_NajdiDokument(za);
                if (ze == null)
                {
                    throw new InvalidDataException("V subore nie je '" + c_sDokument + "' - nevyzera to ako dokument Wordu.");
                }
                // ze.Length is the uncompressed size recorded in the archive, so this check needs
                // no decompression. The message shows whole megabytes by integer division, e.g.
                // 70,000,000 bytes is reported as 66 MB.
                if (ze.Length > c_lMaxXml)
                {
                    throw new InvalidDataException("Telo dokumentu ma po rozbaleni " + (ze.Length / (1024 * 1024)) +
                        " MB - to uz nie je priloha k fakture.");
                }

                // Citame priamo z prudu polozky archivu, bez kopie do pamate.
                using (Stream st = ze.Open())
                {
                    return m_Citaj(st);
                }
            }
        }

        /// <summary>
        /// Overenie signatury pred otvorenim archivu. Stary binarny .doc s priponou .docx
        /// sa rozpozna a ohlasi zrozumitelnou chybou.
        /// </summary>
        private static void m_OverZip(string a_sSubor)
        {
            byte[] aHlavicka = new byte[4];
            int i;
            using (FileStream fs = new FileStream(a_sSubor, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Read may return fewer than four bytes for a short file; i keeps the count so
                // both checks below can require a full header.
                i = fs.Read(aHlavicka, 0, 4);
            }

            // Checked before the zip test so a legacy .doc gets the save-as hint instead of the
            // generic error.
            if (i >= 4 && aHlavicka[0] == 0xD0 && aHlavicka[1] == 0xCF && aHlavicka[2] == 0x11 && aHlavicka[3] == 0xE0)
            {
                throw new InvalidDataException("Subor ma priponu .docx, ale vnutri je stary binarny format Wordu (.doc). " +
                    "Ten previest nevieme - treba ho vo Worde ulozit ako .docx.");
            }
            // Only the first two bytes are compared against the zip signature; anything shorter
            // than four bytes is rejected too, so an empty file fails here.
            if (i < 4 || aHlavicka[0] != 0x50 || aHlavicka[1] != 0x4B)
            {
                throw new InvalidDataException("Subor ma priponu .docx, ale nie je to dokument Wordu.");
            }
        }

        private static ZipArchiveEntry m_NajdiDokument(ZipArchive a_za)
        {
            foreach (ZipArchiveEntry ze in a_za.Entries)
            {
                // Names are normalised (backslash to slash, leading slashes removed) and compared
                // case-insensitively, so Word\Document.xml or /word/document.xml also match; the
                // first match wins.
                string sMeno = (ze.FullName ?? "").Replace('\\', '/').TrimStart('/');
                if (string.Equals(sMeno, c_sDokument, StringComparison.OrdinalIgnoreCase))
                {
                    return ze;
                }
            }
            // Null makes m_Text raise the not-a-Word-document error.
            return null;
        }

        private static string m_Citaj(Stream a_st)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;    // DTD Word neposiela; bez nej nie su ani externe entity
            // With no resolver, no external resource is loaded while parsing.
            settings.XmlResolver = null;
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            // The entry stream is owned and closed by the using block in m_Text, not by the
            // reader.
            settings.CloseInput = false;

            StringBuilder sbVysledok = new StringBuilder();
            // Holds the line being built; m_UkonciRiadok moves it into sbVysledok and clears it.
            StringBuilder sbRiadok = new StringBuilder();
            int iVBunke = 0;    // hlbka vnorenia v bunkach tabulky

            using (XmlReader rdr = XmlReader.Create(a_st, settings))
            {
                // Each branch either advances the reader itself and continues (Skip,
                // ReadElementContentAsString) or falls through to the single Read at the bottom;
                // reading again after those would skip a node.
                while (!rdr.EOF)
                {
                    if (rdr.NodeType == XmlNodeType.Element)
                    {
                        if (m_Preskoc(rdr))
                        {
                            continue;
                        }

                        if (rdr.NamespaceURI == c_sNsW)
                        {
                            // Captured before reading on, because a self-closing element produces
                            // no EndElement node; for those m_Koniec is called here instead, so an
                            // empty <w:p/> still emits a blank line.
                            bool bStatna = rdr.IsEmptyElement;
                            string sLeto = rdr.LocalName;

                            switch (sLeto)
                            {
                                case "t":
                                    // ReadElementContentAsString precita obsah a posunie sa na dalsi uzol.
                                    sbRiadok.Append(rdr.ReadElementContentAsString());
                                    continue;

                                // A run-level tab becomes a real tab, which TextNaPdf later
                                // expands to the next multiple of eight columns. Tab stops in
                                // paragraph properties never reach here because pPr is skipped.
                                case "tab":
                                    sbRiadok.Append('\t');
                                    if (bStatna) m_Koniec(sLeto, sbVysledok, sbRiadok, ref iVBunke);
                                    break;

                                // Line and carriage breaks end the output line even inside a table
                                // cell.
                                case "br":
                                case "cr":
                                    m_UkonciRiadok(sbVysledok, sbRiadok);
                                    if (bStatna) m_Koniec(sLeto, sbVysledok, sbRiadok, ref iVBunke);
                                    break;

                                case "tc":
                                    // Depth rises on cell start and falls in m_Koniec on cell end,
                                    // so in nested tables paragraphs stay joined by spaces until
                                    // the outermost cell closes.
                                    iVBunke++;
                                    if (bStatna) m_Koniec(sLeto, sbVysledok, sbRiadok, ref iVBunke);
                                    break;

                                // Other w: elements matter only at their end; self-closing ones go
                                // to m_Koniec, which ignores names it does not handle.
                                default:
                                    if (bStatna) m_Koniec(sLeto, sbVysledok, sbRiadok, ref iVBunke);
                                    break;
                            }
                        }
                    }
                    else if (rdr.NodeType == XmlNodeType.EndElement)
                    {
                        if (rdr.NamespaceURI == c_sNsW)
                        {
                            // Closing tags mark the paragraph, cell and row boundaries.
                            m_Koniec(rdr.LocalName, sbVysledok, sbRiadok, ref iVBunke);
                        }
                    }

                    rdr.Read();
                }
            }

            // Keeps text that follows the last closed paragraph; an empty buffer adds no extra
            // newline.
            if (sbRiadok.Length > 0)
            {
                m_UkonciRiadok(sbVysledok, sbRiadok);
            }

            return sbVysledok.ToString();
        }

        /// <summary>
        /// Preskocenie casti, ktore obsahuju text, ale nie obsah dokumentu. XmlReader
        /// sa volanim Skip posunie za cely element.
        /// </summary>
        private static bool m_Preskoc(XmlReader a_rd)
        {
            // Fallback is the alternative rendering inside mc:AlternateContent. Skipping it avoids
            // reading the same text twice, while the Choice branch is processed normally.
            if (a_rd.NamespaceURI == c_sNsMc && a_rd.LocalName == "Fallback")
            {
                a_rd.Skip();
                return true;
            }
            // Skip moves past the element's end, so the caller must continue without calling Read.
            if (a_rd.NamespaceURI == c_sNsW && _setPrzeskoc.Contains(a_rd.LocalName))
            {
                a_rd.Skip();
                return true;
            }
            return false;
        }

        /// <summary>Koniec odstavca, bunky alebo riadku tabulky.</summary>
        private static void m_Koniec(string a_sMeno, StringBuilder a_sbVysl, StringBuilder a_sbRiadok, ref int a_iVBunke)
        {
            // Example, a row with cells A and B: the end of p in a cell turns 'A' into 'A '. The
            // end of tc trims that to 'A' and adds a tab, giving 'A\tB\t' after the second cell.
            // The end of tr then trims the tab and emits 'A\tB' as one line.
            switch (a_sMeno)
            {
                case "p":
                    // Odstavec v bunke tabulky nekonci riadok, iba sa oddeli medzerou.
                    if (a_iVBunke > 0)
                    {
                        m_Medzera(a_sbRiadok);
                    }
                    else
                    {
                        m_UkonciRiadok(a_sbVysl, a_sbRiadok);
                    }
                    break;

                case "tc":
                    // The guard keeps the depth from going negative on an unmatched cell end.
                    if (a_iVBunke > 0)
                    {
                        a_iVBunke--;
                    }
                    // Removes the space m_Medzera left after the cell's last paragraph before the
                    // tab separator is added.
                    m_Zrez(a_sbRiadok, ' ');
                    a_sbRiadok.Append('\t');
                    break;

                case "tr":
                    // Trailing tabs, including those of empty last cells, are removed; empty cells
                    // in the middle keep their tabs.
                    m_Zrez(a_sbRiadok, '\t');
                    m_UkonciRiadok(a_sbVysl, a_sbRiadok);
                    break;
            }
        }

        private static void m_Zrez(StringBuilder a_sb, char a_c)
        {
            // Removes every trailing occurrence of a_c, not just one.
            while (a_sb.Length > 0 && a_sb[a_sb.Length - 1] == a_c)
            {
                a_sb.Length--;
            }
        }

        private static void m_Medzera(StringBuilder a_sb)
        {
            // No space is added at line start or after a space or tab, so consecutive paragraphs
            // in a cell are separated by exactly one space.
            if (a_sb.Length == 0)
            {
                return;
            }
            char cPosledny = a_sb[a_sb.Length - 1];
            if (cPosledny == ' ' || cPosledny == '\t')
            {
                return;
            }
            a_sb.Append(' ');
        }

        private static void m_UkonciRiadok(StringBuilder a_sbVysl, StringBuilder a_sbRiadok)
        {
            // Only trailing spaces are trimmed; tabs are kept.
            while (a_sbRiadok.Length > 0 && a_sbRiadok[a_sbRiadok.Length - 1] == ' ')
            {
                a_sbRiadok.Length--;
            }
            a_sbVysl.Append(a_sbRiadok.ToString()).Append('\n');
            a_sbRiadok.Length = 0;
        }

        /// <summary>
        /// Covers property blocks, deleted revisions, field instructions and field characters,
        /// proofing, bookmark and comment markers, and section, frame and background data. Skip
        /// drops each together with its descendants, so runs inside w:del are never read.
        /// </summary>
        private static readonly HashSet<string> _setPrzeskoc = new HashSet<string>(StringComparer.Ordinal)
        {
            "pPr", "rPr", "tblPr", "trPr", "tcPr", "sectPr", "tblGrid", "numPr", "sdtPr", "sdtEndPr",
            "pPrChange", "rPrChange", "tblPrChange", "trPrChange", "tcPrChange", "sectPrChange",
            "del", "instrText", "delInstrText", "fldChar", "proofErr", "bookmarkStart", "bookmarkEnd",
            "commentRangeStart", "commentRangeEnd", "commentReference", "footnotePr", "endnotePr",
            "framePr", "background"
        };
    }
}
