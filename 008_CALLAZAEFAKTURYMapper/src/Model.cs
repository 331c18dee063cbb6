/*
 * Builds the state of the mapping window as two lists of rows. The XML side walks the UBL schema
 * from the document root and matches each element against a sample document, while the SAP side
 * lists database catalogue fields with their values. The two sides are linked through a reverse
 * index from "table.field" to XML paths, filled first from the field catalogue and then from
 * active rules. m_Postav is the only entry point; it resets all fields and rebuilds in a fixed
 * order: catalogue index, rule index, XML rows, SAP rows. Each XML row gets a ten-character colour
 * code from its origin, requiredness and presence in the document.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Config = CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Mapper
{
    // ------------------------------------------------------------------
    // Jeden riadok strany SAP: pole DB + vsetky cielove cesty XML, kam sa z neho pokryva
    // ------------------------------------------------------------------
    public class RiadokSap
    {
        public int    p_Poradie { get; set; }
        public string p_Skupina { get; set; }
        public string p_Tabulka { get; set; }      // dbo.ODLN
        public string p_Pole { get; set; }
        public string p_Typ { get; set; }          // Date / String / ...
        public int    p_PoradieVDb { get; set; }   // poradie v katalogu DB
        public string p_Hodnota { get; set; }      // hodnota v doklade
        /// <summary>
        /// Set by m_DoplnCiele from the number of XML targets found for this field.
        /// </summary>
        public bool   p_Namapovany { get; set; }

        /// <summary>Cielove XML cesty, kam sa tento zdroj pokryva.</summary>
        public List<string> p_Ciele { get; private set; }

        /// <summary>
        /// The target list is created once here, and only its contents change afterwards.
        /// </summary>
        public RiadokSap() { p_Ciele = new List<string>(); }

        /// <summary>
        /// Joins table and field with a dot; for example, table "dbo.ODLN" and field "DocDate" give
        /// "dbo.ODLN.DocDate", the key used to look up the field's value.
        /// </summary>
        public string p_Kluc { get { return p_Tabulka + "." + p_Pole; } }
        /// <summary>
        /// Comma-separated target paths; an empty string when the field has no targets.
        /// </summary>
        public string p_CieleText { get { return String.Join(", ", p_Ciele.ToArray()); } }
    }

    // ------------------------------------------------------------------
    // Jeden riadok strany XML
    // ------------------------------------------------------------------
    public class RiadokXml
    {
        public int    p_Poradie { get; set; }
        public int    p_Uroven { get; set; }
        public string p_Sekcia { get; set; }       // element prvej urovne pod korenom
        public string p_Cesta { get; set; }        // plna cesta v katalogu
        public string p_Element { get; set; }      // lokalne meno elementu
        public string p_Tag { get; set; }          // odsadene meno pre zobrazenie
        public string p_NazovSk { get; set; }
        public string p_Bt { get; set; }
        public string p_Kardinalita { get; set; }
        public string p_Povinne { get; set; }      // "ÁNO" / ""
        public bool   p_Opakovany { get; set; }
        public int    p_Index { get; set; }        // poradie viacnasobneho vyskytu (0 = jediny)
        public string p_VDoklade { get; set; }     // "áno" / ""
        public string p_Povod { get; set; }
        public string p_ZdrojSap { get; set; }     // tabulka.pole, ktore toto pokryva
        public string p_Prevod { get; set; }
        public string p_Podmienka { get; set; }
        public string p_Konstanta { get; set; }
        public string p_Hodnota { get; set; }
        public string p_HodnotaPo { get; set; }    // vysledok pravidla
        public string p_Pravidlo { get; set; }     // #7 SET

        // Znakovy retazec skupin farieb (pozri m_Kod).
        public string p_Farby { get; set; }

        public bool   m_Ma(SkupinaFarby a_s)
        {
            // The integer value of the group is used as the character position in p_Farby; a null
            // or too short string counts as not belonging to the group.
            var n = (int) a_s;
            return p_Farby != null && n < p_Farby.Length && p_Farby[n] == '1';
        }
    }

    // ------------------------------------------------------------------
    // Model mapovania - stav okna.
    // ------------------------------------------------------------------
    public class ModelMapovania
    {
        private readonly List<RiadokSap> _lstSap = new List<RiadokSap>();
        private readonly List<RiadokXml> _lstXml = new List<RiadokXml>();
        private string _sPoznamka = "";

        /// <summary>
        /// Catalogue entries keyed by full XML path with ordinal comparison, so a lookup path must
        /// match the catalogue path exactly, including case.
        /// </summary>
        private Dictionary<string, PoleKatalogu> _dicKatalog;
        private Dictionary<string, Pravidlo>     _dicPravidla;
        /// <summary>
        /// Reverse index from "table.field" to XML target paths, compared ignoring case;
        /// m_IndexKatalogu creates it and m_IndexPravidiel adds to it.
        /// </summary>
        private Dictionary<string, List<string>> _dicCiele;

        /// <summary>
        /// Running number for XML rows, reset by each build and increased in m_Riadok.
        /// </summary>
        private int _iPoradie;

        public IList<RiadokSap> p_Sap { get { return _lstSap; } }
        public IList<RiadokXml> p_Xml { get { return _lstXml; } }
        public string           p_Poznamka { get { return _sPoznamka; } }

        public int p_PocetXml { get { return _lstXml.Count; } }
        public int p_PocetSap { get { return _lstSap.Count; } }

        /// <summary>
        /// Counts the XML rows whose colour code has the given group set.
        /// </summary>
        public int m_Pocet(SkupinaFarby a_s)
        {
            var n = 0;
            foreach (RiadokXml r in _lstXml) { if (r.m_Ma(a_s)) { n = n + 1; } }
            return n;
        }

        public int p_PocetMapovanychSap
        {
            get
            {
                int n = 0;
                foreach (RiadokSap r in _lstSap) { if (r.p_Namapovany) { n = n + 1; } }
                return n;
            }
        }

        /// <summary>
        /// Summary line for the window; the current note is appended in parentheses when one has
        /// been set.
        /// </summary>
        public String p_Popis
        {
            get
            {
                StringBuilder s = new StringBuilder();
                s.Append("XML ").Append(_lstXml.Count).Append(' ').Append(Config.Texty.m_T("riadkov"));
                s.Append(" · ").Append(Config.Texty.m_T("v doklade")).Append(' ').Append(m_Pocet(SkupinaFarby.VDoklade));
                s.Append(" · ").Append(Config.Texty.m_T("povinných")).Append(' ').Append(m_Pocet(SkupinaFarby.Povinne));
                s.Append("   |   SAP ").Append(_lstSap.Count).Append(' ').Append(Config.Texty.m_T("polí"));
                s.Append(" · ").Append(Config.Texty.m_T("mapovaných")).Append(' ').Append(p_PocetMapovanychSap);
                if (_sPoznamka.Length > 0) { s.Append("   (").Append(_sPoznamka).Append(')'); }
                return s.ToString();
            }
        }

        /// <summary>
        /// p_MaxHlbka is checked only when descending into elements missing from the document,
        /// p_MaxOpakovani caps the occurrences of one element that get rows, and p_MaxRiadkov caps
        /// the total number of XML rows.
        /// </summary>
        public int p_MaxHlbka    = 4;
        public int p_MaxOpakovani = 200;
        public int p_MaxRiadkov   = 60000;

        // ------------------------------------------------------------------
        // Postav XML strom podla katalogu, opluj ho dokladom, priradz UblSchema
        // ------------------------------------------------------------------
        public void m_Postav(string a_sKorenMeno, List<SekciaKatalogu> a_lstSekcie, List<Pravidlo> a_lstPravidla
            , string a_sObjType, Dictionary<string, List<string[]>> a_dicKatalogSap
            , Dictionary<string, string> a_dicHodnotySap, XmlDocument a_docXml, bool a_bDobropis)
        {
            // Clearing instead of replacing keeps the exposed lists as the same instances, so
            // anyone holding p_Sap or p_Xml sees the new rows.
            _lstSap.Clear();
            _lstXml.Clear();
            _iPoradie = 0;
            _sPoznamka = "";

            // The rule index adds entries to the reverse index that the catalogue index creates,
            // so these two calls must stay in this order.
            m_IndexKatalogu(a_sKorenMeno, a_lstSekcie, a_bDobropis);
            m_IndexPravidiel(a_lstPravidla);

            m_PostavXml(a_sKorenMeno, a_docXml);
            m_PostavSap(a_sObjType, a_dicKatalogSap, a_dicHodnotySap);
        }

        private void m_IndexKatalogu(string a_sKorenMeno, List<SekciaKatalogu> a_lstSekcie, bool a_bDobropis)
        {
            // Both dictionaries are created even when there are no sections, so later lookups run
            // against empty indexes rather than null.
            _dicKatalog = new Dictionary<string, PoleKatalogu>(StringComparer.Ordinal);
            _dicCiele   = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            if (a_lstSekcie == null) { return; }

            foreach (SekciaKatalogu s in a_lstSekcie)
            {
                // Catalogue paths are made absolute under the root name. Example: root "Invoice"
                // with section root "cac:TaxTotal" and path "cbc:TaxAmount" gives
                // "Invoice/cac:TaxTotal/cbc:TaxAmount".
                // Položky dobropisu sú v cac:CreditNoteLine, nie v cac:InvoiceLine (ako vo FormNahlad).
                string sSekcia = a_bDobropis && s.p_Koren == "cac:InvoiceLine" ? "cac:CreditNoteLine" : s.p_Koren;
                // A section with an empty root puts its fields directly under the document root
                // name.
                string sKoren = String.IsNullOrEmpty(sSekcia) ? a_sKorenMeno : a_sKorenMeno + "/" + sSekcia;

                foreach (PoleKatalogu p in s.p_Polia)
                {
                    // Pre dobropis sa berie Cesta2, ak je vyplnena. Cesty s '@' sa preskakuju.
                    string sCesta = (a_bDobropis && !String.IsNullOrEmpty(p.p_Cesta2)) ? p.p_Cesta2 : p.p_Cesta;
                    if (String.IsNullOrEmpty(sCesta) || sCesta.IndexOf('@') >= 0) { continue; }

                    string sPlna = sKoren + "/" + sCesta;
                    // A later catalogue field with the same full path replaces the earlier one.
                    _dicKatalog[sPlna] = p;

                    // Obrateny index: pole DB -> cielove cesty XML.
                    if (p.m_MaZdroj)
                    {
                        string sDo = p.p_Tabulka + "." + p.p_Pole;
                        if (!_dicCiele.ContainsKey(sDo)) { _dicCiele[sDo] = new List<string>(); }
                        _dicCiele[sDo].Add(sPlna);
                    }
                }
            }
        }

        private void m_IndexPravidiel(List<Pravidlo> a_lstPravidla)
        {
            _dicPravidla = new Dictionary<string, Pravidlo>(StringComparer.Ordinal);
            if (a_lstPravidla == null) { return; }

            foreach (Pravidlo p in a_lstPravidla)
            {
                // Inactive rules and rules without a target are ignored; when two rules share a
                // target, the later one replaces the earlier.
                if (!p.p_Aktivne || String.IsNullOrEmpty(p.p_Ciel)) { continue; }
                _dicPravidla[p.p_Ciel] = p;

                // A rule with source "F" and a table also maps that database field to the rule's
                // target, and a target is added only once per field.
                if (String.Equals(p.p_Zdroj, "F", StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(p.p_Tabulka))
                {
                    string sDo = p.p_Tabulka + "." + p.p_Pole;
                    if (!_dicCiele.ContainsKey(sDo)) { _dicCiele[sDo] = new List<string>(); }
                    if (!_dicCiele[sDo].Contains(p.p_Ciel)) { _dicCiele[sDo].Add(p.p_Ciel); }
                }
            }
        }

        // -------------- XML strana --------------
        private void m_PostavXml(string a_sKorenMeno, XmlDocument a_docXml)
        {
            UblSchema sch = UblSchema.p_Jedina;
            // When the schema is not loaded or does not know the root, the XML list stays empty
            // and the note explains why.
            if (sch == null || !sch.p_Nacitana)
            {
                _sPoznamka = Config.Texty.m_T("schéma UBL sa nenačítala");
                return;
            }

            IList<UblPrvok> deti = sch.m_DetiKorena(a_sKorenMeno);
            if (deti == null || deti.Count == 0)
            {
                _sPoznamka = Config.Texty.m_T("koreň {0} schéma nepozná", a_sKorenMeno);
                return;
            }

            // Koren dokladu je vychodiskovy rodic.
            List<XmlElement> lstUzly = new List<XmlElement>();
            // Without a document the parent list is empty, so every element becomes a row marked
            // as absent.
            if (a_docXml != null && a_docXml.DocumentElement != null) { lstUzly.Add(a_docXml.DocumentElement); }

            // A fresh dictionary for the type cycle guard is used for each build.
            m_Vetva(sch, deti, lstUzly, a_sKorenMeno, "", 1, new Dictionary<string, bool>(StringComparer.Ordinal));
        }

        private void m_Vetva(UblSchema a_sch, IList<UblPrvok> a_deti, List<XmlElement> a_rodicia
            , string a_sCesta, string a_sSekcia, int a_iUroven, Dictionary<string, bool> a_dicTypy)
        {
            // The row limit is checked both on entry and inside the loop; only the first note is
            // kept, so an earlier explanation is not overwritten.
            if (_lstXml.Count >= p_MaxRiadkov) { return; }

            foreach (UblPrvok pr in a_deti)
            {
                if (_lstXml.Count >= p_MaxRiadkov)
                {
                    if (_sPoznamka.Length == 0) { _sPoznamka = Config.Texty.m_T("orezané na {0} riadkov", p_MaxRiadkov); }
                    return;
                }

                string sPlna   = a_sCesta + "/" + pr.p_Meno;
                // The section is the name of the level-1 element, and every row below it inherits
                // that name.
                string sSekcia = a_iUroven == 1 ? pr.p_Meno : a_sSekcia;

                // Vyskyty tohto elementu pod kazdym rodicom (spravidla 1, viacnasobne napr. InvoiceLine)
                List<XmlElement> lstVyskyty = m_Vyskyty(a_rodicia, pr.p_Meno);

                if (lstVyskyty.Count == 0)
                {
                    // Element v doklade neni - cela vetva prazdna
                    m_Riadok(pr, sPlna, sSekcia, a_iUroven, null, 0);
                    // An absent complex element still lists its empty subtree, but only while the
                    // level is below p_MaxHlbka; with the default 4, a missing element at level 4
                    // gets no child rows.
                    if (a_iUroven < p_MaxHlbka && pr.p_Zlozeny)
                    {
                        m_Hlbsie(a_sch, pr, new List<XmlElement>(), sPlna, sSekcia, a_iUroven, a_dicTypy);
                    }
                    continue;
                }

                // For example, 250 occurrences of cac:InvoiceLine with the default limit of 200
                // give 200 rows and the note "cac:InvoiceLine má 250 opakovaní, zobrazených 200".
                int nPocet = Math.Min(lstVyskyty.Count, p_MaxOpakovani);
                if (lstVyskyty.Count > nPocet && _sPoznamka.Length == 0)
                {
                    _sPoznamka = Config.Texty.m_T("{0} má {1} opakovaní, zobrazených {2}", pr.p_Meno, lstVyskyty.Count, nPocet);
                }

                for (int i = 0; i < nPocet; i++)
                {
                    XmlElement el  = lstVyskyty[i];
                    // A single occurrence gets index 0, and several get 1 to n; three lines
                    // therefore give indices 1, 2 and 3, with tags such as "cac:InvoiceLine (2)".
                    int        ind = lstVyskyty.Count > 1 ? i + 1 : 0;
                    m_Riadok(pr, sPlna, sSekcia, a_iUroven, el, ind);

                    // Each present occurrence gets its own copy of the subtree, with that
                    // occurrence as the only parent; on this path only the cycle guard and the row
                    // limit stop the descent.
                    if (pr.p_Zlozeny)
                    {
                        List<XmlElement> lstRod = new List<XmlElement>();
                        lstRod.Add(el);
                        m_Hlbsie(a_sch, pr, lstRod, sPlna, sSekcia, a_iUroven, a_dicTypy);
                    }
                }
            }
        }

        private void m_Hlbsie(UblSchema a_sch, UblPrvok a_pr, List<XmlElement> a_uzly, string a_sCesta
            , string a_sSekcia, int a_iUroven, Dictionary<string, bool> a_dicTypy)
        {
            // An element without a type name has nothing to expand.
            if (String.IsNullOrEmpty(a_pr.p_Typ)) { return; }

            // Ochrana proti cyklu - kazdy ComplexType sa rozbali raz na tejto ceste
            if (a_dicTypy.ContainsKey(a_pr.p_Typ)) { return; }

            IList<UblPrvok> deti = a_sch.m_DetiTypu(a_pr.p_Typ);
            if (deti == null || deti.Count == 0) { return; }

            // The type is marked only while its children are walked and is removed in finally, so
            // the guard covers the current path only and sibling branches may expand the same type
            // again.
            a_dicTypy[a_pr.p_Typ] = true;
            try   { m_Vetva(a_sch, deti, a_uzly, a_sCesta, a_sSekcia, a_iUroven + 1, a_dicTypy); }
            finally { a_dicTypy.Remove(a_pr.p_Typ); }
        }

        private static List<XmlElement> m_Vyskyty(List<XmlElement> a_rodicia, string a_sMeno)
        {
            List<XmlElement> lst = new List<XmlElement>();
            if (a_rodicia == null) { return lst; }

            foreach (XmlElement rod in a_rodicia)
            {
                // Only direct children are searched. They are compared by Name, which includes the
                // namespace prefix, so "cbc:ID" in the document matches only the schema name
                // "cbc:ID".
                foreach (XmlNode d in rod.ChildNodes)
                {
                    XmlElement el = d as XmlElement;
                    if (el != null && String.Equals(el.Name, a_sMeno, StringComparison.Ordinal))
                    {
                        lst.Add(el);
                    }
                }
            }
            return lst;
        }

        private void m_Riadok(UblPrvok a_pr, string a_sCesta, string a_sSekcia, int a_iUroven
            , XmlElement a_el, int a_iIndex)
        {
            RiadokXml r = new RiadokXml();
            r.p_Poradie = ++_iPoradie;
            r.p_Uroven  = a_iUroven;
            r.p_Sekcia  = a_sSekcia;
            r.p_Cesta   = a_sCesta;
            r.p_Element = a_pr.p_Meno;
            // Two spaces of indent per level beyond the first, so a level-3 element gets four
            // spaces; the occurrence number is appended for repeated elements.
            r.p_Tag     = new String(' ', Math.Max(0, a_iUroven - 1) * 2) + a_pr.p_Meno
                          + (a_iIndex > 0 ? " (" + a_iIndex + ")" : "");
            r.p_Kardinalita = a_pr.p_Kardinalita;
            r.p_Opakovany   = a_pr.p_Opakovany;
            r.p_Index       = a_iIndex;
            r.p_Povinne     = a_pr.p_Povinny ? Config.Texty.m_T("ÁNO") : "";
            r.p_VDoklade    = a_el != null ? Config.Texty.m_T("áno") : "";

            // Only leaf elements take a value; an element with child elements keeps a null value.
            if (a_el != null && !m_MaDeti(a_el)) { r.p_Hodnota = a_el.InnerText; }

            // Priradenie s katalogom
            PoleKatalogu pk;
            // The lookup uses the path without occurrence numbers, so all occurrences of a
            // repeated element share one catalogue entry.
            bool bVKatalogu = _dicKatalog.TryGetValue(a_sCesta, out pk);
            if (bVKatalogu)
            {
                r.p_NazovSk  = Config.Texty.m_T(pk.p_Nazov);
                r.p_Bt       = pk.p_Bt;
                r.p_Prevod   = Config.Texty.m_T(pk.p_Prevod);
                r.p_Podmienka= Config.Texty.m_T(pk.p_Podmienka);
                r.p_Konstanta = pk.p_Konstanta;
                if (pk.m_MaZdroj) { r.p_ZdrojSap = pk.p_Tabulka + "." + pk.p_Pole; }
            }

            // Pôvod: standard z katalogu má přednost před tím, že některý doklad obsahuje tag navíc.
            PovodPola povod = m_Povod(pk, bVKatalogu, a_el != null);

            // Pravidlo ma najvyssiu prioritu - prepisuje cokolvek
            Pravidlo p;
            // A rule matches on the same full path as the catalogue entry.
            if (_dicPravidla.TryGetValue(a_sCesta, out p))
            {
                bool bMaza = String.Equals(p.p_Akcia, "DEL", StringComparison.OrdinalIgnoreCase);
                // DEL gives the deletion origin; otherwise an empty p_Code marks the rule as not
                // yet saved, and a filled one gives the rule origin.
                povod = bMaza ? PovodPola.NaseMazanie
                              : (String.IsNullOrEmpty(p.p_Code) ? PovodPola.NaseNeulozene : PovodPola.NasePravidlo);

                r.p_Pravidlo  = "#" + p.p_Poradie + " " + p.p_Akcia;
                r.p_HodnotaPo = bMaza ? Config.Texty.m_T("(zmazané)") : p.m_ZdrojText();
                // A rule with source "F" replaces the SAP source taken from the catalogue.
                if (String.Equals(p.p_Zdroj, "F", StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(p.p_Tabulka))
                {
                    r.p_ZdrojSap = p.p_Tabulka + "." + p.p_Pole;
                }
            }

            r.p_Povod  = Theme.m_NazovPovodu(povod);
            r.p_Farby  = m_Kod(povod, a_pr.p_Povinny, a_el != null);

            _lstXml.Add(r);
        }

        private static bool m_MaDeti(XmlElement a_el)
        {
            foreach (XmlNode d in a_el.ChildNodes) { if (d is XmlElement) { return true; } }
            return false;
        }

        /// <summary>
        /// a_p is null when the path is not in the catalogue and is read only when a_bVKatalogu is
        /// true.
        /// </summary>
        private static PovodPola m_Povod(PoleKatalogu a_p, bool a_bVKatalogu, bool a_bJeVXml)
        {
            if (a_bVKatalogu)
            {
                // Precedence is condition, then constant, then database source; a catalogue entry
                // with none of these is treated like an uncatalogued element.
                if (a_p.m_MaPodmienku) { return PovodPola.StandardPodmienene; }
                if (a_p.m_MaKonstantu) { return PovodPola.StandardKonstanta;  }
                if (a_p.m_MaZdroj)     { return PovodPola.StandardZDb;        }
            }
            if (a_bJeVXml) { return PovodPola.VXmlMimoKatalog; }
            return PovodPola.Volne;
        }

        // 10 znakov: [0..7] povod pola, [8] povinne, [9] v doklade
        public static String m_Kod(PovodPola a_povod, bool a_bPovinny, bool a_bVDoklade)
        {
            // For example, StandardZDb, required and present gives "1000000011", while Volne,
            // optional and absent gives "0000000100".
            char[] z = new char[10];
            for (int i = 0; i < z.Length; i = i + 1) { z[i] = '0'; }

            switch (a_povod)
            {
            case PovodPola.StandardZDb:           z[0] = '1'; break;
            case PovodPola.StandardPodmienene:    z[1] = '1'; break;
            case PovodPola.StandardKonstanta:     z[2] = '1'; break;
            case PovodPola.VXmlMimoKatalog:       z[3] = '1'; break;
            case PovodPola.NasePravidlo:          z[4] = '1'; break;
            case PovodPola.NaseMazanie:           z[5] = '1'; break;
            case PovodPola.NaseNeulozene:         z[6] = '1'; break;
            case PovodPola.Volne:                 z[7] = '1'; break;
            }
            if (a_bPovinny) { z[8] = '1'; }
            if (a_bVDoklade) { z[9] = '1'; }

            return new String(z);
        }

        // -------------- SAP strana --------------
        private void m_PostavSap(string a_sObjType, Dictionary<string, List<string[]>> a_dicKatalogSap
            , Dictionary<string, string> a_dicHodnotySap)
        {
            // Without a SAP catalogue no SAP rows are built.
            if (a_dicKatalogSap == null) { return; }

            // n numbers the rows from 1 across all tables, while i counts from 0 within each
            // table.
            int    n = 0;
            foreach (var sk in a_dicKatalogSap)
            {
                int i = 0;
                foreach (string[] pole in sk.Value)
                {
                    RiadokSap r = new RiadokSap();
                    r.p_Poradie   = ++n;
                    r.p_Tabulka   = sk.Key;
                    r.p_Pole      = pole[0];
                    // Each array holds the field name first and optionally its type; a missing
                    // type becomes an empty string.
                    r.p_Typ       = pole.Length > 1 ? pole[1] : "";
                    r.p_PoradieVDb = i++;

                    string sHodnota;
                    // The value is looked up by p_Kluc; fields without a value keep null.
                    if (a_dicHodnotySap != null && a_dicHodnotySap.TryGetValue(r.p_Kluc, out sHodnota))
                    {
                        r.p_Hodnota = sHodnota;
                    }

                    m_DoplnCiele(r, a_sObjType);

                    _lstSap.Add(r);
                }
            }
        }

        private void m_DoplnCiele(RiadokSap a_r, string a_sObjType)
        {
            // Every reverse-index entry is scanned for each SAP row.
            foreach (var kv in _dicCiele)
            {
                // The key is split at its last dot, so "dbo.ODLN.DocDate" gives table "dbo.ODLN"
                // and field "DocDate"; keys without a dot, or starting with one, are skipped.
                int nTecka = kv.Key.LastIndexOf('.');
                if (nTecka <= 0) { continue; }

                // The table part is compared after passing through Data.m_RealnaTabulka with the
                // object type, not as written in the key.
                string sTab = Data.m_RealnaTabulka(kv.Key.Substring(0, nTecka), a_sObjType);
                string sPole = kv.Key.Substring(nTecka + 1);

                // Table and field are both compared ignoring case.
                if (String.Equals(sTab, a_r.p_Tabulka, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(sPole, a_r.p_Pole, StringComparison.OrdinalIgnoreCase))
                {
                    a_r.p_Ciele.AddRange(kv.Value);
                }
            }

            // Namapovane, ak ma aspon jeden ciel
            a_r.p_Namapovany = a_r.p_Ciele.Count > 0;
        }
    }
}
