/*
 * Builds the list of XML-generation options for a company database and marks which ones can be
 * used. m_Zisti runs four count queries through m_Pocet, where -1 means a count could not be
 * found. It passes the counts to m_Zostav, which decides the availability and note of options N,
 * G, L, Y and T. m_Predvolena then picks the default code from that list. m_Zostav takes only
 * plain values, so it can be called without a database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Config
{
    /// <summary>Jedna moznost prepinaca generovania XML.</summary>
    public sealed class GenXmlVolba
    {
        public string p_Kod { get; set; }
        public string p_Nazov { get; set; }
        public bool p_Dostupna { get; set; }
        /// <summary>
        /// Dovod nedostupnosti alebo doplnujuci stav.
        /// </summary>
        public string p_Poznamka { get; set; }

        /// <summary>
        /// For example, code N that is unavailable renders as the code, " - ", the name and the
        /// unavailable marker.
        /// </summary>
        public override string ToString()
        {
            return p_Kod + " - " + p_Nazov + (p_Dostupna ? "" : "   (nedostupne)");
        }
    }

    /// <summary>
    /// Zistenie, ktore volby generovania XML sa daju pri danej instalacii pouzit.
    /// Overuje sa dotazmi nad databazou firmy; ked sa pocet nepodari zistit,
    /// volba ostava dostupna.
    /// </summary>
    public static class GenXmlVolby
    {
        /// <summary>Predvolena volba, ak je dostupna.</summary>
        public const string c_sPredvolba = "N";

        public static IList<GenXmlVolba> m_Zisti(IDbConnection a_con, SqlSourceProvider a_sql,
            string a_sFirmaDb, string a_sVerziaSap, bool a_bVyvoj)
        {
            int iEds = m_Pocet(a_con, a_sql, a_sFirmaDb, "SelectEdsKDispozicii");
            int iSpp = m_Pocet(a_con, a_sql, a_sFirmaDb, "SelectPocetSpp");
            int iGeneroval = m_Pocet(a_con, a_sql, a_sFirmaDb, "SelectEdsUzGeneroval");
            // The format count is queried only when the availability count is positive; otherwise
            // -1 is passed as unknown.
            int iFormatov = iEds > 0 ? m_Pocet(a_con, a_sql, a_sFirmaDb, "SelectPocetFormatovEds") : -1;
            return m_Zostav(iEds, iSpp, iFormatov, iGeneroval > 0, a_sVerziaSap, a_bVyvoj);
        }

        /// <summary>
        /// Zaporny pocet znamena "nevieme zistit" - v tom pripade sa volba nevylucuje.
        /// </summary>
        public static IList<GenXmlVolba> m_Zostav(int a_iEdsKDispozicii, int a_iPocetSpp,
            int a_iPocetFormatovEds, bool a_bEdsUzGeneroval, string a_sVerziaSap, bool a_bVyvoj)
        {
            bool bSppNevie = a_iPocetSpp < 0;
            bool bSpp = a_iPocetSpp > 0;
            // Having already generated counts as present, even when the availability query
            // returned 0 or -1.
            bool bEdsJe = a_bEdsUzGeneroval || a_iEdsKDispozicii > 0;
            // Unknown only when it is not known to be present and the availability count is
            // negative.
            bool bEdsNevie = !bEdsJe && a_iEdsKDispozicii < 0;
            bool bEdsNieJe = !bEdsJe && a_iEdsKDispozicii == 0;
            // Counts as not set up only when it is present by the availability count alone and the
            // format count is exactly 0. A format count of -1 does not mark it as unset.
            bool bEdsNenastaveny = bEdsJe && !a_bEdsUzGeneroval && a_iPocetFormatovEds == 0;
            string sEdsNieJe = bEdsNieJe
                ? "EDS v tejto databaze nie je - tabulka OLLF neexistuje."
                : "Nepodarilo sa overit, ci je EDS k dispozicii - ponechane dostupne.";
            string sEdsNenastaveny = bEdsNenastaveny
                ? "EDS tu je, ale este nie je nastaveny - pred pouzitim treba naimportovat format a priradit ho typu dokladu."
                : "";
            // Only a confirmed zero excludes N, G and L, so unknown counts leave them available.
            // For example, counts (-1, any, -1, false) give all three as available with an empty
            // note.
            bool bEdsDostupny = !bEdsNieJe;
            // N, G and L share the same availability and note. Y is always available, and its note
            // comes from m_PoznamkaY.
            List<GenXmlVolba> lst = new List<GenXmlVolba>
            {
                m_V("N", "Nerelevantne - XML sa negeneruje", bEdsDostupny, bEdsDostupny ? sEdsNenastaveny : sEdsNieJe),
                m_V("G", "EDS generuje okamzite pri pridani dokladu", bEdsDostupny, bEdsDostupny ? sEdsNenastaveny : sEdsNieJe),
                m_V("L", "EDS generuje neskor (davkovo)", bEdsDostupny, bEdsDostupny ? sEdsNenastaveny : sEdsNieJe),
                m_V("Y", "Generujeme my, EFM sa uz nenastavuje", true, m_PoznamkaY(bSpp, bSppNevie, a_sVerziaSap))
            };
            string sTest;
            // The T note is chosen in order: outside development mode first, then when
            // unavailable, then when not set up or unknown, and otherwise the comparison text.
            if (!a_bVyvoj)
            {
                sTest = "Testovaci rezim brileMex - u zakaznika sa nenastavuje.";
            }
            else if (!bEdsDostupny)
            {
                sTest = "Nie je proti comu porovnavat - " + sEdsNieJe;
            }
            else if (bEdsNenastaveny || bEdsNevie)
            {
                sTest = "Porovnanie bude prazdne, kym EDS nezacne generovat.";
            }
            else
            {
                sTest = "EDS pise do PEPPOL, my do PEPPOL_GENDFEF; subory sa porovnaju.";
            }
            // T is available only in development mode and only while N, G and L are available.
            lst.Add(m_V("T", "Test subezne s EDS - porovnanie 1:1", a_bVyvoj && bEdsDostupny, sTest));
            return lst;
        }

        /// <summary>
        /// A null list gives "N" without any check. Otherwise the result is "N" when it is listed
        /// and available, and "Y" in every other case, even if Y is not in the list.
        /// </summary>
        public static string m_Predvolena(IList<GenXmlVolba> a_lst)
        {
            if (a_lst == null)
            {
                return c_sPredvolba;
            }
            foreach (GenXmlVolba vol in a_lst)
            {
                if (vol.p_Kod == c_sPredvolba && vol.p_Dostupna)
                {
                    return vol.p_Kod;
                }
            }
            return "Y";
        }

        /// <summary>
        /// Joins up to two notes with two spaces. The result is empty when the format count is
        /// positive and the version check is false.
        /// </summary>
        private static string m_PoznamkaY(bool a_bSpp, bool a_bSppNevie, string a_sVerziaSap)
        {
            List<string> lst = new List<string>();
            if (a_bSppNevie)
            {
                lst.Add("Nepodarilo sa zistit, ci su naimportovane EFM formaty.");
            }
            else if (!a_bSpp)
            {
                lst.Add("V OFRM nie je ziadny EFM format - .SPP musia lezat v adresari Templates vedla AddOnu.");
            }
            if (m_Je93(a_sVerziaSap))
            {
                lst.Add("Na 9.3 sa meno suboru do ECM3 nezapise - scenar ho berie z @CALLAZA_FXMLIO.");
            }
            return string.Join("  ", lst.ToArray());
        }

        /// <summary>
        /// True when the trimmed version starts with exactly six digits and the first digit is 9.
        /// For example, "930200" or "930200 SP1" give true, while "93020", "9.3" or an empty value
        /// give false.
        /// </summary>
        private static bool m_Je93(string a_sVerzia)
        {
            string sVerzia = (a_sVerzia ?? "").Trim();
            if (sVerzia.Length == 0)
            {
                return false;
            }
            int i = 0;
            while (i < sVerzia.Length && char.IsDigit(sVerzia[i]))
            {
                i++;
            }
            return i == 6 && sVerzia[0] == '9';
        }

        /// <summary>
        /// A null note is stored as an empty string.
        /// </summary>
        private static GenXmlVolba m_V(string a_sKod, string a_sNazov, bool a_bDostupna, string a_sPozn)
        {
            return new GenXmlVolba
            {
                p_Kod = a_sKod,
                p_Nazov = a_sNazov,
                p_Dostupna = a_bDostupna,
                p_Poznamka = a_sPozn ?? ""
            };
        }

        /// <summary>
        /// Substitutes the qualified prefix and the bare database name, with single quotes doubled,
        /// runs the template as a scalar query with a 15-second timeout, and converts the result. A
        /// null or DBNull result, or any exception, gives -1.
        /// </summary>
        private static int m_Pocet(IDbConnection a_con, SqlSourceProvider a_sql, string a_sFirmaDb, string a_sUid)
        {
            try
            {
                Dictionary<string, string> dicRep = new Dictionary<string, string>();
                dicRep["FirmaDB"] = m_Prefix(a_sql, a_sFirmaDb);
                dicRep["FirmaSchema"] = (a_sFirmaDb ?? "").Replace("'", "''");
                using (IDbCommand cmd = a_con.CreateCommand())
                {
                    cmd.CommandText = a_sql.m_GetSelect(a_sUid, dicRep);
                    cmd.CommandTimeout = 15;
                    object o = cmd.ExecuteScalar();
                    if (o == null || o == DBNull.Value)
                    {
                        return -1;
                    }
                    return Convert.ToInt32(o);
                }
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// For example, DB1 gives [DB1].dbo. on platforms other than Hana and "DB1". on Hana. A
        /// null or empty name gives an empty prefix.
        /// </summary>
        private static string m_Prefix(SqlSourceProvider a_sql, string a_sDb)
        {
            if (string.IsNullOrEmpty(a_sDb))
            {
                return "";
            }
            if (a_sql.p_Platform != DbPlatform.Hana)
            {
                return "[" + a_sDb + "].dbo.";
            }
            return "\"" + a_sDb + "\".";
        }
    }
}
