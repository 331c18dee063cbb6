/*
 * Maps each UBL parent element name to the ordered array of child names allowed under it, so a
 * caller can learn where a child must sit among its siblings. The static dictionary is built once,
 * when the class's static fields are initialized: m_Build first calls m_BuildZoSchemy to fill the
 * broad table, then overwrites eleven keys with its own arrays. m_IndexOf reduces a slash path to
 * its last step and scans that key's array for the child, returning a zero-based position or -1.
 * m_Knows and m_Deti take a bare parent name instead. Every lookup reads the same shared arrays,
 * and nothing writes to the dictionary after construction.
 */
using System;
using System.Collections.Generic;
using CALLAZA.EFAKTURY.Lib.Xml;

namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>
    /// Lookup of the schema-prescribed child order for UBL parent elements. Every entry is keyed by
    /// the parent's prefixed name ("cac:Party") or, for the two document roots, by the bare name
    /// ("Invoice", "CreditNote"). Positions are zero-based indexes into the stored array, so a
    /// lower index means the child must come earlier.
    /// </summary>
    public class UblSequence : ISequenceProvider
    {
        // === Parent string -> ordered child QNames ===
        private static readonly Dictionary<string, string[]> _dic = m_Build();

        /// <summary>
        /// Returns the zero-based position of a child within its parent's sequence, or -1 when the
        /// position cannot be found. For example, with parent "Invoice" and element "cbc:ID" the
        /// result is 5, because five entries come first: UBLExtensions, UBLVersionID,
        /// CustomizationID, ProfileID and ProfileExecutionID.
        /// </summary>
        public int m_IndexOf(string a_sParentPath, string a_sElementName)
        {
            // A null or empty parent or child gives -1 instead of an exception, so callers can
            // pass raw values they have not checked.
            if (string.IsNullOrEmpty(a_sParentPath) || string.IsNullOrEmpty(a_sElementName))
                return -1;

            // Only the last step of a slash path is used as the key. So
            // "/Invoice/cac:AccountingSupplierParty/cac:Party" looks up "cac:Party" and gets the
            // same order that cac:Party has under any other parent.
            string sKey = a_sParentPath;
            // A path that ends in '/' leaves an empty key here. No entry has an empty key, so such
            // a path always gives -1.
            int iSposled = sKey.LastIndexOf('/');
            // With no slash, LastIndexOf gives -1 and the key stays whole, so "cac:Party" and
            // "/Invoice/cac:AccountingSupplierParty/cac:Party" reach the same entry. For
            // "/Invoice" the slash is at 0 and the key becomes "Invoice".
            if (iSposled >= 0) sKey = sKey.Substring(iSposled + 1);

            // Receives the dictionary's own array, not a copy. The loop below reads it in place,
            // so a change a caller made through m_Deti shows up here.
            string[] a_aPoradie;
            // The key must match exactly in case and prefix, since the dictionary uses ordinal
            // comparison. A parent written as "Party" or "CAC:Party" is not found and gives -1.
            if (!_dic.TryGetValue(sKey, out a_aPoradie)) return -1;
            // A plain linear scan is used. The longest sequences have around a hundred entries, so
            // a per-parent index dictionary is not needed.
            for (int i = 0; i < a_aPoradie.Length; i++)
                if (string.Equals(a_aPoradie[i], a_sElementName, StringComparison.Ordinal))
                    return i;
            // A known parent with an unknown child also gives -1. Callers cannot tell this apart
            // from an unknown parent without also calling m_Knows.
            return -1;
        }

        /// <summary>
        /// Takes a bare parent name, not a path, because no text is stripped before '/' here the
        /// way m_IndexOf does. "cac:Party" is known, while "/Invoice/cac:Party" is not.
        /// </summary>
        public bool m_Knows(string a_sParentName)
        {
            // The emptiness test runs first and short-circuits, so ContainsKey never receives
            // null, which Dictionary would reject with ArgumentNullException. "Invoice" and
            // "cac:Item" return true, while "invoice", "Item" and " cac:Item" return false,
            // because the comparison is ordinal and nothing is trimmed or prefixed.
            return !string.IsNullOrEmpty(a_sParentName) && _dic.ContainsKey(a_sParentName);
        }

        /// <summary>
        /// Returns the dictionary's live key collection, not a snapshot. It reflects exactly the
        /// entries left after m_Build has finished overwriting.
        /// </summary>
        public static IEnumerable<string> m_Rodicia()
        {
            // Yields the names exactly as stored, prefixes included, such as "Invoice" and
            // "cac:Party", so each one can be passed straight to m_Knows or m_Deti. A key assigned
            // in both build methods appears only once.
            return _dic.Keys;
        }

        /// <summary>
        /// Returns the children of one parent in schema order. An empty array comes back for null,
        /// empty or unknown names, so callers can iterate without a null check.
        /// </summary>
        public static string[] m_Deti(string a_sParentName)
        {
            // A new zero-length array is created on every such call, so writing into it affects
            // nothing shared.
            if (string.IsNullOrEmpty(a_sParentName)) return new string[0];
            // Out variable for TryGetValue. It is left null on a miss, which is why the miss
            // branch below returns a fresh empty array instead of this variable.
            string[] _Vysledok;
            // No path is trimmed here, unlike in m_IndexOf. "/Invoice/cac:Party" misses and yields
            // the empty array, while "cac:Party" yields nineteen names.
            if (!_dic.TryGetValue(a_sParentName, out _Vysledok))
                return new string[0];
            // Hands out the stored array itself, not a copy. Any element a caller writes into it
            // changes the order seen by every later m_IndexOf and m_Deti call for that parent.
            return _Vysledok;
        }

        // === Build ===
        private static Dictionary<string, string[]> m_Build()
        {
            // Keys are compared ordinally, so matching depends on exact case and prefix spelling.
            Dictionary<string, string[]> d = new Dictionary<string, string[]>(StringComparer.Ordinal);

            // The full table goes in first. The assignments that follow replace some of its
            // entries, because the indexer overwrites an existing key instead of throwing the way
            // Add would. Moving this call after them would let the full table's versions win
            // instead.
            m_BuildZoSchemy(d);

            // Replaces the "Invoice" entry written by m_BuildZoSchemy. The one assigned here is
            // the one used.
            d["Invoice"] = new string[] {
                "ext:UBLExtensions","cbc:UBLVersionID","cbc:CustomizationID","cbc:ProfileID","cbc:ProfileExecutionID","cbc:ID","cbc:CopyIndicator","cbc:UUID",
                "cbc:IssueDate","cbc:IssueTime","cbc:DueDate","cbc:InvoiceTypeCode","cbc:Note","cbc:TaxPointDate","cbc:DocumentCurrencyCode","cbc:TaxCurrencyCode",
                "cbc:PricingCurrencyCode","cbc:PaymentCurrencyCode","cbc:PaymentAlternativeCurrencyCode","cbc:AccountingCostCode","cbc:AccountingCost","cbc:LineCountNumeric",
                "cbc:BuyerReference","cac:InvoicePeriod","cac:OrderReference","cac:BillingReference","cac:DespatchDocumentReference","cac:ReceiptDocumentReference",
                "cac:StatementDocumentReference","cac:OriginatorDocumentReference","cac:ContractDocumentReference","cac:AdditionalDocumentReference","cac:ProjectReference",
                "cac:Signature","cac:AccountingSupplierParty","cac:AccountingCustomerParty","cac:PayeeParty","cac:BuyerCustomerParty","cac:SellerSupplierParty","cac:TaxRepresentativeParty",
                "cac:Delivery","cac:DeliveryTerms","cac:PaymentMeans","cac:PaymentTerms","cac:PrepaidPayment","cac:AllowanceCharge","cac:TaxExchangeRate","cac:PricingExchangeRate",
                "cac:PaymentExchangeRate","cac:PaymentAlternativeExchangeRate","cac:TaxTotal","cac:WithholdingTaxTotal","cac:LegalMonetaryTotal","cac:InvoiceLine"
            };
            // Replaces the "CreditNote" entry from m_BuildZoSchemy, and the two orders differ.
            // This one has cac:StatementDocumentReference, cac:OriginatorDocumentReference and
            // cac:ProjectReference after cac:AdditionalDocumentReference. It places
            // cac:AllowanceCharge after the exchange rates and includes cac:WithholdingTaxTotal.
            // Because this assignment runs last, these positions are what m_IndexOf reports for a
            // CreditNote.
            d["CreditNote"] = new string[] {
                "ext:UBLExtensions","cbc:UBLVersionID","cbc:CustomizationID","cbc:ProfileID","cbc:ProfileExecutionID","cbc:ID","cbc:CopyIndicator","cbc:UUID",
                "cbc:IssueDate","cbc:IssueTime","cbc:DueDate","cbc:TaxPointDate","cbc:CreditNoteTypeCode","cbc:Note","cbc:DocumentCurrencyCode","cbc:TaxCurrencyCode",
                "cbc:PricingCurrencyCode","cbc:PaymentCurrencyCode","cbc:PaymentAlternativeCurrencyCode","cbc:AccountingCostCode","cbc:AccountingCost","cbc:LineCountNumeric",
                "cbc:BuyerReference","cac:InvoicePeriod","cac:DiscrepancyResponse","cac:OrderReference","cac:BillingReference","cac:DespatchDocumentReference",
                "cac:ReceiptDocumentReference","cac:ContractDocumentReference","cac:AdditionalDocumentReference","cac:StatementDocumentReference","cac:OriginatorDocumentReference",
                "cac:ProjectReference","cac:Signature","cac:AccountingSupplierParty","cac:AccountingCustomerParty","cac:PayeeParty","cac:BuyerCustomerParty","cac:SellerSupplierParty",
                "cac:TaxRepresentativeParty","cac:Delivery","cac:DeliveryTerms","cac:PaymentMeans","cac:PaymentTerms","cac:TaxExchangeRate",
                "cac:PricingExchangeRate","cac:PaymentExchangeRate","cac:PaymentAlternativeExchangeRate","cac:AllowanceCharge","cac:TaxTotal","cac:WithholdingTaxTotal","cac:LegalMonetaryTotal",
                "cac:CreditNoteLine"
            };

            // The assignments from here to the end of the method each replace an entry already
            // written by m_BuildZoSchemy. Only the last value written for a key survives.
            d["cac:AdditionalDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode",
                "cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription","cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Two children: cbc:EmbeddedDocumentBinaryObject at 0 and cac:ExternalReference at 1,
            // so an embedded object must come before an external reference.
            // cac:DigitalSignatureAttachment holds the same two names in a separate array.
            d["cac:Attachment"] = new string[] { "cbc:EmbeddedDocumentBinaryObject","cac:ExternalReference" };
            // Nine children. For parent "cac:OrderReference", "cbc:SalesOrderID" gives 1 and
            // "cac:DocumentReference" gives 8. cac:OrderLineReference lists cac:OrderReference as
            // its last child, so an order reference nested in a line resolves through this same
            // entry.
            d["cac:OrderReference"] = new string[] {
                "cbc:ID","cbc:SalesOrderID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:CustomerReference","cbc:OrderTypeCode","cac:DocumentReference"
            };
            // Nineteen children, from cbc:MarkCareIndicator at 0 to cac:FinancialAccount at 18.
            // cac:PostalAddress is 9 and cac:PartyLegalEntity is 12. Most ...Party keys in
            // m_BuildZoSchemy hold a separate array with these same names, called the party layout
            // below. Because m_IndexOf keys on the last path step, this array governs every
            // cac:Party element, whatever wraps it.
            d["cac:Party"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Twenty-seven children, the same names and order as cac:Address and every other
            // address key, called the address layout below. cbc:StreetName is 6, cbc:CityName 17,
            // cbc:PostalZone 18 and cac:Country 25, so the country must follow the city and postal
            // zone.
            d["cac:PostalAddress"] = new string[] {
                "cbc:ID","cbc:AddressTypeCode","cbc:AddressFormatCode","cbc:Postbox","cbc:Floor","cbc:Room","cbc:StreetName","cbc:AdditionalStreetName","cbc:BlockName","cbc:BuildingName",
                "cbc:BuildingNumber","cbc:InhouseMail","cbc:Department","cbc:MarkAttention","cbc:MarkCare","cbc:PlotIdentification","cbc:CitySubdivisionName","cbc:CityName","cbc:PostalZone",
                "cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:Region","cbc:District","cbc:TimezoneOffset","cac:AddressLine","cac:Country","cac:LocationCoordinate"
            };
            // Replaces the full-table entry for cac:PartyLegalEntity. This version lists
            // "cbc:CorporationStockAmount" at index 8, where the full table lists
            // "cbc:CorporateStockAmount". After this assignment, only "cbc:CorporationStockAmount"
            // resolves at that position, and the other spelling gives -1.
            d["cac:PartyLegalEntity"] = new string[] {
                "cbc:RegistrationName","cbc:CompanyID","cbc:RegistrationDate","cbc:RegistrationExpirationDate","cbc:CompanyLegalFormCode","cbc:CompanyLegalForm","cbc:SoleProprietorshipIndicator",
                "cbc:CompanyLiquidationStatusCode","cbc:CorporationStockAmount","cbc:FullyPaidSharesIndicator","cac:RegistrationAddress","cac:CorporateRegistrationScheme","cac:HeadOfficeParty",
                "cac:ShareholderParty"
            };
            // Thirteen children. cbc:PaymentMeansCode is 1 and cbc:PaymentID is 6.
            // cac:CardAccount, cac:PayerFinancialAccount, cac:PayeeFinancialAccount and
            // cac:CreditAccount fill 7 through 10 in that order, and cac:TradeFinancing is last at
            // 12.
            d["cac:PaymentMeans"] = new string[] {
                "cbc:ID","cbc:PaymentMeansCode","cbc:PaymentDueDate","cbc:PaymentChannelCode","cbc:InstructionID","cbc:InstructionNote","cbc:PaymentID","cac:CardAccount",
                "cac:PayerFinancialAccount","cac:PayeeFinancialAccount","cac:CreditAccount","cac:PaymentMandate","cac:TradeFinancing"
            };
            // Replaces the full-table cac:InvoiceLine entry. cac:SubInvoiceLine is itself a key
            // with the same layout, so nested lines resolve their children the same way.
            d["cac:InvoiceLine"] = new string[] {
                "cbc:ID","cbc:UUID","cbc:Note","cbc:InvoicedQuantity","cbc:LineExtensionAmount","cbc:TaxPointDate","cbc:AccountingCostCode","cbc:AccountingCost","cbc:PaymentPurposeCode",
                "cbc:FreeOfChargeIndicator","cac:InvoicePeriod","cac:OrderLineReference","cac:DespatchLineReference","cac:ReceiptLineReference","cac:BillingReference","cac:DocumentReference",
                "cac:PricingReference","cac:OriginatorParty","cac:Delivery","cac:PaymentTerms","cac:AllowanceCharge","cac:TaxTotal","cac:WithholdingTaxTotal","cac:Item","cac:Price","cac:DeliveryTerms",
                "cac:SubInvoiceLine","cac:ItemPriceExtension"
            };
            // Thirty children. cbc:Description is 0 and cbc:Name is 4, so a description must
            // precede the name. cac:SellersItemIdentification is 11, cac:ClassifiedTaxCategory 22
            // and cac:AdditionalItemProperty 23. Items under invoice lines, credit note lines,
            // goods items and despatch lines all resolve through this entry.
            d["cac:Item"] = new string[] {
                "cbc:Description","cbc:PackQuantity","cbc:PackSizeNumeric","cbc:CatalogueIndicator","cbc:Name","cbc:HazardousRiskIndicator","cbc:AdditionalInformation","cbc:Keyword","cbc:BrandName",
                "cbc:ModelName","cac:BuyersItemIdentification","cac:SellersItemIdentification","cac:ManufacturersItemIdentification","cac:StandardItemIdentification","cac:CatalogueItemIdentification",
                "cac:AdditionalItemIdentification","cac:CatalogueDocumentReference","cac:ItemSpecificationDocumentReference","cac:OriginCountry","cac:CommodityClassification","cac:TransactionConditions",
                "cac:HazardousItem","cac:ClassifiedTaxCategory","cac:AdditionalItemProperty","cac:ManufacturerParty","cac:InformationContentProviderParty","cac:OriginAddress","cac:ItemInstance",
                "cac:Certificate","cac:Dimension"
            };
            // By this point every key holds its final value. Nothing in the class writes to the
            // dictionary after this returns.
            return d;
        }

        /// <summary>
        /// Fills the dictionary with one entry per parent element, in roughly alphabetical key
        /// order. Several keys are assigned here and again in m_Build, and the later assignment in
        /// m_Build wins. Many parents share an identical child list, such as every "...Party",
        /// "...Address", "...TransportEvent" and "...DocumentReference" key. Each gets its own
        /// array, so changing one does not change the others.
        /// </summary>
        private static void m_BuildZoSchemy(Dictionary<string, string[]> d)
        {
            // First use of the transport-event layout: twelve children shared by every
            // ...TransportEvent key, each with its own array. cbc:OccurrenceDate is 1,
            // cac:Location 9 and cac:Period 11. A bare "Location" without the cac: prefix gives
            // -1. This key is index 35 in the shipment-stage layout.
            d["cac:AcceptanceTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Contact layout of seven children, shared by cac:Contact, cac:BuyerContact,
            // cac:SellerContact and the other contact keys. cbc:Telephone is 2 and
            // cbc:ElectronicMail is 4, so a phone number must come before the e-mail address.
            d["cac:AccountingContact"] = new string[] { "cbc:ID","cbc:Name","cbc:Telephone","cbc:Telefax","cbc:ElectronicMail","cbc:Note","cac:OtherCommunication" };
            // Customer-party layout: cbc:CustomerAssignedAccountID 0,
            // cbc:SupplierAssignedAccountID 1, cbc:AdditionalAccountID 2, cac:Party 3 and
            // cac:BuyerContact 6. The nested cac:Party resolves its own children through the
            // cac:Party key, not through this one. This key is index 35 in Invoice and 36 in
            // CreditNote.
            d["cac:AccountingCustomerParty"] = new string[] { "cbc:CustomerAssignedAccountID","cbc:SupplierAssignedAccountID","cbc:AdditionalAccountID","cac:Party","cac:DeliveryContact","cac:AccountingContact","cac:BuyerContact" };
            // Supplier-party layout, which differs from the customer one.
            // cbc:DataSendingCapability sits at 2 and there is no cbc:SupplierAssignedAccountID,
            // so that name gives -1 here. cac:Party is 3 and cac:SellerContact 6. This key is
            // index 34 in Invoice and 35 in CreditNote.
            d["cac:AccountingSupplierParty"] = new string[] { "cbc:CustomerAssignedAccountID","cbc:AdditionalAccountID","cbc:DataSendingCapability","cac:Party","cac:DespatchContact","cac:AccountingContact","cac:SellerContact" };
            // Transport-event layout. cbc:TransportEventTypeCode is 3 and cac:ReportedShipment 6.
            // This key is index 50 in the shipment-stage layout.
            d["cac:ActualArrivalTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Transport-event layout. A child found here, such as cac:CurrentStatus at 7, then has
            // its own children looked up under the cac:CurrentStatus key. This key is index 48 in
            // the shipment-stage layout.
            d["cac:ActualDepartureTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Package layout of fifteen children, shared with cac:ContainedPackage,
            // cac:ContainingPackage and cac:Package. cbc:Quantity is 1, cac:ContainedPackage 7,
            // cac:GoodsItem 9 and cac:Despatch 14. This key is index 11 in the handling-unit
            // layout.
            d["cac:ActualPackage"] = new string[] {
                "cbc:ID","cbc:Quantity","cbc:ReturnableMaterialIndicator","cbc:PackageLevelCode","cbc:PackagingTypeCode","cbc:PackingMaterial","cbc:TraceID","cac:ContainedPackage","cac:ContainingTransportEquipment","cac:GoodsItem","cac:MeasurementDimension","cac:DeliveryUnit","cac:Delivery","cac:Pickup","cac:Despatch"
            };
            // Transport-event layout. cac:Signature is 10 and resolves its own children under
            // cac:Signature. This key is index 31 in the shipment-stage layout.
            d["cac:ActualPickupTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Transport-event layout. For a parent path ending in
            // "/cac:ActualWaypointTransportEvent" and child "cbc:Description", m_IndexOf strips
            // the path and returns 4. This key is index 49 in the shipment-stage layout.
            d["cac:ActualWaypointTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Overwritten later by m_Build. Edits made only here do not take effect for this key.
            d["cac:AdditionalDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Item-identification layout of six children, the same as the buyers, sellers,
            // manufacturers, standard and catalogue identification keys. cbc:ExtendedID is 1 and
            // cac:IssuerParty 5. This key is index 15 in cac:Item.
            d["cac:AdditionalItemIdentification"] = new string[] { "cbc:ID","cbc:ExtendedID","cbc:BarcodeSymbologyID","cac:PhysicalAttribute","cac:MeasurementDimension","cac:IssuerParty" };
            // Thirteen children. cbc:Value is 4 and cbc:ValueQuantity 5, cac:ItemPropertyGroup 10
            // and cac:ItemPropertyRange 12, and each has its own key further down. This key is
            // listed in cac:Item at 23, in cac:ItemInstance at 6 and in cac:LotIdentification at
            // 2.
            d["cac:AdditionalItemProperty"] = new string[] {
                "cbc:ID","cbc:Name","cbc:NameCode","cbc:TestMethod","cbc:Value","cbc:ValueQuantity","cbc:ValueQualifier","cbc:ImportanceCode","cbc:ListValue",
                "cac:UsabilityPeriod","cac:ItemPropertyGroup","cac:RangeDimension","cac:ItemPropertyRange"
            };
            // Temperature layout of three children: cbc:AttributeID 0, cbc:Measure 1 and
            // cbc:Description 2. It has no minimum or maximum measure, so cbc:MinimumMeasure gives
            // -1 here, while the dimension layout accepts it.
            d["cac:AdditionalTemperature"] = new string[] { "cbc:AttributeID","cbc:Measure","cbc:Description" };
            // Address layout. This key is index 9 in every location key, index 2 in
            // cac:FinancialInstitution and index 3 in cac:FinancialInstitutionBranch.
            d["cac:Address"] = new string[] {
                "cbc:ID","cbc:AddressTypeCode","cbc:AddressFormatCode","cbc:Postbox","cbc:Floor","cbc:Room","cbc:StreetName","cbc:AdditionalStreetName","cbc:BlockName","cbc:BuildingName",
                "cbc:BuildingNumber","cbc:InhouseMail","cbc:Department","cbc:MarkAttention","cbc:MarkCare","cbc:PlotIdentification","cbc:CitySubdivisionName","cbc:CityName","cbc:PostalZone",
                "cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:Region","cbc:District","cbc:TimezoneOffset","cac:AddressLine","cac:Country","cac:LocationCoordinate"
            };
            // A single child, so cbc:Line resolves to 0 and any other name gives -1. This key is
            // index 24 in the address layout.
            d["cac:AddressLine"] = new string[] { "cbc:Line" };
            // Party layout. Every party layout lists cac:AgentParty at 15, including this one, so
            // an agent nested inside an agent resolves through this same key at each level. This
            // key is also index 5 in cac:PowerOfAttorney.
            d["cac:AgentParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // A single child, cbc:AircraftID at 0. This key is index 7 in the transport-means
            // layout.
            d["cac:AirTransport"] = new string[] { "cbc:AircraftID" };
            // Allowance-charge layout of fifteen children, reused by the extra, freight and
            // service allowance-charge keys. cbc:ChargeIndicator is 1, cbc:Amount 7,
            // cbc:BaseAmount 8 and cac:TaxCategory 12, so the amount must precede the base amount.
            // This key is index 45 in Invoice and 49 in CreditNote.
            d["cac:AllowanceCharge"] = new string[] {
                "cbc:ID","cbc:ChargeIndicator","cbc:AllowanceChargeReasonCode","cbc:AllowanceChargeReason","cbc:MultiplierFactorNumeric","cbc:PrepaidIndicator","cbc:SequenceNumeric","cbc:Amount","cbc:BaseAmount",
                "cbc:AccountingCostCode","cbc:AccountingCost","cbc:PerUnitAmount","cac:TaxCategory","cac:TaxTotal","cac:PaymentMeans"
            };
            // Price layout of ten children, the same names as cac:Price: cbc:PriceAmount 0,
            // cbc:BaseQuantity 1 and cac:AllowanceCharge 8. This key is index 1 in
            // cac:PricingReference.
            d["cac:AlternativeConditionPrice"] = new string[] { "cbc:PriceAmount","cbc:BaseQuantity","cbc:PriceChangeReason","cbc:PriceTypeCode","cbc:PriceType","cbc:OrderableUnitFactorRate","cac:ValidityPeriod","cac:PriceList","cac:AllowanceCharge","cac:PricingExchangeRate" };
            // Location layout of twelve children, shared by every ...Location key: cbc:Description
            // 1, cbc:Name 7 and cac:Address 9. This key is index 12 in the delivery layout.
            d["cac:AlternativeDeliveryLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Address layout. cbc:District is 22 and cbc:TimezoneOffset 23. This key is the only
            // cac: child of cac:HaulageTradingTerms, at index 2.
            d["cac:ApplicableAddress"] = new string[] {
                "cbc:ID","cbc:AddressTypeCode","cbc:AddressFormatCode","cbc:Postbox","cbc:Floor","cbc:Room","cbc:StreetName","cbc:AdditionalStreetName","cbc:BlockName","cbc:BuildingName",
                "cbc:BuildingNumber","cbc:InhouseMail","cbc:Department","cbc:MarkAttention","cbc:MarkCare","cbc:PlotIdentification","cbc:CitySubdivisionName","cbc:CityName","cbc:PostalZone",
                "cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:Region","cbc:District","cbc:TimezoneOffset","cac:AddressLine","cac:Country","cac:LocationCoordinate"
            };
            // Tax-category layout of ten children, shared with cac:ClassifiedTaxCategory and
            // cac:TaxCategory. cbc:Percent is 2, cbc:TaxExemptionReason 6 and cac:TaxScheme 9.
            // This key is index 8 in cac:OriginalItemLocationQuantity.
            d["cac:ApplicableTaxCategory"] = new string[] { "cbc:ID","cbc:Name","cbc:Percent","cbc:BaseUnitMeasure","cbc:PerUnitAmount","cbc:TaxExemptionReasonCode","cbc:TaxExemptionReason","cbc:TierRange","cbc:TierRatePercent","cac:TaxScheme" };
            // Address layout. cbc:CountrySubentityCode is 20. This key is index 5 in
            // cac:OriginalItemLocationQuantity, its first cac: child.
            d["cac:ApplicableTerritoryAddress"] = new string[] {
                "cbc:ID","cbc:AddressTypeCode","cbc:AddressFormatCode","cbc:Postbox","cbc:Floor","cbc:Room","cbc:StreetName","cbc:AdditionalStreetName","cbc:BlockName","cbc:BuildingName",
                "cbc:BuildingNumber","cbc:InhouseMail","cbc:Department","cbc:MarkAttention","cbc:MarkCare","cbc:PlotIdentification","cbc:CitySubdivisionName","cbc:CityName","cbc:PostalZone",
                "cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:Region","cbc:District","cbc:TimezoneOffset","cac:AddressLine","cac:Country","cac:LocationCoordinate"
            };
            // Transport-means layout of thirteen children, the same as cac:TransportMeans:
            // cbc:JourneyID 0, cac:Stowage 6, cac:AirTransport 7, cac:RoadTransport 8,
            // cac:RailTransport 9 and cac:MaritimeTransport 10. This key is index 47 in the
            // transport-equipment layout.
            d["cac:ApplicableTransportMeans"] = new string[] { "cbc:JourneyID","cbc:RegistrationNationalityID","cbc:RegistrationNationality","cbc:DirectionCode","cbc:TransportMeansTypeCode","cbc:TradeServiceCode","cac:Stowage","cac:AirTransport","cac:RoadTransport","cac:RailTransport","cac:MaritimeTransport","cac:OwnerParty","cac:MeasurementDimension" };
            // Transport-equipment layout of sixty-one children, shared with the contained,
            // containing, supported and unsupported equipment keys and with
            // cac:TransportEquipment. cbc:TraceID at 27 is the last cbc: child and
            // cac:MeasurementDimension at 28 the first cac: one. The list includes
            // cac:AttachedTransportEquipment itself at 53.
            d["cac:AttachedTransportEquipment"] = new string[] {
                "cbc:ID","cbc:ReferencedConsignmentID","cbc:TransportEquipmentTypeCode","cbc:ProviderTypeCode","cbc:OwnerTypeCode","cbc:SizeTypeCode","cbc:DispositionCode","cbc:FullnessIndicationCode","cbc:RefrigerationOnIndicator","cbc:Information",
                "cbc:ReturnabilityIndicator","cbc:LegalStatusIndicator","cbc:AirFlowPercent","cbc:HumidityPercent","cbc:AnimalFoodApprovedIndicator","cbc:HumanFoodApprovedIndicator","cbc:DangerousGoodsApprovedIndicator","cbc:RefrigeratedIndicator","cbc:Characteristics",
                "cbc:DamageRemarks","cbc:Description","cbc:SpecialTransportRequirements","cbc:GrossWeightMeasure","cbc:GrossVolumeMeasure","cbc:TareWeightMeasure","cbc:TrackingDeviceCode","cbc:PowerIndicator","cbc:TraceID","cac:MeasurementDimension",
                "cac:TransportEquipmentSeal","cac:MinimumTemperature","cac:MaximumTemperature","cac:ProviderParty","cac:LoadingProofParty","cac:SupplierParty","cac:OwnerParty","cac:OperatingParty","cac:LoadingLocation","cac:UnloadingLocation","cac:StorageLocation",
                "cac:PositioningTransportEvent","cac:QuarantineTransportEvent","cac:DeliveryTransportEvent","cac:PickupTransportEvent","cac:HandlingTransportEvent","cac:LoadingTransportEvent","cac:TransportEvent","cac:ApplicableTransportMeans","cac:HaulageTradingTerms",
                "cac:HazardousGoodsTransit","cac:PackagedTransportHandlingUnit","cac:ServiceAllowanceCharge","cac:FreightAllowanceCharge","cac:AttachedTransportEquipment","cac:Delivery","cac:Pickup","cac:Despatch",
                "cac:ShipmentDocumentReference","cac:ContainedInTransportEquipment","cac:Package","cac:GoodsItem"
            };
            // Overwritten later by m_Build, like the other keys that m_Build reassigns.
            d["cac:Attachment"] = new string[] { "cbc:EmbeddedDocumentBinaryObject","cac:ExternalReference" };
            // Transport-event layout. cbc:CompletionIndicator is 5, directly before the first cac:
            // child. This key is index 24 in the shipment-stage layout.
            d["cac:AvailabilityTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Eight children, all cac:. cac:InvoiceDocumentReference is 0,
            // cac:CreditNoteDocumentReference 2, cac:AdditionalDocumentReference 6 and
            // cac:BillingReferenceLine 7. The additional reference resolves through its m_Build
            // version. This key is index 25 in Invoice and 26 in CreditNote.
            d["cac:BillingReference"] = new string[] {
                "cac:InvoiceDocumentReference","cac:SelfBilledInvoiceDocumentReference","cac:CreditNoteDocumentReference","cac:SelfBilledCreditNoteDocumentReference","cac:DebitNoteDocumentReference","cac:ReminderDocumentReference",
                "cac:AdditionalDocumentReference","cac:BillingReferenceLine"
            };
            // Three children: cbc:ID 0, cbc:Amount 1 and cac:AllowanceCharge 2. This key is index
            // 7 in cac:BillingReference.
            d["cac:BillingReferenceLine"] = new string[] { "cbc:ID","cbc:Amount","cac:AllowanceCharge" };
            // Party layout. cac:PartyIdentification is 6 and cac:PartyName 7. This key is index 79
            // in the consignment layout.
            d["cac:BillOfLadingHolderParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Contact layout. cbc:Note is 5 and cac:OtherCommunication 6. This key is index 6 in
            // the customer-party layout.
            d["cac:BuyerContact"] = new string[] { "cbc:ID","cbc:Name","cbc:Telephone","cbc:Telefax","cbc:ElectronicMail","cbc:Note","cac:OtherCommunication" };
            // Customer-party layout, the same names as cac:AccountingCustomerParty.
            // cac:DeliveryContact is 4 and cac:AccountingContact 5. This key is index 37 in
            // Invoice and 38 in CreditNote.
            d["cac:BuyerCustomerParty"] = new string[] { "cbc:CustomerAssignedAccountID","cbc:SupplierAssignedAccountID","cbc:AdditionalAccountID","cac:Party","cac:DeliveryContact","cac:AccountingContact","cac:BuyerContact" };
            // Item-identification layout. cac:PhysicalAttribute is 3 and cac:MeasurementDimension
            // 4. This key is index 10 in cac:Item, the first cac: child there.
            d["cac:BuyersItemIdentification"] = new string[] { "cbc:ID","cbc:ExtendedID","cbc:BarcodeSymbologyID","cac:PhysicalAttribute","cac:MeasurementDimension","cac:IssuerParty" };
            // Eleven children: cbc:PrimaryAccountNumberID 0, cbc:NetworkID 1, cbc:ExpiryDate 4,
            // cbc:CV2ID 7 and cbc:HolderName 10. This key is index 7 in cac:PaymentMeans.
            d["cac:CardAccount"] = new string[] { "cbc:PrimaryAccountNumberID","cbc:NetworkID","cbc:CardTypeCode","cbc:ValidityStartDate","cbc:ExpiryDate","cbc:IssuerID","cbc:IssueNumberID","cbc:CV2ID","cbc:CardChipCode","cbc:ChipApplicationID","cbc:HolderName" };
            // Party layout. This key is index 16 in the delivery layout, 17 in the shipment-stage
            // layout, 14 in cac:Despatch and 67 in the consignment layout.
            d["cac:CarrierParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Document-reference layout of seventeen children, the same names as every
            // ...DocumentReference key. cbc:DocumentTypeCode is 5 and cac:Attachment 13. This key
            // is index 16 in cac:Item.
            d["cac:CatalogueDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode",
                "cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription","cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Item-identification layout. This key is index 14 in cac:Item.
            d["cac:CatalogueItemIdentification"] = new string[] { "cbc:ID","cbc:ExtendedID","cbc:BarcodeSymbologyID","cac:PhysicalAttribute","cac:MeasurementDimension","cac:IssuerParty" };
            // Seven children: cbc:CertificateTypeCode 1, cbc:CertificateType 2, cbc:Remarks 3,
            // cac:IssuerParty 4, cac:DocumentReference 5 and cac:Signature 6. This key is index 28
            // in cac:Item.
            d["cac:Certificate"] = new string[] { "cbc:ID","cbc:CertificateTypeCode","cbc:CertificateType","cbc:Remarks","cac:IssuerParty","cac:DocumentReference","cac:Signature" };
            // Tax-category layout. cbc:TaxExemptionReasonCode at 5 must precede
            // cbc:TaxExemptionReason at 6. This key is index 22 in cac:Item.
            d["cac:ClassifiedTaxCategory"] = new string[] { "cbc:ID","cbc:Name","cbc:Percent","cbc:BaseUnitMeasure","cbc:PerUnitAmount","cbc:TaxExemptionReasonCode","cbc:TaxExemptionReason","cbc:TierRange","cbc:TierRatePercent","cac:TaxScheme" };
            // Two children, cbc:ID then cbc:Content. This key is the last child of both
            // cac:PaymentMandate and cac:TradeFinancing.
            d["cac:Clause"] = new string[] { "cbc:ID","cbc:Content" };
            // Payment-terms layout of nineteen children, shared with the disbursement, prepaid and
            // plain payment-terms keys. cbc:Note is 3, cbc:Amount 8, cbc:PaymentDueDate 12 and
            // cac:SettlementPeriod 15. This key is index 89 in the consignment layout.
            d["cac:CollectPaymentTerms"] = new string[] {
                "cbc:ID","cbc:PaymentMeansID","cbc:PrepaidPaymentReferenceID","cbc:Note","cbc:ReferenceEventCode","cbc:SettlementDiscountPercent","cbc:PenaltySurchargePercent","cbc:PaymentPercent","cbc:Amount","cbc:SettlementDiscountAmount","cbc:PenaltyAmount",
                "cbc:PaymentTermsDetailsURI","cbc:PaymentDueDate","cbc:InstallmentDueDate","cbc:InvoicingPartyReference","cac:SettlementPeriod","cac:PenaltyPeriod","cac:ExchangeRate","cac:ValidityPeriod"
            };
            // Commodity-classification layout of four cbc: children, reused by the supported and
            // unsupported variants: cbc:NatureCode 0, cbc:CargoTypeCode 1, cbc:CommodityCode 2 and
            // cbc:ItemClassificationCode 3. This key is index 19 in cac:Item.
            d["cac:CommodityClassification"] = new string[] { "cbc:NatureCode","cbc:CargoTypeCode","cbc:CommodityCode","cbc:ItemClassificationCode" };
            // Five children, the same names as the dimension layout, with cbc:MinimumMeasure at 3
            // and cbc:MaximumMeasure at 4. This key is the last child of cac:Status and of
            // cac:CurrentStatus.
            d["cac:Condition"] = new string[] { "cbc:AttributeID","cbc:Measure","cbc:Description","cbc:MinimumMeasure","cbc:MaximumMeasure" };
            // Party layout. This key is index 63 in the consignment layout, the first party listed
            // there.
            d["cac:ConsigneeParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Consignment layout with exactly one hundred entries, from cbc:ID at 0 to
            // cac:LastExitPortLocation at 99, and cac:ChildConsignment holds the same list.
            // cac:ConsolidatedShipment at 55 is the first cac: child, so all fifty-five cbc:
            // children precede it. A match near the end of this parent costs about a hundred
            // ordinal comparisons.
            d["cac:Consignment"] = new string[] {
                "cbc:ID","cbc:CarrierAssignedID","cbc:ConsigneeAssignedID","cbc:ConsignorAssignedID","cbc:FreightForwarderAssignedID","cbc:BrokerAssignedID","cbc:ContractedCarrierAssignedID","cbc:PerformingCarrierAssignedID",
                "cbc:SummaryDescription","cbc:TotalInvoiceAmount","cbc:DeclaredCustomsValueAmount","cbc:TariffDescription","cbc:TariffCode","cbc:InsurancePremiumAmount","cbc:GrossWeightMeasure","cbc:NetWeightMeasure",
                "cbc:NetNetWeightMeasure","cbc:ChargeableWeightMeasure","cbc:GrossVolumeMeasure","cbc:NetVolumeMeasure","cbc:LoadingLengthMeasure","cbc:Remarks","cbc:HazardousRiskIndicator","cbc:AnimalFoodIndicator",
                "cbc:HumanFoodIndicator","cbc:LivestockIndicator","cbc:BulkCargoIndicator","cbc:ContainerizedIndicator","cbc:GeneralCargoIndicator","cbc:SpecialSecurityIndicator","cbc:ThirdPartyPayerIndicator","cbc:CarrierServiceInstructions",
                "cbc:CustomsClearanceServiceInstructions","cbc:ForwarderServiceInstructions","cbc:SpecialServiceInstructions","cbc:SequenceID","cbc:ShippingPriorityLevelCode","cbc:HandlingCode","cbc:HandlingInstructions","cbc:Information",
                "cbc:TotalGoodsItemQuantity","cbc:TotalTransportHandlingUnitQuantity","cbc:InsuranceValueAmount","cbc:DeclaredForCarriageValueAmount","cbc:DeclaredStatisticsValueAmount","cbc:FreeOnBoardValueAmount","cbc:SpecialInstructions","cbc:SplitConsignmentIndicator",
                "cbc:DeliveryInstructions","cbc:ConsignmentQuantity","cbc:ConsolidatableIndicator","cbc:HaulageInstructions","cbc:LoadingSequenceID","cbc:ChildConsignmentQuantity","cbc:TotalPackagesQuantity","cac:ConsolidatedShipment",
                "cac:CustomsDeclaration","cac:RequestedPickupTransportEvent","cac:RequestedDeliveryTransportEvent","cac:PlannedPickupTransportEvent","cac:PlannedDeliveryTransportEvent","cac:Status","cac:ChildConsignment","cac:ConsigneeParty",
                "cac:ExporterParty","cac:ConsignorParty","cac:ImporterParty","cac:CarrierParty","cac:FreightForwarderParty","cac:NotifyParty","cac:OriginalDespatchParty","cac:FinalDeliveryParty",
                "cac:PerformingCarrierParty","cac:SubstituteCarrierParty","cac:LogisticsOperatorParty","cac:TransportAdvisorParty","cac:HazardousItemNotificationParty","cac:InsuranceParty","cac:MortgageHolderParty","cac:BillOfLadingHolderParty",
                "cac:OriginalDepartureCountry","cac:FinalDestinationCountry","cac:TransitCountry","cac:TransportContract","cac:TransportEvent","cac:OriginalDespatchTransportationService","cac:FinalDeliveryTransportationService","cac:DeliveryTerms",
                "cac:PaymentTerms","cac:CollectPaymentTerms","cac:DisbursementPaymentTerms","cac:PrepaidPaymentTerms","cac:FreightAllowanceCharge","cac:ExtraAllowanceCharge","cac:MainCarriageShipmentStage","cac:PreCarriageShipmentStage",
                "cac:OnCarriageShipmentStage","cac:TransportHandlingUnit","cac:FirstArrivalPortLocation","cac:LastExitPortLocation"
            };
            // Party layout. This key is index 65 in the consignment layout, two places after
            // cac:ConsigneeParty.
            d["cac:ConsignorParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Shipment layout of thirty-two children, the same as cac:Shipment,
            // cac:ReferencedShipment and cac:ReportedShipment. cac:Consignment is 21,
            // cac:GoodsItem 22 and cac:FreightAllowanceCharge 31. This key is index 55 in the
            // consignment layout.
            d["cac:ConsolidatedShipment"] = new string[] {
                "cbc:ID","cbc:ShippingPriorityLevelCode","cbc:HandlingCode","cbc:HandlingInstructions","cbc:Information","cbc:GrossWeightMeasure","cbc:NetWeightMeasure","cbc:NetNetWeightMeasure","cbc:GrossVolumeMeasure","cbc:NetVolumeMeasure",
                "cbc:TotalGoodsItemQuantity","cbc:TotalTransportHandlingUnitQuantity","cbc:InsuranceValueAmount","cbc:DeclaredCustomsValueAmount","cbc:DeclaredForCarriageValueAmount","cbc:DeclaredStatisticsValueAmount","cbc:FreeOnBoardValueAmount",
                "cbc:SpecialInstructions","cbc:DeliveryInstructions","cbc:SplitConsignmentIndicator","cbc:ConsignmentQuantity","cac:Consignment","cac:GoodsItem","cac:ShipmentStage","cac:Delivery","cac:TransportHandlingUnit","cac:ReturnAddress",
                "cac:OriginAddress","cac:FirstArrivalPortLocation","cac:LastExitPortLocation","cac:ExportCountry","cac:FreightAllowanceCharge"
            };
            // The plain contact key. Every party layout lists cac:Contact at 13, the event layout
            // at 8 and the person layout at 13, and all of them resolve their contacts here.
            d["cac:Contact"] = new string[] { "cbc:ID","cbc:Name","cbc:Telephone","cbc:Telefax","cbc:ElectronicMail","cbc:Note","cac:OtherCommunication" };
            // Party layout. This key is index 17 in cac:HazardousItem, the first cac: child there.
            d["cac:ContactParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Goods-item layout of forty children, the same as cac:GoodsItem. It lists
            // cac:ContainedGoodsItem, itself included, at 30, and cac:InvoiceLine at 28, which
            // resolves through the m_Build version of that key.
            d["cac:ContainedGoodsItem"] = new string[] {
                "cbc:ID","cbc:SequenceNumberID","cbc:Description","cbc:HazardousRiskIndicator","cbc:DeclaredCustomsValueAmount","cbc:DeclaredForCarriageValueAmount","cbc:DeclaredStatisticsValueAmount","cbc:FreeOnBoardValueAmount","cbc:InsuranceValueAmount",
                "cbc:ValueAmount","cbc:GrossWeightMeasure","cbc:NetWeightMeasure","cbc:NetNetWeightMeasure","cbc:ChargeableWeightMeasure","cbc:GrossVolumeMeasure","cbc:NetVolumeMeasure","cbc:Quantity","cbc:PreferenceCriterionCode",
                "cbc:RequiredCustomsID","cbc:CustomsStatusCode","cbc:CustomsTariffQuantity","cbc:CustomsImportClassifiedIndicator","cbc:ChargeableQuantity","cbc:ReturnableQuantity","cbc:TraceID","cac:Item","cac:GoodsItemContainer",
                "cac:FreightAllowanceCharge","cac:InvoiceLine","cac:Temperature","cac:ContainedGoodsItem","cac:OriginAddress","cac:Delivery","cac:Pickup","cac:Despatch","cac:MeasurementDimension","cac:ContainingPackage","cac:ShipmentDocumentReference",
                "cac:MinimumTemperature","cac:MaximumTemperature"
            };
            // Transport-equipment layout. cac:ContainedInTransportEquipment appears at 58 inside
            // its own list, so nesting of any depth resolves here.
            d["cac:ContainedInTransportEquipment"] = new string[] {
                "cbc:ID","cbc:ReferencedConsignmentID","cbc:TransportEquipmentTypeCode","cbc:ProviderTypeCode","cbc:OwnerTypeCode","cbc:SizeTypeCode","cbc:DispositionCode","cbc:FullnessIndicationCode","cbc:RefrigerationOnIndicator","cbc:Information",
                "cbc:ReturnabilityIndicator","cbc:LegalStatusIndicator","cbc:AirFlowPercent","cbc:HumidityPercent","cbc:AnimalFoodApprovedIndicator","cbc:HumanFoodApprovedIndicator","cbc:DangerousGoodsApprovedIndicator","cbc:RefrigeratedIndicator","cbc:Characteristics",
                "cbc:DamageRemarks","cbc:Description","cbc:SpecialTransportRequirements","cbc:GrossWeightMeasure","cbc:GrossVolumeMeasure","cbc:TareWeightMeasure","cbc:TrackingDeviceCode","cbc:PowerIndicator","cbc:TraceID","cac:MeasurementDimension",
                "cac:TransportEquipmentSeal","cac:MinimumTemperature","cac:MaximumTemperature","cac:ProviderParty","cac:LoadingProofParty","cac:SupplierParty","cac:OwnerParty","cac:OperatingParty","cac:LoadingLocation","cac:UnloadingLocation","cac:StorageLocation",
                "cac:PositioningTransportEvent","cac:QuarantineTransportEvent","cac:DeliveryTransportEvent","cac:PickupTransportEvent","cac:HandlingTransportEvent","cac:LoadingTransportEvent","cac:TransportEvent","cac:ApplicableTransportMeans","cac:HaulageTradingTerms",
                "cac:HazardousGoodsTransit","cac:PackagedTransportHandlingUnit","cac:ServiceAllowanceCharge","cac:FreightAllowanceCharge","cac:AttachedTransportEquipment","cac:Delivery","cac:Pickup","cac:Despatch","cac:ShipmentDocumentReference","cac:ContainedInTransportEquipment","cac:Package","cac:GoodsItem"
            };
            // Package layout. cac:ContainedPackage lists itself at 7, so packages nested to any
            // depth look up this same key.
            d["cac:ContainedPackage"] = new string[] {
                "cbc:ID","cbc:Quantity","cbc:ReturnableMaterialIndicator","cbc:PackageLevelCode","cbc:PackagingTypeCode","cbc:PackingMaterial","cbc:TraceID","cac:ContainedPackage","cac:ContainingTransportEquipment","cac:GoodsItem","cac:MeasurementDimension","cac:DeliveryUnit","cac:Delivery","cac:Pickup","cac:Despatch"
            };
            // Package layout. This key is index 36 in the goods-item layout.
            d["cac:ContainingPackage"] = new string[] {
                "cbc:ID","cbc:Quantity","cbc:ReturnableMaterialIndicator","cbc:PackageLevelCode","cbc:PackagingTypeCode","cbc:PackingMaterial","cbc:TraceID","cac:ContainedPackage","cac:ContainingTransportEquipment","cac:GoodsItem","cac:MeasurementDimension","cac:DeliveryUnit","cac:Delivery","cac:Pickup","cac:Despatch"
            };
            // Transport-equipment layout. This key is index 8 in the package layout.
            d["cac:ContainingTransportEquipment"] = new string[] {
                "cbc:ID","cbc:ReferencedConsignmentID","cbc:TransportEquipmentTypeCode","cbc:ProviderTypeCode","cbc:OwnerTypeCode","cbc:SizeTypeCode","cbc:DispositionCode","cbc:FullnessIndicationCode","cbc:RefrigerationOnIndicator","cbc:Information",
                "cbc:ReturnabilityIndicator","cbc:LegalStatusIndicator","cbc:AirFlowPercent","cbc:HumidityPercent","cbc:AnimalFoodApprovedIndicator","cbc:HumanFoodApprovedIndicator","cbc:DangerousGoodsApprovedIndicator","cbc:RefrigeratedIndicator","cbc:Characteristics",
                "cbc:DamageRemarks","cbc:Description","cbc:SpecialTransportRequirements","cbc:GrossWeightMeasure","cbc:GrossVolumeMeasure","cbc:TareWeightMeasure","cbc:TrackingDeviceCode","cbc:PowerIndicator","cbc:TraceID","cac:MeasurementDimension",
                "cac:TransportEquipmentSeal","cac:MinimumTemperature","cac:MaximumTemperature","cac:ProviderParty","cac:LoadingProofParty","cac:SupplierParty","cac:OwnerParty","cac:OperatingParty","cac:LoadingLocation","cac:UnloadingLocation","cac:StorageLocation",
                "cac:PositioningTransportEvent","cac:QuarantineTransportEvent","cac:DeliveryTransportEvent","cac:PickupTransportEvent","cac:HandlingTransportEvent","cac:LoadingTransportEvent","cac:TransportEvent","cac:ApplicableTransportMeans","cac:HaulageTradingTerms",
                "cac:HazardousGoodsTransit","cac:PackagedTransportHandlingUnit","cac:ServiceAllowanceCharge","cac:FreightAllowanceCharge","cac:AttachedTransportEquipment","cac:Delivery","cac:Pickup","cac:Despatch","cac:ShipmentDocumentReference","cac:ContainedInTransportEquipment","cac:Package","cac:GoodsItem"
            };
            // Document-reference layout. This key is index 30 in Invoice, 29 in CreditNote, 11 in
            // the contract layout and 2 in cac:TradeFinancing.
            d["cac:ContractDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Delivery layout of twenty-four children, the same names as cac:Delivery. This key is
            // index 13, the last, in the contract layout.
            d["cac:ContractualDelivery"] = new string[] {
                "cbc:ID","cbc:Quantity","cbc:MinimumQuantity","cbc:MaximumQuantity","cbc:ActualDeliveryDate","cbc:ActualDeliveryTime","cbc:LatestDeliveryDate","cbc:LatestDeliveryTime","cbc:ReleaseID","cbc:TrackingID","cac:DeliveryAddress",
                "cac:DeliveryLocation","cac:AlternativeDeliveryLocation","cac:RequestedDeliveryPeriod","cac:PromisedDeliveryPeriod","cac:EstimatedDeliveryPeriod","cac:CarrierParty","cac:DeliveryParty","cac:NotifyParty","cac:Despatch","cac:DeliveryTerms",
                "cac:MinimumDeliveryUnit","cac:MaximumDeliveryUnit","cac:Shipment"
            };
            // Four children: cbc:ID, cbc:Name, cbc:CorporateRegistrationTypeCode and
            // cac:JurisdictionRegionAddress. This key is index 11 in cac:PartyLegalEntity.
            d["cac:CorporateRegistrationScheme"] = new string[] { "cbc:ID","cbc:Name","cbc:CorporateRegistrationTypeCode","cac:JurisdictionRegionAddress" };
            // Country layout of two children, cbc:IdentificationCode then cbc:Name, shared by
            // every ...Country key. This key is index 25 in the address layout and 8 in the
            // financial-account layout.
            d["cac:Country"] = new string[] { "cbc:IdentificationCode","cbc:Name" };
            // A single child, cbc:AccountID. This key is index 10 in the final cac:PaymentMeans.
            d["cac:CreditAccount"] = new string[] { "cbc:AccountID" };
            // This CreditNote order is replaced by the assignment in m_Build and is never what
            // lookups see.
            d["CreditNote"] = new string[] {
                "ext:UBLExtensions","cbc:UBLVersionID","cbc:CustomizationID","cbc:ProfileID","cbc:ProfileExecutionID","cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:TaxPointDate","cbc:CreditNoteTypeCode",
                "cbc:Note","cbc:DocumentCurrencyCode","cbc:TaxCurrencyCode","cbc:PricingCurrencyCode","cbc:PaymentCurrencyCode","cbc:PaymentAlternativeCurrencyCode","cbc:AccountingCostCode","cbc:AccountingCost","cbc:LineCountNumeric",
                "cbc:BuyerReference","cac:InvoicePeriod","cac:DiscrepancyResponse","cac:OrderReference","cac:BillingReference","cac:DespatchDocumentReference","cac:ReceiptDocumentReference","cac:ContractDocumentReference","cac:AdditionalDocumentReference",
                "cac:StatementDocumentReference","cac:OriginatorDocumentReference","cac:Signature","cac:AccountingSupplierParty","cac:AccountingCustomerParty","cac:PayeeParty","cac:BuyerCustomerParty","cac:SellerSupplierParty","cac:TaxRepresentativeParty",
                "cac:Delivery","cac:DeliveryTerms","cac:PaymentMeans","cac:PaymentTerms","cac:TaxExchangeRate","cac:PricingExchangeRate","cac:PaymentExchangeRate","cac:PaymentAlternativeExchangeRate","cac:AllowanceCharge","cac:TaxTotal","cac:LegalMonetaryTotal",
                "cac:CreditNoteLine"
            };
            // Document-reference layout. This key is index 2 in cac:BillingReference.
            d["cac:CreditNoteDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Credit-note line layout of twenty-eight children. Unlike the invoice line it has
            // cbc:CreditedQuantity at 3 and cac:DiscrepancyResponse at 12, puts cac:TaxTotal at 21
            // before cac:AllowanceCharge at 22, and has no cac:WithholdingTaxTotal, which gives -1
            // here. It lists cac:SubCreditNoteLine at 26.
            d["cac:CreditNoteLine"] = new string[] {
                "cbc:ID","cbc:UUID","cbc:Note","cbc:CreditedQuantity","cbc:LineExtensionAmount","cbc:TaxPointDate","cbc:AccountingCostCode","cbc:AccountingCost","cbc:PaymentPurposeCode","cbc:FreeOfChargeIndicator",
                "cac:InvoicePeriod","cac:OrderLineReference","cac:DiscrepancyResponse","cac:DespatchLineReference","cac:ReceiptLineReference","cac:BillingReference","cac:DocumentReference","cac:PricingReference","cac:OriginatorParty",
                "cac:Delivery","cac:PaymentTerms","cac:TaxTotal","cac:AllowanceCharge","cac:Item","cac:Price","cac:DeliveryTerms","cac:SubCreditNoteLine","cac:ItemPriceExtension"
            };
            // Person layout of seventeen children, shared by cac:Person and the other ...Person
            // keys. cbc:FirstName is 1, cbc:FamilyName 2, cbc:BirthDate 10 and
            // cac:ResidenceAddress 16. This key is index 57 in the shipment-stage layout.
            d["cac:CrewMemberPerson"] = new string[] {
                "cbc:ID","cbc:FirstName","cbc:FamilyName","cbc:Title","cbc:MiddleName","cbc:OtherName","cbc:NameSuffix","cbc:JobTitle","cbc:NationalityID","cbc:GenderCode","cbc:BirthDate","cbc:BirthplaceName","cbc:OrganizationDepartment",
                "cac:Contact","cac:FinancialAccount","cac:IdentityDocumentReference","cac:ResidenceAddress"
            };
            // Status layout of twelve children, the same as cac:Status. cbc:StatusReasonCode is 4,
            // cbc:Text 7 and cac:Condition 11. This key is index 7 in the event layout.
            d["cac:CurrentStatus"] = new string[] { "cbc:ConditionCode","cbc:ReferenceDate","cbc:ReferenceTime","cbc:Description","cbc:StatusReasonCode","cbc:StatusReason","cbc:SequenceID","cbc:Text","cbc:IndicationIndicator","cbc:Percent","cbc:ReliabilityPercent","cac:Condition" };
            // Party layout. This key is index 37 in the shipment-stage layout.
            d["cac:CustomsAgentParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Two children, cbc:ID and cac:IssuerParty. This key is index 56 in the consignment
            // layout and 24 in the handling-unit layout.
            d["cac:CustomsDeclaration"] = new string[] { "cbc:ID","cac:IssuerParty" };
            // Document-reference layout. This key is index 4 in cac:BillingReference.
            d["cac:DebitNoteDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // The plain delivery layout. cbc:ActualDeliveryDate is 4, cac:DeliveryAddress 10,
            // cac:DeliveryLocation 11 and cac:Shipment 23. This key is index 40 in Invoice, 41 in
            // CreditNote, 18 in the invoice line and 12 in the package layout.
            d["cac:Delivery"] = new string[] {
                "cbc:ID","cbc:Quantity","cbc:MinimumQuantity","cbc:MaximumQuantity","cbc:ActualDeliveryDate","cbc:ActualDeliveryTime","cbc:LatestDeliveryDate","cbc:LatestDeliveryTime","cbc:ReleaseID","cbc:TrackingID","cac:DeliveryAddress",
                "cac:DeliveryLocation","cac:AlternativeDeliveryLocation","cac:RequestedDeliveryPeriod","cac:PromisedDeliveryPeriod","cac:EstimatedDeliveryPeriod","cac:CarrierParty","cac:DeliveryParty","cac:NotifyParty","cac:Despatch","cac:DeliveryTerms",
                "cac:MinimumDeliveryUnit","cac:MaximumDeliveryUnit","cac:Shipment"
            };
            // Address layout. This key is index 10 in the delivery layout, directly before
            // cac:DeliveryLocation.
            d["cac:DeliveryAddress"] = new string[] {
                "cbc:ID","cbc:AddressTypeCode","cbc:AddressFormatCode","cbc:Postbox","cbc:Floor","cbc:Room","cbc:StreetName","cbc:AdditionalStreetName","cbc:BlockName","cbc:BuildingName",
                "cbc:BuildingNumber","cbc:InhouseMail","cbc:Department","cbc:MarkAttention","cbc:MarkCare","cbc:PlotIdentification","cbc:CitySubdivisionName","cbc:CityName","cbc:PostalZone",
                "cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:Region","cbc:District","cbc:TimezoneOffset","cac:AddressLine","cac:Country","cac:LocationCoordinate"
            };
            // Contact layout. This key is index 4 in the customer-party layout.
            d["cac:DeliveryContact"] = new string[] { "cbc:ID","cbc:Name","cbc:Telephone","cbc:Telefax","cbc:ElectronicMail","cbc:Note","cac:OtherCommunication" };
            // Location layout. This key is index 11 in the delivery layout and 5 in
            // cac:DeliveryTerms.
            d["cac:DeliveryLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Party layout. This key is index 17 in the delivery layout.
            d["cac:DeliveryParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Seven children: cbc:SpecialTerms 1, cbc:Amount 4, cac:DeliveryLocation 5 and
            // cac:AllowanceCharge 6. This key is index 41 in Invoice, 42 in CreditNote and 25 in
            // both line layouts.
            d["cac:DeliveryTerms"] = new string[] { "cbc:ID","cbc:SpecialTerms","cbc:LossRiskResponsibilityCode","cbc:LossRisk","cbc:Amount","cac:DeliveryLocation","cac:AllowanceCharge" };
            // Transport-event layout. This key is index 42 in the transport-equipment layout and
            // 32 in the shipment-stage layout.
            d["cac:DeliveryTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Delivery-unit layout of three children, shared with the minimum and maximum
            // delivery-unit keys: cbc:BatchQuantity, cbc:ConsumerUnitQuantity and
            // cbc:HazardousRiskIndicator. This key is index 11 in the package layout.
            d["cac:DeliveryUnit"] = new string[] { "cbc:BatchQuantity","cbc:ConsumerUnitQuantity","cbc:HazardousRiskIndicator" };
            // Line-reference layout of four children, the same as cac:DespatchLineReference and
            // cac:ReceiptLineReference: cbc:LineID 0, cbc:UUID 1, cbc:LineStatusCode 2 and
            // cac:DocumentReference 3.
            d["cac:DependentLineReference"] = new string[] { "cbc:LineID","cbc:UUID","cbc:LineStatusCode","cac:DocumentReference" };
            // Three children: cbc:Percent, cac:LocationAddress and cac:DependentLineReference.
            // This key is index 11, the last, in cac:OriginalItemLocationQuantity.
            d["cac:DependentPriceReference"] = new string[] { "cbc:Percent","cac:LocationAddress","cac:DependentLineReference" };
            // Nineteen children. Requested, estimated, actual and guaranteed despatch date and
            // time pairs run from 1 to 8, then cbc:ReleaseID at 9 and cbc:Instructions at 10.
            // cac:DespatchAddress is 11 and cac:RequestedDespatchPeriod 18, one after the
            // estimated period.
            d["cac:Despatch"] = new string[] { "cbc:ID","cbc:RequestedDespatchDate","cbc:RequestedDespatchTime","cbc:EstimatedDespatchDate","cbc:EstimatedDespatchTime","cbc:ActualDespatchDate","cbc:ActualDespatchTime","cbc:GuaranteedDespatchDate","cbc:GuaranteedDespatchTime","cbc:ReleaseID","cbc:Instructions",
                "cac:DespatchAddress","cac:DespatchLocation","cac:DespatchParty","cac:CarrierParty","cac:NotifyParty","cac:Contact","cac:EstimatedDespatchPeriod","cac:RequestedDespatchPeriod" };
            // Address layout. This key is index 11 in cac:Despatch.
            d["cac:DespatchAddress"] = new string[] {
                "cbc:ID","cbc:AddressTypeCode","cbc:AddressFormatCode","cbc:Postbox","cbc:Floor","cbc:Room","cbc:StreetName","cbc:AdditionalStreetName","cbc:BlockName","cbc:BuildingName",
                "cbc:BuildingNumber","cbc:InhouseMail","cbc:Department","cbc:MarkAttention","cbc:MarkCare","cbc:PlotIdentification","cbc:CitySubdivisionName","cbc:CityName","cbc:PostalZone",
                "cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:Region","cbc:District","cbc:TimezoneOffset","cac:AddressLine","cac:Country","cac:LocationCoordinate"
            };
            // Contact layout. This key is index 4 in the supplier-party layout.
            d["cac:DespatchContact"] = new string[] { "cbc:ID","cbc:Name","cbc:Telephone","cbc:Telefax","cbc:ElectronicMail","cbc:Note","cac:OtherCommunication" };
            // Document-reference layout. This key is index 26 in Invoice and 27 in CreditNote.
            d["cac:DespatchDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode",
                "cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription","cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Line-reference layout. This key is index 12 in the invoice line and 13 in the credit
            // note line.
            d["cac:DespatchLineReference"] = new string[] { "cbc:LineID","cbc:UUID","cbc:LineStatusCode","cac:DocumentReference" };
            // Location layout. This key is index 12 in cac:Despatch.
            d["cac:DespatchLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Party layout. This key is index 13 in cac:Despatch.
            d["cac:DespatchParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Transport-event layout. This key is index 41 in the shipment-stage layout.
            d["cac:DetentionTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // The same two children as cac:Attachment, held in a separate array. This key is index
            // 8 in cac:Signature.
            d["cac:DigitalSignatureAttachment"] = new string[] { "cbc:EmbeddedDocumentBinaryObject","cac:ExternalReference" };
            // Dimension layout of five children. This key is index 29, the last, in cac:Item.
            d["cac:Dimension"] = new string[] { "cbc:AttributeID","cbc:Measure","cbc:Description","cbc:MinimumMeasure","cbc:MaximumMeasure" };
            // Payment-terms layout. This key is index 90 in the consignment layout.
            d["cac:DisbursementPaymentTerms"] = new string[] {
                "cbc:ID","cbc:PaymentMeansID","cbc:PrepaidPaymentReferenceID","cbc:Note","cbc:ReferenceEventCode","cbc:SettlementDiscountPercent","cbc:PenaltySurchargePercent","cbc:PaymentPercent","cbc:Amount","cbc:SettlementDiscountAmount","cbc:PenaltyAmount",
                "cbc:PaymentTermsDetailsURI","cbc:PaymentDueDate","cbc:InstallmentDueDate","cbc:InvoicingPartyReference","cac:SettlementPeriod","cac:PenaltyPeriod","cac:ExchangeRate","cac:ValidityPeriod"
            };
            // Six children: cbc:ReferenceID 0, cbc:ResponseCode 1, cbc:Description 2,
            // cbc:EffectiveDate 3, cbc:EffectiveTime 4 and cac:Status 5. This key is index 24 in
            // CreditNote. Invoice does not list it, so it gives -1 there.
            d["cac:DiscrepancyResponse"] = new string[] { "cbc:ReferenceID","cbc:ResponseCode","cbc:Description","cbc:EffectiveDate","cbc:EffectiveTime","cac:Status" };
            // Transport-event layout. This key is index 26 in the shipment-stage layout.
            d["cac:DischargeTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // The plain document-reference key. This key is index 15 in the invoice line, 3 in the
            // line-reference layout and 5 in cac:Certificate.
            d["cac:DocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Person layout. This key is index 55 in the shipment-stage layout.
            d["cac:DriverPerson"] = new string[] {
                "cbc:ID","cbc:FirstName","cbc:FamilyName","cbc:Title","cbc:MiddleName","cbc:OtherName","cbc:NameSuffix","cbc:JobTitle","cbc:NationalityID","cbc:GenderCode","cbc:BirthDate","cbc:BirthplaceName","cbc:OrganizationDepartment",
                "cac:Contact","cac:FinancialAccount","cac:IdentityDocumentReference","cac:ResidenceAddress"
            };
            // Transport-event layout. This key is index 30 in the shipment-stage layout.
            d["cac:DropoffTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Temperature layout. This key is index 20 in cac:HazardousItem.
            d["cac:EmergencyTemperature"] = new string[] { "cbc:AttributeID","cbc:Measure","cbc:Description" };
            // Four children: cbc:CalculationMethodCode, cbc:FullnessIndicationCode,
            // cac:MeasurementFromLocation and cac:MeasurementToLocation.
            d["cac:EmissionCalculationMethod"] = new string[] { "cbc:CalculationMethodCode","cbc:FullnessIndicationCode","cac:MeasurementFromLocation","cac:MeasurementToLocation" };
            // Four children, ending with cac:EmissionCalculationMethod at 3. This key is index 20
            // in the transportation-service layout.
            d["cac:EnvironmentalEmission"] = new string[] { "cbc:EnvironmentalEmissionTypeCode","cbc:ValueMeasure","cbc:Description","cac:EmissionCalculationMethod" };
            // Transport-event layout. This key is index 53 in the shipment-stage layout, the last
            // event there.
            d["cac:EstimatedArrivalTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Period layout of seven children, shared by every ...Period key: cbc:StartDate 0,
            // cbc:EndDate 2, cbc:DescriptionCode 5 and cbc:Description 6, so a start date must
            // precede an end date. This key is index 15 in the delivery layout.
            d["cac:EstimatedDeliveryPeriod"] = new string[] { "cbc:StartDate","cbc:StartTime","cbc:EndDate","cbc:EndTime","cbc:DurationMeasure","cbc:DescriptionCode","cbc:Description" };
            // Transport-event layout. This key is index 52 in the shipment-stage layout.
            d["cac:EstimatedDepartureTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Period layout. This key is index 17 in cac:Despatch.
            d["cac:EstimatedDespatchPeriod"] = new string[] { "cbc:StartDate","cbc:StartTime","cbc:EndDate","cbc:EndTime","cbc:DurationMeasure","cbc:DescriptionCode","cbc:Description" };
            // Period layout. This key is index 21 in the transportation-service layout.
            d["cac:EstimatedDurationPeriod"] = new string[] { "cbc:StartDate","cbc:StartTime","cbc:EndDate","cbc:EndTime","cbc:DurationMeasure","cbc:DescriptionCode","cbc:Description" };
            // Period layout. This key is index 38 in the shipment-stage layout.
            d["cac:EstimatedTransitPeriod"] = new string[] { "cbc:StartDate","cbc:StartTime","cbc:EndDate","cbc:EndTime","cbc:DurationMeasure","cbc:DescriptionCode","cbc:Description" };
            // Transport-event layout. This key is index 23 in the shipment-stage layout.
            d["cac:ExaminationTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Exchange-rate layout of nine children, shared by the tax, pricing, payment and
            // payment-alternative rate keys. cbc:SourceCurrencyCode is 0, cbc:TargetCurrencyCode
            // 2, cbc:CalculationRate 5 and cac:ForeignExchangeContract 8. This key is index 17 in
            // the payment-terms layout.
            d["cac:ExchangeRate"] = new string[] { "cbc:SourceCurrencyCode","cbc:SourceCurrencyBaseRate","cbc:TargetCurrencyCode","cbc:TargetCurrencyBaseRate","cbc:ExchangeMarketID","cbc:CalculationRate","cbc:MathematicOperatorCode","cbc:Date","cac:ForeignExchangeContract" };
            // Transport-event layout. This key is index 25 in the shipment-stage layout.
            d["cac:ExportationTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Country layout. This key is index 30 in the shipment layout.
            d["cac:ExportCountry"] = new string[] { "cbc:IdentificationCode","cbc:Name" };
            // Party layout. This key is index 64 in the consignment layout.
            d["cac:ExporterParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Eleven children: cbc:URI 0, cbc:DocumentHash 1, cbc:MimeCode 5, cbc:FileName 9 and
            // cbc:Description 10. This key is index 1 in both attachment keys.
            d["cac:ExternalReference"] = new string[] { "cbc:URI","cbc:DocumentHash","cbc:HashAlgorithmMethod","cbc:ExpiryDate","cbc:ExpiryTime","cbc:MimeCode","cbc:FormatCode","cbc:EncodingCode","cbc:CharacterSetCode","cbc:FileName","cbc:Description" };
            // Allowance-charge layout. This key is index 93 in the consignment layout.
            d["cac:ExtraAllowanceCharge"] = new string[] {
                "cbc:ID","cbc:ChargeIndicator","cbc:AllowanceChargeReasonCode","cbc:AllowanceChargeReason","cbc:MultiplierFactorNumeric","cbc:PrepaidIndicator","cbc:SequenceNumeric","cbc:Amount","cbc:BaseAmount",
                "cbc:AccountingCostCode","cbc:AccountingCost","cbc:PerUnitAmount","cac:TaxCategory","cac:TaxTotal","cac:PaymentMeans"
            };
            // Party layout. This key is index 71 in the consignment layout.
            d["cac:FinalDeliveryParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Transportation-service layout of twenty-three children, the same as
            // cac:OriginalDespatchTransportationService. cbc:TransportServiceCode is 0,
            // cac:TransportEquipment 10, cac:ShipmentStage 17 and cac:ScheduledServiceFrequency
            // 22. This key is index 86 in the consignment layout.
            d["cac:FinalDeliveryTransportationService"] = new string[] {
                "cbc:TransportServiceCode","cbc:TariffClassCode","cbc:Priority","cbc:FreightRateClassCode","cbc:TransportationServiceDescription","cbc:TransportationServiceDetailsURI","cbc:NominationDate","cbc:NominationTime",
                "cbc:Name","cbc:SequenceNumeric","cac:TransportEquipment","cac:SupportedTransportEquipment","cac:UnsupportedTransportEquipment","cac:CommodityClassification","cac:SupportedCommodityClassification","cac:UnsupportedCommodityClassification",
                "cac:TotalCapacityDimension","cac:ShipmentStage","cac:TransportEvent","cac:ResponsibleTransportServiceProviderParty","cac:EnvironmentalEmission","cac:EstimatedDurationPeriod","cac:ScheduledServiceFrequency"
            };
            // Country layout. This key is index 81 in the consignment layout.
            d["cac:FinalDestinationCountry"] = new string[] { "cbc:IdentificationCode","cbc:Name" };
            // Financial-account layout of nine children, shared with the payer, payee and
            // financing account keys. cbc:CurrencyCode is 5, cac:FinancialInstitutionBranch 7 and
            // cac:Country 8. This key is index 18 in the party layout and 14 in the person layout.
            d["cac:FinancialAccount"] = new string[] { "cbc:ID","cbc:Name","cbc:AliasName","cbc:AccountTypeCode","cbc:AccountFormatCode","cbc:CurrencyCode","cbc:PaymentNote","cac:FinancialInstitutionBranch","cac:Country" };
            // Three children: cbc:ID, cbc:Name and cac:Address. This key is index 2 in
            // cac:FinancialInstitutionBranch.
            d["cac:FinancialInstitution"] = new string[] { "cbc:ID","cbc:Name","cac:Address" };
            // Four children. cac:FinancialInstitution at 2 must precede cac:Address at 3. This key
            // is index 7 in the financial-account layout.
            d["cac:FinancialInstitutionBranch"] = new string[] { "cbc:ID","cbc:Name","cac:FinancialInstitution","cac:Address" };
            // Financial-account layout. This key is index 5 in cac:TradeFinancing.
            d["cac:FinancingFinancialAccount"] = new string[] { "cbc:ID","cbc:Name","cbc:AliasName","cbc:AccountTypeCode","cbc:AccountFormatCode","cbc:CurrencyCode","cbc:PaymentNote","cac:FinancialInstitutionBranch","cac:Country" };
            // Party layout. This key is index 4 in cac:TradeFinancing.
            d["cac:FinancingParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Location layout. This key is index 98 in the consignment layout and 28 in the
            // shipment layout.
            d["cac:FirstArrivalPortLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Temperature layout. This key is index 21 in cac:HazardousItem.
            d["cac:FlashpointTemperature"] = new string[] { "cbc:AttributeID","cbc:Measure","cbc:Description" };
            // Dimension layout. This key is index 20 in the handling-unit layout.
            d["cac:FloorSpaceMeasurementDimension"] = new string[] { "cbc:AttributeID","cbc:Measure","cbc:Description","cbc:MinimumMeasure","cbc:MaximumMeasure" };
            // Contract layout of fourteen children, the same as cac:TransportContract.
            // cbc:ContractTypeCode is 5, cac:ValidityPeriod 10 and cac:ContractualDelivery 13.
            // This key is index 8 in the exchange-rate layout.
            d["cac:ForeignExchangeContract"] = new string[] { "cbc:ID","cbc:IssueDate","cbc:IssueTime","cbc:NominationDate","cbc:NominationTime","cbc:ContractTypeCode","cbc:ContractType","cbc:Note","cbc:VersionID","cbc:Description","cac:ValidityPeriod","cac:ContractDocumentReference","cac:NominationPeriod","cac:ContractualDelivery" };
            // Allowance-charge layout. This key is index 92 in the consignment layout, 31 in the
            // shipment layout and 39 in the shipment-stage layout.
            d["cac:FreightAllowanceCharge"] = new string[] {
                "cbc:ID","cbc:ChargeIndicator","cbc:AllowanceChargeReasonCode","cbc:AllowanceChargeReason","cbc:MultiplierFactorNumeric","cbc:PrepaidIndicator","cbc:SequenceNumeric","cbc:Amount","cbc:BaseAmount",
                "cbc:AccountingCostCode","cbc:AccountingCost","cbc:PerUnitAmount","cac:TaxCategory","cac:TaxTotal","cac:PaymentMeans"
            };
            // Party layout. This key is index 68 in the consignment layout.
            d["cac:FreightForwarderParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Location layout. This key is index 40 in the shipment-stage layout.
            d["cac:FreightChargeLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Goods-item layout. The twenty-five cbc: children fill 0 to 24, cac:Item is 25 and
            // cac:MaximumTemperature 39. This key is index 22 in the shipment layout and 60, the
            // last, in the transport-equipment layout.
            d["cac:GoodsItem"] = new string[] {
                "cbc:ID","cbc:SequenceNumberID","cbc:Description","cbc:HazardousRiskIndicator","cbc:DeclaredCustomsValueAmount","cbc:DeclaredForCarriageValueAmount","cbc:DeclaredStatisticsValueAmount","cbc:FreeOnBoardValueAmount","cbc:InsuranceValueAmount","cbc:ValueAmount","cbc:GrossWeightMeasure","cbc:NetWeightMeasure","cbc:NetNetWeightMeasure","cbc:ChargeableWeightMeasure","cbc:GrossVolumeMeasure","cbc:NetVolumeMeasure","cbc:Quantity","cbc:PreferenceCriterionCode","cbc:RequiredCustomsID","cbc:CustomsStatusCode","cbc:CustomsTariffQuantity","cbc:CustomsImportClassifiedIndicator","cbc:ChargeableQuantity","cbc:ReturnableQuantity","cbc:TraceID",
                "cac:Item","cac:GoodsItemContainer","cac:FreightAllowanceCharge","cac:InvoiceLine","cac:Temperature","cac:ContainedGoodsItem","cac:OriginAddress","cac:Delivery","cac:Pickup","cac:Despatch","cac:MeasurementDimension","cac:ContainingPackage","cac:ShipmentDocumentReference","cac:MinimumTemperature","cac:MaximumTemperature"
            };
            // Three children: cbc:ID, cbc:Quantity and cac:TransportEquipment. This key is index
            // 26 in the goods-item layout.
            d["cac:GoodsItemContainer"] = new string[] { "cbc:ID","cbc:Quantity","cac:TransportEquipment" };
            // Transport-event layout. This key is index 44 in the transport-equipment layout.
            d["cac:HandlingTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Fourteen children: cbc:DeliveredQuantity 4, cbc:BackorderQuantity 5,
            // cac:OrderLineReference 10, cac:Item 12 and cac:Shipment 13. This key is index 10 in
            // the handling-unit layout.
            d["cac:HandlingUnitDespatchLine"] = new string[] { "cbc:ID","cbc:UUID","cbc:Note","cbc:LineStatusCode","cbc:DeliveredQuantity","cbc:BackorderQuantity","cbc:BackorderReason","cbc:OutstandingQuantity","cbc:OutstandingReason","cbc:OversupplyQuantity","cac:OrderLineReference","cac:DocumentReference","cac:Item","cac:Shipment" };
            // Three children: cbc:Information, cbc:Reference and cac:ApplicableAddress. This key
            // is index 48 in the transport-equipment layout.
            d["cac:HaulageTradingTerms"] = new string[] { "cbc:Information","cbc:Reference","cac:ApplicableAddress" };
            // Seven children. Here cac:MaximumTemperature at 5 precedes cac:MinimumTemperature at
            // 6, while the equipment and goods-item layouts list the minimum first. This key is
            // index 19 in cac:HazardousItem and 49 in transport equipment.
            d["cac:HazardousGoodsTransit"] = new string[] { "cbc:TransportEmergencyCardCode","cbc:PackingCriteriaCode","cbc:HazardousRegulationCode","cbc:InhalationToxicityZoneCode","cbc:TransportAuthorizationCode","cac:MaximumTemperature","cac:MinimumTemperature" };
            // Twenty-three children: cbc:UNDGCode 4, cbc:HazardClassID 13, cac:ContactParty 17 and
            // cac:SecondaryHazard 18. This key is index 21 in cac:Item.
            d["cac:HazardousItem"] = new string[] {
                "cbc:ID","cbc:PlacardNotation","cbc:PlacardEndorsement","cbc:AdditionalInformation","cbc:UNDGCode","cbc:EmergencyProceduresCode","cbc:MedicalFirstAidGuideCode","cbc:TechnicalName","cbc:CategoryName","cbc:HazardousCategoryCode","cbc:UpperOrangeHazardPlacardID","cbc:LowerOrangeHazardPlacardID","cbc:MarkingID","cbc:HazardClassID","cbc:NetWeightMeasure","cbc:NetVolumeMeasure","cbc:Quantity",
                "cac:ContactParty","cac:SecondaryHazard","cac:HazardousGoodsTransit","cac:EmergencyTemperature","cac:FlashpointTemperature","cac:AdditionalTemperature"
            };
            // Party layout. This key is index 76 in the consignment layout.
            d["cac:HazardousItemNotificationParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Party layout. This key is index 12 in cac:PartyLegalEntity.
            d["cac:HeadOfficeParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // The key is spelled "cac:ChildConsignment" and sits out of alphabetical order. Its
            // position has no effect because dictionary lookup does not depend on insertion order.
            d["cac:ChildConsignment"] = new string[] {
                "cbc:ID","cbc:CarrierAssignedID","cbc:ConsigneeAssignedID","cbc:ConsignorAssignedID","cbc:FreightForwarderAssignedID","cbc:BrokerAssignedID","cbc:ContractedCarrierAssignedID","cbc:PerformingCarrierAssignedID","cbc:SummaryDescription",
                "cbc:TotalInvoiceAmount","cbc:DeclaredCustomsValueAmount","cbc:TariffDescription","cbc:TariffCode","cbc:InsurancePremiumAmount","cbc:GrossWeightMeasure","cbc:NetWeightMeasure","cbc:NetNetWeightMeasure","cbc:ChargeableWeightMeasure","cbc:GrossVolumeMeasure",
                "cbc:NetVolumeMeasure","cbc:LoadingLengthMeasure","cbc:Remarks","cbc:HazardousRiskIndicator","cbc:AnimalFoodIndicator","cbc:HumanFoodIndicator","cbc:LivestockIndicator","cbc:BulkCargoIndicator","cbc:ContainerizedIndicator","cbc:GeneralCargoIndicator",
                "cbc:SpecialSecurityIndicator","cbc:ThirdPartyPayerIndicator","cbc:CarrierServiceInstructions","cbc:CustomsClearanceServiceInstructions","cbc:ForwarderServiceInstructions","cbc:SpecialServiceInstructions","cbc:SequenceID","cbc:ShippingPriorityLevelCode","cbc:HandlingCode","cbc:HandlingInstructions",
                "cbc:Information","cbc:TotalGoodsItemQuantity","cbc:TotalTransportHandlingUnitQuantity","cbc:InsuranceValueAmount","cbc:DeclaredForCarriageValueAmount","cbc:DeclaredStatisticsValueAmount","cbc:FreeOnBoardValueAmount","cbc:SpecialInstructions","cbc:SplitConsignmentIndicator","cbc:DeliveryInstructions",
                "cbc:ConsignmentQuantity","cbc:ConsolidatableIndicator","cbc:HaulageInstructions","cbc:LoadingSequenceID","cbc:ChildConsignmentQuantity","cbc:TotalPackagesQuantity","cac:ConsolidatedShipment","cac:CustomsDeclaration","cac:RequestedPickupTransportEvent","cac:RequestedDeliveryTransportEvent",
                "cac:PlannedPickupTransportEvent","cac:PlannedDeliveryTransportEvent","cac:Status","cac:ChildConsignment","cac:ConsigneeParty","cac:ExporterParty","cac:ConsignorParty","cac:ImporterParty","cac:CarrierParty","cac:FreightForwarderParty","cac:NotifyParty","cac:OriginalDespatchParty",
                "cac:FinalDeliveryParty","cac:PerformingCarrierParty","cac:SubstituteCarrierParty","cac:LogisticsOperatorParty","cac:TransportAdvisorParty","cac:HazardousItemNotificationParty","cac:InsuranceParty","cac:MortgageHolderParty","cac:BillOfLadingHolderParty","cac:OriginalDepartureCountry",
                "cac:FinalDestinationCountry","cac:TransitCountry","cac:TransportContract","cac:TransportEvent","cac:OriginalDespatchTransportationService","cac:FinalDeliveryTransportationService","cac:DeliveryTerms","cac:PaymentTerms","cac:CollectPaymentTerms","cac:DisbursementPaymentTerms",
                "cac:PrepaidPaymentTerms","cac:FreightAllowanceCharge","cac:ExtraAllowanceCharge","cac:MainCarriageShipmentStage","cac:PreCarriageShipmentStage","cac:OnCarriageShipmentStage","cac:TransportHandlingUnit","cac:FirstArrivalPortLocation","cac:LastExitPortLocation"
            };
            // Document-reference layout. This key is index 15 in the person layout.
            d["cac:IdentityDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Party layout. This key is index 66 in the consignment layout.
            d["cac:ImporterParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Party layout. This key is index 25 in cac:Item.
            d["cac:InformationContentProviderParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Party layout. This key is index 77 in the consignment layout.
            d["cac:InsuranceParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Overwritten by m_Build, which assigns "Invoice" again after this method returns.
            d["Invoice"] = new string[] {
                "ext:UBLExtensions","cbc:UBLVersionID","cbc:CustomizationID","cbc:ProfileID","cbc:ProfileExecutionID","cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DueDate","cbc:InvoiceTypeCode",
                "cbc:Note","cbc:TaxPointDate","cbc:DocumentCurrencyCode","cbc:TaxCurrencyCode","cbc:PricingCurrencyCode","cbc:PaymentCurrencyCode","cbc:PaymentAlternativeCurrencyCode","cbc:AccountingCostCode","cbc:AccountingCost","cbc:LineCountNumeric",
                "cbc:BuyerReference","cac:InvoicePeriod","cac:OrderReference","cac:BillingReference","cac:DespatchDocumentReference","cac:ReceiptDocumentReference","cac:StatementDocumentReference","cac:OriginatorDocumentReference","cac:ContractDocumentReference",
                "cac:AdditionalDocumentReference","cac:ProjectReference","cac:Signature","cac:AccountingSupplierParty","cac:AccountingCustomerParty","cac:PayeeParty","cac:BuyerCustomerParty","cac:SellerSupplierParty","cac:TaxRepresentativeParty",
                "cac:Delivery","cac:DeliveryTerms","cac:PaymentMeans","cac:PaymentTerms","cac:PrepaidPayment","cac:AllowanceCharge","cac:TaxExchangeRate","cac:PricingExchangeRate","cac:PaymentExchangeRate","cac:PaymentAlternativeExchangeRate",
                "cac:TaxTotal","cac:WithholdingTaxTotal","cac:LegalMonetaryTotal","cac:InvoiceLine"
            };
            // Document-reference layout. This key is index 0 in cac:BillingReference.
            d["cac:InvoiceDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Overwritten by m_Build for the same key.
            d["cac:InvoiceLine"] = new string[] {
                "cbc:ID","cbc:UUID","cbc:Note","cbc:InvoicedQuantity","cbc:LineExtensionAmount","cbc:TaxPointDate","cbc:AccountingCostCode","cbc:AccountingCost","cbc:PaymentPurposeCode","cbc:FreeOfChargeIndicator",
                "cac:InvoicePeriod","cac:OrderLineReference","cac:DespatchLineReference","cac:ReceiptLineReference","cac:BillingReference","cac:DocumentReference","cac:PricingReference","cac:OriginatorParty","cac:Delivery","cac:PaymentTerms","cac:AllowanceCharge","cac:TaxTotal","cac:WithholdingTaxTotal","cac:Item","cac:Price","cac:DeliveryTerms","cac:SubInvoiceLine","cac:ItemPriceExtension"
            };
            // Period layout. This key is index 23 in both roots and 10 in both line layouts, so
            // under Invoice it must follow cbc:BuyerReference at 22.
            d["cac:InvoicePeriod"] = new string[] { "cbc:StartDate","cbc:StartTime","cbc:EndDate","cbc:EndTime","cbc:DurationMeasure","cbc:DescriptionCode","cbc:Description" };
            // Party layout. This key is index 15 in the document-reference layout, 4 in
            // cac:Certificate, 5 in the item-identification layout and 1 in
            // cac:CustomsDeclaration.
            d["cac:IssuerParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Overwritten by m_Build for the same key.
            d["cac:Item"] = new string[] {
                "cbc:Description","cbc:PackQuantity","cbc:PackSizeNumeric","cbc:CatalogueIndicator","cbc:Name","cbc:HazardousRiskIndicator","cbc:AdditionalInformation","cbc:Keyword","cbc:BrandName","cbc:ModelName",
                "cac:BuyersItemIdentification","cac:SellersItemIdentification","cac:ManufacturersItemIdentification","cac:StandardItemIdentification","cac:CatalogueItemIdentification","cac:AdditionalItemIdentification","cac:CatalogueDocumentReference",
                "cac:ItemSpecificationDocumentReference","cac:OriginCountry","cac:CommodityClassification","cac:TransactionConditions","cac:HazardousItem","cac:ClassifiedTaxCategory","cac:AdditionalItemProperty","cac:ManufacturerParty",
                "cac:InformationContentProviderParty","cac:OriginAddress","cac:ItemInstance","cac:Certificate","cac:Dimension"
            };
            // Eight children: cbc:ProductTraceID 0, cbc:SerialID 5, cac:AdditionalItemProperty 6
            // and cac:LotIdentification 7. This key is index 27 in cac:Item.
            d["cac:ItemInstance"] = new string[] { "cbc:ProductTraceID","cbc:ManufactureDate","cbc:ManufactureTime","cbc:BestBeforeDate","cbc:RegistrationID","cbc:SerialID","cac:AdditionalItemProperty","cac:LotIdentification" };
            // Two children, cbc:Amount then cac:TaxTotal. This key is index 27, the last, in both
            // line layouts.
            d["cac:ItemPriceExtension"] = new string[] { "cbc:Amount","cac:TaxTotal" };
            // Three children: cbc:ID, cbc:Name and cbc:ImportanceCode. This key is index 10 in
            // cac:AdditionalItemProperty.
            d["cac:ItemPropertyGroup"] = new string[] { "cbc:ID","cbc:Name","cbc:ImportanceCode" };
            // Two children, cbc:MinimumValue then cbc:MaximumValue. This key is index 12 in
            // cac:AdditionalItemProperty.
            d["cac:ItemPropertyRange"] = new string[] { "cbc:MinimumValue","cbc:MaximumValue" };
            // Document-reference layout. This key is index 17 in cac:Item.
            d["cac:ItemSpecificationDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Address layout. This key is the last child of both cac:CorporateRegistrationScheme
            // and cac:TaxScheme.
            d["cac:JurisdictionRegionAddress"] = new string[] {
                "cbc:ID","cbc:AddressTypeCode","cbc:AddressFormatCode","cbc:Postbox","cbc:Floor","cbc:Room","cbc:StreetName","cbc:AdditionalStreetName","cbc:BlockName","cbc:BuildingName",
                "cbc:BuildingNumber","cbc:InhouseMail","cbc:Department","cbc:MarkAttention","cbc:MarkCare","cbc:PlotIdentification","cbc:CitySubdivisionName","cbc:CityName","cbc:PostalZone",
                "cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:Region","cbc:District","cbc:TimezoneOffset","cac:AddressLine","cac:Country","cac:LocationCoordinate"
            };
            // Three children: cbc:ID, cbc:Name and cbc:LocaleCode. This key is index 8 in the
            // party layout.
            d["cac:Language"] = new string[] { "cbc:ID","cbc:Name","cbc:LocaleCode" };
            // Location layout. This key is index 99, the very last, in the consignment layout and
            // 29 in the shipment layout.
            d["cac:LastExitPortLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Nine children: cbc:LineExtensionAmount 0, cbc:TaxExclusiveAmount 1,
            // cbc:TaxInclusiveAmount 2, cbc:PrepaidAmount 5, cbc:PayableAmount 7 and
            // cbc:PayableAlternativeAmount 8. This key is index 52 in both roots.
            d["cac:LegalMonetaryTotal"] = new string[] { "cbc:LineExtensionAmount","cbc:TaxExclusiveAmount","cbc:TaxInclusiveAmount","cbc:AllowanceTotalAmount","cbc:ChargeTotalAmount","cbc:PrepaidAmount","cbc:PayableRoundingAmount","cbc:PayableAmount","cbc:PayableAlternativeAmount" };
            // Location layout. This key is index 37 in the transport-equipment layout.
            d["cac:LoadingLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Location layout. This key is index 19 in the shipment-stage layout.
            d["cac:LoadingPortLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Party layout. This key is index 33 in the transport-equipment layout.
            d["cac:LoadingProofParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Transport-event layout. This key is index 22 in the shipment-stage layout and 45 in
            // transport equipment.
            d["cac:LoadingTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // The plain location key. This key is index 9 in the event layout.
            d["cac:Location"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Address layout. This key is index 1 in cac:DependentPriceReference.
            d["cac:LocationAddress"] = new string[] {
                "cbc:ID","cbc:AddressTypeCode","cbc:AddressFormatCode","cbc:Postbox","cbc:Floor","cbc:Room","cbc:StreetName","cbc:AdditionalStreetName","cbc:BlockName","cbc:BuildingName",
                "cbc:BuildingNumber","cbc:InhouseMail","cbc:Department","cbc:MarkAttention","cbc:MarkCare","cbc:PlotIdentification","cbc:CitySubdivisionName","cbc:CityName","cbc:PostalZone",
                "cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:Region","cbc:District","cbc:TimezoneOffset","cac:AddressLine","cac:Country","cac:LocationCoordinate"
            };
            // Eight children: cbc:CoordinateSystemCode 0, the three latitude children at 1 to 3,
            // the three longitude children at 4 to 6, and cbc:AltitudeMeasure 7. This key is index
            // 26, the last, in the address layout and 11 in the location layout.
            d["cac:LocationCoordinate"] = new string[] { "cbc:CoordinateSystemCode","cbc:LatitudeDegreesMeasure","cbc:LatitudeMinutesMeasure","cbc:LatitudeDirectionCode","cbc:LongitudeDegreesMeasure","cbc:LongitudeMinutesMeasure","cbc:LongitudeDirectionCode","cbc:AltitudeMeasure" };
            // Party layout. This key is index 74 in the consignment layout.
            d["cac:LogisticsOperatorParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Three children: cbc:LotNumberID, cbc:ExpiryDate and cac:AdditionalItemProperty. This
            // key is index 7 in cac:ItemInstance.
            d["cac:LotIdentification"] = new string[] { "cbc:LotNumberID","cbc:ExpiryDate","cac:AdditionalItemProperty" };
            // Shipment-stage layout of sixty-one children, the same as cac:ShipmentStage and the
            // pre- and on-carriage keys. cbc:PassengerQuantity at 15 is the last cbc: child,
            // cac:TransitPeriod at 16 the first cac: one and cac:ShipsSurgeonPerson at 60 the
            // last. This key is index 94 in the consignment layout.
            d["cac:MainCarriageShipmentStage"] = new string[] {
                "cbc:ID","cbc:TransportModeCode","cbc:TransportMeansTypeCode","cbc:TransitDirectionCode","cbc:PreCarriageIndicator","cbc:OnCarriageIndicator","cbc:EstimatedDeliveryDate","cbc:EstimatedDeliveryTime","cbc:RequiredDeliveryDate","cbc:RequiredDeliveryTime",
                "cbc:LoadingSequenceID","cbc:SuccessiveSequenceID","cbc:Instructions","cbc:DemurrageInstructions","cbc:CrewQuantity","cbc:PassengerQuantity","cac:TransitPeriod","cac:CarrierParty","cac:TransportMeans","cac:LoadingPortLocation","cac:UnloadingPortLocation","cac:TransshipPortLocation",
                "cac:LoadingTransportEvent","cac:ExaminationTransportEvent","cac:AvailabilityTransportEvent","cac:ExportationTransportEvent","cac:DischargeTransportEvent","cac:WarehousingTransportEvent","cac:TakeoverTransportEvent","cac:OptionalTakeoverTransportEvent","cac:DropoffTransportEvent","cac:ActualPickupTransportEvent","cac:DeliveryTransportEvent","cac:ReceiptTransportEvent","cac:StorageTransportEvent","cac:AcceptanceTransportEvent","cac:TerminalOperatorParty",
                "cac:CustomsAgentParty","cac:EstimatedTransitPeriod","cac:FreightAllowanceCharge","cac:FreightChargeLocation","cac:DetentionTransportEvent","cac:RequestedDepartureTransportEvent","cac:RequestedArrivalTransportEvent","cac:RequestedWaypointTransportEvent","cac:PlannedDepartureTransportEvent","cac:PlannedArrivalTransportEvent","cac:PlannedWaypointTransportEvent","cac:ActualDepartureTransportEvent","cac:ActualWaypointTransportEvent","cac:ActualArrivalTransportEvent","cac:TransportEvent","cac:EstimatedDepartureTransportEvent","cac:EstimatedArrivalTransportEvent",
                "cac:PassengerPerson","cac:DriverPerson","cac:ReportingPerson","cac:CrewMemberPerson","cac:SecurityOfficerPerson","cac:MasterPerson","cac:ShipsSurgeonPerson"
            };
            // Document-reference layout. This key is index 7, the last, in cac:PowerOfAttorney.
            d["cac:MandateDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Party layout. This key is index 24 in cac:Item.
            d["cac:ManufacturerParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Item-identification layout. This key is index 12 in cac:Item.
            d["cac:ManufacturersItemIdentification"] = new string[] { "cbc:ID","cbc:ExtendedID","cbc:BarcodeSymbologyID","cac:PhysicalAttribute","cac:MeasurementDimension","cac:IssuerParty" };
            // Eight children: cbc:VesselID 0, cbc:VesselName 1, cbc:GrossTonnageMeasure 4,
            // cac:RegistryCertificateDocumentReference 6 and cac:RegistryPortLocation 7. This key
            // is index 10 in the transport-means layout.
            d["cac:MaritimeTransport"] = new string[] { "cbc:VesselID","cbc:VesselName","cbc:RadioCallSignID","cbc:ShipsRequirements","cbc:GrossTonnageMeasure","cbc:NetTonnageMeasure","cac:RegistryCertificateDocumentReference","cac:RegistryPortLocation" };
            // Person layout. This key is index 59 in the shipment-stage layout.
            d["cac:MasterPerson"] = new string[] {
                "cbc:ID","cbc:FirstName","cbc:FamilyName","cbc:Title","cbc:MiddleName","cbc:OtherName","cbc:NameSuffix","cbc:JobTitle","cbc:NationalityID","cbc:GenderCode","cbc:BirthDate","cbc:BirthplaceName","cbc:OrganizationDepartment",
                "cac:Contact","cac:FinancialAccount","cac:IdentityDocumentReference","cac:ResidenceAddress"
            };
            // Delivery-unit layout. This key is index 22 in the delivery layout.
            d["cac:MaximumDeliveryUnit"] = new string[] { "cbc:BatchQuantity","cbc:ConsumerUnitQuantity","cbc:HazardousRiskIndicator" };
            // Temperature layout. This key is index 31 in the transport-equipment layout and 39 in
            // the goods-item layout.
            d["cac:MaximumTemperature"] = new string[] { "cbc:AttributeID","cbc:Measure","cbc:Description" };
            // Dimension layout of five children. This key is index 10 in the package layout and 28
            // in the transport-equipment layout.
            d["cac:MeasurementDimension"] = new string[] { "cbc:AttributeID","cbc:Measure","cbc:Description","cbc:MinimumMeasure","cbc:MaximumMeasure" };
            // Location layout. This key is index 2 in cac:EmissionCalculationMethod.
            d["cac:MeasurementFromLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Location layout. This key is index 3 in cac:EmissionCalculationMethod.
            d["cac:MeasurementToLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Delivery-unit layout. This key is index 21 in the delivery layout, one place before
            // the maximum.
            d["cac:MinimumDeliveryUnit"] = new string[] { "cbc:BatchQuantity","cbc:ConsumerUnitQuantity","cbc:HazardousRiskIndicator" };
            // Temperature layout. This key is index 30 in the transport-equipment layout and 38 in
            // the goods-item layout.
            d["cac:MinimumTemperature"] = new string[] { "cbc:AttributeID","cbc:Measure","cbc:Description" };
            // Party layout. This key is index 78 in the consignment layout.
            d["cac:MortgageHolderParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Period layout. This key is index 12 in the contract layout.
            d["cac:NominationPeriod"] = new string[] { "cbc:StartDate","cbc:StartTime","cbc:EndDate","cbc:EndTime","cbc:DurationMeasure","cbc:DescriptionCode","cbc:Description" };
            // Party layout. This key is index 4 in cac:PowerOfAttorney.
            d["cac:NotaryParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Party layout. This key is index 18 in the delivery layout, 15 in cac:Despatch and 69
            // in the consignment layout.
            d["cac:NotifyParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Shipment-stage layout. This key is index 96 in the consignment layout.
            d["cac:OnCarriageShipmentStage"] = new string[] {
                "cbc:ID","cbc:TransportModeCode","cbc:TransportMeansTypeCode","cbc:TransitDirectionCode","cbc:PreCarriageIndicator","cbc:OnCarriageIndicator","cbc:EstimatedDeliveryDate","cbc:EstimatedDeliveryTime","cbc:RequiredDeliveryDate","cbc:RequiredDeliveryTime",
                "cbc:LoadingSequenceID","cbc:SuccessiveSequenceID","cbc:Instructions","cbc:DemurrageInstructions","cbc:CrewQuantity","cbc:PassengerQuantity","cac:TransitPeriod","cac:CarrierParty","cac:TransportMeans","cac:LoadingPortLocation","cac:UnloadingPortLocation","cac:TransshipPortLocation",
                "cac:LoadingTransportEvent","cac:ExaminationTransportEvent","cac:AvailabilityTransportEvent","cac:ExportationTransportEvent","cac:DischargeTransportEvent","cac:WarehousingTransportEvent","cac:TakeoverTransportEvent","cac:OptionalTakeoverTransportEvent","cac:DropoffTransportEvent","cac:ActualPickupTransportEvent","cac:DeliveryTransportEvent","cac:ReceiptTransportEvent","cac:StorageTransportEvent","cac:AcceptanceTransportEvent","cac:TerminalOperatorParty",
                "cac:CustomsAgentParty","cac:EstimatedTransitPeriod","cac:FreightAllowanceCharge","cac:FreightChargeLocation","cac:DetentionTransportEvent","cac:RequestedDepartureTransportEvent","cac:RequestedArrivalTransportEvent","cac:RequestedWaypointTransportEvent","cac:PlannedDepartureTransportEvent","cac:PlannedArrivalTransportEvent","cac:PlannedWaypointTransportEvent","cac:ActualDepartureTransportEvent","cac:ActualWaypointTransportEvent","cac:ActualArrivalTransportEvent","cac:TransportEvent","cac:EstimatedDepartureTransportEvent","cac:EstimatedArrivalTransportEvent",
                "cac:PassengerPerson","cac:DriverPerson","cac:ReportingPerson","cac:CrewMemberPerson","cac:SecurityOfficerPerson","cac:MasterPerson","cac:ShipsSurgeonPerson"
            };
            // Party layout. This key is index 36 in the transport-equipment layout.
            d["cac:OperatingParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Transport-event layout. This key is index 29 in the shipment-stage layout.
            d["cac:OptionalTakeoverTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Five children: cbc:LineID 0, cbc:SalesOrderLineID 1, cbc:UUID 2, cbc:LineStatusCode
            // 3 and cac:OrderReference 4. It ends with cac:OrderReference, while the other line
            // references end with cac:DocumentReference. This key is index 11 in the invoice line.
            d["cac:OrderLineReference"] = new string[] { "cbc:LineID","cbc:SalesOrderLineID","cbc:UUID","cbc:LineStatusCode","cac:OrderReference" };
            // Overwritten by m_Build for the same key.
            d["cac:OrderReference"] = new string[] { "cbc:ID","cbc:SalesOrderID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:CustomerReference","cbc:OrderTypeCode","cac:DocumentReference" };
            // Address layout. This key is index 26 in cac:Item, 27 in the shipment layout and 31
            // in the goods-item layout.
            d["cac:OriginAddress"] = new string[] {
                "cbc:ID","cbc:AddressTypeCode","cbc:AddressFormatCode","cbc:Postbox","cbc:Floor","cbc:Room","cbc:StreetName","cbc:AdditionalStreetName","cbc:BlockName","cbc:BuildingName",
                "cbc:BuildingNumber","cbc:InhouseMail","cbc:Department","cbc:MarkAttention","cbc:MarkCare","cbc:PlotIdentification","cbc:CitySubdivisionName","cbc:CityName","cbc:PostalZone",
                "cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:Region","cbc:District","cbc:TimezoneOffset","cac:AddressLine","cac:Country","cac:LocationCoordinate"
            };
            // Country layout. This key is index 80 in the consignment layout.
            d["cac:OriginalDepartureCountry"] = new string[] { "cbc:IdentificationCode","cbc:Name" };
            // Party layout. This key is index 70 in the consignment layout.
            d["cac:OriginalDespatchParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Transportation-service layout. This key is index 85 in the consignment layout.
            d["cac:OriginalDespatchTransportationService"] = new string[] {
                "cbc:TransportServiceCode","cbc:TariffClassCode","cbc:Priority","cbc:FreightRateClassCode","cbc:TransportationServiceDescription","cbc:TransportationServiceDetailsURI","cbc:NominationDate","cbc:NominationTime",
                "cbc:Name","cbc:SequenceNumeric","cac:TransportEquipment","cac:SupportedTransportEquipment","cac:UnsupportedTransportEquipment","cac:CommodityClassification","cac:SupportedCommodityClassification","cac:UnsupportedCommodityClassification",
                "cac:TotalCapacityDimension","cac:ShipmentStage","cac:TransportEvent","cac:ResponsibleTransportServiceProviderParty","cac:EnvironmentalEmission","cac:EstimatedDurationPeriod","cac:ScheduledServiceFrequency"
            };
            // Document-reference layout. This key is index 9, the last, in cac:Signature.
            d["cac:OriginalDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Twelve children: cbc:LeadTimeMeasure 0, cac:ApplicableTerritoryAddress 5, cac:Price
            // 6, cac:Package 9 and cac:DependentPriceReference 11. This key is index 0 in
            // cac:PricingReference.
            d["cac:OriginalItemLocationQuantity"] = new string[] { "cbc:LeadTimeMeasure","cbc:MinimumQuantity","cbc:MaximumQuantity","cbc:HazardousRiskIndicator","cbc:TradingRestrictions","cac:ApplicableTerritoryAddress","cac:Price","cac:DeliveryUnit","cac:ApplicableTaxCategory","cac:Package","cac:AllowanceCharge","cac:DependentPriceReference" };
            // Document-reference layout. This key is index 29 in Invoice and 32 in CreditNote.
            d["cac:OriginatorDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Party layout. This key is index 17 in the invoice line and 18 in the credit note
            // line.
            d["cac:OriginatorParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Country layout. This key is index 18 in cac:Item.
            d["cac:OriginCountry"] = new string[] { "cbc:IdentificationCode","cbc:Name" };
            // Three children: cbc:ChannelCode, cbc:Channel and cbc:Value. This key is index 6 in
            // the contact layout.
            d["cac:OtherCommunication"] = new string[] { "cbc:ChannelCode","cbc:Channel","cbc:Value" };
            // Party layout. This key is index 35 in the transport-equipment layout and 11 in the
            // transport-means layout.
            d["cac:OwnerParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Package layout. This key is index 59 in the transport-equipment layout, 26 (the
            // last) in the handling-unit layout and 9 in cac:OriginalItemLocationQuantity.
            d["cac:Package"] = new string[] {
                "cbc:ID","cbc:Quantity","cbc:ReturnableMaterialIndicator","cbc:PackageLevelCode","cbc:PackagingTypeCode","cbc:PackingMaterial","cbc:TraceID","cac:ContainedPackage","cac:ContainingTransportEquipment","cac:GoodsItem","cac:MeasurementDimension",
                "cac:DeliveryUnit","cac:Delivery","cac:Pickup","cac:Despatch"
            };
            // Handling-unit layout of twenty-seven children, the same as
            // cac:TransportHandlingUnit. cbc:TraceID is 9, cac:ActualPackage 11,
            // cac:TransportEquipment 13 and cac:Package 26. This key is index 50 in the
            // transport-equipment layout.
            d["cac:PackagedTransportHandlingUnit"] = new string[] {
                "cbc:ID","cbc:TransportHandlingUnitTypeCode","cbc:HandlingCode","cbc:HandlingInstructions","cbc:HazardousRiskIndicator","cbc:TotalGoodsItemQuantity","cbc:TotalPackageQuantity","cbc:DamageRemarks","cbc:ShippingMarks","cbc:TraceID",
                "cac:HandlingUnitDespatchLine","cac:ActualPackage","cac:ReceivedHandlingUnitReceiptLine","cac:TransportEquipment","cac:TransportMeans","cac:HazardousGoodsTransit","cac:MeasurementDimension","cac:MinimumTemperature",
                "cac:MaximumTemperature","cac:GoodsItem","cac:FloorSpaceMeasurementDimension","cac:PalletSpaceMeasurementDimension","cac:ShipmentDocumentReference","cac:Status","cac:CustomsDeclaration","cac:ReferencedShipment","cac:Package"
            };
            // Dimension layout. This key is index 21 in the handling-unit layout.
            d["cac:PalletSpaceMeasurementDimension"] = new string[] { "cbc:AttributeID","cbc:Measure","cbc:Description","cbc:MinimumMeasure","cbc:MaximumMeasure" };
            // Overwritten by m_Build for the same key.
            d["cac:Party"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // A single child, cbc:ID at 0. This key is index 6 in the party layout.
            d["cac:PartyIdentification"] = new string[] { "cbc:ID" };
            // Overwritten by m_Build. Lookups use the child spelled "cbc:CorporationStockAmount"
            // from there, not "cbc:CorporateStockAmount" as listed here.
            d["cac:PartyLegalEntity"] = new string[] {
                "cbc:RegistrationName","cbc:CompanyID","cbc:RegistrationDate","cbc:RegistrationExpirationDate","cbc:CompanyLegalFormCode","cbc:CompanyLegalForm","cbc:SoleProprietorshipIndicator","cbc:CompanyLiquidationStatusCode",
                "cbc:CorporateStockAmount","cbc:FullyPaidSharesIndicator","cac:RegistrationAddress","cac:CorporateRegistrationScheme","cac:HeadOfficeParty","cac:ShareholderParty"
            };
            // A single child, cbc:Name at 0. This key is index 7 in the party layout.
            d["cac:PartyName"] = new string[] { "cbc:Name" };
            // Seven children: cbc:RegistrationName 0, cbc:CompanyID 1, cbc:TaxLevelCode 2,
            // cac:RegistrationAddress 5 and cac:TaxScheme 6. This key is index 11 in the party
            // layout.
            d["cac:PartyTaxScheme"] = new string[] { "cbc:RegistrationName","cbc:CompanyID","cbc:TaxLevelCode","cbc:ExemptionReasonCode","cbc:ExemptionReason","cac:RegistrationAddress","cac:TaxScheme" };
            // Person layout. This key is index 54 in the shipment-stage layout.
            d["cac:PassengerPerson"] = new string[] {
                "cbc:ID","cbc:FirstName","cbc:FamilyName","cbc:Title","cbc:MiddleName","cbc:OtherName","cbc:NameSuffix","cbc:JobTitle","cbc:NationalityID","cbc:GenderCode","cbc:BirthDate","cbc:BirthplaceName","cbc:OrganizationDepartment",
                "cac:Contact","cac:FinancialAccount","cac:IdentityDocumentReference","cac:ResidenceAddress"
            };
            // Financial-account layout. This key is index 9 in cac:PaymentMeans.
            d["cac:PayeeFinancialAccount"] = new string[] { "cbc:ID","cbc:Name","cbc:AliasName","cbc:AccountTypeCode","cbc:AccountFormatCode","cbc:CurrencyCode","cbc:PaymentNote","cac:FinancialInstitutionBranch","cac:Country" };
            // Party layout. This key is index 36 in Invoice and 37 in CreditNote.
            d["cac:PayeeParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Financial-account layout. This key is index 8 in cac:PaymentMeans and 6 in
            // cac:PaymentMandate.
            d["cac:PayerFinancialAccount"] = new string[] { "cbc:ID","cbc:Name","cbc:AliasName","cbc:AccountTypeCode","cbc:AccountFormatCode","cbc:CurrencyCode","cbc:PaymentNote","cac:FinancialInstitutionBranch","cac:Country" };
            // Party layout. This key is index 5 in cac:PaymentMandate.
            d["cac:PayerParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Exchange-rate layout. This key is index 49 in Invoice and 48 in CreditNote.
            d["cac:PaymentAlternativeExchangeRate"] = new string[] { "cbc:SourceCurrencyCode","cbc:SourceCurrencyBaseRate","cbc:TargetCurrencyCode","cbc:TargetCurrencyBaseRate","cbc:ExchangeMarketID","cbc:CalculationRate","cbc:MathematicOperatorCode","cbc:Date","cac:ForeignExchangeContract" };
            // Exchange-rate layout. This key is index 48 in Invoice and 47 in CreditNote.
            d["cac:PaymentExchangeRate"] = new string[] { "cbc:SourceCurrencyCode","cbc:SourceCurrencyBaseRate","cbc:TargetCurrencyCode","cbc:TargetCurrencyBaseRate","cbc:ExchangeMarketID","cbc:CalculationRate","cbc:MathematicOperatorCode","cbc:Date","cac:ForeignExchangeContract" };
            // Ten children: cbc:MandateTypeCode 1, cbc:MaximumPaidAmount 3, cac:PayerParty 5,
            // cac:PaymentReversalPeriod 8 and cac:Clause 9. This key is index 11 in
            // cac:PaymentMeans.
            d["cac:PaymentMandate"] = new string[] { "cbc:ID","cbc:MandateTypeCode","cbc:MaximumPaymentInstructionsNumeric","cbc:MaximumPaidAmount","cbc:SignatureID","cac:PayerParty","cac:PayerFinancialAccount","cac:ValidityPeriod","cac:PaymentReversalPeriod","cac:Clause" };
            // Overwritten by m_Build for the same key.
            d["cac:PaymentMeans"] = new string[] {
                "cbc:ID","cbc:PaymentMeansCode","cbc:PaymentDueDate","cbc:PaymentChannelCode","cbc:InstructionID","cbc:InstructionNote","cbc:PaymentID","cac:CardAccount","cac:PayerFinancialAccount","cac:PayeeFinancialAccount","cac:CreditAccount",
                "cac:PaymentMandate","cac:TradeFinancing"
            };
            // Period layout. This key is index 8 in cac:PaymentMandate.
            d["cac:PaymentReversalPeriod"] = new string[] { "cbc:StartDate","cbc:StartTime","cbc:EndDate","cbc:EndTime","cbc:DurationMeasure","cbc:DescriptionCode","cbc:Description" };
            // The plain payment-terms key. cbc:PaymentDueDate at 12 precedes
            // cbc:InstallmentDueDate at 13. This key is index 43 in Invoice, 44 in CreditNote and
            // 19 in the invoice line.
            d["cac:PaymentTerms"] = new string[] {
                "cbc:ID","cbc:PaymentMeansID","cbc:PrepaidPaymentReferenceID","cbc:Note","cbc:ReferenceEventCode","cbc:SettlementDiscountPercent","cbc:PenaltySurchargePercent","cbc:PaymentPercent","cbc:Amount","cbc:SettlementDiscountAmount","cbc:PenaltyAmount",
                "cbc:PaymentTermsDetailsURI","cbc:PaymentDueDate","cbc:InstallmentDueDate","cbc:InvoicingPartyReference","cac:SettlementPeriod","cac:PenaltyPeriod","cac:ExchangeRate","cac:ValidityPeriod"
            };
            // Period layout. This key is index 16 in the payment-terms layout.
            d["cac:PenaltyPeriod"] = new string[] { "cbc:StartDate","cbc:StartTime","cbc:EndDate","cbc:EndTime","cbc:DurationMeasure","cbc:DescriptionCode","cbc:Description" };
            // Party layout. This key is index 72 in the consignment layout.
            d["cac:PerformingCarrierParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Period layout. This key is index 11, the last, in the event layout.
            d["cac:Period"] = new string[] { "cbc:StartDate","cbc:StartTime","cbc:EndDate","cbc:EndTime","cbc:DurationMeasure","cbc:DescriptionCode","cbc:Description" };
            // The plain person key. This key is index 14 in the party layout.
            d["cac:Person"] = new string[] {
                "cbc:ID","cbc:FirstName","cbc:FamilyName","cbc:Title","cbc:MiddleName","cbc:OtherName","cbc:NameSuffix","cbc:JobTitle","cbc:NationalityID","cbc:GenderCode","cbc:BirthDate","cbc:BirthplaceName","cbc:OrganizationDepartment",
                "cac:Contact","cac:FinancialAccount","cac:IdentityDocumentReference","cac:ResidenceAddress"
            };
            // Four children: cbc:AttributeID, cbc:PositionCode, cbc:DescriptionCode and
            // cbc:Description. This key is index 3 in the item-identification layout.
            d["cac:PhysicalAttribute"] = new string[] { "cbc:AttributeID","cbc:PositionCode","cbc:DescriptionCode","cbc:Description" };
            // Location layout. This key is index 10 in the party layout.
            d["cac:PhysicalLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Nine children. Actual, earliest and latest pickup date and time pairs run from 1 to
            // 6, then cac:PickupLocation at 7 and cac:PickupParty at 8. This key is index 55 in
            // the transport-equipment layout and 33 in the goods-item layout.
            d["cac:Pickup"] = new string[] { "cbc:ID","cbc:ActualPickupDate","cbc:ActualPickupTime","cbc:EarliestPickupDate","cbc:EarliestPickupTime","cbc:LatestPickupDate","cbc:LatestPickupTime","cac:PickupLocation","cac:PickupParty" };
            // Location layout. This key is index 7 in cac:Pickup.
            d["cac:PickupLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Party layout. This key is index 8 in cac:Pickup.
            d["cac:PickupParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Transport-event layout. This key is index 43 in the transport-equipment layout.
            d["cac:PickupTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Transport-event layout. This key is index 46 in the shipment-stage layout.
            d["cac:PlannedArrivalTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Transport-event layout. This key is index 60 in the consignment layout.
            d["cac:PlannedDeliveryTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Transport-event layout. This key is index 45 in the shipment-stage layout.
            d["cac:PlannedDepartureTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Transport-event layout. This key is index 59 in the consignment layout.
            d["cac:PlannedPickupTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Transport-event layout. This key is index 47 in the shipment-stage layout.
            d["cac:PlannedWaypointTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Transport-event layout. This key is index 40 in the transport-equipment layout, the
            // first of its event children.
            d["cac:PositioningTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Overwritten by m_Build for the same key.
            d["cac:PostalAddress"] = new string[] {
                "cbc:ID","cbc:AddressTypeCode","cbc:AddressFormatCode","cbc:Postbox","cbc:Floor","cbc:Room","cbc:StreetName","cbc:AdditionalStreetName","cbc:BlockName","cbc:BuildingName","cbc:BuildingNumber","cbc:InhouseMail","cbc:Department","cbc:MarkAttention",
                "cbc:MarkCare","cbc:PlotIdentification","cbc:CitySubdivisionName","cbc:CityName","cbc:PostalZone","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:Region","cbc:District","cbc:TimezoneOffset","cac:AddressLine","cac:Country","cac:LocationCoordinate"
            };
            // Eight children: cbc:IssueDate 1, cac:NotaryParty 4, cac:AgentParty 5,
            // cac:WitnessParty 6 and cac:MandateDocumentReference 7. This key is index 17 in the
            // party layout.
            d["cac:PowerOfAttorney"] = new string[] { "cbc:ID","cbc:IssueDate","cbc:IssueTime","cbc:Description","cac:NotaryParty","cac:AgentParty","cac:WitnessParty","cac:MandateDocumentReference" };
            // Shipment-stage layout. This key is index 95 in the consignment layout.
            d["cac:PreCarriageShipmentStage"] = new string[] {
                "cbc:ID","cbc:TransportModeCode","cbc:TransportMeansTypeCode","cbc:TransitDirectionCode","cbc:PreCarriageIndicator","cbc:OnCarriageIndicator","cbc:EstimatedDeliveryDate","cbc:EstimatedDeliveryTime","cbc:RequiredDeliveryDate","cbc:RequiredDeliveryTime",
                "cbc:LoadingSequenceID","cbc:SuccessiveSequenceID","cbc:Instructions","cbc:DemurrageInstructions","cbc:CrewQuantity","cbc:PassengerQuantity","cac:TransitPeriod","cac:CarrierParty","cac:TransportMeans","cac:LoadingPortLocation","cac:UnloadingPortLocation","cac:TransshipPortLocation",
                "cac:LoadingTransportEvent","cac:ExaminationTransportEvent","cac:AvailabilityTransportEvent","cac:ExportationTransportEvent","cac:DischargeTransportEvent","cac:WarehousingTransportEvent","cac:TakeoverTransportEvent","cac:OptionalTakeoverTransportEvent","cac:DropoffTransportEvent","cac:ActualPickupTransportEvent","cac:DeliveryTransportEvent","cac:ReceiptTransportEvent","cac:StorageTransportEvent","cac:AcceptanceTransportEvent","cac:TerminalOperatorParty",
                "cac:CustomsAgentParty","cac:EstimatedTransitPeriod","cac:FreightAllowanceCharge","cac:FreightChargeLocation","cac:DetentionTransportEvent","cac:RequestedDepartureTransportEvent","cac:RequestedArrivalTransportEvent","cac:RequestedWaypointTransportEvent","cac:PlannedDepartureTransportEvent","cac:PlannedArrivalTransportEvent","cac:PlannedWaypointTransportEvent","cac:ActualDepartureTransportEvent","cac:ActualWaypointTransportEvent","cac:ActualArrivalTransportEvent","cac:TransportEvent","cac:EstimatedDepartureTransportEvent","cac:EstimatedArrivalTransportEvent",
                "cac:PassengerPerson","cac:DriverPerson","cac:ReportingPerson","cac:CrewMemberPerson","cac:SecurityOfficerPerson","cac:MasterPerson","cac:ShipsSurgeonPerson"
            };
            // Six children: cbc:PaidAmount 1, cbc:ReceivedDate 2, cbc:PaidDate 3, cbc:PaidTime 4
            // and cbc:InstructionID 5. This key is index 44 in Invoice. CreditNote does not list
            // it, so it gives -1 there.
            d["cac:PrepaidPayment"] = new string[] { "cbc:ID","cbc:PaidAmount","cbc:ReceivedDate","cbc:PaidDate","cbc:PaidTime","cbc:InstructionID" };
            // Payment-terms layout. This key is index 91 in the consignment layout.
            d["cac:PrepaidPaymentTerms"] = new string[] {
                "cbc:ID","cbc:PaymentMeansID","cbc:PrepaidPaymentReferenceID","cbc:Note","cbc:ReferenceEventCode","cbc:SettlementDiscountPercent","cbc:PenaltySurchargePercent","cbc:PaymentPercent","cbc:Amount","cbc:SettlementDiscountAmount","cbc:PenaltyAmount",
                "cbc:PaymentTermsDetailsURI","cbc:PaymentDueDate","cbc:InstallmentDueDate","cbc:InvoicingPartyReference","cac:SettlementPeriod","cac:PenaltyPeriod","cac:ExchangeRate","cac:ValidityPeriod"
            };
            // cac:PreviousPriceList lists itself as a child, and cac:SubsidiaryLocation does the
            // same. Both are plain name lists, so the self-reference cannot cause a loop.
            d["cac:PreviousPriceList"] = new string[] { "cbc:ID","cbc:StatusCode","cac:ValidityPeriod","cac:PreviousPriceList" };
            // Ten children: cbc:PriceAmount 0, cbc:BaseQuantity 1, cac:PriceList 7,
            // cac:AllowanceCharge 8 and cac:PricingExchangeRate 9. This key is index 24 in both
            // line layouts and 6 in cac:OriginalItemLocationQuantity.
            d["cac:Price"] = new string[] { "cbc:PriceAmount","cbc:BaseQuantity","cbc:PriceChangeReason","cbc:PriceTypeCode","cbc:PriceType","cbc:OrderableUnitFactorRate","cac:ValidityPeriod","cac:PriceList","cac:AllowanceCharge","cac:PricingExchangeRate" };
            // Four children, the same names as cac:PreviousPriceList, so a price list and its
            // earlier lists resolve through matching layouts. This key is index 7 in the price
            // layout.
            d["cac:PriceList"] = new string[] { "cbc:ID","cbc:StatusCode","cac:ValidityPeriod","cac:PreviousPriceList" };
            // Exchange-rate layout. This key is index 47 in Invoice, 46 in CreditNote and 9 in the
            // price layout.
            d["cac:PricingExchangeRate"] = new string[] { "cbc:SourceCurrencyCode","cbc:SourceCurrencyBaseRate","cbc:TargetCurrencyCode","cbc:TargetCurrencyBaseRate","cbc:ExchangeMarketID","cbc:CalculationRate","cbc:MathematicOperatorCode","cbc:Date","cac:ForeignExchangeContract" };
            // Two children: cac:OriginalItemLocationQuantity at 0 and
            // cac:AlternativeConditionPrice at 1. This key is index 16 in the invoice line and 17
            // in the credit note line.
            d["cac:PricingReference"] = new string[] { "cac:OriginalItemLocationQuantity","cac:AlternativeConditionPrice" };
            // Four children: cbc:ID, cbc:UUID, cbc:IssueDate and cac:WorkPhaseReference. This key
            // is index 32 in Invoice and 33 in CreditNote.
            d["cac:ProjectReference"] = new string[] { "cbc:ID","cbc:UUID","cbc:IssueDate","cac:WorkPhaseReference" };
            // Period layout. This key is index 14 in the delivery layout.
            d["cac:PromisedDeliveryPeriod"] = new string[] { "cbc:StartDate","cbc:StartTime","cbc:EndDate","cbc:EndTime","cbc:DurationMeasure","cbc:DescriptionCode","cbc:Description" };
            // Party layout. This key is index 32 in the transport-equipment layout.
            d["cac:ProviderParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Transport-event layout. This key is index 41 in the transport-equipment layout.
            d["cac:QuarantineTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Two children, cbc:TrainID then cbc:RailCarID. This key is index 9 in the
            // transport-means layout.
            d["cac:RailTransport"] = new string[] { "cbc:TrainID","cbc:RailCarID" };
            // Dimension layout. This key is index 11 in cac:AdditionalItemProperty.
            d["cac:RangeDimension"] = new string[] { "cbc:AttributeID","cbc:Measure","cbc:Description","cbc:MinimumMeasure","cbc:MaximumMeasure" };
            // Document-reference layout. This key is index 27 in Invoice and 28 in CreditNote.
            d["cac:ReceiptDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Line-reference layout. This key is index 13 in the invoice line and 14 in the credit
            // note line.
            d["cac:ReceiptLineReference"] = new string[] { "cbc:LineID","cbc:UUID","cbc:LineStatusCode","cac:DocumentReference" };
            // Transport-event layout. This key is index 33 in the shipment-stage layout.
            d["cac:ReceiptTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Twenty children: cbc:ReceivedQuantity 3, cbc:RejectedQuantity 6, cbc:ReceivedDate
            // 12, cac:OrderLineReference 15 and cac:Shipment 19. This key is index 12 in the
            // handling-unit layout.
            d["cac:ReceivedHandlingUnitReceiptLine"] = new string[] {
                "cbc:ID","cbc:UUID","cbc:Note","cbc:ReceivedQuantity","cbc:ShortQuantity","cbc:ShortageActionCode","cbc:RejectedQuantity","cbc:RejectReasonCode","cbc:RejectReason","cbc:RejectActionCode",
                "cbc:QuantityDiscrepancyCode","cbc:OversupplyQuantity","cbc:ReceivedDate","cbc:TimingComplaintCode","cbc:TimingComplaint","cac:OrderLineReference","cac:DespatchLineReference","cac:DocumentReference","cac:Item","cac:Shipment"
            };
            // Shipment layout. This key is index 25 in the handling-unit layout.
            d["cac:ReferencedShipment"] = new string[] {
                "cbc:ID","cbc:ShippingPriorityLevelCode","cbc:HandlingCode","cbc:HandlingInstructions","cbc:Information","cbc:GrossWeightMeasure","cbc:NetWeightMeasure","cbc:NetNetWeightMeasure","cbc:GrossVolumeMeasure","cbc:NetVolumeMeasure","cbc:TotalGoodsItemQuantity","cbc:TotalTransportHandlingUnitQuantity","cbc:InsuranceValueAmount","cbc:DeclaredCustomsValueAmount",
                "cbc:DeclaredForCarriageValueAmount","cbc:DeclaredStatisticsValueAmount","cbc:FreeOnBoardValueAmount","cbc:SpecialInstructions","cbc:DeliveryInstructions","cbc:SplitConsignmentIndicator","cbc:ConsignmentQuantity","cac:Consignment","cac:GoodsItem","cac:ShipmentStage","cac:Delivery","cac:TransportHandlingUnit","cac:ReturnAddress",
                "cac:OriginAddress","cac:FirstArrivalPortLocation","cac:LastExitPortLocation","cac:ExportCountry","cac:FreightAllowanceCharge"
            };
            // Address layout. This key is index 10 in cac:PartyLegalEntity and 5 in
            // cac:PartyTaxScheme.
            d["cac:RegistrationAddress"] = new string[] {
                "cbc:ID","cbc:AddressTypeCode","cbc:AddressFormatCode","cbc:Postbox","cbc:Floor","cbc:Room","cbc:StreetName","cbc:AdditionalStreetName","cbc:BlockName","cbc:BuildingName",
                "cbc:BuildingNumber","cbc:InhouseMail","cbc:Department","cbc:MarkAttention","cbc:MarkCare","cbc:PlotIdentification","cbc:CitySubdivisionName","cbc:CityName","cbc:PostalZone",
                "cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:Region","cbc:District","cbc:TimezoneOffset","cac:AddressLine","cac:Country","cac:LocationCoordinate"
            };
            // Document-reference layout. This key is index 6 in cac:MaritimeTransport.
            d["cac:RegistryCertificateDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Location layout. This key is index 7, the last, in cac:MaritimeTransport.
            d["cac:RegistryPortLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Document-reference layout. This key is index 5 in cac:BillingReference.
            d["cac:ReminderDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Shipment layout. This key is index 6 in the event layout. Each event lists a
            // reported shipment and each shipment lists stages full of events, so lookups can
            // follow these keys to any depth.
            d["cac:ReportedShipment"] = new string[] {
                "cbc:ID","cbc:ShippingPriorityLevelCode","cbc:HandlingCode","cbc:HandlingInstructions","cbc:Information","cbc:GrossWeightMeasure","cbc:NetWeightMeasure","cbc:NetNetWeightMeasure","cbc:GrossVolumeMeasure","cbc:NetVolumeMeasure","cbc:TotalGoodsItemQuantity","cbc:TotalTransportHandlingUnitQuantity","cbc:InsuranceValueAmount","cbc:DeclaredCustomsValueAmount",
                "cbc:DeclaredForCarriageValueAmount","cbc:DeclaredStatisticsValueAmount","cbc:FreeOnBoardValueAmount","cbc:SpecialInstructions","cbc:DeliveryInstructions","cbc:SplitConsignmentIndicator","cbc:ConsignmentQuantity","cac:Consignment","cac:GoodsItem","cac:ShipmentStage","cac:Delivery","cac:TransportHandlingUnit","cac:ReturnAddress",
                "cac:OriginAddress","cac:FirstArrivalPortLocation","cac:LastExitPortLocation","cac:ExportCountry","cac:FreightAllowanceCharge"
            };
            // Person layout. This key is index 56 in the shipment-stage layout.
            d["cac:ReportingPerson"] = new string[] {
                "cbc:ID","cbc:FirstName","cbc:FamilyName","cbc:Title","cbc:MiddleName","cbc:OtherName","cbc:NameSuffix","cbc:JobTitle","cbc:NationalityID","cbc:GenderCode","cbc:BirthDate","cbc:BirthplaceName","cbc:OrganizationDepartment",
                "cac:Contact","cac:FinancialAccount","cac:IdentityDocumentReference","cac:ResidenceAddress"
            };
            // Transport-event layout. This key is index 43 in the shipment-stage layout.
            d["cac:RequestedArrivalTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Period layout. This key is index 13 in the delivery layout.
            d["cac:RequestedDeliveryPeriod"] = new string[] { "cbc:StartDate","cbc:StartTime","cbc:EndDate","cbc:EndTime","cbc:DurationMeasure","cbc:DescriptionCode","cbc:Description" };
            // Transport-event layout. This key is index 58 in the consignment layout.
            d["cac:RequestedDeliveryTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Transport-event layout. This key is index 42 in the shipment-stage layout.
            d["cac:RequestedDepartureTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Period layout. This key is index 18, the last, in cac:Despatch.
            d["cac:RequestedDespatchPeriod"] = new string[] { "cbc:StartDate","cbc:StartTime","cbc:EndDate","cbc:EndTime","cbc:DurationMeasure","cbc:DescriptionCode","cbc:Description" };
            // Transport-event layout. This key is index 57 in the consignment layout.
            d["cac:RequestedPickupTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Transport-event layout. This key is index 44 in the shipment-stage layout.
            d["cac:RequestedWaypointTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Address layout. This key is index 16, the last, in the person layout.
            d["cac:ResidenceAddress"] = new string[] {
                "cbc:ID","cbc:AddressTypeCode","cbc:AddressFormatCode","cbc:Postbox","cbc:Floor","cbc:Room","cbc:StreetName","cbc:AdditionalStreetName","cbc:BlockName","cbc:BuildingName",
                "cbc:BuildingNumber","cbc:InhouseMail","cbc:Department","cbc:MarkAttention","cbc:MarkCare","cbc:PlotIdentification","cbc:CitySubdivisionName","cbc:CityName","cbc:PostalZone",
                "cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:Region","cbc:District","cbc:TimezoneOffset","cac:AddressLine","cac:Country","cac:LocationCoordinate"
            };
            // Party layout. This key is index 19 in the transportation-service layout.
            d["cac:ResponsibleTransportServiceProviderParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Eight children: cbc:ValidatorID 0, cbc:ValidationResultCode 1,
            // cbc:ValidateToolVersion 6 and cac:SignatoryParty 7. This key is index 16, the last,
            // in the document-reference layout.
            d["cac:ResultOfVerification"] = new string[] { "cbc:ValidatorID","cbc:ValidationResultCode","cbc:ValidationDate","cbc:ValidationTime","cbc:ValidateProcess","cbc:ValidateTool","cbc:ValidateToolVersion","cac:SignatoryParty" };
            // Address layout. This key is index 26 in the shipment layout.
            d["cac:ReturnAddress"] = new string[] {
                "cbc:ID","cbc:AddressTypeCode","cbc:AddressFormatCode","cbc:Postbox","cbc:Floor","cbc:Room","cbc:StreetName","cbc:AdditionalStreetName","cbc:BlockName","cbc:BuildingName",
                "cbc:BuildingNumber","cbc:InhouseMail","cbc:Department","cbc:MarkAttention","cbc:MarkCare","cbc:PlotIdentification","cbc:CitySubdivisionName","cbc:CityName","cbc:PostalZone",
                "cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:Region","cbc:District","cbc:TimezoneOffset","cac:AddressLine","cac:Country","cac:LocationCoordinate"
            };
            // A single child, cbc:LicensePlateID. This key is index 8 in the transport-means
            // layout.
            d["cac:RoadTransport"] = new string[] { "cbc:LicensePlateID" };
            // Five children: cbc:ID, cbc:PlacardNotation, cbc:PlacardEndorsement,
            // cbc:EmergencyProceduresCode and cbc:Extension. This key is index 18 in
            // cac:HazardousItem.
            d["cac:SecondaryHazard"] = new string[] { "cbc:ID","cbc:PlacardNotation","cbc:PlacardEndorsement","cbc:EmergencyProceduresCode","cbc:Extension" };
            // Person layout. This key is index 58 in the shipment-stage layout.
            d["cac:SecurityOfficerPerson"] = new string[] {
                "cbc:ID","cbc:FirstName","cbc:FamilyName","cbc:Title","cbc:MiddleName","cbc:OtherName","cbc:NameSuffix","cbc:JobTitle","cbc:NationalityID","cbc:GenderCode","cbc:BirthDate","cbc:BirthplaceName","cbc:OrganizationDepartment",
                "cac:Contact","cac:FinancialAccount","cac:IdentityDocumentReference","cac:ResidenceAddress"
            };
            // Document-reference layout. This key is index 3 in cac:BillingReference.
            d["cac:SelfBilledCreditNoteDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Document-reference layout. This key is index 1 in cac:BillingReference.
            d["cac:SelfBilledInvoiceDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Contact layout. This key is index 6 in the supplier-party layout and 4 in
            // cac:ServiceProviderParty.
            d["cac:SellerContact"] = new string[] { "cbc:ID","cbc:Name","cbc:Telephone","cbc:Telefax","cbc:ElectronicMail","cbc:Note","cac:OtherCommunication" };
            // Item-identification layout. This key is index 11 in cac:Item.
            d["cac:SellersItemIdentification"] = new string[] { "cbc:ID","cbc:ExtendedID","cbc:BarcodeSymbologyID","cac:PhysicalAttribute","cac:MeasurementDimension","cac:IssuerParty" };
            // Supplier-party layout, the same names as cac:AccountingSupplierParty. This key is
            // index 38 in Invoice and 39 in CreditNote.
            d["cac:SellerSupplierParty"] = new string[] { "cbc:CustomerAssignedAccountID","cbc:AdditionalAccountID","cbc:DataSendingCapability","cac:Party","cac:DespatchContact","cac:AccountingContact","cac:SellerContact" };
            // Allowance-charge layout. This key is index 51 in the transport-equipment layout.
            d["cac:ServiceAllowanceCharge"] = new string[] {
                "cbc:ID","cbc:ChargeIndicator","cbc:AllowanceChargeReasonCode","cbc:AllowanceChargeReason","cbc:MultiplierFactorNumeric","cbc:PrepaidIndicator","cbc:SequenceNumeric","cbc:Amount","cbc:BaseAmount",
                "cbc:AccountingCostCode","cbc:AccountingCost","cbc:PerUnitAmount","cac:TaxCategory","cac:TaxTotal","cac:PaymentMeans"
            };
            // Five children: cbc:ID, cbc:ServiceTypeCode, cbc:ServiceType, cac:Party and
            // cac:SellerContact. Every party layout lists this key at 16, but it does not use the
            // party layout itself. Its nested cac:Party resolves through the cac:Party key.
            d["cac:ServiceProviderParty"] = new string[] { "cbc:ID","cbc:ServiceTypeCode","cbc:ServiceType","cac:Party","cac:SellerContact" };
            // Period layout. This key is index 15 in the payment-terms layout.
            d["cac:SettlementPeriod"] = new string[] { "cbc:StartDate","cbc:StartTime","cbc:EndDate","cbc:EndTime","cbc:DurationMeasure","cbc:DescriptionCode","cbc:Description" };
            // "cbc:PartecipationPercent" is matched exactly as written here. Any other spelling in
            // a document gives -1.
            d["cac:ShareholderParty"] = new string[] { "cbc:PartecipationPercent","cac:Party" };
            // The plain shipment key. This key is index 23, the last, in the delivery layout, 13
            // in cac:HandlingUnitDespatchLine and 19 in cac:ReceivedHandlingUnitReceiptLine.
            d["cac:Shipment"] = new string[] {
                "cbc:ID","cbc:ShippingPriorityLevelCode","cbc:HandlingCode","cbc:HandlingInstructions","cbc:Information","cbc:GrossWeightMeasure","cbc:NetWeightMeasure","cbc:NetNetWeightMeasure","cbc:GrossVolumeMeasure","cbc:NetVolumeMeasure","cbc:TotalGoodsItemQuantity","cbc:TotalTransportHandlingUnitQuantity","cbc:InsuranceValueAmount","cbc:DeclaredCustomsValueAmount",
                "cbc:DeclaredForCarriageValueAmount","cbc:DeclaredStatisticsValueAmount","cbc:FreeOnBoardValueAmount","cbc:SpecialInstructions","cbc:DeliveryInstructions","cbc:SplitConsignmentIndicator","cbc:ConsignmentQuantity","cac:Consignment","cac:GoodsItem","cac:ShipmentStage","cac:Delivery","cac:TransportHandlingUnit","cac:ReturnAddress",
                "cac:OriginAddress","cac:FirstArrivalPortLocation","cac:LastExitPortLocation","cac:ExportCountry","cac:FreightAllowanceCharge"
            };
            // Document-reference layout. This key is index 57 in the transport-equipment layout,
            // 37 in the goods-item layout and 22 in the handling-unit layout.
            d["cac:ShipmentDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // The plain shipment-stage key. This key is index 23 in the shipment layout and 17 in
            // the transportation-service layout.
            d["cac:ShipmentStage"] = new string[] {
                "cbc:ID","cbc:TransportModeCode","cbc:TransportMeansTypeCode","cbc:TransitDirectionCode","cbc:PreCarriageIndicator","cbc:OnCarriageIndicator","cbc:EstimatedDeliveryDate","cbc:EstimatedDeliveryTime","cbc:RequiredDeliveryDate","cbc:RequiredDeliveryTime",
                "cbc:LoadingSequenceID","cbc:SuccessiveSequenceID","cbc:Instructions","cbc:DemurrageInstructions","cbc:CrewQuantity","cbc:PassengerQuantity","cac:TransitPeriod","cac:CarrierParty","cac:TransportMeans","cac:LoadingPortLocation","cac:UnloadingPortLocation","cac:TransshipPortLocation",
                "cac:LoadingTransportEvent","cac:ExaminationTransportEvent","cac:AvailabilityTransportEvent","cac:ExportationTransportEvent","cac:DischargeTransportEvent","cac:WarehousingTransportEvent","cac:TakeoverTransportEvent","cac:OptionalTakeoverTransportEvent","cac:DropoffTransportEvent","cac:ActualPickupTransportEvent","cac:DeliveryTransportEvent","cac:ReceiptTransportEvent","cac:StorageTransportEvent","cac:AcceptanceTransportEvent","cac:TerminalOperatorParty",
                "cac:CustomsAgentParty","cac:EstimatedTransitPeriod","cac:FreightAllowanceCharge","cac:FreightChargeLocation","cac:DetentionTransportEvent","cac:RequestedDepartureTransportEvent","cac:RequestedArrivalTransportEvent","cac:RequestedWaypointTransportEvent","cac:PlannedDepartureTransportEvent","cac:PlannedArrivalTransportEvent","cac:PlannedWaypointTransportEvent","cac:ActualDepartureTransportEvent","cac:ActualWaypointTransportEvent","cac:ActualArrivalTransportEvent","cac:TransportEvent","cac:EstimatedDepartureTransportEvent","cac:EstimatedArrivalTransportEvent",
                "cac:PassengerPerson","cac:DriverPerson","cac:ReportingPerson","cac:CrewMemberPerson","cac:SecurityOfficerPerson","cac:MasterPerson","cac:ShipsSurgeonPerson"
            };
            // Person layout. This key is index 60, the last, in the shipment-stage layout.
            d["cac:ShipsSurgeonPerson"] = new string[] {
                "cbc:ID","cbc:FirstName","cbc:FamilyName","cbc:Title","cbc:MiddleName","cbc:OtherName","cbc:NameSuffix","cbc:JobTitle","cbc:NationalityID","cbc:GenderCode","cbc:BirthDate","cbc:BirthplaceName","cbc:OrganizationDepartment",
                "cac:Contact","cac:FinancialAccount","cac:IdentityDocumentReference","cac:ResidenceAddress"
            };
            // A single child, cbc:WeekDayCode. This key is index 22, the last, in the
            // transportation-service layout.
            d["cac:ScheduledServiceFrequency"] = new string[] { "cbc:WeekDayCode" };
            // Party layout. This key is index 7 in both cac:Signature and
            // cac:ResultOfVerification.
            d["cac:SignatoryParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Ten children: cbc:ID 0, cbc:ValidationDate 2, cbc:SignatureMethod 6,
            // cac:SignatoryParty 7 and cac:DigitalSignatureAttachment 8. This key is index 33 in
            // Invoice, 34 in CreditNote, 10 in the event layout and 6 in cac:Certificate.
            d["cac:Signature"] = new string[] {
                "cbc:ID","cbc:Note","cbc:ValidationDate","cbc:ValidationTime","cbc:ValidatorID","cbc:CanonicalizationMethod","cbc:SignatureMethod","cac:SignatoryParty","cac:DigitalSignatureAttachment","cac:OriginalDocumentReference"
            };
            // Item-identification layout. This key is index 13 in cac:Item.
            d["cac:StandardItemIdentification"] = new string[] { "cbc:ID","cbc:ExtendedID","cbc:BarcodeSymbologyID","cac:PhysicalAttribute","cac:MeasurementDimension","cac:IssuerParty" };
            // Document-reference layout. This key is index 28 in Invoice and 31 in CreditNote.
            d["cac:StatementDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Status layout. This key is index 61 in the consignment layout, 23 in the
            // handling-unit layout and 5 in cac:DiscrepancyResponse.
            d["cac:Status"] = new string[] { "cbc:ConditionCode","cbc:ReferenceDate","cbc:ReferenceTime","cbc:Description","cbc:StatusReasonCode","cbc:StatusReason","cbc:SequenceID","cbc:Text","cbc:IndicationIndicator","cbc:Percent","cbc:ReliabilityPercent","cac:Condition" };
            // Location layout. This key is index 39 in the transport-equipment layout.
            d["cac:StorageLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Transport-event layout. This key is index 34 in the shipment-stage layout.
            d["cac:StorageTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Three children: cbc:LocationID, cbc:Location and cac:MeasurementDimension. This key
            // is index 6 in the transport-means layout.
            d["cac:Stowage"] = new string[] { "cbc:LocationID","cbc:Location","cac:MeasurementDimension" };
            // Credit-note line layout. It lists itself at 26, so credit note sub-lines nested to
            // any depth resolve through this key.
            d["cac:SubCreditNoteLine"] = new string[] {
                "cbc:ID","cbc:UUID","cbc:Note","cbc:CreditedQuantity","cbc:LineExtensionAmount","cbc:TaxPointDate","cbc:AccountingCostCode","cbc:AccountingCost","cbc:PaymentPurposeCode","cbc:FreeOfChargeIndicator",
                "cac:InvoicePeriod","cac:OrderLineReference","cac:DiscrepancyResponse","cac:DespatchLineReference","cac:ReceiptLineReference","cac:BillingReference","cac:DocumentReference","cac:PricingReference","cac:OriginatorParty","cac:Delivery","cac:PaymentTerms","cac:TaxTotal","cac:AllowanceCharge","cac:Item","cac:Price","cac:DeliveryTerms","cac:SubCreditNoteLine","cac:ItemPriceExtension"
            };
            // Invoice line layout, the same twenty-eight names as the m_Build cac:InvoiceLine
            // entry. It lists itself at 26, so sub-lines nested to any depth resolve here.
            d["cac:SubInvoiceLine"] = new string[] {
                "cbc:ID","cbc:UUID","cbc:Note","cbc:InvoicedQuantity","cbc:LineExtensionAmount","cbc:TaxPointDate","cbc:AccountingCostCode","cbc:AccountingCost","cbc:PaymentPurposeCode","cbc:FreeOfChargeIndicator",
                "cac:InvoicePeriod","cac:OrderLineReference","cac:DespatchLineReference","cac:ReceiptLineReference","cac:BillingReference","cac:DocumentReference","cac:PricingReference","cac:OriginatorParty","cac:Delivery","cac:PaymentTerms","cac:AllowanceCharge","cac:TaxTotal","cac:WithholdingTaxTotal","cac:Item","cac:Price","cac:DeliveryTerms","cac:SubInvoiceLine","cac:ItemPriceExtension"
            };
            // Location layout. Like every location key it lists cac:SubsidiaryLocation at 10, here
            // pointing back at itself.
            d["cac:SubsidiaryLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Party layout. This key is index 73 in the consignment layout.
            d["cac:SubstituteCarrierParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Supplier-party layout. This key is index 34 in the transport-equipment layout.
            d["cac:SupplierParty"] = new string[] { "cbc:CustomerAssignedAccountID","cbc:AdditionalAccountID","cbc:DataSendingCapability","cac:Party","cac:DespatchContact","cac:AccountingContact","cac:SellerContact" };
            // Commodity-classification layout. This key is index 14 in the transportation-service
            // layout.
            d["cac:SupportedCommodityClassification"] = new string[] { "cbc:NatureCode","cbc:CargoTypeCode","cbc:CommodityCode","cbc:ItemClassificationCode" };
            // Transport-equipment layout. This key is index 11 in the transportation-service
            // layout.
            d["cac:SupportedTransportEquipment"] = new string[] {
                "cbc:ID","cbc:ReferencedConsignmentID","cbc:TransportEquipmentTypeCode","cbc:ProviderTypeCode","cbc:OwnerTypeCode","cbc:SizeTypeCode","cbc:DispositionCode","cbc:FullnessIndicationCode","cbc:RefrigerationOnIndicator","cbc:Information",
                "cbc:ReturnabilityIndicator","cbc:LegalStatusIndicator","cbc:AirFlowPercent","cbc:HumidityPercent","cbc:AnimalFoodApprovedIndicator","cbc:HumanFoodApprovedIndicator","cbc:DangerousGoodsApprovedIndicator","cbc:RefrigeratedIndicator","cbc:Characteristics",
                "cbc:DamageRemarks","cbc:Description","cbc:SpecialTransportRequirements","cbc:GrossWeightMeasure","cbc:GrossVolumeMeasure","cbc:TareWeightMeasure","cbc:TrackingDeviceCode","cbc:PowerIndicator","cbc:TraceID","cac:MeasurementDimension",
                "cac:TransportEquipmentSeal","cac:MinimumTemperature","cac:MaximumTemperature","cac:ProviderParty","cac:LoadingProofParty","cac:SupplierParty","cac:OwnerParty","cac:OperatingParty","cac:LoadingLocation","cac:UnloadingLocation","cac:StorageLocation",
                "cac:PositioningTransportEvent","cac:QuarantineTransportEvent","cac:DeliveryTransportEvent","cac:PickupTransportEvent","cac:HandlingTransportEvent","cac:LoadingTransportEvent","cac:TransportEvent","cac:ApplicableTransportMeans","cac:HaulageTradingTerms",
                "cac:HazardousGoodsTransit","cac:PackagedTransportHandlingUnit","cac:ServiceAllowanceCharge","cac:FreightAllowanceCharge","cac:AttachedTransportEquipment","cac:Delivery","cac:Pickup","cac:Despatch",
                "cac:ShipmentDocumentReference","cac:ContainedInTransportEquipment","cac:Package","cac:GoodsItem"
            };
            // Transport-event layout. This key is index 28 in the shipment-stage layout.
            d["cac:TakeoverTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Tax-category layout. This key is index 9, the last, in cac:TaxSubtotal and 12 in the
            // allowance-charge layout.
            d["cac:TaxCategory"] = new string[] { "cbc:ID","cbc:Name","cbc:Percent","cbc:BaseUnitMeasure","cbc:PerUnitAmount","cbc:TaxExemptionReasonCode","cbc:TaxExemptionReason","cbc:TierRange","cbc:TierRatePercent","cac:TaxScheme" };
            // Exchange-rate layout. This key is index 46 in Invoice and 45 in CreditNote.
            d["cac:TaxExchangeRate"] = new string[] { "cbc:SourceCurrencyCode","cbc:SourceCurrencyBaseRate","cbc:TargetCurrencyCode","cbc:TargetCurrencyBaseRate","cbc:ExchangeMarketID","cbc:CalculationRate","cbc:MathematicOperatorCode","cbc:Date","cac:ForeignExchangeContract" };
            // Party layout. This key is index 39 in Invoice and 40 in CreditNote.
            d["cac:TaxRepresentativeParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Five children: cbc:ID 0, cbc:Name 1, cbc:TaxTypeCode 2, cbc:CurrencyCode 3 and
            // cac:JurisdictionRegionAddress 4. This key is index 9 in the tax-category layout and
            // 6 in cac:PartyTaxScheme.
            d["cac:TaxScheme"] = new string[] { "cbc:ID","cbc:Name","cbc:TaxTypeCode","cbc:CurrencyCode","cac:JurisdictionRegionAddress" };
            // Ten children: cbc:TaxableAmount 0, cbc:TaxAmount 1, cbc:Percent 4 and
            // cac:TaxCategory 9. This key is index 4, the last, in the tax-total layout.
            d["cac:TaxSubtotal"] = new string[] { "cbc:TaxableAmount","cbc:TaxAmount","cbc:CalculationSequenceNumeric","cbc:TransactionCurrencyTaxAmount","cbc:Percent","cbc:BaseUnitMeasure","cbc:PerUnitAmount","cbc:TierRange","cbc:TierRatePercent","cac:TaxCategory" };
            // Tax-total layout of five children, the same as cac:WithholdingTaxTotal:
            // cbc:TaxAmount 0, cbc:RoundingAmount 1, cbc:TaxEvidenceIndicator 2,
            // cbc:TaxIncludedIndicator 3 and cac:TaxSubtotal 4. This key is index 50 in both
            // roots.
            d["cac:TaxTotal"] = new string[] { "cbc:TaxAmount","cbc:RoundingAmount","cbc:TaxEvidenceIndicator","cbc:TaxIncludedIndicator","cac:TaxSubtotal" };
            // Temperature layout. This key is index 29 in the goods-item layout.
            d["cac:Temperature"] = new string[] { "cbc:AttributeID","cbc:Measure","cbc:Description" };
            // Party layout. This key is index 36 in the shipment-stage layout.
            d["cac:TerminalOperatorParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Dimension layout. This key is index 16 in the transportation-service layout.
            d["cac:TotalCapacityDimension"] = new string[] { "cbc:AttributeID","cbc:Measure","cbc:Description","cbc:MinimumMeasure","cbc:MaximumMeasure" };
            // Seven children: cbc:FinancingInstrumentCode 1, cac:ContractDocumentReference 2,
            // cac:FinancingParty 4 and cac:Clause 6. This key is index 12, the last, in
            // cac:PaymentMeans.
            d["cac:TradeFinancing"] = new string[] { "cbc:ID","cbc:FinancingInstrumentCode","cac:ContractDocumentReference","cac:DocumentReference","cac:FinancingParty","cac:FinancingFinancialAccount","cac:Clause" };
            // Four children: cbc:ID, cbc:ActionCode, cbc:Description and cac:DocumentReference.
            // This key is index 20 in cac:Item.
            d["cac:TransactionConditions"] = new string[] { "cbc:ID","cbc:ActionCode","cbc:Description","cac:DocumentReference" };
            // Country layout. This key is index 82 in the consignment layout.
            d["cac:TransitCountry"] = new string[] { "cbc:IdentificationCode","cbc:Name" };
            // Period layout. This key is index 16 in the shipment-stage layout.
            d["cac:TransitPeriod"] = new string[] { "cbc:StartDate","cbc:StartTime","cbc:EndDate","cbc:EndTime","cbc:DurationMeasure","cbc:DescriptionCode","cbc:Description" };
            // Party layout. This key is index 75 in the consignment layout.
            d["cac:TransportAdvisorParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Contract layout. This key is index 83 in the consignment layout.
            d["cac:TransportContract"] = new string[] { "cbc:ID","cbc:IssueDate","cbc:IssueTime","cbc:NominationDate","cbc:NominationTime","cbc:ContractTypeCode","cbc:ContractType","cbc:Note","cbc:VersionID","cbc:Description","cac:ValidityPeriod","cac:ContractDocumentReference","cac:NominationPeriod","cac:ContractualDelivery" };
            // The plain transport-equipment key. This key is index 2 in cac:GoodsItemContainer, 13
            // in the handling-unit layout and 10 in the transportation-service layout.
            d["cac:TransportEquipment"] = new string[] {
                "cbc:ID","cbc:ReferencedConsignmentID","cbc:TransportEquipmentTypeCode","cbc:ProviderTypeCode","cbc:OwnerTypeCode","cbc:SizeTypeCode","cbc:DispositionCode","cbc:FullnessIndicationCode","cbc:RefrigerationOnIndicator","cbc:Information",
                "cbc:ReturnabilityIndicator","cbc:LegalStatusIndicator","cbc:AirFlowPercent","cbc:HumidityPercent","cbc:AnimalFoodApprovedIndicator","cbc:HumanFoodApprovedIndicator","cbc:DangerousGoodsApprovedIndicator","cbc:RefrigeratedIndicator","cbc:Characteristics",
                "cbc:DamageRemarks","cbc:Description","cbc:SpecialTransportRequirements","cbc:GrossWeightMeasure","cbc:GrossVolumeMeasure","cbc:TareWeightMeasure","cbc:TrackingDeviceCode","cbc:PowerIndicator","cbc:TraceID","cac:MeasurementDimension",
                "cac:TransportEquipmentSeal","cac:MinimumTemperature","cac:MaximumTemperature","cac:ProviderParty","cac:LoadingProofParty","cac:SupplierParty","cac:OwnerParty","cac:OperatingParty","cac:LoadingLocation","cac:UnloadingLocation","cac:StorageLocation",
                "cac:PositioningTransportEvent","cac:QuarantineTransportEvent","cac:DeliveryTransportEvent","cac:PickupTransportEvent","cac:HandlingTransportEvent","cac:LoadingTransportEvent","cac:TransportEvent","cac:ApplicableTransportMeans","cac:HaulageTradingTerms",
                "cac:HazardousGoodsTransit","cac:PackagedTransportHandlingUnit","cac:ServiceAllowanceCharge","cac:FreightAllowanceCharge","cac:AttachedTransportEquipment","cac:Delivery","cac:Pickup","cac:Despatch",
                "cac:ShipmentDocumentReference","cac:ContainedInTransportEquipment","cac:Package","cac:GoodsItem"
            };
            // Five children: cbc:ID, cbc:SealIssuerTypeCode, cbc:Condition, cbc:SealStatusCode and
            // cbc:SealingPartyType. This key is index 29 in the transport-equipment layout.
            d["cac:TransportEquipmentSeal"] = new string[] { "cbc:ID","cbc:SealIssuerTypeCode","cbc:Condition","cbc:SealStatusCode","cbc:SealingPartyType" };
            // The plain transport-event key. This key is index 46 in transport equipment, 51 in
            // the shipment stage, 84 in the consignment layout and 18 in the
            // transportation-service layout.
            d["cac:TransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Handling-unit layout. This key is index 25 in the shipment layout and 97 in the
            // consignment layout.
            d["cac:TransportHandlingUnit"] = new string[] {
                "cbc:ID","cbc:TransportHandlingUnitTypeCode","cbc:HandlingCode","cbc:HandlingInstructions","cbc:HazardousRiskIndicator","cbc:TotalGoodsItemQuantity","cbc:TotalPackageQuantity","cbc:DamageRemarks","cbc:ShippingMarks","cbc:TraceID",
                "cac:HandlingUnitDespatchLine","cac:ActualPackage","cac:ReceivedHandlingUnitReceiptLine","cac:TransportEquipment","cac:TransportMeans","cac:HazardousGoodsTransit","cac:MeasurementDimension","cac:MinimumTemperature","cac:MaximumTemperature",
                "cac:GoodsItem","cac:FloorSpaceMeasurementDimension","cac:PalletSpaceMeasurementDimension","cac:ShipmentDocumentReference","cac:Status","cac:CustomsDeclaration","cac:ReferencedShipment","cac:Package"
            };
            // Transport-means layout. This key is index 18 in the shipment-stage layout and 14 in
            // the handling-unit layout.
            d["cac:TransportMeans"] = new string[] { "cbc:JourneyID","cbc:RegistrationNationalityID","cbc:RegistrationNationality","cbc:DirectionCode","cbc:TransportMeansTypeCode","cbc:TradeServiceCode","cac:Stowage","cac:AirTransport","cac:RoadTransport","cac:RailTransport","cac:MaritimeTransport","cac:OwnerParty","cac:MeasurementDimension" };
            // Location layout. This key is index 21 in the shipment-stage layout.
            d["cac:TransshipPortLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Location layout. This key is index 38 in the transport-equipment layout.
            d["cac:UnloadingLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Location layout. This key is index 20 in the shipment-stage layout.
            d["cac:UnloadingPortLocation"] = new string[] { "cbc:ID","cbc:Description","cbc:Conditions","cbc:CountrySubentity","cbc:CountrySubentityCode","cbc:LocationTypeCode","cbc:InformationURI","cbc:Name","cac:ValidityPeriod","cac:Address","cac:SubsidiaryLocation","cac:LocationCoordinate" };
            // Commodity-classification layout. This key is index 15 in the transportation-service
            // layout.
            d["cac:UnsupportedCommodityClassification"] = new string[] { "cbc:NatureCode","cbc:CargoTypeCode","cbc:CommodityCode","cbc:ItemClassificationCode" };
            // Transport-equipment layout. This key is index 12 in the transportation-service
            // layout.
            d["cac:UnsupportedTransportEquipment"] = new string[] {
                "cbc:ID","cbc:ReferencedConsignmentID","cbc:TransportEquipmentTypeCode","cbc:ProviderTypeCode","cbc:OwnerTypeCode","cbc:SizeTypeCode","cbc:DispositionCode","cbc:FullnessIndicationCode","cbc:RefrigerationOnIndicator","cbc:Information",
                "cbc:ReturnabilityIndicator","cbc:LegalStatusIndicator","cbc:AirFlowPercent","cbc:HumidityPercent","cbc:AnimalFoodApprovedIndicator","cbc:HumanFoodApprovedIndicator","cbc:DangerousGoodsApprovedIndicator","cbc:RefrigeratedIndicator","cbc:Characteristics",
                "cbc:DamageRemarks","cbc:Description","cbc:SpecialTransportRequirements","cbc:GrossWeightMeasure","cbc:GrossVolumeMeasure","cbc:TareWeightMeasure","cbc:TrackingDeviceCode","cbc:PowerIndicator","cbc:TraceID","cac:MeasurementDimension",
                "cac:TransportEquipmentSeal","cac:MinimumTemperature","cac:MaximumTemperature","cac:ProviderParty","cac:LoadingProofParty","cac:SupplierParty","cac:OwnerParty","cac:OperatingParty","cac:LoadingLocation","cac:UnloadingLocation","cac:StorageLocation",
                "cac:PositioningTransportEvent","cac:QuarantineTransportEvent","cac:DeliveryTransportEvent","cac:PickupTransportEvent","cac:HandlingTransportEvent","cac:LoadingTransportEvent","cac:TransportEvent","cac:ApplicableTransportMeans","cac:HaulageTradingTerms",
                "cac:HazardousGoodsTransit","cac:PackagedTransportHandlingUnit","cac:ServiceAllowanceCharge","cac:FreightAllowanceCharge","cac:AttachedTransportEquipment","cac:Delivery","cac:Pickup","cac:Despatch",
                "cac:ShipmentDocumentReference","cac:ContainedInTransportEquipment","cac:Package","cac:GoodsItem"
            };
            // Period layout. This key is index 9 in cac:AdditionalItemProperty.
            d["cac:UsabilityPeriod"] = new string[] { "cbc:StartDate","cbc:StartTime","cbc:EndDate","cbc:EndTime","cbc:DurationMeasure","cbc:DescriptionCode","cbc:Description" };
            // Period layout. This key is index 14 in the document-reference layout, 6 in the price
            // layout and 18, the last, in the payment-terms layout.
            d["cac:ValidityPeriod"] = new string[] { "cbc:StartDate","cbc:StartTime","cbc:EndDate","cbc:EndTime","cbc:DurationMeasure","cbc:DescriptionCode","cbc:Description" };
            // Transport-event layout. This key is index 27 in the shipment-stage layout.
            d["cac:WarehousingTransportEvent"] = new string[] {
                "cbc:IdentificationID","cbc:OccurrenceDate","cbc:OccurrenceTime","cbc:TransportEventTypeCode","cbc:Description","cbc:CompletionIndicator","cac:ReportedShipment","cac:CurrentStatus","cac:Contact","cac:Location","cac:Signature","cac:Period"
            };
            // Tax-total layout. This key is index 51 in both roots and 22 in the invoice line. The
            // credit note line does not list it.
            d["cac:WithholdingTaxTotal"] = new string[] { "cbc:TaxAmount","cbc:RoundingAmount","cbc:TaxEvidenceIndicator","cbc:TaxIncludedIndicator","cac:TaxSubtotal" };
            // Party layout. This key is index 6 in cac:PowerOfAttorney.
            d["cac:WitnessParty"] = new string[] {
                "cbc:MarkCareIndicator","cbc:MarkAttentionIndicator","cbc:WebsiteURI","cbc:LogoReferenceID","cbc:EndpointID","cbc:IndustryClassificationCode","cac:PartyIdentification","cac:PartyName",
                "cac:Language","cac:PostalAddress","cac:PhysicalLocation","cac:PartyTaxScheme","cac:PartyLegalEntity","cac:Contact","cac:Person","cac:AgentParty","cac:ServiceProviderParty",
                "cac:PowerOfAttorney","cac:FinancialAccount"
            };
            // Document-reference layout. This key is index 6, the last, in cac:WorkPhaseReference.
            d["cac:WorkOrderDocumentReference"] = new string[] {
                "cbc:ID","cbc:CopyIndicator","cbc:UUID","cbc:IssueDate","cbc:IssueTime","cbc:DocumentTypeCode","cbc:DocumentType","cbc:XPath","cbc:LanguageID","cbc:LocaleCode","cbc:VersionID","cbc:DocumentStatusCode","cbc:DocumentDescription",
                "cac:Attachment","cac:ValidityPeriod","cac:IssuerParty","cac:ResultOfVerification"
            };
            // Seven children: cbc:WorkPhaseCode 1, cbc:ProgressPercent 3, cbc:StartDate 4,
            // cbc:EndDate 5 and cac:WorkOrderDocumentReference 6. This key is index 3 in
            // cac:ProjectReference. It is the last key this method writes, and the overrides in
            // m_Build run after it returns.
            d["cac:WorkPhaseReference"] = new string[] { "cbc:ID","cbc:WorkPhaseCode","cbc:WorkPhase","cbc:ProgressPercent","cbc:StartDate","cbc:EndDate","cac:WorkOrderDocumentReference" };
        }
    }
}
