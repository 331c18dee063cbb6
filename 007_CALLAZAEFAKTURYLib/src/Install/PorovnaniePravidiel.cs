/*
 * Holds the outcome of comparing rule rows: counts of new, changed, unchanged and deleted rows,
 * plus a failure flag, reduced to a write decision in p_Treba and a sentence in m_Veta.
 */
using System.Collections.Generic;
using CALLAZA.EFAKTURY.Lib.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CALLAZA.EFAKTURY.Lib.Install
{
    public class PorovnaniePravidiel
    {
        /// <summary>
        /// The list exists from construction and its setter is private, so p_Preco is never null.
        /// </summary>
        public PorovnaniePravidiel() { p_Preco = new List<string>(); }

        public int p_Nove { get; set; }
        public int p_Zmenene { get; set; }
        public int p_Rovnake { get; set; }
        public int p_Zmazane { get; set; }
        public bool p_Nepodarilo { get; set; }
        public string p_Odkial { get; set; }
        public IList<string> p_Preco { get; private set; }
        public int p_Dalsich { get; set; }

        /// <summary>
        /// A failed comparison counts as needing a write, like any nonzero change count.
        /// </summary>
        public bool p_Treba { get { return p_Nepodarilo || p_Nove + p_Zmenene + p_Zmazane > 0; } }

        public string m_Veta()
        {
            if (p_Nepodarilo) return m_T("nedalo sa porovnať - zapisuje sa pre istotu");
            // Reached only when nothing changed and the comparison succeeded.
            if (!p_Treba) return m_T("bez zmeny ({0} riadkov sedí)", p_Rovnake);
            var l = new List<string>();
            if (p_Nove > 0) l.Add(m_T("{0} nových", p_Nove));
            if (p_Zmenene > 0) l.Add(m_T("{0} zmenených", p_Zmenene));
            if (p_Zmazane > 0) l.Add(m_T("{0} na zmazanie", p_Zmazane));
            // Only the nonzero counts are listed, joined with ", ", followed by the unchanged
            // count.
            return m_T("{0} ({1} bez zmeny)", string.Join(", ", l.ToArray()), p_Rovnake);
        }

        private static string m_T(string a_sSk) { return CALLAZA.EFAKTURY.Lib.Config.Texty.m_T(a_sSk); }
        private static string m_T(string a_sSk, params object[] a_args) { return CALLAZA.EFAKTURY.Lib.Config.Texty.m_T(a_sSk, a_args); }
    }
}
