/*
 * Defines display-oriented catalog types: a fixed list of document types, a rule set (Sada) with a
 * priority and a scope chosen by a key type, and a rule (Pravidlo) belonging to a set by p_Sada
 * and ordered by p_Poradie. Their methods only build text from the properties, and every wording
 * passes through Texty.m_T, with values substituted into the {0} and {1} placeholders.
 */
using System;
using System.Collections.Generic;
using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Mapper
{
    /// <summary>
    /// Pairs an object-type code with its name; setters are private, so an instance cannot change
    /// after construction.
    /// </summary>
    public class TypDokladu
    {
        public TypDokladu(string a_sObjType, string a_sNazov) { p_ObjType = a_sObjType; p_Nazov = a_sNazov; }
        public string p_ObjType { get; private set; }
        public string p_Nazov { get; private set; }
        /// <summary>
        /// For the "14" entry this yields the m_T result for the name followed by "   (14)".
        /// </summary>
        public override string ToString() { return Texty.m_T(p_Nazov) + "   (" + p_ObjType + ")"; }

        /// <summary>
        /// Builds a new ten-entry list on each call, so a caller that changes it does not affect
        /// other callers.
        /// </summary>
        public static List<TypDokladu> m_Zoznam()
        {
            return new List<TypDokladu>
            {
                new TypDokladu("13", "Faktúra odberateľská"),
                new TypDokladu("14", "Dobropis odberateľský"),
                new TypDokladu("165", "Opravná faktúra odberateľská"),
                new TypDokladu("166", "Storno opravnej faktúry odberateľskej"),
                new TypDokladu("203", "Zálohová faktúra odberateľská"),
                new TypDokladu("18", "Faktúra dodávateľská"),
                new TypDokladu("19", "Dobropis dodávateľský"),
                new TypDokladu("163", "Opravná faktúra dodávateľská"),
                new TypDokladu("164", "Storno opravnej faktúry dodávateľskej"),
                new TypDokladu("204", "Zálohová faktúra dodávateľská"),
            };
        }
    }

    public class Sada
    {
        public int p_Id { get; set; }
        public string p_Kod { get; set; }
        public string p_Nazov { get; set; }
        public string p_TypKluca { get; set; }
        public string p_Kluc { get; set; }
        public int p_Priorita { get; set; }
        public bool p_Aktivna { get; set; }

        public string m_Rozsah()
        {
            // A null key becomes empty, so the scope text then shows no value.
            string sKluc = (p_Kluc ?? "").Trim();
            // A null type counts as "*"; trimming and upper-casing let " c " match "C", and any
            // unlisted letter also gets the all-customers text.
            switch ((p_TypKluca ?? "*").Trim().ToUpperInvariant())
            {
                case "C": return Texty.m_T("LEN pre odberateľa {0}", sKluc);
                case "V": return Texty.m_T("LEN pre DIČ {0}", sKluc);
                case "I": return Texty.m_T("LEN pre IČ DPH {0}", sKluc);
                case "E": return Texty.m_T("LEN pre el. adresu {0}", sKluc);
                case "G": return Texty.m_T("LEN pre skupinu OP {0}", sKluc);
                case "L": return Texty.m_T("LEN pre zoznam {0}", sKluc);
                default: return Texty.m_T("pre VŠETKÝCH odberateľov");
            }
        }

        /// <summary>
        /// Active sets add nothing after the priority; only inactive ones get the extra marker.
        /// </summary>
        public override string ToString()
        {
            return p_Kod + "  ·  " + m_Rozsah()
                 + "  ·  " + Texty.m_T("priorita") + " " + p_Priorita + (p_Aktivna ? "" : "  ·  " + Texty.m_T("VYPNUTÁ"));
        }
    }

    public class Pravidlo
    {
        public string p_Code { get; set; }
        public int p_Sada { get; set; }
        public int p_Poradie { get; set; }
        public string p_Akcia { get; set; }
        public string p_Ciel { get; set; }
        public string p_Vyskyt { get; set; }
        public string p_Atribut { get; set; }
        public string p_Zdroj { get; set; }
        public string p_Hodnota { get; set; }
        public string p_Tabulka { get; set; }
        public string p_Pole { get; set; }
        public bool p_Prepis { get; set; }
        public bool p_Aktivne { get; set; }

        public string m_ZdrojText()
        {
            // A null source counts as "C"; any unlisted letter, including "R", falls into the
            // default branch.
            switch ((p_Zdroj ?? "C").ToUpperInvariant())
            {
                case "F": return p_Tabulka + "." + p_Pole;
                case "S": return "SQL";
                case "X": return "XPath";
                default:
                    // Without a value the default branch breaks out and the method returns "-".
                    if (!string.IsNullOrEmpty(p_Hodnota)) { return Texty.m_T("konstanta"); }
                    break;
            }
            return "-";
        }

        public string m_Popis()
        {
            // Replace removes every occurrence, e.g. "Invoice/cbc:Note" becomes "cbc:Note".
            string sCiel = (p_Ciel ?? "").Replace("Invoice/", "").Replace("CreditNote/", "");
            // Only exactly "*" after trimming marks all occurrences, a null counts as "1", and
            // only the DEL wording uses the suffix.
            string sViac = (p_Vyskyt ?? "1").Trim() == "*" ? " " + Texty.m_T("(všetky výskyty)") : "";

            // A null action counts as SET, and any unlisted action also reaches the set wording
            // below.
            switch ((p_Akcia ?? "SET").ToUpperInvariant())
            {
                case "DEL": return Texty.m_T("zmaž {0}", sCiel) + sViac;
                case "ADD": return Texty.m_T("pridaj {0} = {1}", sCiel, m_HodnotaText());
                case "APP": return Texty.m_T("pripoj za nový riadok do {0}: {1}", sCiel, m_HodnotaText());
                case "ATTR": return Texty.m_T("nastav atribút {0}", sCiel);
                case "PROP": return Texty.m_T("vlastnosť {0} = {1} na každom riadku", p_Atribut ?? "?", m_HodnotaText());
                case "PROPS": return Texty.m_T("vlastnosti položky z dotazu (viac na riadok, v poradí)");
            }

            string sKonn = Texty.m_T("nastav {0} = {1}", sCiel, m_HodnotaText())
                         + (p_Prepis ? "" : "  " + Texty.m_T("(len keď je prázdne)"));
            return sKonn;
        }

        private string m_HodnotaText()
        {
            // Unlike m_ZdrojText, this also names "R"; other letters show the constant.
            switch ((p_Zdroj ?? "C").ToUpperInvariant())
            {
                case "F": return p_Tabulka + "." + p_Pole;
                case "S": return Texty.m_T("výsledok SQL");
                case "R": return Texty.m_T("riadkové SQL");
                case "X": return Texty.m_T("hodnota z XML");
            }
            string sHod = p_Hodnota ?? "";
            // A 60-character value shows its first 50 characters plus "…"; a null value shows
            // empty quotes.
            if (sHod.Length > 50) { sHod = sHod.Substring(0, 50) + "…"; }
            return "„" + sHod + "“";
        }
    }
}
