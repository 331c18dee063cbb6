using System.Collections.Generic;

namespace CALLAZA.EFAKTURY.Lib.Api
{
    /// <summary>stĺpec výstupnej tabuľky - názov</summary>
    public class KontrolaStlpec
    {
        /// <summary>
        /// A null name becomes "", so m_IndexZavaznosti can call StartsWith without a null check.
        /// </summary>
        public KontrolaStlpec(string a_sMeno)
        {
            p_Meno = a_sMeno ?? "";
        }

        public string p_Meno { get; set; }           // názov stĺpca
    }

    /// <summary>
    /// Výsledok kontroly - stĺpce, riadky, hlavička a varovania.
    /// </summary>
    public class KontrolaVysledok
    {
        public KontrolaVysledok()
        {
            p_Hlavicka = new List<string>();
            p_Stlpce = new List<KontrolaStlpec>();
            p_Riadky = new List<string[]>();
            p_Varovania = new List<string>();
            p_Nazov = "";
            p_Sql = "";
        }

        public string p_Nazov { get; set; }      // meno definície
        /// <summary>
        /// The lists can only be filled in place; the constructor guarantees none of them is null.
        /// </summary>
        public List<string> p_Hlavicka { get; private set; }   // texty pred tabuľkou
        public List<KontrolaStlpec> p_Stlpce { get; private set; }
        public List<string[]> p_Riadky { get; private set; }
        public List<string> p_Varovania { get; private set; }
        public string p_Sql { get; set; }                      // spustené SQL
        /// <summary>
        /// True, keď stĺpce a riadky zostavil kód kontroly sám (nie je čo spúšťať cez p_Sql).
        /// </summary>
        public bool p_RiadkyHotove { get; set; }

        /// <summary>Index stĺpca závažnosti, alebo -1</summary>
        public int m_IndexZavaznosti()
        {
            for (int i = 0; i < p_Stlpce.Count; i++)
                if (p_Stlpce[i].p_Meno.StartsWith("Záva", System.StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        /// <summary>Koľko riadkov má danú závažnosť</summary>
        public int m_Pocet(string a_sZavaznost)
        {
            int iIdx = m_IndexZavaznosti();
            if (iIdx < 0) return 0;
            int n = 0;
            foreach (string[] r in p_Riadky)
                if (iIdx < r.Length && string.Equals(r[iIdx], a_sZavaznost, System.StringComparison.OrdinalIgnoreCase)) n++;
            return n;
        }
    }
}
