using System;
using System.Collections.Generic;

namespace CALLAZA.EFAKTURY.Lib.Install
{
    /// <summary>
    /// Jeden konkretny rozdielny stlpec medzi zaznamom na nasej instalacii a v prichadzajucej dodavke.
    /// Pouziva sa pri hlaseni konfliktu, aby bolo vidiet nie len ze niecoje ine ale *co* je ine.
    /// </summary>
    public class RozdielStlpca
    {
        /// <summary>Nazov stlpca</summary>
        public string p_Stlpec { get; set; }
        /// <summary>Hodnota v prichadzajucej dodavke</summary>
        public string p_Jeho { get; set; }
        /// <summary>Hodnota na nasej instalacii</summary>
        public string p_Nas { get; set; }

        public override string ToString()
        {
            return p_Stlpec + "   jeho: " + m_Skrat(p_Jeho) + "   nas: " + m_Skrat(p_Nas);
        }

        private static string m_Skrat(string a_s)
        {
            // Null and empty are kept apart in the message so the operator can tell a missing
            // value from an empty string.
            if (a_s == null) { return "(NULL)"; }
            if (a_s.Length == 0) { return "(prazdne)"; }
            // odstranime zalomenia aby hlaska zostala na jednom riadku
            string navrat = a_s.Replace("\r", " ").Replace("\n", " ").Trim();
            // Cuts long values to 57 characters plus "...", so the result is at most 60; a
            // 100-character value prints as its first 57 characters followed by "...". Length is
            // checked after line breaks are replaced and ends trimmed.
            if (navrat.Length > 60) { return navrat.Substring(0, 57) + "..."; }
            return navrat;
        }
    }

    /// <summary>
    /// Jeden konkretny nalez - zaznam, jeho rozhodnutie a pripadne preco.
    /// </summary>
    public class NalezInstalacie
    {
        public NalezInstalacie()
        {
            // The list is created here and has a private setter, so callers add differences to it
            // but never get null.
            p_Rozdiely = new List<RozdielStlpca>();
        }

        public DodavkaZaznam p_Zaznam { get; set; }
        public Rozhodnutie p_Rozhodnutie { get; set; }
        /// <summary>Kratke vysvetlenie (napr. ze ide o iny ID ciela a dovod)</summary>
        public string p_Preco { get; set; }
        /// <summary>Co konkretne sa lisi - vyplnene pri konflikte</summary>
        public IList<RozdielStlpca> p_Rozdiely { get; private set; }
        /// <summary>Nas ID_CIELA ktory zodpoveda ciselu z dodavky (0 ak sa neda preklopit)</summary>
        public int p_IdCiela { get; set; }
        /// <summary>Pomenovany kluc nasho ciela (napr. B024) pokial sa da zistit</summary>
        public string p_KodCiela { get; set; }

        public override string ToString()
        {
            // Assumes p_Zaznam is set; a finding without a record throws here.
            return p_Zaznam.p_Tabulka + " [" + p_Zaznam.p_Kluc + "]  " + p_Rozhodnutie.ToString()
                + (String.IsNullOrEmpty(p_Preco) ? "" : "  - " + p_Preco);
        }
    }

    /// <summary>
    /// Co sa v rezime NAHRADIT pred nahratim zmaze - dano do hlasu pred spustenim.
    /// </summary>
    public class PlanVymazu
    {
        public string p_Tabulka { get; set; }
        public string p_Podmienka { get; set; }
        /// <summary>Skutocny pocet riadkov ktore sa zmazu</summary>
        public int p_Pocet { get; set; }
        /// <summary>Kam sa tabulka zalohuje pred vymazom</summary>
        public string p_Zaloha { get; set; }

        public override string ToString()
        {
            return p_Tabulka + "  " + p_Pocet.ToString() + " riadkov" + (String.IsNullOrEmpty(p_Zaloha) ? "" : "  -> " + p_Zaloha);
        }
    }

