using System;
using System.Collections.Generic;

namespace CALLAZA.EFAKTURY.Lib.Install
{
    /// <summary>
    /// Jeden záznam pre tabuľku p_Tabulka; hodnoty stĺpcov sú v p_Hodnoty.
    /// </summary>
    public class DodavkaZaznam
    {
        public DodavkaZaznam()
        {
            // Column values stay sorted by name ignoring case, so the order of iteration does not
            // depend on the order of insertion.
            p_Hodnoty = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public string p_Tabulka { get; set; }

        public Guid p_Uid { get; set; }

        /// <summary>Kľúč záznamu.</summary>
        public string p_Kluc { get; set; }

        public string p_KlucRodica { get; set; }

        /// <summary>Pomocný kľúč odkazu.</summary>
        public string p_KlucOdkazu { get; set; }

        public string p_Kurier { get; set; }

        /// <summary>Hodnoty stĺpcov zoradené podľa názvu stĺpca (bez ohľadu na veľkosť písmen).</summary>
        public SortedDictionary<string, string> p_Hodnoty { get; private set; }

        public string p_Suma { get; set; }
        public string p_SumaStara { get; set; }
        public string p_VerziaStara { get; set; }

        /// <summary>Vráti starú verziu, ak sa súčet nezmenil a stará verzia je známa; inak a_sNova.</summary>
        public string m_Verzia(string a_sNova)
        {
            // The old version is reused only when both sums are non-empty and match exactly,
            // ordinal; a change in the sum or an unknown version gives a_sNova.
            if (!string.IsNullOrEmpty(p_SumaStara)
                && string.Equals(p_SumaStara, p_Suma, StringComparison.Ordinal)
                && !string.IsNullOrEmpty(p_VerziaStara))
            {
                return p_VerziaStara;
            }
            return a_sNova;
        }

        public int p_IdZdroja { get; set; }
        public int p_IdRodica { get; set; }
        public int p_IdOdkazu { get; set; }
        public string p_KodZdroja { get; set; }

        public override string ToString()
        {
            return p_Tabulka + " [" + p_Kluc + "]";
        }
    }
}
