/*
 * Holds a fixed set of PEPPOL element paths marked as required and answers whether a given path is
 * among them. Paths are stored relative to the document root, without the Invoice or CreditNote
 * prefix and without occurrence indexes. An incoming path is normalised the same way before the
 * lookup. Invoice-only and credit-note-only paths share one set, so a path such as
 * "cac:InvoiceLine/cbc:ID" counts as required whatever the document type.
 */
using System;
using System.Collections.Generic;

namespace CALLAZA.EFAKTURY.Mapper
{
    /// <summary>
    /// Zoznam PEPPOL elementov oznacenych ako povinne pre fakturu aj dobropis.
    /// </summary>
    internal static class PeppolPovinne
    {
        /// <summary>
        /// Built once, when the class is first used.
        /// </summary>
        private static readonly HashSet<String> _set = m_Build();

        /// <summary>True, ak je cesta XML elementu oznacena ako povinna v zozname.</summary>
        public static bool m_Je(string a_sCesta)
        {
            if (String.IsNullOrEmpty(a_sCesta)) { return false; }
            // The lookup is ordinal, so element names must match in case.
            return _set.Contains(m_Normalizuj(a_sCesta));
        }

        /// <summary>Pocet celkovo oznacenych elementov.</summary>
        public static int p_Pocet { get { return _set.Count; } }

        /// <summary>Odstrani indexy [n] a predponu „Invoice/“/„CreditNote/“, nech
        /// „Invoice/cac:InvoiceLine/cbc:ID“ a „cac:InvoiceLine/cbc:ID“ zhodne dajú.</summary>
        private static string m_Normalizuj(string a_sCesta)
        {
            // Backslashes become slashes, and leading and trailing slashes are removed; for
            // example, "/Invoice\cac:TaxTotal[1]/cbc:TaxAmount/" becomes
            // "Invoice/cac:TaxTotal[1]/cbc:TaxAmount".
            string p = a_sCesta.Trim().Replace('\\', '/').Trim('/');
            while (true)
            {
                // Bracket pairs are removed one at a time from the left; an opening bracket with
                // no closing one after it ends the loop, and the rest of the path stays as it is.
                int nOt = p.IndexOf('[');
                if (nOt < 0) { break; }
                int nZa = p.IndexOf(']', nOt);
                if (nZa < 0) { break; }
                p = p.Substring(0, nOt) + p.Substring(nZa + 1);
            }
            // Each prefix is checked once in order, so only one leading root name is removed, and
            // a bare "Invoice" without a slash stays unchanged.
            foreach (string sK in new string[] { "Invoice/", "CreditNote/" })
            {
                if (p.StartsWith(sK, StringComparison.Ordinal)) { p = p.Substring(sK.Length); }
            }
            return p;
        }

        private static HashSet<String> m_Build()
        {
            // The set holds 34 distinct paths under ordinal comparison.
            HashSet<String> h = new HashSet<String>(StringComparer.Ordinal);
            // povinne pre fakturu aj dobropis:
            foreach (string p in new String[] {
                "cbc:CustomizationID",
                "cbc:ProfileID",
                "cbc:ID",
                "cbc:IssueDate",
                "cbc:InvoiceTypeCode",
                "cbc:DocumentCurrencyCode",
                "cac:AccountingSupplierParty/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName",
                "cac:AccountingSupplierParty/cac:Party/cac:PostalAddress/cac:Country/cbc:IdentificationCode",
                "cac:AccountingCustomerParty/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName",
                "cac:AccountingCustomerParty/cac:Party/cac:PostalAddress/cac:Country/cbc:IdentificationCode",
                "cac:LegalMonetaryTotal/cbc:LineExtensionAmount",
                "cac:LegalMonetaryTotal/cbc:TaxExclusiveAmount",
                "cac:LegalMonetaryTotal/cbc:TaxInclusiveAmount",
                "cac:LegalMonetaryTotal/cbc:PayableAmount",
                "cac:TaxTotal/cbc:TaxAmount",
                "cac:TaxTotal/cac:TaxSubtotal/cbc:TaxableAmount",
                "cac:TaxTotal/cac:TaxSubtotal/cbc:TaxAmount",
                "cac:TaxTotal/cac:TaxSubtotal/cac:TaxCategory/cbc:ID",
                "cac:TaxTotal/cac:TaxSubtotal/cac:TaxCategory/cac:TaxScheme/cbc:ID",
                "cac:InvoiceLine/cbc:ID",
                "cac:InvoiceLine/cbc:InvoicedQuantity",
                "cac:InvoiceLine/cbc:LineExtensionAmount",
                "cac:InvoiceLine/cac:Item/cbc:Name",
                "cac:InvoiceLine/cac:Price/cbc:PriceAmount",
                "cac:InvoiceLine/cac:Item/cac:ClassifiedTaxCategory/cbc:ID",
                "cac:InvoiceLine/cac:Item/cac:ClassifiedTaxCategory/cac:TaxScheme/cbc:ID",
                "cbc:CreditNoteTypeCode",
                "cac:CreditNoteLine/cbc:ID",
                "cac:CreditNoteLine/cbc:CreditedQuantity",
                "cac:CreditNoteLine/cbc:LineExtensionAmount",
                "cac:CreditNoteLine/cac:Item/cbc:Name",
                "cac:CreditNoteLine/cac:Price/cbc:PriceAmount",
                "cac:CreditNoteLine/cac:Item/cac:ClassifiedTaxCategory/cbc:ID",
                "cac:CreditNoteLine/cac:Item/cac:ClassifiedTaxCategory/cac:TaxScheme/cbc:ID" })
            {
                h.Add(p);
            }
            return h;
        }
    }
}