    /// <summary>
    /// Vysledok posunu dodavky do inej instalacie.
    /// </summary>
    public class VysledokInstalacie
    {
        public VysledokInstalacie()
        {
            // All lists start empty, so the counts and the summary work on a fresh result without
            // null checks.
            p_Nalezy = new List<NalezInstalacie>();
            p_Varovania = new List<string>();
            p_Struktura = new List<string>();
            p_Vymaz = new List<PlanVymazu>();
        }

        public IList<NalezInstalacie> p_Nalezy { get; private set; }
        public IList<string> p_Varovania { get; private set; }
        public IList<PlanVymazu> p_Vymaz { get; private set; }
        /// <summary>True ked sa ide v rezime NAHRADIT - nazvom a sumarom to da rovno najavo operatorovi</summary>
        public bool p_JeNahradit { get; set; }
        /// <summary>Celkovy pocet riadkov ktore sa v rezime NAHRADIT zmazu</summary>
        public int p_VymazeSa
        {
            get
            {
                // Sum of p_Pocet over every planned deletion; two plans of 120 and 30 rows give
                // 150.
                int nav = 0;
                foreach (PlanVymazu v in p_Vymaz) { nav += v.p_Pocet; }
                return nav;
            }
        }

        /// <summary>Strukturne rozdiely</summary>
        public IList<string> p_Struktura { get; private set; }

        /// <summary>
        /// Counts findings with the given decision by a full pass over p_Nalezy, so each call is
        /// linear in the number of findings.
        /// </summary>
        public int m_Pocet(Rozhodnutie a_r)
        {
            int nav = 0;
            foreach (NalezInstalacie n in p_Nalezy)
            {
                if (n.p_Rozhodnutie == a_r) { nav++; }
            }
            return nav;
        }

        /// <summary>Ked je true, do instalacie sa NESMIE ist - najprv treba vyriesit konflikty</summary>
        public bool p_SuKonflikty { get { return m_Pocet(Rozhodnutie.Konflikt) > 0; } }

        public string m_Prehlad()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Structural differences come first, followed by a blank line only when there were
            // any.
            foreach (string str in p_Struktura) { sb.AppendLine("  [struktura] " + str); }
            if (p_Struktura.Count > 0) { sb.AppendLine(); }
            // The deletion block is printed only in NAHRADIT mode, even when p_Vymaz holds
            // entries.
            if (p_JeNahradit)
            {
                sb.AppendLine("  REZIM NAHRADIT - pred nahratim sa zmaze konfiguracia postarov tejto dodavky:");
                foreach (PlanVymazu v in p_Vymaz) { sb.AppendLine("     zmazat " + v.ToString()); }
                // The total line is printed even when no deletions are planned, and then shows 0.
                sb.AppendLine("     spolu " + p_VymazeSa.ToString() + " riadkov (kazda tabulka sa predtym zalohuje)");
                sb.AppendLine();
            }
            sb.AppendLine("  nove        : " + m_Pocet(Rozhodnutie.Novy).ToString());
            sb.AppendLine("  prepisat    : " + m_Pocet(Rozhodnutie.Prepisat).ToString());
            sb.AppendLine("  rovnaka oprava: " + m_Pocet(Rozhodnutie.RovnakaOprava).ToString());
            sb.AppendLine("  konflikty   : " + m_Pocet(Rozhodnutie.Konflikt).ToString());
            sb.AppendLine("  cudzie      : " + m_Pocet(Rozhodnutie.Cudzi).ToString());
            // Only conflicts are listed one by one, each with its differing columns; other
            // decisions appear only as counts.
            foreach (NalezInstalacie n in p_Nalezy)
            {
                if (n.p_Rozhodnutie == Rozhodnutie.Konflikt)
                {
                    sb.AppendLine();
                    sb.AppendLine("  KONFLIKT  " + n.p_Zaznam.p_Tabulka + " / " + n.p_Zaznam.p_Kluc);
                    foreach (RozdielStlpca r in n.p_Rozdiely) { sb.AppendLine("     " + r.ToString()); }
                }
            }
            // Warnings are printed last, after the conflict details.
            foreach (string v in p_Varovania) { sb.AppendLine("  [!] " + v); }
            return sb.ToString();
        }
    }
}
