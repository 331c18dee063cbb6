using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>
    ///     Zistenie skutocneho typu suboru z jeho obsahu, a nie z pripony. Cita len hlavicku
    ///     (do 4 KB); pri ZIP archivoch sa pozrie aj na zoznam zaznamov.
    /// </summary>
    public static class TypSuboru
    {
        /// <summary>Kolko bajtov staci na rozoznanie formatu.</summary>
        private const int c_iHlavicka = 4096;

        /// <summary>
        ///     Vrati koncovku suboru (napr. "pdf", "png", "xlsx", "docx", "pptx", "ods", "odt",
        ///     "doc", "xls", "ole2"), alebo null, ak to z hlavicky nejde urcit. Koncovka je bez
        ///     bodky. Pri formatoch zalozenych na ZIP (xlsx, docx, odt...) sa pozera aj dnu.
        /// </summary>
        public static string m_Zisti(string a_sSubor)
        {
            // Any I/O error, or a file that starts with "PK" but is not a readable archive, ends
            // in the catch and yields null instead of throwing.
            try
            {
                if (string.IsNullOrEmpty(a_sSubor) || !File.Exists(a_sSubor))
                {
                    return null;
                }

                var arr = m_Hlavicka(a_sSubor);
                // No prefix pattern is shorter than two bytes, so an empty or one-byte file is
                // reported as unknown.
                if (arr.Length < 2)
                {
                    return null;
                }

                var s = m_PodlaHlavicky(arr);
                // Only "zip" needs a second pass over the archive; a null result also passes
                // through unchanged here.
                if (s != "zip")
                {
                    return s;
                }

                // ZIP moze byt aj dokument Office alebo OpenDocument.
                return m_VnutroZipu(a_sSubor);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        ///     Porovnanie dvoch typov (koncoviek) bez ohladu na velkost pismen a bodku na zaciatku
        ///     ("PDF", ".pdf" aj "pdf" su to iste; "jpeg" je "jpg").
        /// </summary>
        public static bool m_JeToiste(string a_sA, string a_sB)
        {
            // Null and blank inputs both normalise to an empty string, so they compare equal to
            // each other.
            return string.Equals(m_Norma(a_sA), m_Norma(a_sB), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        ///     Odstrani medzery a bodku na zaciatku, zmensi pismena a "jpeg" zmeni na "jpg".
        /// </summary>
        private static string m_Norma(string a_s)
        {
            // The "jpeg" to "jpg" mapping lets a ".jpeg" extension match the "jpg" returned by
            // header detection.
            var s = (a_s ?? "").Trim().TrimStart('.').ToLowerInvariant();
            return s == "jpeg" ? "jpg" : s;
        }

        /// <summary>
        ///     Citatelny popis typu pre hlasky. Pri neznamom type sa vrati vstup.
        /// </summary>
        public static string m_Popis(string a_sTyp)
        {
            // The lookup uses the normalised key, but an unknown type comes back exactly as given,
            // with its dot and case (null stays null).
            switch (m_Norma(a_sTyp))
            {
                case "pdf": return "PDF";
                case "png": return "obrazok PNG";
                case "jpg": return "obrazok JPEG";
                case "gif": return "obrazok GIF";
                case "bmp": return "obrazok BMP";
                case "tif": return "obrazok TIFF";
                case "xlsx": return "zosit Excelu (.xlsx)";
                case "docx": return "dokument Wordu (.docx)";
                case "pptx": return "prezentacia PowerPointu (.pptx)";
                case "ods": return "tabulka OpenDocument (.ods)";
                case "odt": return "dokument OpenDocument (.odt)";
                case "doc": return "stary binarny Word (.doc)";
                case "xls": return "stary binarny Excel (.xls)";
                case "ole2": return "stary binarny dokument Office";
                case "zip": return "archiv ZIP";
                case "rar": return "archiv RAR";
                case "7z": return "archiv 7-Zip";
                case "gz": return "archiv GZIP";
                case "rtf": return "dokument RTF";
                case "exe": return "spustitelny program";
                case "xml": return "XML";
                default: return a_sTyp;
            }
        }

        /// <summary>
        ///     Prvych c_iHlavicka bajtov suboru (alebo menej, ak je subor kratsi). Subor sa otvori
        ///     len na citanie so zdielanim na citanie.
        /// </summary>
        private static byte[] m_Hlavicka(string a_sSubor)
        {
            using (var fs = new FileStream(a_sSubor, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Capping in long before the int cast keeps large files from overflowing, e.g. a
                // 10 MB file reads 4096 bytes and a 100-byte file reads 100.
                var i = (int)Math.Min((long)c_iHlavicka, fs.Length);
                var arr = new byte[i];
                var d = 0;
                // Read may return fewer bytes than asked, so it loops until the buffer is full or
                // the stream ends.
                while (d < i)
                {
                    var r = fs.Read(arr, d, i - d);
                    if (r <= 0)
                    {
                        break;
                    }

                    d += r;
                }

                // If the file shrank while being read, the result is trimmed to the bytes actually
                // read, so later checks never see trailing zero padding.
                if (d == i)
                {
                    return arr;
                }

                var arr2 = new byte[d];
                Array.Copy(arr, arr2, d);
                return arr2;
            }
        }

        /// <summary>
        ///     Typ z magickej hlavicky. Pri formatoch zalozenych na ZIP sa vrati "zip" a presny
        ///     typ sa doplni v m_Zisti.
        /// </summary>
        private static string m_PodlaHlavicky(byte[] a_arr)
        {
            if (m_Zacina(a_arr, 137, 80, 78, 71, 13, 10, 26, 10))
            {
                return "png"; // 89 50 4E 47 0D 0A 1A 0A
            }

            if (m_Zacina(a_arr, 255, 216, 255))
            {
                return "jpg";
            }

            if (m_Zacina(a_arr, 208, 207, 17, 224, 161, 177, 26, 225))
            {
                return m_VnutroOle(a_arr);
            }

            if (m_Zacina(a_arr, 80, 75) /* PK */)
            {
                return "zip";
            }

            if (m_Zacina(a_arr, 123, 92, 114, 116, 102))
            {
                return "rtf"; // {\rtf
            }

            if (m_Zacina(a_arr, 71, 73, 70, 56) /* GIF8 */)
            {
                return "gif";
            }

            if (m_Zacina(a_arr, 66, 77) /* BM */)
            {
                return "bmp";
            }

            if (m_Zacina(a_arr, 73, 73, 42, 0) /* little endian */ || m_Zacina(a_arr, 77, 77, 0, 42) /* big endian */)
            {
                return "tif";
            }

            if (m_Zacina(a_arr, 55, 122, 188, 175, 39, 28))
            {
                return "7z";
            }

            if (m_Zacina(a_arr, 82, 97, 114, 33) /* Rar! */)
            {
                return "rar";
            }

            if (m_Zacina(a_arr, 31, 139))
            {
                return "gz";
            }

            if (m_Zacina(a_arr, 77, 90) /* MZ */)
            {
                return "exe";
            }

            // This is a search anywhere rather than a prefix test, so it stays last; any prefix
            // match above wins even if "%PDF-" appears further in.
            if (m_Obsahuje(a_arr, "%PDF-"))
            {
                return "pdf"; // niekedy je pred "%PDF" text, preto "obsahuje", nie "zacina"
            }

            return null;
        }

        /// <summary>
        ///     Ci hlavicka zacina danymi bajtmi.
        /// </summary>
        private static bool m_Zacina(byte[] a_arr, params int[] a_arrVzor)
        {
            // A header shorter than the pattern cannot match, and this also keeps the loop inside
            // the array.
            if (a_arr.Length < a_arrVzor.Length)
            {
                return false;
            }

            for (var i = 0; i < a_arrVzor.Length; i++)
            {
                if (a_arr[i] != (byte)a_arrVzor[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        ///     Vyhladanie ASCII retazca kdekolvek v hlavicke.
        /// </summary>
        private static bool m_Obsahuje(byte[] a_arr, string a_sText)
        {
            var arrVzor = Encoding.ASCII.GetBytes(a_sText);
            // The bound keeps i + j inside the header for every start position.
            for (var i = 0; i + arrVzor.Length <= a_arr.Length; i++)
            {
                var j = 0;
                while (j < arrVzor.Length && a_arr[i + j] == arrVzor[j])
                {
                    j++;
                }

                if (j == arrVzor.Length)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     OLE2 kontajner (stare .doc/.xls/.ppt). Typ sa urci podla nazvu streamu
        ///     (WordDocument, Workbook...), ak je v hlavicke; inak sa vrati "ole2".
        /// </summary>
        private static string m_VnutroOle(byte[] a_arr)
        {
            // The check order decides when several names are present: Word wins over Excel, and
            // Excel over PowerPoint.
            if (m_ObsahujeUtf16(a_arr, "WordDocument"))
            {
                return "doc";
            }

            if (m_ObsahujeUtf16(a_arr, "Workbook"))
            {
                return "xls";
            }

            if (m_ObsahujeUtf16(a_arr, "Book"))
            {
                return "xls";
            }

            if (m_ObsahujeUtf16(a_arr, "PowerPoint"))
            {
                return "ppt";
            }

            return "ole2";
        }

        /// <summary>
        ///     Vyhladanie retazca zapisaneho v UTF-16LE (tak su v OLE2 zapisane nazvy streamov).
        /// </summary>
        private static bool m_ObsahujeUtf16(byte[] a_arr, string a_sText)
        {
            // Each character becomes two bytes, e.g. "Book" is 42 00 6F 00 6F 00 6B 00.
            var arrVzor = Encoding.Unicode.GetBytes(a_sText);
            for (var i = 0; i + arrVzor.Length <= a_arr.Length; i++)
            {
                var j = 0;
                while (j < arrVzor.Length && a_arr[i + j] == arrVzor[j])
                {
                    j++;
                }

                if (j == arrVzor.Length)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Typ ZIP archivu podla jeho obsahu: najprv "mimetype" (OpenDocument), potom
        ///     hlavne casti xlsx/docx/pptx, a ak nic z toho, tak obycajny archiv ZIP.
        /// </summary>
        private static string m_VnutroZipu(string a_sSubor)
        {
            // The file is opened a second time because the archive reader needs the whole stream,
            // not the 4 KB header.
            using (var fs = new FileStream(a_sSubor, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var za = new ZipArchive(fs, ZipArchiveMode.Read))
            {
                var blnXl = false;
                var blnWord = false;
                var blnPpt = false;

                foreach (var en in za.Entries)
                {
                    // Separators are normalised so entries written as "\xl\workbook.xml" or
                    // "/xl/workbook.xml" still match "xl/workbook.xml".
                    var s = (en.FullName ?? "").Replace('\\', '/').TrimStart('/');
                    if (string.Equals(s, "mimetype", StringComparison.OrdinalIgnoreCase))
                    {
                        var sOdf = m_Mimetype(en);
                        if (sOdf != null)
                        {
                            // A recognised mimetype ends the scan at once; an unrecognised one
                            // lets the scan go on to the Office parts.
                            return sOdf;
                        }
                    }
                    else if (string.Equals(s, "xl/workbook.xml", StringComparison.OrdinalIgnoreCase))
                    {
                        blnXl = true;
                    }
                    else if (string.Equals(s, "word/document.xml", StringComparison.OrdinalIgnoreCase))
                    {
                        blnWord = true;
                    }
                    else if (string.Equals(s, "ppt/presentation.xml", StringComparison.OrdinalIgnoreCase))
                    {
                        blnPpt = true;
                    }
                }

                // If an archive holds several main parts, xlsx takes precedence over docx and docx
                // over pptx.
                if (blnXl)
                {
                    return "xlsx";
                }

                if (blnWord)
                {
                    return "docx";
                }

                if (blnPpt)
                {
                    return "pptx";
                }

                return "zip";
            }
        }

        /// <summary>
        ///     "mimetype" v OpenDocument je jeden textovy riadok s MIME typom.
        /// </summary>
        private static string m_Mimetype(ZipArchiveEntry a_en)
        {
            // Length is the uncompressed size; anything over 256 bytes is not treated as a
            // mimetype line, and the size check keeps the int cast and the buffer small.
            if (a_en.Length > 256)
            {
                return null;
            }

            var arr = new byte[(int)a_en.Length];
            using (var st = a_en.Open())
            {
                var i = 0;
                while (i < arr.Length)
                {
                    var n = st.Read(arr, i, arr.Length - i);
                    if (n <= 0)
                    {
                        break;
                    }

                    i += n;
                }
            }

            // Trim removes surrounding whitespace and line endings; the match below is exact and
            // case-sensitive.
            var s = Encoding.ASCII.GetString(arr).Trim();
            switch (s)
            {
                case "application/vnd.oasis.opendocument.spreadsheet": return "ods";
                case "application/vnd.oasis.opendocument.text": return "odt";
                case "application/vnd.oasis.opendocument.presentation": return "odp";
                default: return null;
            }
        }
    }
}
