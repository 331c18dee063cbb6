using System;
using System.Collections.Generic;
using System.Text;
using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>Druh pokynu identifikatora v @CALLAZA_FNAS.</summary>
    public enum DruhPokynu
    {
        /// <summary>Pokyn je prazdny - plati hodnota z generovania (predvolene pole OADM).</summary>
        Predvolba,
        /// <summary>Text bez bodky - zapise sa tak, ako je.</summary>
        Konstanta,
        /// <summary>TABULKA.STLPEC z OADM alebo ADM1.</summary>
        Stlpec,
        /// <summary>TABULKA.STLPEC mimo OADM a ADM1 - nepouzije sa.</summary>
        Neplatny
    }

    /// <summary>
    /// Nase identifikatory dokladu z nastavenia @CALLAZA_FNAS (U_CALLAZA_DIC, U_CALLAZA_ICDPH,
    /// U_CALLAZA_ICO, U_CALLAZA_ORSR) - rovnake pravidla ako pri kontrole "Naše údaje":
    /// prazdne = predvolba z OADM, text bez bodky = konstanta, OADM.X / ADM1.X = stlpec firmy.
    ///
    /// <para>Nastavene identifikatory sa do dokladu zapisu ako prva sada pravidiel
    /// (prepisuju hodnotu z generovania) do strany dodavatela.</para>
    /// </summary>
    public static class Identifikatory
    {
        /// <summary>Kod sady v peciatkach a varovaniach.</summary>
        public const string c_sKodSady = "@CALLAZA_FNAS";

        private const string c_sStrana = "cac:AccountingSupplierParty/cac:Party/";

        // pole dokladu, stlpec nastavenia, predvolena tabulka, predvoleny stlpec
        private static readonly string[][] i_aPolia =
        {
            new string[] { c_sStrana + "cbc:EndpointID",                         "U_CALLAZA_DIC",   "OADM", "TaxIdNum2" },
            new string[] { c_sStrana + "cac:PartyTaxScheme/cbc:CompanyID",       "U_CALLAZA_ICDPH", "OADM", "TaxIdNum" },
            new string[] { c_sStrana + "cac:PartyLegalEntity/cbc:CompanyID",     "U_CALLAZA_ICO",   "OADM", "FreeZoneNo" },
            new string[] { c_sStrana + "cac:PartyLegalEntity/cbc:CompanyLegalForm", "U_CALLAZA_ORSR", "OADM", "DdctOffice" },
        };

        /// <summary>
        /// Vyhodnoti pokyny zo nastavenia; vrati jeden nalez na kazdy identifikator v poradi
        /// DIČ, IČ DPH, IČO, ORSR.
        /// </summary>
        public static IList<IdentifikatorNalez> m_Vyhodnot(Nastavenia a_nas, IValueResolver a_resolver)
        {
            List<IdentifikatorNalez> lst = new List<IdentifikatorNalez>();
            if (a_nas == null)
            {
                return lst;
            }
            string[] asPokyny = { a_nas.p_NaseDic, a_nas.p_NaseIcDph, a_nas.p_NaseIco, a_nas.p_NasOrsr };
            for (int i = 0; i < i_aPolia.Length; i++)
            {
                lst.Add(m_Jeden(i_aPolia[i], asPokyny[i], a_resolver));
            }
            return lst;
        }

        private static IdentifikatorNalez m_Jeden(string[] a_asPole, string a_sPokyn, IValueResolver a_resolver)
        {
            IdentifikatorNalez n = new IdentifikatorNalez();
            n.p_Pole = a_asPole[0];
            n.p_Pokyn = (a_sPokyn ?? "").Trim();
            n.p_Hodnota = "";
            n.p_Preco = "";

            string s = n.p_Pokyn;
            if (s.Length == 0)
            {
                n.p_Druh = DruhPokynu.Predvolba;
                n.p_Preco = "@CALLAZA_FNAS." + a_asPole[1] + " je prázdne, platí " + a_asPole[2] + "." + a_asPole[3] + " z generovania";
                return n;
            }

            int poz = s.IndexOf('.');
            // Bodka na zaciatku nie je oddelovac tabulky - ".X" je konstanta.
            if (poz <= 0)
            {
                n.p_Druh = DruhPokynu.Konstanta;
                n.p_Hodnota = s;
                return n;
            }

            string sTab = s.Substring(0, poz).Trim().ToUpperInvariant();
            string sCol = s.Substring(poz + 1).Trim();
            if ((sTab != "OADM" && sTab != "ADM1") || sCol.Length == 0)
            {
                n.p_Druh = DruhPokynu.Neplatny;
                n.p_Preco = "\"" + s + "\" nie je stĺpec tabuľky OADM ani ADM1";
                return n;
            }

            n.p_Druh = DruhPokynu.Stlpec;
            if (a_resolver == null)
            {
                n.p_Preco = "údaje firmy sa nedajú čítať";
                return n;
            }
            string sHod = a_resolver.m_GetSapField(sTab, sCol);
            if (sHod == null)
            {
                n.p_Preco = sTab + "." + sCol + " sa nedá prečítať";
            }
            else if (sHod.Trim().Length == 0)
            {
                n.p_Preco = sTab + "." + sCol + " je prázdne";
            }
            else
            {
                n.p_Hodnota = sHod.Trim();
            }
            return n;
        }

        /// <summary>True, ked sa nalez do dokladu zapisuje.</summary>
        private static bool m_Zapisuje(IdentifikatorNalez a_n)
        {
            return a_n != null
                && (a_n.p_Druh == DruhPokynu.Konstanta || a_n.p_Druh == DruhPokynu.Stlpec)
                && !string.IsNullOrEmpty(a_n.p_Hodnota);
        }

        private static string m_Koren(string a_sKoren)
        {
            string s = (a_sKoren ?? "").Trim();
            return s.Length == 0 ? "Invoice" : s;
        }

        /// <summary>
        /// Sada pravidiel, ktora zapise nastavene identifikatory; null, ked nie je co zapisat.
        /// Ma najnizsiu prioritu, aby sa aplikovala pred sadami z @CALLAZA_FEXTSPP.
        /// </summary>
        public static OverrideRuleSet m_Sada(IList<IdentifikatorNalez> a_lstNalezy, string a_sKoren)
        {
            if (a_lstNalezy == null)
            {
                return null;
            }
            string sKoren = m_Koren(a_sKoren);

            OverrideRuleSet set = new OverrideRuleSet();
            set.p_Id = 0;
            set.p_Code = c_sKodSady;
            set.p_Name = "Identifikátory dokladu";
            set.p_KeyType = RuleKeyType.All;
            set.p_Key = "";
            set.p_Priority = int.MinValue;
            set.p_Version = 0;
            set.p_Active = true;
            set.p_AttachPdf = false;
            set.p_Attachments = "N";

            foreach (IdentifikatorNalez n in a_lstNalezy)
            {
                if (!m_Zapisuje(n))
                {
                    continue;
                }
                string sCiel = sKoren + "/" + n.p_Pole;
                m_Pravidlo(set, OverrideAction.Replace, sCiel, null, n.p_Hodnota, true);

                // Ked element vznikne az tu, doplni sa mu to, bez coho by nebol platny.
                if (n.p_Pole.EndsWith("/cbc:EndpointID", StringComparison.Ordinal))
                {
                    m_Pravidlo(set, OverrideAction.Attribute, sCiel, "schemeID", "0245", false);
                }
                else if (n.p_Pole.EndsWith("cac:PartyTaxScheme/cbc:CompanyID", StringComparison.Ordinal))
                {
                    m_Pravidlo(set, OverrideAction.Replace, sKoren + "/" + c_sStrana + "cac:PartyTaxScheme/cac:TaxScheme/cbc:ID", null, "VAT", false);
                }
            }
            return set.p_Rules.Count == 0 ? null : set;
        }

        private static void m_Pravidlo(OverrideRuleSet a_set, OverrideAction a_akcia, string a_sCiel, string a_sAtribut, string a_sHodnota, bool a_bPrepis)
        {
            OverrideRule r = new OverrideRule();
            r.p_Id = a_set.p_Rules.Count + 1;
            r.p_SetId = a_set.p_Id;
            r.p_Order = r.p_Id;
            r.p_Action = a_akcia;
            r.p_Target = a_sCiel;
            r.p_Occurrence = "1";
            r.p_AttributeName = a_sAtribut;
            r.p_Source = ValueSource.Constant;
            r.p_Value = a_sHodnota;
            r.p_Overwrite = a_bPrepis;
            r.p_Active = true;
            r.p_Popis = "sada " + a_set.p_Code + ", riadok " + r.p_Order;
            a_set.p_Rules.Add(r);
        }

        /// <summary>
        /// Riadky do logu - len identifikatory, ktore sa skutocne dostali do dokladu
        /// (ich ciel je medzi zmenenymi cielmi). Bez nich prazdny retazec.
        /// </summary>
        public static string m_DoLogu(IList<IdentifikatorNalez> a_lstNalezy, string a_sKoren, IList<string> a_lstCiele)
        {
            if (a_lstNalezy == null || a_lstCiele == null || a_lstCiele.Count == 0)
            {
                return "";
            }
            string sKoren = m_Koren(a_sKoren);
            StringBuilder sb = new StringBuilder();
            foreach (IdentifikatorNalez n in a_lstNalezy)
            {
                if (!m_Zapisuje(n))
                {
                    continue;
                }
                string sCiel = sKoren + "/" + n.p_Pole;
                bool bJe = false;
                foreach (string c in a_lstCiele)
                {
                    if (string.Equals(c, sCiel, StringComparison.Ordinal)) { bJe = true; break; }
                }
                if (!bJe)
                {
                    continue;
                }
                if (sb.Length > 0) { sb.Append(Environment.NewLine); }
                sb.Append(n.ToString());
            }
            return sb.ToString();
        }
    }
}
