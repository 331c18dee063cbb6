using System;

namespace CALLAZA.EFAKTURY.Lib.Data
{
    /// <summary>Prepinac ulozeny ako 'A'/'N' (alebo 'Y'); v SQL moze byt prazdny.</summary>
    public static class Prepinac
    {
        /// <summary>
        /// Matches only "A" or "Y", trimmed and case-insensitive; null, empty, "N" and any other
        /// text all read as false.
        /// </summary>
        public static bool m_Ano(string a_sHodnota)
        {
            string s = (a_sHodnota ?? "").Trim();
            return s.Equals("A", StringComparison.OrdinalIgnoreCase)
                || s.Equals("Y", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// DBNull and null read as false, so an empty SQL column behaves like "N".
        /// </summary>
        public static bool m_Ano(object a_oHodnota)
        {
            if (a_oHodnota == null || a_oHodnota == DBNull.Value)
            {
                return false;
            }
            return m_Ano(Convert.ToString(a_oHodnota));
        }

        /// <summary>SQL vyraz pre WHERE podmienky nad prepinacom.</summary>
        public static string m_SqlAno(string a_sStlpec)
        {
            // The column name is pasted into the SQL as given. COALESCE makes NULL count as 'N',
            // matching m_Ano on the C# side.
            return "COALESCE(" + a_sStlpec + ", 'N') IN ('A', 'Y')";
        }
    }
}
