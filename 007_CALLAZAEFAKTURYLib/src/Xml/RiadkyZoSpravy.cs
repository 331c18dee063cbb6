/*
 * Reads a received UBL Invoice or CreditNote, either as the root or nested inside an envelope,
 * into line records and a document total. m_Doklad parses the XML once per public call and finds
 * the document element. m_Rozober then walks that element's direct line children and reads each
 * field through m_Cesta and m_Text by local name. It flags negative invoice lines as advance
 * deductions through m_JeOdpocetZalohy. m_SumaSDph reuses m_Doklad and takes the tax-inclusive
 * amount, falling back to the payable amount.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>
    /// Riadky a suma prijatej UBL spravy (Invoice alebo CreditNote).
    /// Elementy sa hladaju podla lokalneho mena, takze nezalezi na prefixoch;
    /// doklad moze byt aj vnoreny v obalke (napr. SBDH).
    /// </summary>
    public static class RiadkyZoSpravy
    {
        // Slova, podla ktorych sa zaporny riadok bez odkazu berie ako odpocet zalohy (bez diakritiky).
        private static readonly string[] i_asZaloha = { "zaloh", "preddav", "advance", "prepay", "prepaid" };

        /// <summary>
        /// Riadky dokladu v poradi zo spravy. Neplatne alebo prazdne XML da prazdny zoznam.
        /// </summary>
        public static IList<RiadokZoSpravy> m_Rozober(string a_sXml)
        {
            List<RiadokZoSpravy> lst = new List<RiadokZoSpravy>();
            XmlElement oDoklad = m_Doklad(a_sXml);
            if (oDoklad == null)
            {
                return lst;
            }

            // A CreditNote uses CreditNoteLine and CreditedQuantity; any other document element
            // found by m_Doklad (Invoice) uses InvoiceLine and InvoicedQuantity.
            bool bDobropis = oDoklad.LocalName == "CreditNote";
            string sRiadok = bDobropis ? "CreditNoteLine" : "InvoiceLine";
            string sMnoz = bDobropis ? "CreditedQuantity" : "InvoicedQuantity";

            int iPoradie = 0;
            // Only direct children are scanned, so line elements nested deeper are not read.
            foreach (XmlNode oUzol in oDoklad.ChildNodes)
            {
                XmlElement r = oUzol as XmlElement;
                if (r == null || r.LocalName != sRiadok)
                {
                    continue;
                }

                RiadokZoSpravy o = new RiadokZoSpravy();
                // Poradie je ako LineNum - od nuly.
                o.p_Poradie = iPoradie++;
                o.p_XmlId = m_Text(r, "ID");
                o.p_KodDodavatela = m_Text(r, "Item", "SellersItemIdentification", "ID");
                o.p_KodNas = m_Text(r, "Item", "BuyersItemIdentification", "ID");
                o.p_Ean = m_Text(r, "Item", "StandardItemIdentification", "ID");
                o.p_Popis = m_Text(r, "Item", "Name");
                o.p_PopisDlhy = m_Text(r, "Item", "Description");
                o.p_Mnozstvo = m_Text(r, sMnoz);
                XmlElement oMnoz = m_Cesta(r, sMnoz);
                // GetAttribute gives "" when unitCode is absent, so a missing quantity element or
                // attribute both end as an empty unit.
                o.p_MjDodavatela = oMnoz == null ? "" : oMnoz.GetAttribute("unitCode").Trim();
                o.p_Cena = m_Text(r, "Price", "PriceAmount");
                o.p_Suma = m_Text(r, "LineExtensionAmount");
                o.p_DphPercento = m_Text(r, "Item", "ClassifiedTaxCategory", "Percent");
                o.p_DphKategoria = m_Text(r, "Item", "ClassifiedTaxCategory", "ID");

                // Credit notes are never flagged, even with negative lines.
                if (!bDobropis && m_JeOdpocetZalohy(r, o))
                {
                    o.p_Zaloha = "Z";
                    // The billing reference is taken first; the plain DocumentReference ID is used
                    // only when it is empty.
                    o.p_ZalCislo = m_Prve(m_Text(r, "BillingReference", "InvoiceDocumentReference", "ID"),
                                          m_Text(r, "DocumentReference", "ID"));
                }
                lst.Add(o);
            }
            return lst;
        }

        /// <summary>
        /// Suma dokladu s DPH (TaxInclusiveAmount), bez nej suma k uhrade (PayableAmount);
        /// text tak, ako je v sprave. Nic z toho = prazdny retazec.
        /// </summary>
        public static string m_SumaSDph(string a_sXml)
        {
            XmlElement oDoklad = m_Doklad(a_sXml);
            if (oDoklad == null)
            {
                return "";
            }
            return m_Prve(m_Text(oDoklad, "LegalMonetaryTotal", "TaxInclusiveAmount"),
                          m_Text(oDoklad, "LegalMonetaryTotal", "PayableAmount"));
        }

        /// <summary>
        /// Odpocet zalohy: zaporna suma riadku a k tomu odkaz na doklad v riadku
        /// alebo slovo zaloha / preddavok v nazve ci popise.
        /// </summary>
        private static bool m_JeOdpocetZalohy(XmlElement a_r, RiadokZoSpravy a_o)
        {
            decimal d;
            // An empty or non-numeric sum fails the parse and returns false, as does zero or a
            // positive amount; "-150.00" parses as negative and goes on.
            if (!decimal.TryParse(a_o.p_Suma, NumberStyles.Number, CultureInfo.InvariantCulture, out d) || d >= 0m)
            {
                return false;
            }
            // Any reference in the line is enough, whatever the name says.
            if (m_Text(a_r, "BillingReference", "InvoiceDocumentReference", "ID").Length > 0
                || m_Text(a_r, "DocumentReference", "ID").Length > 0)
            {
                return true;
            }
            // Name and Description are joined, stripped of diacritics and lowercased, so "Záloha"
            // becomes "zaloha" and matches "zaloh".
            string sText = m_BezDiakritiky(a_o.p_Popis + " " + a_o.p_PopisDlhy).ToLowerInvariant();
            foreach (string s in i_asZaloha)
            {
                if (sText.IndexOf(s, StringComparison.Ordinal) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Element dokladu (Invoice / CreditNote) - koren alebo prvy vnoreny; inak null.</summary>
        private static XmlElement m_Doklad(string a_sXml)
        {
            // Null, empty or whitespace-only input returns null before any parsing.
            if (string.IsNullOrEmpty(a_sXml) || a_sXml.Trim().Length == 0)
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            // With no resolver, nothing external referenced by the document is fetched while
            // loading.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(a_sXml);
            }
            catch (XmlException)
            {
                // Malformed XML gives null, which the callers turn into an empty list or "".
                return null;
            }
            XmlElement oKoren = doc.DocumentElement;
            if (oKoren == null)
            {
                return null;
            }
            if (oKoren.LocalName == "Invoice" || oKoren.LocalName == "CreditNote")
            {
                return oKoren;
            }
            // GetElementsByTagName("*") yields descendants in document order, so the first Invoice
            // or CreditNote at any depth wins.
            foreach (XmlNode n in oKoren.GetElementsByTagName("*"))
            {
                XmlElement e = n as XmlElement;
                if (e != null && (e.LocalName == "Invoice" || e.LocalName == "CreditNote"))
                {
                    return e;
                }
            }
            return null;
        }

        /// <summary>Prvy element po ceste lokalnych mien (len priame deti); null, ked chyba.</summary>
        private static XmlElement m_Cesta(XmlElement a_el, params string[] a_asCesta)
        {
            XmlElement el = a_el;
            foreach (string sMeno in a_asCesta)
            {
                XmlElement nasl = null;
                // The first child with the name is taken; later siblings with the same name are
                // ignored.
                foreach (XmlNode n in el.ChildNodes)
                {
                    XmlElement e = n as XmlElement;
                    if (e != null && e.LocalName == sMeno)
                    {
                        nasl = e;
                        break;
                    }
                }
                if (nasl == null)
                {
                    return null;
                }
                el = nasl;
            }
            return el;
        }

        /// <summary>
        /// Missing path gives "". InnerText joins all descendant text, and the result is trimmed.
        /// </summary>
        private static string m_Text(XmlElement a_el, params string[] a_asCesta)
        {
            XmlElement e = m_Cesta(a_el, a_asCesta);
            return e == null ? "" : (e.InnerText ?? "").Trim();
        }

        /// <summary>
        /// Returns the first value unless it is null or empty; a null second value becomes "".
        /// </summary>
        private static string m_Prve(string a_s1, string a_s2)
        {
            return string.IsNullOrEmpty(a_s1) ? (a_s2 ?? "") : a_s1;
        }

        private static string m_BezDiakritiky(string a_s)
        {
            // FormD splits an accented letter into its base letter plus a combining mark, and the
            // marks are then dropped, so "č" becomes "c".
            string s = (a_s ?? "").Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
