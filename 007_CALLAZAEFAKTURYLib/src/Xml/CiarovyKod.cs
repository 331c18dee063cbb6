/*
 * Draws a barcode as an inline SVG string for an HTML preview. The text is drawn as EAN-13 when it
 * is 13 digits with a correct check digit, and as Code 128 otherwise. Both encoders first build a
 * string of modules, where '1' is a bar and '0' is a gap. m_Svg then turns that string into black
 * rectangles on a white background, adds quiet zones on each side and writes the escaped text
 * under the bars. Every size is a whole number of pixels and is written with invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>
    /// Ciarove kody do HTML nahladu ako vlozene SVG: EAN-13 a Code 128.
    /// Sirka modulu je 2 px, pod ciarami je text kodu.
    /// </summary>
    public static class CiarovyKod
    {
        /// <summary>
        /// Width in pixels of one module. Every x position and bar width in the SVG is a module
        /// count multiplied by this value.
        /// </summary>
        private const int c_iModul = 2;
        /// <summary>
        /// Extra height added below the bars for the caption text, so the full SVG height is the
        /// bar height plus this value.
        /// </summary>
        private const int c_iText = 12;

        // EAN-13: kody L pre cislice 0-9; G a R sa z nich odvodzuju.
        private static readonly string[] i_asEanL =
        {
            "0001101", "0011001", "0010011", "0111101", "0100011",
            "0110001", "0101111", "0111011", "0110111", "0001011"
        };

        // Parita lavej polovice podla prvej cislice (L/G).
        private static readonly string[] i_asEanParita =
        {
            "LLLLLL", "LLGLGG", "LLGGLG", "LLGGGL", "LGLLGG",
            "LGGLLG", "LGGGLL", "LGLGLG", "LGLGGL", "LGGLGL"
        };

        // Code 128: sirky ciar a medzier pre hodnoty 0-105, 106 = STOP.
        private static readonly string[] i_asCode128 =
        {
            "212222", "222122", "222221", "121223", "121322", "131222", "122213", "122312", "132212", "221213",
            "221312", "231212", "112232", "122132", "122231", "113222", "123122", "123221", "223211", "221132",
            "221231", "213212", "223112", "312131", "311222", "321122", "321221", "312212", "322112", "322211",
            "212123", "212321", "232121", "111323", "131123", "131321", "112313", "132113", "132311", "211313",
            "231113", "231311", "112133", "112331", "132131", "113123", "113321", "133121", "313121", "211331",
            "231131", "213113", "213311", "213131", "311123", "311321", "331121", "312113", "312311", "332111",
            "314111", "221411", "431111", "111224", "111422", "121124", "121421", "141122", "141221", "112214",
            "112412", "122114", "122411", "142112", "142211", "241211", "221114", "413111", "241112", "134111",
            "111242", "121142", "121241", "114212", "124112", "124211", "411212", "421112", "421211", "212141",
            "214121", "412121", "111143", "111341", "131141", "114113", "114311", "411113", "411311", "113141",
            "114131", "311141", "411131", "211412", "211214", "211232", "2331112"
        };

        /// <summary>
        /// Start and stop symbols are indices into i_asCode128, the same as data values. Index 106
        /// is the only entry with seven widths.
        /// </summary>
        private const int c_iStartB = 104;
        private const int c_iStartC = 105;
        private const int c_iStop = 106;

        /// <summary>13 cislic so spravnou kontrolnou cislicou.</summary>
        public static bool m_JeEan13(string a_sKod)
        {
            // Null becomes empty and surrounding spaces are removed before the length check, so "
            // 1234567890128 " still counts as valid.
            string s = (a_sKod ?? "").Trim();
            if (s.Length != 13)
            {
                return false;
            }
            foreach (char c in s)
            {
                if (c < '0' || c > '9') { return false; }
            }
            // The check digit is recomputed from the first twelve digits and compared with the
            // thirteenth.
            return m_KontrolnaEan(s) == s[12] - '0';
        }

        /// <summary>Kontrolna cislica EAN-13 z prvych 12 cislic (vahy 1 a 3 zlava).</summary>
        private static int m_KontrolnaEan(string a_s)
        {
            int iSucet = 0;
            for (int i = 0; i < 12; i++)
            {
                // Even positions get weight 1 and odd positions get weight 3. For 123456789012 the
                // sum is 1+6+3+12+5+18+7+24+9+0+1+6 = 92.
                iSucet += (a_s[i] - '0') * (i % 2 == 0 ? 1 : 3);
            }
            // The outer modulo turns 10 into 0 when the sum is already a multiple of ten. A sum of
            // 92 gives (10-2)%10 = 8, so the valid code is 1234567890128.
            return (10 - iSucet % 10) % 10;
        }

        /// <summary>EAN-13, ked kod je platny EAN-13; inak Code 128.</summary>
        public static string m_Vyber(string a_sKod, int a_iVyska)
        {
            // The trimmed text goes to the chosen encoder, so Code 128 never sees the surrounding
            // spaces when called through this method.
            string s = (a_sKod ?? "").Trim();
            if (m_JeEan13(s))
            {
                return m_Ean13(s, a_iVyska);
            }
            return m_Code128(s, a_iVyska);
        }

        /// <summary>EAN-13 ako SVG; neplatny kod sa vykresli ako Code 128.</summary>
        public static string m_Ean13(string a_sKod, int a_iVyska)
        {
            string s = (a_sKod ?? "").Trim();
            // Called directly with an invalid code, this method still returns a barcode, drawn as
            // Code 128 from the trimmed text.
            if (!m_JeEan13(s))
            {
                return m_Code128(s, a_iVyska);
            }

            // Starts with the three-module left guard. The full pattern is 3 + 6*7 + 5 + 6*7 + 3 =
            // 95 modules.
            StringBuilder sb = new StringBuilder("101");
            // The first digit has no bars of its own. It only picks the L/G pattern used for
            // digits 1 to 6.
            string sParita = i_asEanParita[s[0] - '0'];
            for (int i = 1; i <= 6; i++)
            {
                string sL = i_asEanL[s[i] - '0'];
                // A G code is built as the reversed complement of the L code.
                sb.Append(sParita[i - 1] == 'L' ? sL : m_Obrat(m_Dopln(sL)));
            }
            // Centre guard between the two halves.
            sb.Append("01010");
            for (int i = 7; i <= 12; i++)
            {
                // Every digit in the right half uses the R code, which is the complement of its L
                // code.
                sb.Append(m_Dopln(i_asEanL[s[i] - '0']));
            }
            // Right guard. With quiet zones of 11 and 7 modules the SVG is (11 + 95 + 7) * 2 = 226
            // px wide.
            sb.Append("101");
            // Tiche pasmo 11 modulov vlavo a 7 vpravo.
            return m_Svg(sb.ToString(), 11, 7, a_iVyska, s);
        }

        /// <summary>
        /// Code 128 ako SVG - sada C pre parny pocet cislic, inak sada B.
        /// Znaky mimo ASCII 32..126 sa nahradia otaznikom.
        /// </summary>
        public static string m_Code128(string a_sKod, int a_iVyska)
        {
            // Unlike the EAN path, this text is not trimmed, so spaces are encoded as characters.
            // Empty input gives an empty string and no SVG.
            string s = a_sKod ?? "";
            if (s.Length == 0)
            {
                return "";
            }

            List<int> lst = new List<int>();
            // Set C packs two digits per symbol, so it is used only for an even count of digits.
            // "1234" uses set C, while "123" or "12A4" falls back to set B.
            bool bCisla = s.Length % 2 == 0;
            foreach (char c in s)
            {
                if (c < '0' || c > '9') { bCisla = false; break; }
            }

            StringBuilder sbText = new StringBuilder();
            if (bCisla)
            {
                lst.Add(c_iStartC);
                for (int i = 0; i < s.Length; i += 2)
                {
                    // Each pair of digits becomes one value from 0 to 99. "1234" gives 12 and 34.
                    lst.Add((s[i] - '0') * 10 + (s[i + 1] - '0'));
                }
                sbText.Append(s);
            }
            else
            {
                lst.Add(c_iStartB);
                foreach (char c in s)
                {
                    // Characters outside space..~ are encoded and shown as '?'. The value is the
                    // offset from space, so space is 0 and 'A' is 33.
                    char z = (c < ' ' || c > '~') ? '?' : c;
                    lst.Add(z - ' ');
                    sbText.Append(z);
                }
            }

            // Checksum: the start value has weight 1 and each later value is weighted by its
            // position.
            int iSucet = lst[0];
            for (int i = 1; i < lst.Count; i++)
            {
                iSucet += lst[i] * i;
            }
            // For "1234": 105 + 12*1 + 34*2 = 185, and 185 % 103 = 82. For "AB": 104 + 33 + 34*2 =
            // 205, which gives 102. The stop symbol follows the checksum.
            lst.Add(iSucet % 103);
            lst.Add(c_iStop);

            StringBuilder sb = new StringBuilder();
            foreach (int v in lst)
            {
                // Each digit in the width string is a run length in modules. Bars and gaps
                // alternate, starting with a bar.
                string sSirky = i_asCode128[v];
                for (int i = 0; i < sSirky.Length; i++)
                {
                    // Parne pozicie su ciary, neparne medzery.
                    sb.Append(i % 2 == 0 ? '1' : '0', sSirky[i] - '0');
                }
            }
            // Tiche pasmo 10 modulov z oboch stran.
            return m_Svg(sb.ToString(), 10, 10, a_iVyska, sbText.ToString());
        }

        /// <summary>R kod EAN = doplnok L kodu.</summary>
        private static string m_Dopln(string a_s)
        {
            char[] z = a_s.ToCharArray();
            for (int i = 0; i < z.Length; i++) { z[i] = z[i] == '1' ? '0' : '1'; }
            return new string(z);
        }

        /// <summary>G kod EAN = R kod odzadu.</summary>
        private static string m_Obrat(string a_s)
        {
            char[] z = a_s.ToCharArray();
            Array.Reverse(z);
            return new string(z);
        }

        /// <summary>Moduly (1 = ciara) na SVG s textom pod ciarami.</summary>
        private static string m_Svg(string a_sModuly, int a_iVlavo, int a_iVpravo, int a_iVyska, string a_sText)
        {
            // A height of zero or less falls back to 30 px of bars.
            int iVyska = a_iVyska > 0 ? a_iVyska : 30;
            // The quiet zones count toward the width, so bars always start at a_iVlavo modules
            // from the left edge.
            int iSirka = (a_iVlavo + a_sModuly.Length + a_iVpravo) * c_iModul;
            int iCelkom = iVyska + c_iText;

            StringBuilder sb = new StringBuilder();
            sb.Append("<svg class='ciarkod' xmlns='http://www.w3.org/2000/svg' width='").Append(m_N(iSirka))
              .Append("' height='").Append(m_N(iCelkom))
              .Append("' viewBox='0 0 ").Append(m_N(iSirka)).Append(' ').Append(m_N(iCelkom)).Append("'>");
            sb.Append("<rect x='0' y='0' width='").Append(m_N(iSirka)).Append("' height='").Append(m_N(iCelkom)).Append("' fill='#fff'/>");

            // Susedne moduly ciary sa spajaju do jedneho obdlznika.
            int i = 0;
            // One rectangle is written per run of consecutive bar modules, not per module. This
            // keeps the SVG small.
            while (i < a_sModuly.Length)
            {
                if (a_sModuly[i] != '1')
                {
                    i++;
                    continue;
                }
                int iZac = i;
                while (i < a_sModuly.Length && a_sModuly[i] == '1') { i++; }
                // The x position is the quiet zone plus the index where the run starts, in pixels.
                // The width is the run length multiplied by the module width.
                sb.Append("<rect x='").Append(m_N((a_iVlavo + iZac) * c_iModul))
                  .Append("' y='0' width='").Append(m_N((i - iZac) * c_iModul))
                  .Append("' height='").Append(m_N(iVyska)).Append("' fill='#000'/>");
            }

            // The text is centred horizontally with its baseline 2 px above the bottom, inside the
            // reserved text band.
            sb.Append("<text x='").Append(m_N(iSirka / 2)).Append("' y='").Append(m_N(iCelkom - 2))
              .Append("' font-family='monospace' font-size='10' text-anchor='middle' fill='#000'>")
              .Append(m_Esc(a_sText)).Append("</text>");
            sb.Append("</svg>");
            return sb.ToString();
        }

        private static string m_N(int a_i)
        {
            // Invariant culture keeps the attribute values as plain digits whatever the thread
            // culture is.
            return a_i.ToString(CultureInfo.InvariantCulture);
        }

        private static string m_Esc(string a_s)
        {
            // The ampersand is replaced first so that the entities added afterwards are not
            // escaped a second time.
            return (a_s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")
                              .Replace("'", "&#39;").Replace("\"", "&quot;");
        }
    }
}
