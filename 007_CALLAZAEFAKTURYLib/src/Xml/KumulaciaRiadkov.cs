/*
 * Merges repeated lines of a UBL Invoice or CreditNote passed as an XML string, working on an
 * XmlDocument loaded with whitespace preserved. m_Kumuluj drives the run: m_Rozober reads each
 * line's quantity, amount and price and builds a grouping key through m_Identifikator, m_Kluc and
 * m_DoKluca. m_Zluc then folds every group of two or more lines into its first line, with
 * m_ZberSuctov/m_ZapisSuctov and m_ZberZoznamov/m_ZapisZoznamov carrying summed and listed
 * properties across. Per-category totals (m_Sucty) and the header check (m_HlavickaSedi) are taken
 * before any merge and again after it, and a mismatch discards the edited document so that the
 * input string is returned. Problems are reported as warnings on the KumulaciaVysledok.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>
    /// Kumulacia riadkov UBL faktury alebo dobropisu pred odoslanim.
    ///
    /// Riadky s rovnakym klucom (rezim, identifikator polozky, cena a ostatny obsah
    /// riadku okrem mnozstva, sum, zliav a sumovanych/zoznamovych vlastnosti) sa zlucia
    /// do prveho riadku skupiny. Mnozstvo, zaklad a DPH sa scitaju, sumovane vlastnosti
    /// sa scitaju, zoznamove vlastnosti sa zozbieraju bez opakovania a zlavy/priplatky
    /// sa na zlucenom riadku zahodia.
    ///
    /// Ked by sa po zluceni zmenili sucty za danove kategorie alebo by sucet riadkov
    /// prestal sediet na hlavicku dokladu, kumulacia sa zahodi a ide povodne XML.
    /// </summary>
    public class KumulaciaRiadkov
    {
        /// <summary>
        /// Namespace URIs of UBL basic (cbc) and aggregate (cac) components; every element lookup
        /// compares NamespaceURI and LocalName, so the prefixes used in the input do not matter.
        /// </summary>
        private const string i_sNsCbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        private const string i_sNsCac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";

        /// <summary>
        /// Najvacsi povoleny rozdiel medzi suctom riadkov skupiny a cenou x mnozstvo
        /// zluceneho riadku.
        /// </summary>
        private static readonly decimal i_dTolerancia = 0.01m;

        /// <summary>
        /// Vlastnosti, ktore sa pre kazdu skupinu riadkov scitaju vzdy.
        /// </summary>
        private static readonly string[] i_arrSucetNatvrdo = {
            "vat_amount",
        };

        /// <summary>
        /// Vlastnosti, ktorych hodnoty sa pre kazdu skupinu vzdy zozbieraju do zoznamu.
        /// </summary>
        private static readonly string[] i_arrZoznamNatvrdo = { "batch_number", "expiry_date", "serial_number", "delivery_note_number", "buyer_order_number", "supplier_order_number", "supplier_order_date" };

        public const string c_sSkupinaSucet = "KUMUL_SUCET";

        public const string c_sSkupinaCena = "KUMUL_CENA";

        public const string c_sSkupinaZoznam = "KUMUL_ZOZNAM";

        /// <summary>
        /// S = cena zluceneho riadku = sucet / mnozstvo na 4 desatinne miesta (predvoleny).
        /// C = cena z dokladu prveho riadku skupiny, suma sa prepocita.
        /// P = priemerna cena sucet / mnozstvo na pocet desatinnych miest ceny v doklade.
        /// </summary>
        public const string c_sCenaSumy = "S";
        public const string c_sCenaCena = "C";
        public const string c_sCenaPovodne = "P";

        /// <summary>
        /// Decimal places of the computed unit price, used both for the key price in m_Rozober and
        /// for the merged price in mode S.
        /// </summary>
        private const int i_iDesatinCeny = 4;

        /// <summary>
        /// _sRezim is the trimmed, upper-cased mode; only I, E, B and K enable merging (p_Zapnuta),
        /// and the mode selects which item identification is compared.
        /// </summary>
        private readonly string _sRezim;
        private readonly string _sRezimCeny;
        /// <summary>
        /// Names to sum (_lstSucet) and names to collect as lists (_lstZoznam), both compared
        /// ignoring case; the constructor keeps them free of duplicates and disjoint from each
        /// other.
        /// </summary>
        private readonly List<string> _lstSucet;
        private readonly List<string> _lstZoznam;

        /// <summary>
        /// Kumulacia s rezimom ceny S.
        /// </summary>
        /// <param name="a_sRezim">rezim kumulacie</param>
        /// <param name="a_lstSucet">sucty okrem pevne danych</param>
        public KumulaciaRiadkov(string a_sRezim, IList<string> a_lstSucet)
            : this(a_sRezim, a_lstSucet, c_sCenaSumy)
        {
        }

        /// <summary>
        /// Kumulacia bez dalsich zoznamov.
        /// </summary>
        public KumulaciaRiadkov(string a_sRezim, IList<string> a_lstSucet, string a_sRezimCeny)
            : this(a_sRezim, a_lstSucet, a_sRezimCeny, null)
        {
        }

        /// <param name="a_lstZoznam">zoznamy okrem pevne danych</param>
        public KumulaciaRiadkov(string a_sRezim, IList<string> a_lstSucet, string a_sRezimCeny, IList<string> a_lstZoznam)
        {
            // A null or blank mode becomes an empty string, which p_Zapnuta treats as off.
            _sRezim = (a_sRezim ?? "").Trim().ToUpperInvariant();
            _sRezimCeny = (a_sRezimCeny ?? "").Trim().ToUpperInvariant();
            // Only C and P are accepted as price modes, in any case and with surrounding spaces
            // ignored; everything else, including null, falls back to S. Example: " p " becomes P,
            // while "X" becomes S.
            if (_sRezimCeny != c_sCenaCena && _sRezimCeny != c_sCenaPovodne)
            {
                _sRezimCeny = c_sCenaSumy;
            }

            // The built-in sum names come first. Caller names are trimmed, and blanks or names
            // already present (compared ignoring case) are skipped, so "VAT_AMOUNT" is not added a
            // second time.
            _lstSucet = new List<string>();
            foreach (string sSucet in i_arrSucetNatvrdo)
            {
                _lstSucet.Add(sSucet);
            }
            if (a_lstSucet != null)
            {
                foreach (string sPolozka in a_lstSucet)
                {
                    string sNazov = (sPolozka ?? "").Trim();
                    if (sNazov.Length == 0 || m_JeVSucte(sNazov))
                    {
                        continue;
                    }
                    _lstSucet.Add(sNazov);
                }
            }

            _lstZoznam = new List<string>();
            foreach (string sZoznam in i_arrZoznamNatvrdo)
            {
                _lstZoznam.Add(sZoznam);
            }
            if (a_lstZoznam != null)
            {
                foreach (string sPolozka in a_lstZoznam)
                {
                    string sNazov = (sPolozka ?? "").Trim();
                    // A list name that is already a sum name is dropped, so a property is either
                    // summed or listed but never both; m_Vynechat and the collectors rely on this.
                    if (sNazov.Length == 0 || m_JeVSucte(sNazov) || m_JeVZozname(sNazov))
                    {
                        continue;
                    }
                    _lstZoznam.Add(sNazov);
                }
            }
        }

        /// <summary>Aktivny rezim ceny.</summary>
        public string p_RezimCeny
        {
            get { return _sRezimCeny; }
        }

        /// <summary>Ci je kumulacia pre dany rezim zapnuta.</summary>
        public bool p_Zapnuta
        {
            // Any other mode, including the empty one, makes m_Kumuluj return the input unchanged.
            get { return _sRezim == "I" || _sRezim == "E" || _sRezim == "B" || _sRezim == "K"; }
        }

        /// <summary>
        /// p_Xml starts as the input string and is overwritten only at the very end. Every early
        /// return, including the two discard paths, therefore hands back the original text, even
        /// when the in-memory document has already been edited.
        /// </summary>
        public KumulaciaVysledok m_Kumuluj(string a_sXml)
        {
            KumulaciaVysledok resp = new KumulaciaVysledok();
            resp.p_Xml = a_sXml;
            if (!p_Zapnuta || string.IsNullOrEmpty(a_sXml))
            {
                return resp;
            }

            XmlDocument doc = new XmlDocument();
            // Whitespace nodes are kept so that the output keeps the input layout; for the same
            // reason, m_Odstran also removes the whitespace before each deleted element.
            doc.PreserveWhitespace = true;
            try
            {
                doc.LoadXml(a_sXml);
            }
            catch (XmlException ex)
            {
                resp.p_Varovania.Add("Kumulacia riadkov: XML sa neda precitat - " + ex.Message + ". Doklad ide nezmeneny.");
                return resp;
            }

            XmlElement elKoren = doc.DocumentElement;
            if (elKoren == null)
            {
                return resp;
            }

            string sMenoRiadku;
            string sMenoMnozstva;
            // The root's local name picks the line and quantity element names; the root's
            // namespace itself is not checked.
            if (elKoren.LocalName == "Invoice")
            {
                sMenoRiadku = "InvoiceLine";
                sMenoMnozstva = "InvoicedQuantity";
            }
            else if (elKoren.LocalName == "CreditNote")
            {
                sMenoRiadku = "CreditNoteLine";
                sMenoMnozstva = "CreditedQuantity";
            }
            else
            {
                resp.p_Varovania.Add("Kumulacia riadkov: koren dokumentu je '" + elKoren.LocalName + "', ocakava sa Invoice alebo CreditNote. Doklad ide nezmeneny.");
                return resp;
            }

            // Only direct children of the root in the cac namespace count as lines.
            List<XmlElement> lstRiadky = new List<XmlElement>();
            foreach (object oUzol in elKoren.ChildNodes)
            {
                XmlElement elPrvok = oUzol as XmlElement;
                if (elPrvok != null && elPrvok.LocalName == sMenoRiadku && elPrvok.NamespaceURI == i_sNsCac)
                {
                    lstRiadky.Add(elPrvok);
                }
            }

            // The before and after counts start equal, so every early return reports no change.
            resp.p_Pred = lstRiadky.Count;
            resp.p_Po = lstRiadky.Count;
            if (lstRiadky.Count < 2)
            {
                return resp;
            }

            // Every line must parse. One line without a numeric quantity or amount stops the whole
            // run, so no partial grouping is attempted.
            List<Riadok> lstInfo = new List<Riadok>();
            foreach (XmlElement elRiadok in lstRiadky)
            {
                Riadok info = m_Rozober(elRiadok, sMenoMnozstva, resp);
                if (info == null)
                {
                    return resp;
                }
                lstInfo.Add(info);
            }

            List<string> lstPoradie = new List<string>();
            Dictionary<string, List<Riadok>> dic = new Dictionary<string, List<Riadok>>();
            int iBezKluca = 0;
            foreach (Riadok info in lstInfo)
            {
                if (info.p_Kluc == null)
                {
                    // Riadok bez kluca sa s inymi neporovnava - dostane vlastny
                    // jedinecny kluc podla poradia.
                    string sJedinecny = "\u0001SAM\u0001" + lstPoradie.Count.ToString(CultureInfo.InvariantCulture);
                    // The count is used only for the warning below.
                    iBezKluca += 1;
                    lstPoradie.Add(sJedinecny);
                    dic[sJedinecny] = new List<Riadok> { info };
                    continue;
                }

                if (!dic.ContainsKey(info.p_Kluc))
                {
                    lstPoradie.Add(info.p_Kluc);
                    dic[info.p_Kluc] = new List<Riadok>();
                }
                dic[info.p_Kluc].Add(info);
            }

            if (iBezKluca > 0)
            {
                resp.p_Varovania.Add("Kumulacia riadkov: v rezime '" + _sRezim + "' nema identifikator " + iBezKluca.ToString() + " z " + lstInfo.Count.ToString() + " riadkov - tie zostali samostatne.");
            }

            int iZhody = 0;
            foreach (string sKluc in lstPoradie)
            {
                if (dic[sKluc].Count > 1)
                {
                    iZhody += 1;
                }
            }
            // No key occurs twice, so nothing would change and the document is left untouched.
            if (iZhody == 0)
            {
                return resp;
            }

            // Both snapshots must be taken before m_Zluc edits the document, because they are the
            // reference for the checks after merging.
            Dictionary<string, decimal[]> dicSuctyPred = m_Sucty(elKoren, sMenoRiadku);
            string sHlavickaPred = m_HlavickaSedi(elKoren, sMenoRiadku);

            int iVysledok = 0;
            foreach (string sKluc in lstPoradie)
            {
                List<Riadok> lstSkupina = dic[sKluc];
                if (lstSkupina.Count < 2)
                {
                    continue;
                }
                // A group that m_Zluc rejects stays as separate lines, while the other groups are
                // still merged.
                if (!m_Zluc(doc, lstSkupina, sMenoMnozstva, resp))
                {
                    continue;
                }
                iVysledok += 1;
            }
            // Every group was rejected, and p_Xml still holds the input.
            if (iVysledok == 0)
            {
                return resp;
            }

            // The merge is accepted only if the base and VAT per tax category are exactly the same
            // as before. Any difference, for example from formatting a sum to two decimals,
            // discards all groups at once.
            Dictionary<string, decimal[]> dicSuctyPo = m_Sucty(elKoren, sMenoRiadku);
            string sRozpor = m_PorovnajSucty(dicSuctyPred, dicSuctyPo);
            if (sRozpor.Length > 0)
            {
                resp.p_Varovania.Add("Kumulacia riadkov: ZAHODENA - sucty dokladu by sa zmenili. " + sRozpor + " Odosiela sa nezlucene XML.");
                resp.p_Skupin = 0;
                resp.p_Po = resp.p_Pred;
                return resp;
            }

            string sHlavickaPo = m_HlavickaSedi(elKoren, sMenoRiadku);
            // The header check vetoes the merge only when the merge caused the mismatch. A
            // document that already failed to match is kept merged and only warned about.
            if (sHlavickaPo.Length > 0 && sHlavickaPred.Length == 0)
            {
                resp.p_Varovania.Add("Kumulacia riadkov: ZAHODENA - sucet riadkov by uz nesedel na hlavicku dokladu. " + sHlavickaPo + "Odosiela sa nezlucene XML.");
                resp.p_Skupin = 0;
                resp.p_Po = resp.p_Pred;
                return resp;
            }
            if (sHlavickaPred.Length > 0)
            {
                resp.p_Varovania.Add("Kumulacia riadkov: sucet riadkov nesedel na hlavicku dokladu UZ PRED kumulaciou. " + sHlavickaPred + "Nie je to nasledok zlucenia, ale doklad by si zasluzil pozriet.");
            }

            // ---------------------------------------------------------------
            // Precislovanie ID riadkov: zlucenim riadky ubudli, takze povodne
            // cislovanie uz nie je suvisly rad 1..n.
            // ---------------------------------------------------------------
            int iID = 0;
            // IDs are rewritten in document order over the remaining lines. A line without cbc:ID
            // still advances the counter, so numbers follow position. Example: five lines of which
            // two were folded into others leave three lines numbered 1, 2 and 3.
            foreach (object oUzol in elKoren.ChildNodes)
            {
                XmlElement elPrvok = oUzol as XmlElement;
                if (elPrvok == null || elPrvok.LocalName != sMenoRiadku || elPrvok.NamespaceURI != i_sNsCac)
                {
                    continue;
                }
                iID += 1;
                XmlElement elId = m_Dieta(elPrvok, "ID", i_sNsCbc);
                if (elId != null)
                {
                    elId.InnerText = iID.ToString(CultureInfo.InvariantCulture);
                }
            }

            resp.p_Po = iID;
            resp.p_Skupin = iVysledok;
            // The edited document is serialised only here, after all checks have passed.
            resp.p_Xml = doc.OuterXml;
            return resp;
        }



        /// <summary>
        /// Reads one line into a Riadok. It returns null only when the quantity or amount is
        /// missing or not a number, which makes m_Kumuluj give up. Lines with zero quantity or
        /// without a usable identifier get a null key and stay alone.
        /// </summary>
        private Riadok m_Rozober(XmlElement a_el, string a_sMenoMnozstva, KumulaciaVysledok a_res)
        {
            Riadok resp = new Riadok();
            resp.p_El = a_el;

            XmlElement elMnozstvo = m_Dieta(a_el, a_sMenoMnozstva, i_sNsCbc);
            XmlElement elSuma = m_Dieta(a_el, "LineExtensionAmount", i_sNsCbc);
            if (elMnozstvo == null || elSuma == null)
            {
                a_res.p_Varovania.Add("Kumulacia riadkov: riadok nema " + (elMnozstvo == null ? a_sMenoMnozstva : "LineExtensionAmount") + " - nekumulovalo sa nic.");
                return null;
            }

            decimal dMnozstvo;
            decimal dSuma;
            if (!m_Cislo(elMnozstvo.InnerText, out dMnozstvo) || !m_Cislo(elSuma.InnerText, out dSuma))
            {
                a_res.p_Varovania.Add("Kumulacia riadkov: mnozstvo '" + m_Skrat(elMnozstvo.InnerText) + "' alebo suma '" + m_Skrat(elSuma.InnerText) + "' nie je cislo - nekumulovalo sa nic.");
                return null;
            }

            resp.p_Mnozstvo = dMnozstvo;
            resp.p_Suma = dSuma;
            resp.p_DesatinMnoz = m_Desatin(elMnozstvo.InnerText);

            XmlElement elCena = m_Cena(a_el);
            // Without a price element, the price precision defaults to 2 and p_MaCenuDokl is
            // false, so the key and mode C fall back to the computed price.
            resp.p_DesatinCena = elCena == null ? 2 : m_Desatin(elCena.InnerText);
            decimal dCenaDokl = 0m;
            resp.p_MaCenuDokl = elCena != null && m_Cislo(elCena.InnerText, out dCenaDokl);
            resp.p_CenaDokl = resp.p_MaCenuDokl ? dCenaDokl : 0m;

            // With zero quantity there is no unit price (the amount would be divided by 0), so
            // such a line is never grouped.
            if (dMnozstvo == 0)
            {
                resp.p_Kluc = null;
                return resp;
            }

            // Example: amount 10.00 over quantity 3 gives 3.3333; midpoints round away from zero.
            resp.p_Cena = Math.Round(dSuma / dMnozstvo, i_iDesatinCeny, MidpointRounding.AwayFromZero);

            string sId = m_Identifikator(a_el);
            if (string.IsNullOrEmpty(sId))
            {
                resp.p_Kluc = null;
                return resp;
            }

            // The key uses the computed unit price in mode P or when the document has no numeric
            // price, and the document's PriceAmount otherwise. In modes S and C, two lines with
            // the same PriceAmount therefore match even when their amount/quantity ratios differ
            // slightly through rounding.
            decimal dCenaKluca = (_sRezimCeny == c_sCenaPovodne || !resp.p_MaCenuDokl) ? resp.p_Cena : resp.p_CenaDokl;
            resp.p_Kluc = m_Kluc(a_el, sId, dCenaKluca, a_sMenoMnozstva);
            return resp;
        }

        /// <summary>
        /// Returns the trimmed item identifier used for grouping, or an empty string when any step
        /// of Item, identification or ID is missing. Modes E and B read StandardItemIdentification,
        /// K reads BuyersItemIdentification, and I (the default branch) reads
        /// SellersItemIdentification. In mode E the ID must also pass CiarovyKod.m_JeEan13.
        /// </summary>
        private string m_Identifikator(XmlElement a_elRiadok)
        {
            XmlElement elPolozka = m_Dieta(a_elRiadok, "Item", i_sNsCac);
            if (elPolozka == null)
                return "";

            string sIdentifikator;
            switch (_sRezim)
            {
                case "E":
                case "B":
                    sIdentifikator = "StandardItemIdentification";
                    break;

                case "K":
                    sIdentifikator = "BuyersItemIdentification";
                    break;

                default:
                    sIdentifikator = "SellersItemIdentification";
                    break;
            }

            XmlElement elIdentif = m_Dieta(elPolozka, sIdentifikator, i_sNsCac);
            if (elIdentif == null)
                return "";

            XmlElement elId = m_Dieta(elIdentif, "ID", i_sNsCbc);
            if (elId == null)
                return "";

            string sId = elId.InnerText.Trim();
            if (_sRezim == "E" && !CiarovyKod.m_JeEan13(sId))
                return "";

            return sId;
        }

        /// <summary>
        /// The key joins mode, identifier and price at four decimals with U+0001, followed by a
        /// canonical dump of the line; lines group only when all parts match exactly. Example:
        /// prices 3.5 and 3.50 both become 3.5000 and do not split a group.
        /// </summary>
        private string m_Kluc(XmlElement a_elRiadok, string a_sId, decimal a_dCena, string a_sMenoMnozstva)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(_sRezim).Append('\u0001');
            sb.Append(a_sId).Append('\u0001');
            sb.Append(a_dCena.ToString("0.0000", CultureInfo.InvariantCulture));
            sb.Append('\u0001');
            m_DoKluca(sb, a_elRiadok, a_sMenoMnozstva, "");
            return sb.ToString();
        }

        /// <summary>
        /// Recursively dumps the line's content, skipping whatever m_Vynechat marks as merged or
        /// recomputed. Elements are written by namespace URI and local name, with attributes sorted
        /// ordinally and namespace declarations dropped, so prefixes and attribute order do not
        /// change the key. Trimmed non-empty text ends with U+0002 and each element closes with
        /// U+0003, which keeps nesting distinct. Comments, CDATA and whitespace nodes are ignored.
        /// </summary>
        private void m_DoKluca(StringBuilder a_sb, XmlElement a_el, string a_sMenoMnozstva, string a_sRodic)
        {
            foreach (XmlNode elDieta in a_el.ChildNodes)
            {
                XmlElement elPrvok = elDieta as XmlElement;
                if (elPrvok == null)
                {
                    if (elDieta.NodeType == XmlNodeType.Text)
                    {
                        string sText = (elDieta.Value ?? "").Trim();
                        if (sText.Length > 0)
                            a_sb.Append(sText).Append('\u0002');
                    }
                    continue;
                }

                if (m_Vynechat(elPrvok, a_sMenoMnozstva, a_sRodic))
                    continue;

                a_sb.Append('<').Append(elPrvok.NamespaceURI).Append(':').Append(elPrvok.LocalName);

                List<string> lstAtributy = new List<string>();
                foreach (XmlAttribute attAtr in elPrvok.Attributes)
                {
                    if (attAtr.Prefix == "xmlns" || attAtr.Name == "xmlns")
                        continue;
                    lstAtributy.Add(attAtr.NamespaceURI + ":" + attAtr.LocalName + "=" + attAtr.Value);
                }
                lstAtributy.Sort(StringComparer.Ordinal);
                foreach (string sAtribut in lstAtributy)
                {
                    a_sb.Append(' ').Append(sAtribut);
                }

                a_sb.Append('>');
                m_DoKluca(a_sb, elPrvok, a_sMenoMnozstva, elPrvok.LocalName);
                a_sb.Append('\u0003');
            }
        }

        /// <summary>
        /// Decides which parts of a line may differ within one group; a_sRodic is the local name of
        /// the immediate parent, empty for direct children of the line. Skipped are: summed names
        /// at any depth, and summed or listed AdditionalItemProperty entries; at line level, ID,
        /// quantity, LineExtensionAmount, AllowanceCharge and TaxTotal; inside Price, the amount
        /// and its allowances; inside Item, Name, Description, and Sellers or Standard
        /// identification when the mode does not read it.
        /// </summary>
        private bool m_Vynechat(XmlElement a_el, string a_sMenoMnozstva, string a_sRodic)
        {
            string sMeno = a_el.LocalName;
            string sNs = a_el.NamespaceURI;

            if (m_JeVSucte(sMeno))
                return true;

            if (sNs == i_sNsCac && sMeno == "AdditionalItemProperty" && m_JeVSucte(m_MenoVlastnosti(a_el)))
                return true;

            if (sNs == i_sNsCac && sMeno == "AdditionalItemProperty" && m_JeVZozname(m_MenoVlastnosti(a_el)))
                return true;

            if (a_sRodic.Length == 0)
            {
                if (sNs == i_sNsCbc && (sMeno == "ID" || sMeno == a_sMenoMnozstva || sMeno == "LineExtensionAmount"))
                    return true;
                if (sNs == i_sNsCac && (sMeno == "AllowanceCharge" || sMeno == "TaxTotal"))
                    return true;
            }

            if (a_sRodic == "Price")
            {
                if (sNs == i_sNsCbc && sMeno == "PriceAmount")
                    return true;
                if (sNs == i_sNsCac && sMeno == "AllowanceCharge")
                    return true;
            }

            if (a_sRodic == "Item")
            {
                if (sNs == i_sNsCac)
                {
                    if ((_sRezim == "E" || _sRezim == "B" || _sRezim == "K") && sMeno == "SellersItemIdentification")
                        return true;
                    if ((_sRezim == "I" || _sRezim == "K") && sMeno == "StandardItemIdentification")
                        return true;
                }
                // Name and Description are left out, so lines with the same identifier but
                // different wording still merge, and the first line's texts remain.
                if (sNs == i_sNsCbc && (sMeno == "Name" || sMeno == "Description"))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Merges one group into its first line. Quantity, amount and line VAT are added up; the
        /// quantity keeps the largest number of decimals seen, and the price depends on the price
        /// mode. Returns false when the total quantity is zero or when price x quantity misses the
        /// summed amount by more than i_dTolerancia; both checks come before the first write, so a
        /// rejected group leaves the document untouched.
        /// </summary>
        private bool m_Zluc(XmlDocument a_doc, List<Riadok> a_lstG, string a_sMenoMnozstva, KumulaciaVysledok a_res)
        {
            decimal dMnozstvo = 0m;
            decimal dSuma = 0m;
            decimal dDPH = 0m;
            bool bMaDPH = false;
            int iDesatinMnoz = 0;
            int iDesatinCena = 2;

            Dictionary<string, decimal> dicSucty = new Dictionary<string, decimal>();
            Dictionary<string, int> dicSuctyDesatin = new Dictionary<string, int>();

            Dictionary<string, Zoznam> dicZoznamy = new Dictionary<string, Zoznam>();
            List<string> lstPoradieZoznamov = new List<string>();

            foreach (Riadok info in a_lstG)
            {
                dMnozstvo += info.p_Mnozstvo;
                dSuma += info.p_Suma;
                if (info.p_DesatinMnoz > iDesatinMnoz)
                    iDesatinMnoz = info.p_DesatinMnoz;
                if (info.p_DesatinCena > iDesatinCena)
                    iDesatinCena = info.p_DesatinCena;

                XmlElement elDPH = m_TaxAmount(info.p_El);
                if (elDPH != null)
                {
                    decimal dDPHRiadka;
                    if (m_Cislo(elDPH.InnerText, out dDPHRiadka))
                    {
                        dDPH += dDPHRiadka;
                        bMaDPH = true;
                    }
                }

                m_ZberSuctov(info.p_El, dicSucty, dicSuctyDesatin);
                m_ZberZoznamov(info.p_El, dicZoznamy, lstPoradieZoznamov);
            }

            // Lines with zero quantity never get a key, so a zero total means the quantities
            // cancel out (for example 2 and -2), and the price would need a division by zero.
            if (dMnozstvo == 0)
            {
                a_res.p_Varovania.Add("Kumulacia riadkov: skupina ma spolu nulove mnozstvo - nezliala sa.");
                return false;
            }
            // The price precision is the largest in the group, capped at 4; mode S overrides it
            // below, and mode C uses the first line's own precision.
            if (iDesatinCena > 4)
                iDesatinCena = 4;

            decimal dCena;
            // Example for mode P with two-decimal prices: 20.00 over quantity 6 gives 3.33, and
            // 3.33 x 6 = 19.98 misses 20.00 by 0.02, so the check below rejects the group.
            if (_sRezimCeny == c_sCenaPovodne)
            {
                // Priemerna cena = sucet / mnozstvo na pocet desatinnych miest ceny z dokladu.
                dCena = Math.Round(dSuma / dMnozstvo, iDesatinCena, MidpointRounding.AwayFromZero);
            }
            else if (_sRezimCeny == c_sCenaCena && a_lstG[0].p_MaCenuDokl)
            {
                // Mode C keeps the first line's document price and recomputes the amount as price
                // x quantity at two decimals. A difference is only warned about here, and dSuma
                // takes the new value.
                dCena = a_lstG[0].p_CenaDokl;
                iDesatinCena = a_lstG[0].p_DesatinCena;
                decimal dSumaZCeny = Math.Round(dCena * dMnozstvo, 2, MidpointRounding.AwayFromZero);
                if (dSumaZCeny != dSuma)
                {
                    a_res.p_Varovania.Add("Kumulacia riadkov: rezim ceny 'C' zmenil sumu skupiny z " + dSuma.ToString(CultureInfo.InvariantCulture) + " na " + dSumaZCeny.ToString(CultureInfo.InvariantCulture) + " (cena " + dCena.ToString(CultureInfo.InvariantCulture) + " x mnozstvo " + dMnozstvo.ToString(CultureInfo.InvariantCulture) + "). O tento rozdiel sa faktura rozide s dokladom.");
                }
                dSuma = dSumaZCeny;
            }
            else
            {
                // Rezim ceny S (predvoleny): cena = sucet / mnozstvo na 4 desatinne miesta.
                iDesatinCena = i_iDesatinCeny;
                // Example: 10.00 at quantity 3 plus 6.67 at quantity 2 gives 16.67 / 5 = 3.3340,
                // and 3.334 x 5 = 16.67 matches exactly.
                dCena = Math.Round(dSuma / dMnozstvo, i_iDesatinCeny, MidpointRounding.AwayFromZero);
            }

            // Kontrola: cena x mnozstvo sa nesmie od suctu riadkov lisit viac ako o toleranciu.
            decimal dSpatne = Math.Round(dCena * dMnozstvo, 2, MidpointRounding.AwayFromZero);
            // In mode C, dSuma is already this same rounded product, so the check cannot fail
            // there; it limits rounding drift in modes S and P.
            if (Math.Abs(dSpatne - dSuma) > i_dTolerancia)
            {
                a_res.p_Varovania.Add("Kumulacia riadkov: skupina sa nezliala - cena " + dCena.ToString(CultureInfo.InvariantCulture) + " x mnozstvo " + dMnozstvo.ToString(CultureInfo.InvariantCulture) + " = " + dSpatne.ToString(CultureInfo.InvariantCulture) + ", ale sucet riadkov je " + dSuma.ToString(CultureInfo.InvariantCulture) + ". Riadky ostali samostatne.");
                return false;
            }

            XmlElement elPrvy = a_lstG[0].p_El;
            // Only from here on is the document changed. The first line receives the totals,
            // target elements that are missing are skipped by m_Nastav, and VAT is written only if
            // at least one line had a numeric amount.
            m_Nastav(m_Dieta(elPrvy, a_sMenoMnozstva, i_sNsCbc), m_Format(dMnozstvo, iDesatinMnoz));
            m_Nastav(m_Dieta(elPrvy, "LineExtensionAmount", i_sNsCbc), m_Format(dSuma, 2));
            if (bMaDPH)
                m_Nastav(m_TaxAmount(elPrvy), m_Format(dDPH, 2));
            m_Nastav(m_Cena(elPrvy), m_Format(dCena, iDesatinCena));

            // Line-level and price-level allowances and charges are removed, and the summed
            // LineExtensionAmount stays as the line total.
            m_ZahodZlavy(elPrvy);
            m_ZapisSuctov(elPrvy, dicSucty, dicSuctyDesatin);
            m_ZapisZoznamov(elPrvy, dicZoznamy, lstPoradieZoznamov);

            // The other lines are removed last, after m_ZapisZoznamov has already cloned any
            // property template taken from them.
            for (int iIndex = 1; iIndex < a_lstG.Count; iIndex++)
            {
                m_Odstran(a_lstG[iIndex].p_El);
            }
            return true;
        }

        /// <summary>
        /// Adds each numeric summed value of one line into a_dic under its path from m_NajdiSucty,
        /// and records in a_dicDes the largest number of decimals seen for that path; non-numeric
        /// values are skipped. Example: 1.5 and 2.25 give 3.75, written with 2 decimals.
        /// </summary>
        private void m_ZberSuctov(XmlElement a_elRiadok, Dictionary<string, decimal> a_dic, Dictionary<string, int> a_dicDes)
        {
            if (_lstSucet.Count == 0)
                return;

            foreach (string[] arrePar in m_NajdiSucty(a_elRiadok))
            {
                decimal dHodnota;
                if (!m_Cislo(arrePar[1], out dHodnota))
                    continue;

                if (a_dic.ContainsKey(arrePar[0]))
                    a_dic[arrePar[0]] += dHodnota;
                else
                    a_dic[arrePar[0]] = dHodnota;

                int iDes = m_Desatin(arrePar[1]);
                if (!a_dicDes.ContainsKey(arrePar[0]) || a_dicDes[arrePar[0]] < iDes)
                    a_dicDes[arrePar[0]] = iDes;
            }
        }

        /// <summary>
        /// Writes the group totals back into the first line, following each path found on that line
        /// with m_PodlaCesty. A path present only on other lines of the group has no target here
        /// and is not written.
        /// </summary>
        private void m_ZapisSuctov(XmlElement a_elRiadok, Dictionary<string, decimal> a_dic, Dictionary<string, int> a_dicDes)
        {
            if (a_dic.Count == 0)
                return;

            foreach (string[] arrePar in m_NajdiSucty(a_elRiadok))
            {
                if (!a_dic.ContainsKey(arrePar[0]))
                    continue;

                XmlElement elHodnota = m_PodlaCesty(a_elRiadok, arrePar[0]);
                if (elHodnota == null)
                    continue;

                int iDes = a_dicDes.ContainsKey(arrePar[0]) ? a_dicDes[arrePar[0]] : 2;
                elHodnota.InnerText = m_Format(a_dic[arrePar[0]], iDes);
            }
        }

        /// <summary>
        /// Najde na riadku vsetky sumovane prvky a vlastnosti.
        /// </summary>
        /// <param name="a_elRiadok"></param>
        /// <returns>dvojice cesta a hodnota</returns>
        private IList<string[]> m_NajdiSucty(XmlElement a_elRiadok)
        {
            List<string[]> resp = new List<string[]>();
            if (_lstSucet.Count > 0)
                m_NajdiSucty(a_elRiadok, "", resp);
            return resp;
        }

        /// <summary>
        /// Walks the line depth-first, adding U+0001, namespace, U+0002 and local name for each
        /// level of the path. A summed AdditionalItemProperty gets U+0004 and its Name appended and
        /// yields its Value text. Any other element whose local name is a sum name yields its own
        /// text and is not searched further.
        /// </summary>
        private void m_NajdiSucty(XmlElement a_el, string a_sCesta, List<string[]> a_lst)
        {
            foreach (object oUzol in a_el.ChildNodes)
            {
                XmlElement elPrvok = oUzol as XmlElement;
                if (elPrvok == null)
                    continue;

                string sCesta = a_sCesta + "\u0001" + elPrvok.NamespaceURI + "\u0002" + elPrvok.LocalName;

                if (elPrvok.NamespaceURI == i_sNsCac && elPrvok.LocalName == "AdditionalItemProperty")
                {
                    string sMeno = m_MenoVlastnosti(elPrvok);
                    XmlElement elHodnota = m_Dieta(elPrvok, "Value", i_sNsCbc);
                    if (elHodnota != null && m_JeVSucte(sMeno))
                    {
                        a_lst.Add(new string[] { sCesta + "\u0004" + sMeno, elHodnota.InnerText });
                        continue;
                    }
                }

                if (m_JeVSucte(elPrvok.LocalName))
                {
                    a_lst.Add(new string[] { sCesta, elPrvok.InnerText });
                    continue;
                }

                m_NajdiSucty(elPrvok, sCesta, a_lst);
            }
        }

        /// <summary>
        /// Collects distinct, trimmed, non-empty values of listed properties from one line, keyed
        /// by the upper-cased property name. The first element met for a name becomes the template,
        /// and a_lstPoradie keeps names in first-seen order. The duplicate check is case-sensitive,
        /// so "A1" and "a1" are both kept.
        /// </summary>
        private void m_ZberZoznamov(XmlElement a_el, Dictionary<string, Zoznam> a_dic, List<string> a_lstPoradie)
        {
            if (_lstZoznam.Count == 0)
                return;

            foreach (object oUzol in a_el.ChildNodes)
            {
                XmlElement elPrvok = oUzol as XmlElement;
                if (elPrvok == null)
                {
                    continue;
                }

                if (elPrvok.NamespaceURI == i_sNsCac && elPrvok.LocalName == "AdditionalItemProperty")
                {
                    string sMeno = m_MenoVlastnosti(elPrvok);
                    if (m_JeVZozname(sMeno))
                    {
                        XmlElement elHodnota = m_Dieta(elPrvok, "Value", i_sNsCbc);
                        string sHodnota = elHodnota == null ? "" : elHodnota.InnerText.Trim();
                        if (sHodnota.Length == 0)
                        {
                            continue;
                        }

                        string sKluc = sMeno.ToUpperInvariant();
                        Zoznam zoz;
                        if (!a_dic.TryGetValue(sKluc, out zoz))
                        {
                            zoz = new Zoznam();
                            zoz.p_Vzor = elPrvok;
                            a_dic[sKluc] = zoz;
                            a_lstPoradie.Add(sKluc);
                        }
                        if (zoz.p_Hodnoty.Contains(sHodnota))
                        {
                            // Rovnaka hodnota uz v zozname je.
                            continue;
                        }
                        zoz.p_Hodnoty.Add(sHodnota);
                        continue;
                    }
                }
                m_ZberZoznamov(elPrvok, a_dic, a_lstPoradie);
            }
        }

        /// <summary>
        /// Rewrites each listed property on the first line as one element per collected value.
        /// Extra same-named properties are removed, the first receives the first value, and clones
        /// carrying the remaining values are inserted right after it in order. Example: values B1,
        /// B2 and B3 yield three consecutive properties B1, B2 and B3.
        /// </summary>
        private void m_ZapisZoznamov(XmlElement a_elRiadok, Dictionary<string, Zoznam> a_dic, List<string> a_lstPoradie)
        {
            if (a_dic.Count == 0)
                return;

            foreach (string sKluc in a_lstPoradie)
            {
                Zoznam zoz = a_dic[sKluc];
                if (zoz.p_Hodnoty.Count == 0)
                    continue;

                List<XmlElement> lstVlastnosti = new List<XmlElement>();
                m_NajdiVlastnosti(a_elRiadok, sKluc, lstVlastnosti);

                XmlElement elPrvaVlastnost;
                XmlNode ndRodic;
                if (lstVlastnosti.Count > 0)
                {
                    elPrvaVlastnost = lstVlastnosti[0];
                    ndRodic = elPrvaVlastnost.ParentNode;

                    for (int iIndex = 1; iIndex < lstVlastnosti.Count; iIndex++)
                    {
                        m_Odstran(lstVlastnosti[iIndex]);
                    }
                }
                else
                {
                    // Riadok vlastnost nema - vytvori sa kopiou vzoru z ineho riadku skupiny
                    // pod rovnako pomenovanym rodicom.
                    XmlElement elRodic = zoz.p_Vzor == null ? null : m_RovnakyRodic(a_elRiadok, zoz.p_Vzor.ParentNode as XmlElement);
                    // No element with the template parent's name exists on this line, so that
                    // property's values are not written.
                    if (elRodic == null)
                        continue;
                    elPrvaVlastnost = (XmlElement)zoz.p_Vzor.CloneNode(true);
                    elRodic.AppendChild(elPrvaVlastnost);
                    ndRodic = elRodic;
                }

                m_Nastav(m_Dieta(elPrvaVlastnost, "Value", i_sNsCbc), zoz.p_Hodnoty[0]);
                XmlNode elPoradi = elPrvaVlastnost;
                for (int iIndex = 1; iIndex < zoz.p_Hodnoty.Count; iIndex++)
                {
                    XmlElement elDalsia = (XmlElement)elPrvaVlastnost.CloneNode(true);
                    m_Nastav(m_Dieta(elDalsia, "Value", i_sNsCbc), zoz.p_Hodnoty[iIndex]);
                    ndRodic.InsertAfter(elDalsia, elPoradi);
                    elPoradi = elDalsia;
                }
            }
        }

        /// <summary>
        /// Collects every AdditionalItemProperty whose Name matches a_sKluc ignoring case, at any
        /// depth; the search never descends into an AdditionalItemProperty.
        /// </summary>
        private void m_NajdiVlastnosti(XmlElement a_el, string a_sKluc, List<XmlElement> a_lst)
        {
            foreach (object oUzol in a_el.ChildNodes)
            {
                XmlElement elPrvok = oUzol as XmlElement;
                if (elPrvok == null)
                    continue;

                if (elPrvok.NamespaceURI == i_sNsCac && elPrvok.LocalName == "AdditionalItemProperty")
                {
                    if (string.Equals(m_MenoVlastnosti(elPrvok), a_sKluc, StringComparison.OrdinalIgnoreCase))
                        a_lst.Add(elPrvok);
                    continue;
                }

                m_NajdiVlastnosti(elPrvok, a_sKluc, a_lst);
            }
        }

        // Najde v strome prvok s rovnakym menom a menným priestorom ako vzorovy rodic.
        private static XmlElement m_RovnakyRodic(XmlElement a_el, XmlElement a_elVzorRodic)
        {
            if (a_el == null || a_elVzorRodic == null)
                return null;
            // The search is depth-first and starts with a_el itself, so the first match in
            // document order wins.
            if (a_el.LocalName == a_elVzorRodic.LocalName && a_el.NamespaceURI == a_elVzorRodic.NamespaceURI)
                return a_el;

            foreach (object oUzol in a_el.ChildNodes)
            {
                XmlElement elPrvok = oUzol as XmlElement;
                if (elPrvok == null)
                    continue;
                XmlElement roz = m_RovnakyRodic(elPrvok, a_elVzorRodic);
                if (roz != null)
                    return roz;
            }
            return null;
        }

        /// <summary>
        /// Sums LineExtensionAmount ([0]) and the line TaxAmount ([1]) per category key from
        /// m_DanovaKategoria; missing or non-numeric values add nothing. Lines in one group share a
        /// key that includes ClassifiedTaxCategory, so a correct merge leaves these totals
        /// unchanged.
        /// </summary>
        private Dictionary<string, decimal[]> m_Sucty(XmlElement a_elKoren, string a_sMenoRiadku)
        {
            Dictionary<string, decimal[]> dic = new Dictionary<string, decimal[]>(StringComparer.Ordinal);
            foreach (object oUzol in a_elKoren.ChildNodes)
            {
                XmlElement elRiadok = oUzol as XmlElement;
                if (elRiadok == null || elRiadok.LocalName != a_sMenoRiadku || elRiadok.NamespaceURI != i_sNsCac)
                    continue;

                string sKategoria = m_DanovaKategoria(elRiadok);
                if (!dic.ContainsKey(sKategoria))
                    dic[sKategoria] = new decimal[2];

                decimal d;
                XmlElement elSuma = m_Dieta(elRiadok, "LineExtensionAmount", i_sNsCbc);
                if (elSuma != null && m_Cislo(elSuma.InnerText, out d))
                    dic[sKategoria][0] += d;

                XmlElement elDPH = m_TaxAmount(elRiadok);
                if (elDPH != null && m_Cislo(elDPH.InnerText, out d))
                    dic[sKategoria][1] += d;
            }
            return dic;
        }

        /// <summary>
        /// Returns a description of where the line totals differ from the header, or an empty
        /// string. The base is compared with LegalMonetaryTotal/LineExtensionAmount, and VAT is
        /// compared with the first root TaxTotal/TaxAmount only when some line has a numeric
        /// TaxAmount. Missing header elements produce no message, because m_Dieta returns null for
        /// a null parent.
        /// </summary>
        private string m_HlavickaSedi(XmlElement a_elKoren, string a_sMenoRiadku)
        {
            decimal dSucet = 0m;
            decimal dSuctyDPH = 0m;
            bool bMaDPH = false;

            foreach (object oUzol in a_elKoren.ChildNodes)
            {
                XmlElement elRiadok = oUzol as XmlElement;
                if (elRiadok == null || elRiadok.LocalName != a_sMenoRiadku || elRiadok.NamespaceURI != i_sNsCac)
                    continue;

                decimal d;
                XmlElement elSuma = m_Dieta(elRiadok, "LineExtensionAmount", i_sNsCbc);
                if (elSuma != null && m_Cislo(elSuma.InnerText, out d))
                    dSucet += d;

                XmlElement elDPH = m_TaxAmount(elRiadok);
                if (elDPH != null && m_Cislo(elDPH.InnerText, out d))
                {
                    dSuctyDPH += d;
                    bMaDPH = true;
                }
            }

            StringBuilder sb = new StringBuilder();

            XmlElement elLMT = m_Dieta(a_elKoren, "LegalMonetaryTotal", i_sNsCac);
            XmlElement elZaklad = m_Dieta(elLMT, "LineExtensionAmount", i_sNsCbc);
            decimal dZaklad;
            if (elZaklad != null && m_Cislo(elZaklad.InnerText, out dZaklad) && dZaklad != dSucet)
            {
                sb.Append("Zaklad: sucet riadkov ").Append(dSucet.ToString(CultureInfo.InvariantCulture)).Append(", v hlavicke ").Append(dZaklad.ToString(CultureInfo.InvariantCulture)).Append(". ");
            }

            XmlElement elTaxTotal = m_Dieta(a_elKoren, "TaxTotal", i_sNsCac);
            XmlElement elDanHlav = m_Dieta(elTaxTotal, "TaxAmount", i_sNsCbc);
            decimal dDanHlav;
            if (bMaDPH && elDanHlav != null && m_Cislo(elDanHlav.InnerText, out dDanHlav) && dDanHlav != dSuctyDPH)
            {
                sb.Append("DPH: sucet riadkov ").Append(dSuctyDPH.ToString(CultureInfo.InvariantCulture)).Append(", v hlavicke ").Append(dDanHlav.ToString(CultureInfo.InvariantCulture)).Append(". ");
            }

            return sb.ToString();
        }

        /// <summary>Kategoria dane riadku v tvare ID|Percent.</summary>
        private static string m_DanovaKategoria(XmlElement a_elRiadok)
        {
            XmlElement elPolozka = m_Dieta(a_elRiadok, "Item", i_sNsCac);
            if (elPolozka == null)
                return "(bez kategorie)";
            XmlElement elTax = m_Dieta(elPolozka, "ClassifiedTaxCategory", i_sNsCac);
            if (elTax == null)
                return "(bez kategorie)";
            XmlElement elId = m_Dieta(elTax, "ID", i_sNsCbc);
            XmlElement elProcent = m_Dieta(elTax, "Percent", i_sNsCbc);
            // Example: ID S and Percent 20 give "S|20"; a missing part leaves its side empty, as
            // in "S|".
            return (elId == null ? "" : elId.InnerText.Trim()) + "|" + (elProcent == null ? "" : elProcent.InnerText.Trim());
        }

        /// <summary>
        /// Porovna sucty zakladu a DPH za danove kategorie pred a po zluceni.
        /// Vrati popis prveho rozdielu alebo prazdny retazec.
        /// </summary>
        private static string m_PorovnajSucty(Dictionary<string, decimal[]> a_dicPred, Dictionary<string, decimal[]> a_dicPo)
        {
            // Comparison is exact on decimals; the second loop catches categories that exist only
            // after the merge.
            foreach (KeyValuePair<string, decimal[]> par in a_dicPred)
            {
                decimal[] arr;
                if (!a_dicPo.TryGetValue(par.Key, out arr))
                    return "Kategoria '" + par.Key + "' po zluceni chyba uplne.";
                if (par.Value[0] != arr[0])
                    return "Zaklad za kategoriu '" + par.Key + "': pred " + par.Value[0].ToString(CultureInfo.InvariantCulture) + ", po " + arr[0].ToString(CultureInfo.InvariantCulture) + ".";
                if (par.Value[1] != arr[1])
                    return "DPH za kategoriu '" + par.Key + "': pred " + par.Value[1].ToString(CultureInfo.InvariantCulture) + ", po " + arr[1].ToString(CultureInfo.InvariantCulture) + ".";
            }
            foreach (KeyValuePair<string, decimal[]> par in a_dicPo)
            {
                if (!a_dicPred.ContainsKey(par.Key))
                    return "Po zluceni pribudla kategoria '" + par.Key + "'.";
            }
            return "";
        }

        /// <summary>
        /// Membership in the sum list ignores case; an empty or null name is never a member, which
        /// keeps properties without a Name out of the sums.
        /// </summary>
        private bool m_JeVSucte(string a_sMeno)
        {
            if (string.IsNullOrEmpty(a_sMeno))
                return false;
            foreach (string sPolozka in _lstSucet)
            {
                if (string.Equals(a_sMeno, sPolozka, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        private bool m_JeVZozname(string a_sMeno)
        {
            if (string.IsNullOrEmpty(a_sMeno))
                return false;
            if (_lstZoznam == null)
                return false;
            foreach (string sPolozka in _lstZoznam)
            {
                if (string.Equals(a_sMeno, sPolozka, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the trimmed cbc:Name of a property, or an empty string when it is absent.
        /// </summary>
        private static string m_MenoVlastnosti(XmlElement a_el)
        {
            if (a_el == null)
                return "";
            XmlElement elMeno = m_Dieta(a_el, "Name", i_sNsCbc);
            if (elMeno != null)
                return elMeno.InnerText.Trim();
            return "";
        }

        /// <summary>
        /// Follows a path built by m_NajdiSucty, starting at a_el. Each step separated by U+0001
        /// names a child by namespace and local name, and a step containing U+0004 selects the
        /// child property whose Name matches ignoring case, then continues in its Value. Returns
        /// null as soon as a step is missing or malformed; among same-named siblings the first is
        /// taken.
        /// </summary>
        private XmlElement m_PodlaCesty(XmlElement a_el, string a_sCesta)
        {
            XmlElement elAktualny = a_el;
            string[] arrEtapy = a_sCesta.Split('\u0001');
            foreach (string sEtapa in arrEtapy)
            {
                if (sEtapa.Length == 0)
                    continue;

                string sCast = sEtapa;
                string sVlastnost = "";
                int iHash = sCast.IndexOf('\u0004');
                if (iHash >= 0)
                {
                    sVlastnost = sCast.Substring(iHash + 1);
                    sCast = sCast.Substring(0, iHash);
                }

                int iZarez = sCast.IndexOf('\u0002');
                if (iZarez < 0)
                    return null;

                string sNs = sCast.Substring(0, iZarez);
                string sMeno = sCast.Substring(iZarez + 1);

                if (sVlastnost.Length > 0)
                {
                    XmlElement elNajdena = null;
                    foreach (object oUzol in elAktualny.ChildNodes)
                    {
                        XmlElement elVlastnost = oUzol as XmlElement;
                        if (elVlastnost == null || elVlastnost.LocalName != sMeno || elVlastnost.NamespaceURI != sNs)
                            continue;
                        if (!string.Equals(m_MenoVlastnosti(elVlastnost), sVlastnost, StringComparison.OrdinalIgnoreCase))
                            continue;
                        elNajdena = elVlastnost;
                        break;
                    }
                    if (elNajdena == null)
                        return null;

                    elAktualny = m_Dieta(elNajdena, "Value", i_sNsCbc);
                    if (elAktualny == null)
                        return null;
                    continue;
                }

                elAktualny = m_Dieta(elAktualny, sMeno, sNs);
                if (elAktualny == null)
                    return null;
            }
            return elAktualny;
        }

        /// <summary>
        /// Removes AllowanceCharge elements directly under the line and directly under its Price.
        /// The candidates are gathered first, and removed only after the loops over ChildNodes have
        /// finished.
        /// </summary>
        private void m_ZahodZlavy(XmlElement a_elRiadok)
        {
            List<XmlElement> lstKandidati = new List<XmlElement>();

            foreach (object oUzol in a_elRiadok.ChildNodes)
            {
                XmlElement elPrvok = oUzol as XmlElement;
                if (elPrvok != null && elPrvok.LocalName == "AllowanceCharge" && elPrvok.NamespaceURI == i_sNsCac)
                    lstKandidati.Add(elPrvok);
            }
            XmlElement elPrice = m_Dieta(a_elRiadok, "Price", i_sNsCac);
            if (elPrice != null)
            {
                foreach (object oUzol in elPrice.ChildNodes)
                {
                    XmlElement elPrvok = oUzol as XmlElement;
                    if (elPrvok != null && elPrvok.LocalName == "AllowanceCharge" && elPrvok.NamespaceURI == i_sNsCac)
                        lstKandidati.Add(elPrvok);
                }
            }

            foreach (XmlElement elKandidat in lstKandidati)
            {
                m_Odstran(elKandidat);
            }
        }

        /// <summary>
        /// Returns the first direct child with the given local name and namespace URI, or null when
        /// the parent is null or nothing matches, which lets callers chain lookups without checks.
        /// </summary>
        private static XmlElement m_Dieta(XmlElement a_el, string a_sMeno, string a_sNs)
        {
            if (a_el == null)
                return null;
            foreach (object oUzol in a_el.ChildNodes)
            {
                XmlElement elPrvok = oUzol as XmlElement;
                if (elPrvok != null && elPrvok.LocalName == a_sMeno && elPrvok.NamespaceURI == a_sNs)
                    return elPrvok;
            }
            return null;
        }

        private static XmlElement m_Cena(XmlElement a_elRiadok)
        {
            XmlElement elPrice = m_Dieta(a_elRiadok, "Price", i_sNsCac);
            if (elPrice != null)
                return m_Dieta(elPrice, "PriceAmount", i_sNsCbc);
            return null;
        }

        private static XmlElement m_TaxAmount(XmlElement a_elRiadok)
        {
            XmlElement elTax = m_Dieta(a_elRiadok, "TaxTotal", i_sNsCac);
            if (elTax != null)
                return m_Dieta(elTax, "TaxAmount", i_sNsCbc);
            return null;
        }

        private static void m_Nastav(XmlElement a_el, string a_sHodnota)
        {
            if (a_el != null)
                a_el.InnerText = a_sHodnota;
        }

        /// <summary>
        /// Removes the element together with the whitespace node right before it, so merged
        /// documents keep no blank lines; only XmlNodeType.Whitespace is removed.
        /// </summary>
        private static void m_Odstran(XmlElement a_el)
        {
            XmlNode ndRodic = a_el.ParentNode;
            if (ndRodic == null)
                return;
            XmlNode elMedzera = a_el.PreviousSibling;
            ndRodic.RemoveChild(a_el);
            if (elMedzera != null && elMedzera.NodeType == XmlNodeType.Whitespace)
                ndRodic.RemoveChild(elMedzera);
        }

        // Cislo z XML vzdy s desatinnou bodkou, nezavisle od nastavenia systemu.
        private static bool m_Cislo(string a_s, out decimal a_d)
        {
            // NumberStyles.Float allows a sign, a decimal point and an exponent but no thousands
            // separator, so "1.5" parses and "1,5" fails.
            return decimal.TryParse((a_s ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out a_d);
        }

        // Pocet desatinnych miest hodnoty v texte.
        private static int m_Desatin(string a_s)
        {
            // Counts the characters after the first dot: "12.500" gives 3 and "12" gives 0.
            // Trailing zeros count, so the written totals keep the input precision.
            string sText = (a_s ?? "").Trim();
            int iBodu = sText.IndexOf('.');
            if (iBodu < 0)
                return 0;
            int iDes = sText.Length - iBodu - 1;
            return iDes < 0 ? 0 : iDes;
        }

        /// <summary>
        /// Returns fixed-point text with the decimals clamped to 0..6; for example, 3.75 with 3
        /// decimals gives "3.750".
        /// </summary>
        private static string m_Format(decimal a_d, int a_iDesatin)
        {
            if (a_iDesatin < 0) a_iDesatin = 0;
            if (a_iDesatin > 6) a_iDesatin = 6;
            return a_d.ToString("F" + a_iDesatin.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Shortens text for warnings to 40 characters plus an ellipsis.
        /// </summary>
        private static string m_Skrat(string a_s)
        {
            string sText = (a_s ?? "").Trim();
            if (sText.Length > 40)
                return sText.Substring(0, 40) + "…";
            return sText;
        }

        /// <summary>
        /// Parsed data of one line. p_Cena is amount / quantity at 4 decimals, p_CenaDokl is the
        /// document PriceAmount and is valid only when p_MaCenuDokl is true, and p_Kluc is null for
        /// lines that must stay alone.
        /// </summary>
        private class Riadok
        {
            public XmlElement p_El;
            public decimal p_Mnozstvo;
            public decimal p_Suma;
            public decimal p_Cena;
            public decimal p_CenaDokl;
            public bool p_MaCenuDokl;
            public string p_Kluc;
            public int p_DesatinMnoz;
            public int p_DesatinCena;
        }

        /// <summary>
        /// Holds the collected values of one listed property in first-seen order; p_Vzor is the
        /// element cloned onto a first line that lacks the property.
        /// </summary>
        private class Zoznam
        {
            public Zoznam()
            {
                p_Hodnoty = new List<string>();
            }

            public List<string> p_Hodnoty { get; private set; }

            public XmlElement p_Vzor { get; set; }
        }
    }
}
