/*
 * Decides once which mode the mapping editor runs in and exposes that mode with its note. From the
 * mode it derives whether the transformation table may be edited and what suffix the window title
 * gets. m_Zisti currently always selects full mode. m_Token builds a pipe-separated license token
 * from four normalized identity fields, two validity dates and a short SHA-256 check value
 * computed over them with a salt.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using CALLAZA.EFAKTURY.Lib;
using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Mapper
{
    /// <summary>
    /// Licencia editora mapovania EDS &lt;-&gt; UBL 2.1.
    ///
    /// Kym licencovanie nie je zapnute, editor je plne funkcny.
    /// </summary>
    internal static class Licencia
    {
        /// <summary>Licencovanie zatial nie je zapnute.</summary>
        private const bool c_bLicencovanieZapnute = false;

        /// <summary>Sol podpisu licencii.</summary>
        private const string c_sSol = "LICENCIA_SOL_PLACEHOLDER";

        public static RezimEditora p_Rezim
        {
            // Reads Plny even before m_Zisti runs, because _rezim starts in full mode.
            get { return _rezim; }
        }

        public static string p_Popis
        {
            get { return _sPopis; }
        }

        /// <summary>
        /// Rozhodne o rezime editora.
        /// </summary>
        public static void m_Zisti(Data a_data)
        {
            m_Zisti(a_data, null, false);
        }

        /// <summary>
        /// Rozhodne o rezime editora (zisti sa len raz); zatial vzdy plny rezim.
        /// </summary>
        public static void m_Zisti(Data a_data, string a_sLicencia, bool a_bZAddOnu)
        {
            // _bZistene makes only the first call count; later calls return at once, whatever
            // arguments they pass.
            if (_bZistene)
                return;
            _bZistene = true;

            _rezim  = RezimEditora.Plny;
            _sPopis = "";
        }

        /// <summary>
        /// Vyrobi token licencie: jadro | platnost od | platnost do | kontrolny sucet.
        /// </summary>
        public static string m_Token(string a_sIco, string a_sInstalacia, string a_sSystem,
                                     string a_sHwKluc, DateTime a_dtOd, DateTime a_dtDo)
        {
            // The core is the four cleaned identity fields followed by both dates as yyyyMMdd in
            // the invariant culture, so the text does not depend on the machine's culture or
            // calendar.
            string jadro = m_Jadro(a_sIco, a_sInstalacia, a_sSystem, a_sHwKluc)
                         + "|" + a_dtOd.ToString("yyyyMMdd", CultureInfo.InvariantCulture)
                         + "|" + a_dtDo.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            // The check value covers the whole core including the dates, so changing any field or
            // date changes it.
            return jadro + "|" + m_Sucet(jadro);
        }

        static bool m_SediToken(string a_sToken, out string a_sPreco)
        {
            a_sPreco = "";
            if (string.IsNullOrEmpty(a_sToken))
            {
                a_sPreco = Texty.m_T("licencia nebola podaná");
                return false;
            }
            string[] d = a_sToken.Split('|');
            if (d.Length != 7)
            {
                a_sPreco = Texty.m_T("licencia má neznámy tvar");
                return false;
            }
            if (!string.Equals(m_Sucet(string.Join("|", d, 0, 6)), d[6], StringComparison.Ordinal))
            {
                a_sPreco = Texty.m_T("licencia nesedí");
                return false;
            }

            DateTime dtOd, dtDo;
            if (!DateTime.TryParseExact(d[4], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtOd)
             || !DateTime.TryParseExact(d[5], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtDo))
            {
                a_sPreco = Texty.m_T("licencia má nečitateľnú platnosť");
                return false;
            }

            DateTime dnes = DateTime.Today;
            if (dnes < dtOd.Date)
            {
                a_sPreco = Texty.m_T("licencia platí až od {0}", dtOd.ToString("d.M.yyyy", CultureInfo.InvariantCulture));
                return false;
            }
            if (dnes > dtDo.Date)
            {
                a_sPreco = Texty.m_T("licencia skončila {0}", dtDo.ToString("d.M.yyyy", CultureInfo.InvariantCulture));
                return false;
            }
            return true;
        }

        static string m_Jadro(string a_sIco, string a_sInstalacia, string a_sSystem, string a_sHwKluc)
        {
            // Each field is normalized before joining, so "12 34-5.6" and "123456" give the same
            // part of the core.
            return m_Ocisti(a_sIco) + "|" + m_Ocisti(a_sInstalacia) + "|"
                 + m_Ocisti(a_sSystem) + "|" + m_Ocisti(a_sHwKluc);
        }

        /// <summary>
        /// Drops whitespace, hyphens and dots and upper-cases the rest invariantly, e.g. " ab-12.c
        /// " becomes "AB12C"; null or empty input gives "".
        /// </summary>
        static string m_Ocisti(string a_s)
        {
            if (string.IsNullOrEmpty(a_s)) return "";
            StringBuilder sb = new StringBuilder(a_s.Length);
            foreach (char c in a_s)
                if (!char.IsWhiteSpace(c) && c != '-' && c != '.')
                    sb.Append(char.ToUpperInvariant(c));
            return sb.ToString();
        }

        static string m_Sucet(string a_sJadro)
        {
            // Hashes salt, "|" and core as UTF-8 with SHA-256 and encodes the 32 bytes as Base64
            // (44 characters, one trailing "="). It then swaps "+" for "A" and "/" for "B", strips
            // "=" and keeps the first 16 characters, so the result holds only letters and digits.
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(c_sSol + "|" + a_sJadro)))
                       .Replace('+', 'A').Replace('/', 'B').Replace("=", "").Substring(0, 16);
        }

        /// <summary>Smie mapper upravovat prevodnu tabulku? V plnom rezime alebo v servisnom rezime.</summary>
        public static bool m_SmieMenit()
        {
            // Editing is allowed in full mode, or in any mode when Zamok.m_JeMaster is true.
            return _rezim == RezimEditora.Plny || Zamok.m_JeMaster;
        }

        /// <summary>Retazec pripojeny k titulku okna — vzdy vidno, preco je ovladanie siede.</summary>
        public static string m_DoTitulku()
        {
            // The Zamok.m_JeMaster check comes first, so its suffix wins even in view-only mode;
            // full mode without it gives "", and view-only mode adds the note in parentheses when
            // it is not empty.
            if (Zamok.m_JeMaster) return "   ·   " + Texty.m_T("SERVISNÝ REŽIM");
            if (_rezim != RezimEditora.LenNahlad) return "";
            return "   ·   " + Texty.m_T("LEN NA POZERANIE")
                 + (string.IsNullOrEmpty(_sPopis) ? "" : " (" + _sPopis + ")");
        }

        static RezimEditora _rezim  = RezimEditora.Plny;
        static string       _sPopis = "";
        static bool         _bZistene;
    }
}
