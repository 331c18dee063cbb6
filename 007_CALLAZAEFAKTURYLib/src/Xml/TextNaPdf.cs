/*
 * Turns a .txt file, or the text body of a .docx, into a simple A4 PDF set in the Courier core
 * font. m_Preved picks the reader: DocxNaText for docx, m_Nacitaj with encoding detection for txt.
 * m_Postav then wraps the text into lines via m_NaRiadky, groups them into pages, and passes every
 * line through m_Zakoduj, which escapes PDF string syntax and gives non-ASCII characters codes
 * from 128 upward in first-seen order. m_Zapis writes the catalog, page tree, font, encoding and
 * per-page content streams by hand, recording byte offsets for the cross-reference table.
 * GlyfyLatinky supplies the glyph names placed in the encoding's Differences array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>
    /// Prevod textu do PDF - z cisto textoveho suboru (TXT) alebo z textoveho obsahu
    /// dokumentu Wordu (DOCX).
    ///
    /// Ucel: k elektronickej fakture sa prikladaju dodatocne dokumenty - cenove
    /// ponuky, objednavky, zmluvy, cennik - a partner ich chce dostat ako PDF.
    ///
    /// Z DOCX sa cita iba obsah tela dokumentu (word/document.xml),
    /// bez stylov, obrazkov a makier. Vysledok je PDF s pismom Courier -
    /// jednotvarny: stlpce, tabulky, zoznamy a cislovane body zostanu zarovnane.
    ///
    /// Presny rozsah: prevadza sa IBA text. Obrazky, grafy a polia ostanu vynechane.
    ///
    /// Pismo: core font Courier s WinAnsiEncoding; znaky mimo ASCII sa cez tabulku
    /// Differences mapuju na glyfy latinky (hacky, dlzne, pomlcky, typograficke uvodzovky,
    /// euro a dalsie). Neznamy znak sa zmeni na "?".
    /// </summary>
    public static class TextNaPdf
    {
        // ----------------------------------------------------------------------
        // Rozmery strany a pisma - vsetko v bodoch PDF (1/72 palca)
        // ----------------------------------------------------------------------
        // A4 na vysku.
        private const int c_iSirka = 595;
        private const int c_iVyska = 842;

        // Okraj zo vsetkych stran a velkost pisma.
        private const int c_iOkraj = 42;
        private const float c_fPismo = 9f;

        // Courier ma nominalnu sirku znaku 600/1000 em. Pouzite hodnoty daju
        // 94 znakov na riadok a 64 riadkov na stranu A4 na vysku.
        private const float c_fSirkaZnaku = 5.4f;
        /// <summary>
        /// Leading is 1.3 times the 9-point size (9 × 1.3 = 11.7); the character width 5.4 above is
        /// 9 × 0.6.
        /// </summary>
        private const float c_fRiadok = 11.7f;

        /// <summary>Pocet znakov na jeden riadok.</summary>
        private static int m_ZnakovNaRiadok()
        {
            // (595 - 2 × 42) / 5.4 = 511 / 5.4 ≈ 94.6, truncated to 94. Wrapping happens on raw
            // text before encoding, so escape sequences never count toward this width.
            return (int)((c_iSirka - 2 * c_iOkraj) / c_fSirkaZnaku);
        }

        /// <summary>Pocet riadkov na jednu stranu.</summary>
        private static int m_RiadkovNaStranu()
        {
            // (842 - 84) / 11.7 ≈ 64.8, truncated to 64, so the last baseline stays above the
            // bottom margin (traced in m_Obsah).
            return (int)((c_iVyska - 2 * c_iOkraj) / c_fRiadok);
        }

        // ----------------------------------------------------------------------
        // Verejne API
        // ----------------------------------------------------------------------
        public static string m_Preved(string a_sZdroj, string a_sCiel)
        {
            // A null type lets the source extension decide.
            return m_Preved(a_sZdroj, a_sCiel, null);
        }

        /// <summary>
        /// Prevedie subor na PDF. Ako treti parameter moze prist typ ('txt'/'docx');
        /// ak chyba, rozhoduje pripona zdroja. Vrati cestu k vytvorenemu PDF.
        /// </summary>
        public static string m_Preved(string a_sZdroj, string a_sCiel, string a_sTyp)
        {
            if (string.IsNullOrEmpty(a_sZdroj))
            {
                throw new ArgumentException("Zdrojovy subor nie je zadany.", "a_sZdroj");
            }
            if (!File.Exists(a_sZdroj))
            {
                throw new FileNotFoundException("Zdrojovy subor sa nenasiel.", a_sZdroj);
            }

            // With no target, the PDF goes next to the source with its extension replaced, e.g.
            // offer.docx becomes offer.pdf; File.WriteAllBytes overwrites an existing file.
            string sCiel = string.IsNullOrEmpty(a_sCiel) ? Path.ChangeExtension(a_sZdroj, ".pdf") : a_sCiel;

            // Zadany typ ma prednost; ak chyba, rozhoduje pripona zdroja.
            bool jeDocx = string.IsNullOrEmpty(a_sTyp) ? m_JeDocx(a_sZdroj) : m_JeDocxTyp(a_sTyp);

            string sText = jeDocx ? DocxNaText.m_Text(a_sZdroj) : m_Nacitaj(a_sZdroj);

            // jeDocx doubles as the wrapping mode: DOCX text wraps at spaces, TXT lines are cut
            // exactly at the width. The whole PDF is built in memory before the file is written.
            File.WriteAllBytes(sCiel, m_Postav(sText, jeDocx));
            return sCiel;
        }

        public static bool m_Vieme(string a_sPripona)
        {
            // Surrounding whitespace and leading dots are ignored, so '.TXT', 'docx' and ' .docx '
            // are accepted; null counts as empty and is rejected.
            string sPripona = (a_sPripona ?? "").Trim().TrimStart('.');
            return string.Equals(sPripona, "txt", StringComparison.OrdinalIgnoreCase)
                || string.Equals(sPripona, "docx", StringComparison.OrdinalIgnoreCase);
        }

        private static bool m_JeDocx(string a_sSubor)
        {
            // Path.GetExtension returns the dot-prefixed extension, which m_JeDocxTyp strips.
            return m_JeDocxTyp(Path.GetExtension(a_sSubor));
        }

        private static bool m_JeDocxTyp(string a_sTyp)
        {
            return string.Equals((a_sTyp ?? "").Trim().TrimStart('.'), "docx", StringComparison.OrdinalIgnoreCase);
        }

        // ----------------------------------------------------------------------
        // Nacitanie TXT - s rozpoznanim kodovania
        // ----------------------------------------------------------------------
        // BOM znamena explicitne kodovanie. Bez BOM skusame UTF-8; ak to neprejde,
        // pouzije sa systemove ANSI kodovanie (napr. Windows-1250).
        private static string m_Nacitaj(string a_sSubor)
        {
            // The whole file is read at once; a zero-length file gives an empty string and thus a
            // single blank page.
            byte[] aData = File.ReadAllBytes(a_sSubor);
            if (aData.Length == 0)
            {
                return "";
            }

            // Checks the UTF-8 mark, then the UTF-16 little-endian and big-endian marks; in each
            // case the mark bytes are excluded from decoding.
            if (aData.Length >= 3 && aData[0] == 0xEF && aData[1] == 0xBB && aData[2] == 0xBF)
            {
                return new UTF8Encoding(false).GetString(aData, 3, aData.Length - 3);
            }
            if (aData.Length >= 2 && aData[0] == 0xFF && aData[1] == 0xFE)
            {
                return System.Text.Encoding.Unicode.GetString(aData, 2, aData.Length - 2);
            }
            if (aData.Length >= 2 && aData[0] == 0xFE && aData[1] == 0xFF)
            {
                return System.Text.Encoding.BigEndianUnicode.GetString(aData, 2, aData.Length - 2);
            }

            try
            {
                // The second constructor argument makes invalid byte sequences throw instead of
                // becoming replacement characters, which is what triggers the fallback below.
                return new UTF8Encoding(false, true).GetString(aData);
            }
            catch (DecoderFallbackException)
            {
                // Encoding.Default decodes any byte sequence without throwing, so this branch
                // always returns text.
                return System.Text.Encoding.Default.GetString(aData);
            }
        }

        // ----------------------------------------------------------------------
        // Konverzia textu na stranky
        // ----------------------------------------------------------------------
        /// <summary>
        /// Text -> stranky PDF. a_bPoSlovach: true = zalamovat pri medzere (dokumenty),
        /// false = tvrdo po znakoch (obycajny text).
        /// </summary>
        private static byte[] m_Postav(string a_sText, bool a_bPoSlovach)
        {
            List<string> lstRiadky = m_NaRiadky(a_sText, a_bPoSlovach);

            // Znak mimo ASCII -> kod 128-255 s glyfom v tabulke Differences.
            Dictionary<char, int> dicKod = new Dictionary<char, int>();
            // dicKod and lstGlyfy are shared by all pages, so a character keeps one code across
            // the document, and lstGlyfy[n] is the glyph for code 128 + n, the order m_Zapis
            // writes into Differences.
            List<string> lstGlyfy = new List<string>();

            // Lines are cut into consecutive pages of 64; e.g. 150 lines give pages of 64, 64 and
            // 22.
            int iNaStranu = m_RiadkovNaStranu();
            List<List<string>> lstStrany = new List<List<string>>();
            for (int i = 0; i < lstRiadky.Count; i += iNaStranu)
            {
                List<string> lstStrana = new List<string>();
                for (int j = i; j < lstRiadky.Count && j < i + iNaStranu; j++)
                {
                    lstStrana.Add(m_Zakoduj(lstRiadky[j], dicKod, lstGlyfy));
                }
                lstStrany.Add(lstStrana);
            }
            // Keeps the page tree from ever being empty.
            if (lstStrany.Count == 0)
            {
                lstStrany.Add(new List<string>());   // prazdny vstup == prazdna strana
            }

            return m_Zapis(lstStrany, lstGlyfy);
        }

        private static List<string> m_NaRiadky(string a_sText, bool a_bPoSlovach)
        {
            List<string> lst = new List<string>();

            // CRLF is replaced first so it does not become two line breaks. A trailing newline
            // yields a final empty line, e.g. 'a\n' gives 'a' and ''.
            string sText = (a_sText ?? "").Replace("\r\n", "\n").Replace('\r', '\n');
            int iSirka = m_ZnakovNaRiadok();

            foreach (string sPuvodny in sText.Split('\n'))
            {
                // Tabs are expanded before wrapping so the width check sees the real column count.
                string sRiadok = m_Tabulatory(sPuvodny);
                // Blank lines are kept as empty entries so paragraph spacing survives.
                if (sRiadok.Length == 0)
                {
                    lst.Add("");
                    continue;
                }
                if (a_bPoSlovach)
                {
                    m_ZalomSlova(sRiadok, iSirka, lst);
                }
                else
                {
                    m_ZalomTvrdo(sRiadok, iSirka, lst);
                }
            }

            return lst;
        }

        private static void m_ZalomTvrdo(string a_s, int a_iSirka, List<string> a_lst)
        {
            for (int i = 0; i < a_s.Length; i += a_iSirka)
            {
                // Fixed-size chunks: a 200-character line at width 94 becomes pieces of 94, 94 and
                // 12 characters.
                a_lst.Add(a_s.Substring(i, Math.Min(a_iSirka, a_s.Length - i)));
            }
        }

        private static void m_ZalomSlova(string a_s, int a_iSirka, List<string> a_lst)
        {
            int i = 0;
            while (i < a_s.Length)
            {
                // The remainder fits, so it is emitted whole.
                if (a_s.Length - i <= a_iSirka)
                {
                    a_lst.Add(a_s.Substring(i));
                    break;
                }

                int iLimit = i + a_iSirka - 1;
                // Searches backwards from the last position that fits, covering exactly a_iSirka
                // characters (indices i to i + a_iSirka - 1).
                int iMedzera = a_s.LastIndexOf(' ', iLimit, a_iSirka);
                // A space found only at position i counts as no break point, so no empty line is
                // produced.
                if (iMedzera <= i)
                {
                    // Slovo je dlhsie ako riadok - rozsekne sa tvrdo.
                    a_lst.Add(a_s.Substring(i, a_iSirka));
                    i += a_iSirka;
                }
                else
                {
                    // The break space is dropped: text before it ends this line and the next line
                    // starts right after it. Only that single space is removed.
                    a_lst.Add(a_s.Substring(i, iMedzera - i));
                    i = iMedzera + 1;
                }
            }
        }

        /// <summary>Expanduje Tab na nasobky osmich stlpcov - inak sa zarovnania rozhodia.</summary>
        private static string m_Tabulatory(string a_s)
        {
            // Lines without tabs are returned unchanged, without building a new string.
            if (a_s.IndexOf('\t') < 0)
            {
                return a_s;
            }

            StringBuilder sb = new StringBuilder();
            foreach (char sZnak in a_s)
            {
                if (sZnak != '\t')
                {
                    sb.Append(sZnak);
                    continue;
                }
                // The next stop is the next multiple of 8 strictly beyond the current length: at
                // length 5 three spaces are added, at length 8 a full eight.
                int iDalsi = ((sb.Length / 8) + 1) * 8;
                sb.Append(' ', iDalsi - sb.Length);
            }

            return sb.ToString();
        }

        /// <summary>Znak mimo znakovej sady PDF -> oktalovy escape alebo znak '?'.</summary>
        private static string m_Zakoduj(string a_sRiadok, Dictionary<char, int> a_dicKod, List<string> a_lstGlyfy)
        {
            StringBuilder sb = new StringBuilder();

            foreach (char sZnak in a_sRiadok)
            {
                // Backslash and parentheses are escaped because they delimit PDF literal strings.
                if (sZnak == '\\')
                {
                    sb.Append("\\\\");
                }
                else if (sZnak == '(')
                {
                    sb.Append("\\(");
                }
                else if (sZnak == ')')
                {
                    sb.Append("\\)");
                }
                else if (sZnak >= ' ' && sZnak <= '~')
                {
                    sb.Append(sZnak);
                }
                else
                {
                    int iKod;
                    // The first occurrence takes the next free code: the first mapped character
                    // gets 128, written as octal \200, and the second gets 129, written as \201.
                    if (!a_dicKod.TryGetValue(sZnak, out iKod))
                    {
                        string sMeno = GlyfyLatinky.m_Meno(sZnak);
                        // Once 128 distinct characters are assigned, new ones print as '?', while
                        // characters already mapped keep their codes.
                        if (sMeno == null || a_lstGlyfy.Count >= 128)
                        {
                            sb.Append('?');          // znamy glyf chyba alebo sa vycerpali sloty 128-255
                            continue;
                        }
                        iKod = 128 + a_lstGlyfy.Count;
                        a_lstGlyfy.Add(sMeno);
                        a_dicKod[sZnak] = iKod;
                    }
                    // Three-digit octal escapes keep the content stream pure ASCII, so
                    // Encoding.ASCII loses nothing.
                    sb.Append('\\').Append(Convert.ToString(iKod, 8).PadLeft(3, '0'));
                }
            }

            return sb.ToString();
        }

        // ----------------------------------------------------------------------
        // Zapis PDF
        // ----------------------------------------------------------------------
        private static byte[] m_Zapis(List<List<string>> a_lstStrany, List<string> a_lstGlyfy)
        {
            int iStran = a_lstStrany.Count;
            // Objects 1 to 4 are the catalog, page tree, font and encoding; page i (from 0) is
            // object 5 + 2i and its content stream is 6 + 2i. For 3 pages that makes 10 objects
            // and an xref of 11 entries, including free object 0.
            int iPocetObjektov = 4 + 2 * iStran;

            List<long> lstOfset = new List<long>();
            MemoryStream ms = new MemoryStream();
            m_Pis(ms, "%PDF-1.4\n");
            ms.WriteByte(0x25);
            ms.WriteByte(0xE2);
            ms.WriteByte(0xE3);
            ms.WriteByte(0xCF);
            ms.WriteByte(0xD3);
            ms.WriteByte(0x0A);

            // Each offset is recorded just before its object is written, in object-number order,
            // which is the order the xref table lists them.
            lstOfset.Add(ms.Length);
            m_Pis(ms, "1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");

            StringBuilder sbKidy = new StringBuilder();
            for (int i = 0; i < iStran; i++)
            {
                // Builds the Kids references 5 0 R, 7 0 R, … matching the page object numbers
                // written below.
                sbKidy.Append(5 + 2 * i).Append(" 0 R ");
            }
            lstOfset.Add(ms.Length);
            m_Pis(ms, "2 0 obj\n<< /Type /Pages /Kids [" + sbKidy.ToString().Trim() + "] /Count " + iStran.ToString(CultureInfo.InvariantCulture) + " >>\nendobj\n");

            lstOfset.Add(ms.Length);
            m_Pis(ms, "3 0 obj\n<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding 4 0 R >>\nendobj\n");

            StringBuilder sbRozdiely = new StringBuilder();
            if (a_lstGlyfy.Count > 0)
            {
                // Differences starting at 128 replaces the WinAnsi glyphs of codes 128 onward with
                // the names m_Zakoduj collected, in the same order; with no non-ASCII text the
                // array is omitted.
                sbRozdiely.Append(" /Differences [128");
                foreach (string sMeno in a_lstGlyfy)
                {
                    sbRozdiely.Append(" /").Append(sMeno);
                }
                sbRozdiely.Append("]");
            }
            lstOfset.Add(ms.Length);
            m_Pis(ms, "4 0 obj\n<< /Type /Encoding /BaseEncoding /WinAnsiEncoding" + sbRozdiely.ToString() + " >>\nendobj\n");

            for (int i = 0; i < iStran; i++)
            {
                int iStrana = 5 + 2 * i;
                int iObsah = iStrana + 1;

                lstOfset.Add(ms.Length);
                m_Pis(ms, iStrana.ToString(CultureInfo.InvariantCulture) +
                    " 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " +
                    c_iSirka.ToString(CultureInfo.InvariantCulture) + " " + c_iVyska.ToString(CultureInfo.InvariantCulture) +
                    "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + iObsah.ToString(CultureInfo.InvariantCulture) + " 0 R >>\nendobj\n");

                string sObsah = m_Obsah(a_lstStrany[i]);
                // m_Obsah emits only ASCII, so this byte count matches the /Length written next.
                byte[] aObsah = Encoding.ASCII.GetBytes(sObsah);

                lstOfset.Add(ms.Length);
                m_Pis(ms, iObsah.ToString(CultureInfo.InvariantCulture) + " 0 obj\n<< /Length " + aObsah.Length.ToString(CultureInfo.InvariantCulture) + " >>\nstream\n");
                ms.Write(aObsah, 0, aObsah.Length);
                m_Pis(ms, "endstream\nendobj\n");
            }

            // startxref must point to the byte where the xref keyword begins.
            long iStartxref = ms.Length;
            m_Pis(ms, "xref\n0 " + (iPocetObjektov + 1).ToString(CultureInfo.InvariantCulture) + "\n");
            // Entry for object 0, the head of the free list that the PDF format requires.
            m_Pis(ms, "0000000000 65535 f \n");
            foreach (long iOfset in lstOfset)
            {
                // Each entry is exactly 20 bytes: 10-digit offset, space, 5-digit generation,
                // space, type letter, space, newline.
                m_Pis(ms, iOfset.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
            }
            m_Pis(ms, "trailer\n<< /Size " + (iPocetObjektov + 1).ToString(CultureInfo.InvariantCulture) + " /Root 1 0 R >>\nstartxref\n" +
                iStartxref.ToString(CultureInfo.InvariantCulture) + "\n%%EOF\n");

            return ms.ToArray();
        }

        private static string m_Obsah(List<string> a_lstRiadky)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("BT\n");
            sb.Append("/F1 ").Append(m_Cislo(c_fPismo)).Append(" Tf\n");
            sb.Append(m_Cislo(c_fRiadok)).Append(" TL\n");
            // The start point is (42, 791), from 842 - 42 - 9. The ' operator moves down by the
            // 11.7 leading before showing each line, so the first baseline is 779.3 and the 64th
            // is 791 - 64 × 11.7 = 42.2, just above the bottom margin.
            sb.Append(c_iOkraj.ToString(CultureInfo.InvariantCulture)).Append(' ').Append(m_Cislo(c_iVyska - c_iOkraj - c_fPismo)).Append(" Td\n");
            foreach (string sRiadok in a_lstRiadky)
            {
                // Lines are already escaped by m_Zakoduj, so they go between the parentheses
                // unchanged.
                sb.Append('(').Append(sRiadok).Append(")'\n");
            }
            sb.Append("ET\n");
            return sb.ToString();
        }

        private static string m_Cislo(float a_f)
        {
            // Invariant culture guarantees a dot as the decimal separator; '0.##' prints 9 as 9
            // and 11.7 as 11.7.
            return a_f.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static void m_Pis(Stream a_ms, string a_s)
        {
            // Callers pass only ASCII text, so each character becomes exactly one byte with
            // nothing substituted.
            byte[] a = Encoding.ASCII.GetBytes(a_s);
            a_ms.Write(a, 0, a.Length);
        }
    }

    // ==========================================================================
    // Mena glyfov pre znaky mimo ASCII - pouzivaju sa v tabulke Differences.
    // ==========================================================================
    public static class GlyfyLatinky
    {
        /// <summary>
        /// Returns the glyph name for a character, or null when it has no entry, which m_Zakoduj
        /// turns into '?'.
        /// </summary>
        public static string m_Meno(char a_c)
        {
            string s;
            return _dic.TryGetValue(a_c, out s) ? s : null;
        }

        private static Dictionary<char, string> m_Postav()
        {
            // Keys are Latin letters, punctuation and symbols beyond ASCII; the no-break space
            // maps to the ordinary space glyph so it prints blank.
            return new Dictionary<char, string>() {
                {'á',"aacute"},{'ä',"adieresis"},{'č',"ccaron"},{'ď',"dcaron"},
                {'é',"eacute"},{'ě',"ecaron"},{'í',"iacute"},{'ĺ',"lacute"},
                {'ľ',"lcaron"},{'ň',"ncaron"},{'ó',"oacute"},{'ô',"ocircumflex"},
                {'ö',"odieresis"},{'ő',"ohungarumlaut"},{'ŕ',"racute"},{'ř',"rcaron"},
                {'š',"scaron"},{'ť',"tcaron"},{'ú',"uacute"},{'ů',"uring"},
                {'ü',"udieresis"},{'ű',"uhungarumlaut"},{'ý',"yacute"},{'ž',"zcaron"},
                {'Á',"Aacute"},{'Ä',"Adieresis"},{'Č',"Ccaron"},{'Ď',"Dcaron"},
                {'É',"Eacute"},{'Ě',"Ecaron"},{'Í',"Iacute"},{'Ĺ',"Lacute"},
                {'Ľ',"Lcaron"},{'Ň',"Ncaron"},{'Ó',"Oacute"},{'Ô',"Ocircumflex"},
                {'Ö',"Odieresis"},{'Ő',"Ohungarumlaut"},{'Ŕ',"Racute"},{'Ř',"Rcaron"},
                {'Š',"Scaron"},{'Ť',"Tcaron"},{'Ú',"Uacute"},{'Ů',"Uring"},
                {'Ü',"Udieresis"},{'Ű',"Uhungarumlaut"},{'Ý',"Yacute"},{'Ž',"Zcaron"},
                {'ą',"aogonek"},{'Ą',"Aogonek"},{'ć',"cacute"},{'Ć',"Cacute"},
                {'ę',"eogonek"},{'Ę',"Eogonek"},{'ł',"lslash"},{'Ł',"Lslash"},
                {'ń',"nacute"},{'Ń',"Nacute"},{'ś',"sacute"},{'Ś',"Sacute"},
                {'ź',"zacute"},{'Ź',"Zacute"},{'ż',"zdotaccent"},{'Ż',"Zdotaccent"},
                {'đ',"dcroat"},{'Đ',"Dcroat"},{'ţ',"tcommaaccent"},{'Ţ',"Tcommaaccent"},
                {'ş',"scedilla"},{'Ş',"Scedilla"},{'à',"agrave"},{'À',"Agrave"},
                {'â',"acircumflex"},{'Â',"Acircumflex"},{'ã',"atilde"},{'Ã',"Atilde"},
                {'å',"aring"},{'Å',"Aring"},{'æ',"ae"},{'Æ',"AE"},
                {'ç',"ccedilla"},{'Ç',"Ccedilla"},{'è',"egrave"},{'È',"Egrave"},
                {'ê',"ecircumflex"},{'Ê',"Ecircumflex"},{'ë',"edieresis"},{'Ë',"Edieresis"},
                {'ì',"igrave"},{'Ì',"Igrave"},{'î',"icircumflex"},{'Î',"Icircumflex"},
                {'ï',"idieresis"},{'Ï',"Idieresis"},{'ñ',"ntilde"},{'Ñ',"Ntilde"},
                {'ò',"ograve"},{'Ò',"Ograve"},{'õ',"otilde"},{'Õ',"Otilde"},
                {'ø',"oslash"},{'Ø',"Oslash"},{'ù',"ugrave"},{'Ù',"Ugrave"},
                {'û',"ucircumflex"},{'Û',"Ucircumflex"},{'ß',"germandbls"},{'ÿ',"ydieresis"},
                {'–',"endash"},{'—',"emdash"},{'‚',"quotesinglbase"},{'„',"quotedblbase"},
                {'“',"quotedblleft"},{'”',"quotedblright"},{'‘',"quoteleft"},{'’',"quoteright"},
                {'…',"ellipsis"},{'†',"dagger"},{'‡',"daggerdbl"},{'‰',"perthousand"},
                {'•',"bullet"},{'€',"Euro"},{'«',"guillemotleft"},{'»',"guillemotright"},
                {'‹',"guilsinglleft"},{'›',"guilsinglright"},{'£',"sterling"},{'¥',"yen"},
                {'¢',"cent"},{'¤',"currency"},{'§',"section"},{'¶',"paragraph"},
                {'©',"copyright"},{'®',"registered"},{'°',"degree"},{'±',"plusminus"},
                {'µ',"mu"},{'·',"periodcentered"},{'×',"multiply"},{'÷',"divide"},
                {'¼',"onequarter"},{'½',"onehalf"},{'¾',"threequarters"},{'¹',"onesuperior"},
                {'²',"twosuperior"},{'³',"threesuperior"},{'ª',"ordfeminine"},{'º',"ordmasculine"},
                {'¡',"exclamdown"},{'¿',"questiondown"},{'¬',"logicalnot"},{'¯',"macron"},
                {'´',"acute"},{'¨',"dieresis"},{'¸',"cedilla"},{'ˇ',"caron"},{'˘',"breve"},
                {'˙',"dotaccent"},{'˛',"ogonek"},{'˝',"hungarumlaut"},{'™',"trademark"},{'\u00A0',"space"}
            };
        }

        /// <summary>
        /// Built once when the class is first used and only read afterwards.
        /// </summary>
        private static readonly Dictionary<char, string> _dic = m_Postav();
    }
}
