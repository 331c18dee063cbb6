/*
 * Builds, on demand, a catalog of UBL 2.1 invoice fields in numbered sections for the mapping
 * editor. Each field holds a UBL path and a BT code. Where set, it also holds a source table and
 * column, an alternative path, or a conversion, constant or condition note. m_Zoznam assembles
 * twelve sections in display order through m_P, which appends a field to the current section and
 * returns it for chained calls. m_Partner adds the shared party fields. m_Zdroj later finds them
 * by label to attach sources, so it must run after m_Partner. One property table feeds both
 * m_Vlastnosti and section 12.
 */
using System;
using System.Collections.Generic;

namespace CALLAZA.EFAKTURY.Mapper
{
    /// <summary>
    /// Katalog poli UBL 2.1 pre editor mapovania.
    /// Kazda sekcia obsahuje polia s cestou v UBL, oznacenim BT
    /// a tam, kde je znamy, aj so zdrojom (tabulka, pole), prevodom alebo podmienkou.
    /// </summary>
    public static class KatalogPoli
    {
        // Vlastnosti polozky (PROPS) — EDS tieto polia nema, posielaju sa ako AdditionalItemProperty
        // [nazov, typ, popis, formatovy suffix]  — typ: char/num/date
        static readonly string[][] i_aaVlastnosti = new string[][]
        {
            new string[]{ "item_type",                    "char",  "Typ položky",                        "Z = tovar / O = obaly / S = servis" },
            new string[]{ "units_per_carton",             "num",   "Počet spotreb. jednotiek vo fakt. jednotke", "" },
            new string[]{ "delivery_date",                "date",  "Dátum dodania",                      "YYYY-MM-DD" },
            new string[]{ "excise_duty_category_code",    "char",  "Skupina spotrebnej dane — kód",       "" },
            new string[]{ "excise_duty_basis",            "num",   "Základ pre spotrebnú daň",            "" },
            new string[]{ "excise_duty_amount",           "num",   "Čiastka spotrebnej dane",             "" },
            new string[]{ "buyer_order_number",           "char",  "Číslo objednávky zákazníka",          "" },
            new string[]{ "buyer_order_date",             "date",  "Dátum vystavenia objednávky",         "YYYY-MM-DD" },
            new string[]{ "supplier_order_number",        "char",  "Číslo objednávky u dodávateľa",       "" },
            new string[]{ "supplier_order_date",          "date",  "Dátum prijatia objednávky u dodávateľa", "YYYY-MM-DD" },
            new string[]{ "delivery_note_number",         "char",  "Číslo dodacieho listu",               "" },
            new string[]{ "delivery_note_date",           "date",  "Dátum vystavenia dodacieho listu",    "YYYY-MM-DD" },
            new string[]{ "receiving_advice_number",      "char",  "Číslo príjemky (RECADV)",             "" },
            new string[]{ "receiving_advice_date",        "date",  "Dátum vystavenia príjemky (RECADV)",  "YYYY-MM-DD" },
            new string[]{ "invoice_reference_type",       "char",  "Význam referenčného čísla faktúry",   "AAB = zálohová, IV = faktúra" },
            new string[]{ "invoice_reference_number",     "char",  "Referenčné číslo faktúry",            "" },
            new string[]{ "invoice_reference_date",       "date",  "Dátum k referenčnému číslu faktúry",  "YYYY-MM-DD" },
            new string[]{ "free_reference",               "char",  "Referenčné číslo voľné",              "vzájomne dohodnuté" },
            new string[]{ "free_reference_date",          "date",  "Dátum k voľnému referenčnému číslu", "YYYY-MM-DD" },
            new string[]{ "ordered_by_gln",               "char",  "GLN objednávateľa",                   "" },
            new string[]{ "delivery_party_gln",           "char",  "GLN miesta dodania",                  "" },
            new string[]{ "store_number_gln",             "char",  "GLN konečného miesta dodania",        "" },
            new string[]{ "ultimate_customer_gln",        "char",  "GLN koncového spotrebiteľa",          "" },
            new string[]{ "ultimate_customer_name",       "char",  "Koncový spotrebiteľ — meno / názov",  "" },
            new string[]{ "recycling_fee_type",           "char",  "Typ recyklačného poplatku",           "" },
            new string[]{ "recycling_fee_amount",         "num",   "Recyklačný poplatok celkom za položku","" },
            new string[]{ "recycling_fee_per_unit",       "num",   "Recyklačný poplatok na jednotku",     "" },
            new string[]{ "recycling_fee_unit",           "char",  "Recyklačný poplatok — merná jednotka","" },
            new string[]{ "copyright_fee_type",           "char",  "Typ autorského poplatku",              "" },
            new string[]{ "copyright_fee_amount",         "num",   "Autorský poplatok celkom za položku", "" },
            new string[]{ "copyright_fee_per_unit",       "num",   "Autorský poplatok na jednotku",       "" },
            new string[]{ "copyright_fee_unit",           "char",  "Autorský poplatok — merná jednotka",  "" },
            new string[]{ "free_text_law",                "char",  "Text z legislatívnych požiadaviek",   "" },
            new string[]{ "sukl_id",                      "char",  "Kód tovaru (ŠÚKL)",                   "" },
            new string[]{ "batch_number",                 "char",  "Číslo šarže",                         "PROPS — na riadku ich môže byť viac" },
            new string[]{ "consumer_unit_price",         "num",   "Predajná cena za jednotku",           "" },
            new string[]{ "expiry_date",                  "date",  "Použiteľnosť do (exspirácia)",        "YYYY-MM-DD" },
            new string[]{ "vat_amount",                   "num",   "Suma DPH na položke",                 "" },
            new string[]{ "serial_number",                "char",  "Sériové číslo",                       "PROPS — na riadku ich môže byť viac" },
            new string[]{ "manufacture_date",             "date",  "Dátum výroby",                        "PROPS — zo šarže alebo sériového čísla" },
            new string[]{ "article_number_manufacturer",  "char",  "Výrobné číslo",                       "" },
        };

        /// <summary>Zoznam vlastnosti: nazov | popis | typ</summary>
        public static List<string[]> m_Vlastnosti()
        {
            // Each call builds a new list of new three-element arrays, so a caller may reorder or
            // edit the result without touching i_aaVlastnosti; the strings inside are shared but
            // immutable.
            List<string[]> poliazky = new List<string[]>();
            // Table rows are [name, type, label, hint] and the output reorders them to [name,
            // label, type], dropping the hint; e.g. the units_per_carton row becomes
            // {"units_per_carton", "Počet spotreb. jednotiek vo fakt. jednotke", "num"}.
            foreach (string[] v in i_aaVlastnosti) poliazky.Add(new string[]{ v[0], v[2], v[1] });
            return poliazky;
        }

        /// <summary>
        /// Builds the path of one item property relative to an invoice line: the property is picked
        /// by its cbc:Name and its cbc:Value is read, e.g. "expiry_date" gives
        /// "cac:Item/cac:AdditionalItemProperty[cbc:Name='expiry_date']/cbc:Value"; the name is
        /// inserted as is between single quotes.
        /// </summary>
        static string m_CestaVlastnosti(string a_sMeno)
        {
            return "cac:Item/cac:AdditionalItemProperty[cbc:Name='" + a_sMeno + "']/cbc:Value";
        }

        /// <summary>
        /// Turns the table's type code into the Slovak word shown in section 12: "num" gives
        /// "číslo", "date" gives "dátum", and "char", any other value or null falls through to
        /// "text".
        /// </summary>
        static string m_TypVlastnosti(string a_sTyp)
        {
            switch (a_sTyp)
            {
                case "num":  return "číslo";
                case "date": return "dátum";
                default:     return "text";
            }
        }

        /// <summary>Vrati kompletny zoznam sekcii s poliami (12 sekcii, posledna pre FMCG)</summary>
        public static List<SekciaKatalogu> m_Zoznam()
        {
            // A new list with new section and field objects is built on every call, so changes the
            // editor makes to a returned catalog do not carry over to the next call.
            List<SekciaKatalogu> v = new List<SekciaKatalogu>();

            // ----------------------------------------------------------------
            // 01 — HLAVICKA FAKTURY
            // ----------------------------------------------------------------
            SekciaKatalogu s = new SekciaKatalogu("01", "Hlavička faktúry", "", false);
            // The header section has an empty root, so these paths start at the invoice element
            // itself; the chained m_Zo names the source table and column, here ODOC.DocNum.
            m_P(s, "Číslo faktúry",                    "cbc:ID",                         "BT-1")         .m_Zo("ODOC", "DocNum");
            // The text given to m_Prevodom describes the conversion the value needs, from the
            // compact yyyyMMdd source form to the ISO yyyy-MM-dd form UBL expects.
            m_P(s, "Dátum vystavenia",                 "cbc:IssueDate",                  "BT-2")         .m_Zo("ODOC", "DocDate").m_Prevodom("yyyyMMdd → yyyy-MM-dd");
            m_P(s, "Dátum splatnosti",                 "cbc:DueDate",                    "BT-9")         .m_Zo("ODOC", "DocDueDate").m_Prevodom("yyyyMMdd → yyyy-MM-dd");
            // The type code has no source column, only a condition note; m_Alt registers the
            // credit-note element as the alternative path for the same BT-3.
            m_P(s, "Kód typu dokladu",                 "cbc:InvoiceTypeCode",            "BT-3")         .m_Alt("cbc:CreditNoteTypeCode").m_Podmienkou("380 faktúra · 80 · 386 zálohová — podľa typu dokladu, nie z poľa");
            m_P(s, "Mena dokladu",                     "cbc:DocumentCurrencyCode",        "BT-5")         .m_Zo("ODOC", "DocCur");
            // Fields with no chained call, like this one, appear in the catalog with only a label,
            // path and BT code and no known source.
            m_P(s, "Mena DPH",                         "cbc:TaxCurrencyCode",            "BT-6");
            m_P(s, "Dátum dodania (daňový)",            "cbc:TaxPointDate",                "BT-7")         .m_Zo("ODOC", "VatDate").m_Prevodom("yyyyMMdd → yyyy-MM-dd").m_Podmienkou("VatDate, keď je vyplnený; inak náhradná vetva");
            m_P(s, "Referencia odberateľa",             "cbc:BuyerReference",              "BT-10");
            m_P(s, "Nákladové stredisko",               "cbc:AccountingCost",             "BT-19");
            m_P(s, "Poznámka",                          "cbc:Note",                       "BT-22");
            m_P(s, "Začiatok obdobia",                  "cac:InvoicePeriod/cbc:StartDate","BT-73");
            m_P(s, "Koniec obdobia",                    "cac:InvoicePeriod/cbc:EndDate",  "BT-74");
            // DOC1.BaseRef feeds three references here and below (order, earlier invoice, delivery
            // note); only the DOC1.BaseType value in each condition note tells which of them a
            // given reference lands in.
            m_P(s, "Objednávka",                        "cac:OrderReference/cbc:ID",     "BT-13")        .m_Zo("DOC1", "BaseRef").m_Podmienkou("len keď DOC1.BaseType = 17 (zákazka)");
            m_P(s, "Predajná objednávka",               "cac:OrderReference/cbc:SalesOrderID","BT-14");
            m_P(s, "Zmluva",                            "cac:ContractDocumentReference/cbc:ID","BT-12")    .m_Zo("ODOC", "AgrNo");
            m_P(s, "Projekt",                           "cac:ProjectReference/cbc:ID",    "BT-11")        .m_Zo("ODOC", "Project");
            m_P(s, "Predošlá faktúra",                  "cac:BillingReference/cac:InvoiceDocumentReference/cbc:ID","BT-25").m_Zo("DOC1", "BaseRef").m_Podmienkou("len keď DOC1.BaseType = 13 alebo 165 — storno a opravná faktúra");
            m_P(s, "Dodací list",                       "cac:DespatchDocumentReference/cbc:ID","BT-16")    .m_Zo("DOC1", "BaseRef").m_Podmienkou("len keď DOC1.BaseType = 15 (dodávka)");
            m_P(s, "Príjemka",                          "cac:ReceiptDocumentReference/cbc:ID","BT-15");
            // Both identifiers are fixed values set through m_Konstantou, so they have no source
            // column and stay the same for every document.
            m_P(s, "Špecifikácia",                      "cbc:CustomizationID",            "BT-24")        .m_Konstantou("urn:cen.eu:en16931:2017#compliant#urn:fdc:peppol.eu:2017:poacc:billing:3.0");
            m_P(s, "Obchodný proces",                   "cbc:ProfileID",                  "BT-23")        .m_Konstantou("urn:fdc:peppol.eu:2017:poacc:billing:01:1.0");
            v.Add(s);

            // ----------------------------------------------------------------
            // 02 — DODAVATEL
            // ----------------------------------------------------------------
            s = new SekciaKatalogu("02", "Dodávateľ", "cac:AccountingSupplierParty/cac:Party", false);
            // Adds the sixteen shared party fields with supplier BT codes in m_Partner's parameter
            // order: name, trade name, identifier, registration number, VAT ID, street, street 2,
            // city, postal code, region, country, endpoint, contact, phone, e-mail; the section
            // root makes every path relative to the supplier party.
            m_Partner(s, "BT-27","BT-28","BT-29","BT-30","BT-31","BT-35","BT-36","BT-37","BT-38","BT-39","BT-40","BT-34","BT-41","BT-42","BT-43");
            // These calls must follow m_Partner because m_Zdroj finds fields by exact ordinal
            // label; a label that differs in any letter or diacritic, such as "Nazov" for "Názov",
            // attaches nothing and raises no error.
            m_Zdroj(s, "Názov",                     "OADM", "CompnyName");
            m_Zdroj(s, "Obchodný názov",            "OADM", "AliasName");
            m_Zdroj(s, "Elektronická adresa (DIČ)", "OADM", "TaxIdNum2");
            m_Zdroj(s, "E-mail",                    "OADM", "E_Mail");
            // The supplier address comes from ADM1, while name, alias, endpoint and e-mail come
            // from OADM.
            m_Zdroj(s, "Ulica",                     "ADM1", "Street");
            m_Zdroj(s, "Ulica 2",                   "ADM1", "Block");
            m_Zdroj(s, "Mesto",                     "ADM1", "City");
            m_Zdroj(s, "PSČ",                       "ADM1", "ZipCode");
            m_Zdroj(s, "Kraj",                      "ADM1", "State");
            m_Zdroj(s, "Krajina",                   "ADM1", "Country");
            v.Add(s);

            // ----------------------------------------------------------------
            // 03 — ODBERATEL
            // ----------------------------------------------------------------
            s = new SekciaKatalogu("03", "Odberateľ", "cac:AccountingCustomerParty/cac:Party", false);
            // Same sixteen party fields with customer BT codes; the customer name is taken from
            // the document header (ODOC.CardName), while alias and endpoint come from OCRD.
            m_Partner(s, "BT-44","BT-45","BT-46","BT-47","BT-48","BT-50","BT-51","BT-52","BT-53","BT-54","BT-55","BT-49","BT-56","BT-57","BT-58");
            m_Zdroj(s, "Názov",                 "ODOC",  "CardName");
            m_Zdroj(s, "Obchodný názov",        "OCRD",  "AliasName");
            m_Zdroj(s, "Elektronická adresa (DIČ)", "OCRD","VatIdUnCmp");
            m_Zdroj(s, "IČ DPH",                "ODOC",  "LicTradNum");
            // Customer address fields use the DOC12 columns ending in B, while section 05 reads
            // the DOC12 columns ending in S for the delivery address.
            m_Zdroj(s, "Mesto",                 "DOC12", "CityB");
            m_Zdroj(s, "PSČ",                   "DOC12", "ZipCodeB");
            m_Zdroj(s, "Kraj",                  "DOC12", "StateB");
            m_Zdroj(s, "Krajina",               "DOC12", "CountryB");
            v.Add(s);

            // ----------------------------------------------------------------
            // 04 — PRIJEMCA A DANOVY ZASTUPCA
            // ----------------------------------------------------------------
            s = new SekciaKatalogu("04", "Príjemca a zástupca", "", false);
            // This section has an empty root, so each path names its own party element, PayeeParty
            // or TaxRepresentativeParty; none of these fields has a source.
            m_P(s, "Príjemca platby — názov",               "cac:PayeeParty/cac:PartyName/cbc:Name", "BT-59");
            m_P(s, "Príjemca platby — identifikátor",       "cac:PayeeParty/cac:PartyIdentification/cbc:ID", "BT-60");
            m_P(s, "Príjemca platby — registračné číslo",   "cac:PayeeParty/cac:PartyLegalEntity/cbc:CompanyID", "BT-61");
            m_P(s, "Daňový zástupca — názov",               "cac:TaxRepresentativeParty/cac:PartyName/cbc:Name", "BT-62");
            m_P(s, "Daňový zástupca — IČ DPH",              "cac:TaxRepresentativeParty/cac:PartyTaxScheme/cbc:CompanyID", "BT-63");
            m_P(s, "Daňový zástupca — ulica",               "cac:TaxRepresentativeParty/cac:PostalAddress/cbc:StreetName", "BT-64");
            m_P(s, "Daňový zástupca — mesto",               "cac:TaxRepresentativeParty/cac:PostalAddress/cbc:CityName", "BT-66");
            m_P(s, "Daňový zástupca — PSČ",                 "cac:TaxRepresentativeParty/cac:PostalAddress/cbc:PostalZone", "BT-67");
            m_P(s, "Daňový zástupca — krajina",             "cac:TaxRepresentativeParty/cac:PostalAddress/cac:Country/cbc:IdentificationCode", "BT-69");
            v.Add(s);

            // ----------------------------------------------------------------
            // 05 — DODANIE
            // ----------------------------------------------------------------
            s = new SekciaKatalogu("05", "Informácie o dodávke", "cac:Delivery", false);
            // Paths are relative to cac:Delivery; only the location fields are given DOC12
            // sources, and the date and party name have none.
            m_P(s, "Dátum dodania",           "cbc:ActualDeliveryDate",                       "BT-72");
            m_P(s, "Príjemca dodávky",        "cac:DeliveryParty/cac:PartyName/cbc:Name",     "BT-70");
            m_P(s, "Identifikátor miesta",    "cac:DeliveryLocation/cbc:ID",                  "BT-71").m_Zo("DOC12","GlbLocNumS");
            m_P(s, "Ulica",                   "cac:DeliveryLocation/cac:Address/cbc:StreetName","BT-75");
            m_P(s, "Ulica 2",                 "cac:DeliveryLocation/cac:Address/cbc:AdditionalStreetName","BT-76").m_Zo("DOC12","BlockS");
            m_P(s, "Mesto",                   "cac:DeliveryLocation/cac:Address/cbc:CityName","BT-77").m_Zo("DOC12","CityS");
            m_P(s, "PSČ",                     "cac:DeliveryLocation/cac:Address/cbc:PostalZone","BT-78").m_Zo("DOC12","ZipCodeS");
            m_P(s, "Kraj",                    "cac:DeliveryLocation/cac:Address/cbc:CountrySubentity","BT-79").m_Zo("DOC12","StateS");
            m_P(s, "Krajina",                 "cac:DeliveryLocation/cac:Address/cac:Country/cbc:IdentificationCode","BT-80").m_Zo("DOC12","CountryS");
            v.Add(s);

            // ----------------------------------------------------------------
            // 06 — POLOZKY FAKTURY
            // ----------------------------------------------------------------
            s = new SekciaKatalogu("06", "Položky faktúry", "cac:InvoiceLine", true);
            s.p_Koren = "cac:InvoiceLine";
            // The last constructor argument is true here, as for sections 07, 08, 11 and 12, all
            // rooted at elements that can repeat in a UBL invoice; header, party and totals
            // sections pass false.
            m_P(s, "Riadok",                        "cbc:ID",                          "BT-126")        .m_Zo("DOC1", "VisOrder");
            // Name and description both read DOC1.Dscription, so the two UBL elements carry the
            // same text.
            m_P(s, "Názov položky",                 "cac:Item/cbc:Name",               "BT-153")        .m_Zo("DOC1", "Dscription");
            // Quantity and unit code each register the CreditedQuantity element as alternative,
            // because a credit-note line uses it in place of InvoicedQuantity.
            m_P(s, "Množstvo",                      "cbc:InvoicedQuantity",            "BT-129")        .m_Alt("cbc:CreditedQuantity").m_Zo("DOC1", "Quantity");
            m_P(s, "MJ",                            "cbc:InvoicedQuantity/@unitCode",  "BT-130")        .m_Alt("cbc:CreditedQuantity/@unitCode").m_Zo("DOC1", "unitMsr");
            m_P(s, "Jedn. cena",                    "cac:Price/cbc:PriceAmount",       "BT-146")        .m_Zo("DOC1", "PriceBefDi");
            m_P(s, "Suma riadku",                   "cbc:LineExtensionAmount",         "BT-131")        .m_Zo("DOC1", "LineTotal");
            m_P(s, "Sadzba DPH",                    "cac:Item/cac:ClassifiedTaxCategory/cbc:Percent","BT-152").m_Zo("DOC1", "VatPrcnt");
            // The line's tax category is read from a user column on OVTG rather than from the DOC1
            // line row.
            m_P(s, "Kategória DPH",                 "cac:Item/cac:ClassifiedTaxCategory/cbc:ID","BT-151")  .m_Zo("OVTG", "U_CALLAZA_PTC");
            m_P(s, "Kód dodávateľa",                "cac:Item/cac:SellersItemIdentification/cbc:ID","BT-155").m_Zo("DOC1","ItemCode");
            m_P(s, "Štandardný kód",                "cac:Item/cac:StandardItemIdentification/cbc:ID","BT-157").m_Zo("DOC1","StdItemId");
            m_P(s, "Kód odberateľa",                "cac:Item/cac:BuyersItemIdentification/cbc:ID","BT-156");
            m_P(s, "Popis",                         "cac:Item/cbc:Description",        "BT-154")        .m_Zo("DOC1", "Dscription");
            m_P(s, "Nákladové stredisko",           "cbc:AccountingCost",              "BT-133");
            m_P(s, "Poznámka",                      "cbc:Note",                        "BT-127");
            m_P(s, "Odkaz na riadok objednávky",    "cac:OrderLineReference/cbc:LineID","BT-132")       .m_Zo("DOC1", "BaseLine").m_Podmienkou("len keď DOC1.BaseType = 17 a BaseLine ≠ -1");
            v.Add(s);

            // ----------------------------------------------------------------
            // 07 — ZLAVY A PRIPLATKY
            // ----------------------------------------------------------------
            s = new SekciaKatalogu("07", "Zľavy a príplatky", "cac:AllowanceCharge", true);
            s.p_Podmienka = "vznikne len keď je na doklade zľava (ODOC.DiscSum ≠ 0)";
            // The charge indicator has no source and no BT code (empty string); its value follows
            // the sign of DiscSum, so a single header discount yields one allowance or charge
            // entry.
            m_P(s, "Príplatok",                     "cbc:ChargeIndicator",             "")              .m_Podmienkou("podľa znamienka DiscSum, nie z poľa");
            m_P(s, "Dôvod",                         "cbc:AllowanceChargeReason",       "BT-97");
            m_P(s, "Kód dôvodu",                    "cbc:AllowanceChargeReasonCode",   "BT-98");
            m_P(s, "Suma",                          "cbc:Amount",                      "BT-92")         .m_Zo("ODOC", "DiscSum").m_Podmienkou("len keď je zľava nenulová");
            m_P(s, "Základ",                        "cbc:BaseAmount",                  "BT-93");
            m_P(s, "Percento",                      "cbc:MultiplierFactorNumeric",     "BT-94");
            m_P(s, "Kategória DPH",                 "cac:TaxCategory/cbc:ID",          "BT-95");
            m_P(s, "Sadzba DPH",                    "cac:TaxCategory/cbc:Percent",     "BT-96");
            v.Add(s);

            // ----------------------------------------------------------------
            // 08 — ROZPIS DPH
            // ----------------------------------------------------------------
            s = new SekciaKatalogu("08", "Rozpis DPH", "cac:TaxTotal/cac:TaxSubtotal", true);
            s.p_Podmienka = "riadok vznikne len keď prejde kontrola daňového kódu TAX1.TaxCode";
            m_P(s, "Kategória",                     "cac:TaxCategory/cbc:ID",          "BT-118")        .m_Zo("TAX1", "TaxCode").m_Podmienkou("daňový kód SAP sa prevádza na kategóriu UBL, nie je to prepis");
            m_P(s, "Sadzba",                        "cac:TaxCategory/cbc:Percent",     "BT-119");
            // Taxable base and tax amount have no source column; their condition notes point to
            // computed values that branch on the document currency.
            m_P(s, "Základ",                        "cbc:TaxableAmount",               "BT-116")        .m_Podmienkou("počíta funkcia GetNetTotalLC; vetví sa podľa meny dokladu");
            m_P(s, "Daň",                           "cbc:TaxAmount",                   "BT-117")        .m_Podmienkou("vetví sa podľa toho, či je mena dokladu zhodná s menou firmy");
            m_P(s, "Dôvod oslobodenia",             "cac:TaxCategory/cbc:TaxExemptionReason","BT-120")     .m_Zo("OVTG", "U_CALLAZA_DOVE").m_Podmienkou("povinný pri kategórii AE, E, K a G — BR-AE-10 a spol.");
            m_P(s, "Kód dôvodu",                    "cac:TaxCategory/cbc:TaxExemptionReasonCode","BT-121");
            v.Add(s);

            // ----------------------------------------------------------------
            // 09 — SUMY FAKTURY
            // ----------------------------------------------------------------
            s = new SekciaKatalogu("09", "Súčty", "", false);
            // Most totals have no source; only the VAT total is mapped (ODOC.VatSum), and its path
            // lies under cac:TaxTotal, not under cac:LegalMonetaryTotal.
            m_P(s, "Súčet riadkov",                 "cac:LegalMonetaryTotal/cbc:LineExtensionAmount","BT-106");
            m_P(s, "Zľavy spolu",                   "cac:LegalMonetaryTotal/cbc:AllowanceTotalAmount","BT-107");
            m_P(s, "Príplatky spolu",               "cac:LegalMonetaryTotal/cbc:ChargeTotalAmount","BT-108");
            m_P(s, "Základ celkom",                 "cac:LegalMonetaryTotal/cbc:TaxExclusiveAmount","BT-109");
            m_P(s, "DPH celkom",                    "cac:TaxTotal/cbc:TaxAmount",     "BT-110")        .m_Zo("ODOC", "VatSum");
            m_P(s, "Suma s DPH",                    "cac:LegalMonetaryTotal/cbc:TaxInclusiveAmount","BT-112");
            m_P(s, "Uhradené zálohy",               "cac:LegalMonetaryTotal/cbc:PrepaidAmount","BT-113");
            m_P(s, "Zaokrúhlenie",                  "cac:LegalMonetaryTotal/cbc:PayableRoundingAmount","BT-114");
            m_P(s, "NA ÚHRADU",                     "cac:LegalMonetaryTotal/cbc:PayableAmount","BT-115");
            v.Add(s);

            // ----------------------------------------------------------------
            // 10 — PLATOBNE UDAJE
            // ----------------------------------------------------------------
            s = new SekciaKatalogu("10", "Platobné údaje", "", false);
            // With an empty section root every path starts at cac:PaymentMeans or
            // cac:PaymentTerms; only the payment means code has a source, OPYM.BankTransf.
            m_P(s, "Spôsob úhrady",                 "cac:PaymentMeans/cbc:PaymentMeansCode","BT-81")        .m_Zo("OPYM", "BankTransf");
            m_P(s, "Text spôsobu úhrady",           "cac:PaymentMeans/cbc:PaymentMeansCode/@name","BT-82");
            m_P(s, "Variabilný symbol",             "cac:PaymentMeans/cbc:PaymentID",      "BT-83");
            m_P(s, "IBAN",                          "cac:PaymentMeans/cac:PayeeFinancialAccount/cbc:ID","BT-84");
            m_P(s, "Názov účtu",                    "cac:PaymentMeans/cac:PayeeFinancialAccount/cbc:Name","BT-85");
            m_P(s, "BIC",                           "cac:PaymentMeans/cac:PayeeFinancialAccount/cac:FinancialInstitutionBranch/cbc:ID","BT-86");
            m_P(s, "Platobné podmienky",            "cac:PaymentTerms/cbc:Note",           "BT-20");
            v.Add(s);

            // ----------------------------------------------------------------
            // 11 — DODATOCNE INFORMACIE A PRILOHY
            // ----------------------------------------------------------------
            s = new SekciaKatalogu("11", "Prílohy a odkazy", "cac:AdditionalDocumentReference", true);
            // Paths are relative to one cac:AdditionalDocumentReference; file name and MIME code
            // are both attributes of the same embedded binary object and therefore share BT-125.
            m_P(s, "Identifikátor",                 "cbc:ID",                          "BT-122");
            m_P(s, "Popis",                         "cbc:DocumentDescription",         "BT-123");
            m_P(s, "Typ",                           "cbc:DocumentTypeCode",            "");
            m_P(s, "Súbor",                         "cac:Attachment/cbc:EmbeddedDocumentBinaryObject/@filename","BT-125");
            m_P(s, "MIME",                          "cac:Attachment/cbc:EmbeddedDocumentBinaryObject/@mimeCode","BT-125");
            m_P(s, "Odkaz",                         "cac:Attachment/cac:ExternalReference/cbc:URI","BT-124");
            v.Add(s);

            // ----------------------------------------------------------------
            // 12 — FMCG / VLASTNOSTI POLOZIEK (PROPS formát)
            // ----------------------------------------------------------------
            s = new SekciaKatalogu("12", "Rozšírený formát (FMCG)", "cac:InvoiceLine", true);
            s.p_Podmienka = "vzniká len z našich pravidiel PROP / PROPS — EDS tieto vlastnosti nedáva";
            // Section 12 starts with the line number, item code and name of section 06, with the
            // same sources, so the identifying fields of the line come before the properties.
            m_P(s, "Riadok",                        "cbc:ID",                          "BT-126")        .m_Zo("DOC1", "VisOrder");
            m_P(s, "Kód položky",                   "cac:Item/cac:SellersItemIdentification/cbc:ID","BT-155").m_Zo("DOC1","ItemCode");
            m_P(s, "Názov",                         "cac:Item/cbc:Name",               "BT-153")        .m_Zo("DOC1", "Dscription");

            // One field per table row, in table order: label from column 2, path from the name, no
            // BT code, and a conversion note joining name, type word and the non-empty hint with "
            // ·  "; e.g. expiry_date yields "expiry_date  ·  dátum  ·  YYYY-MM-DD" and vat_amount
            // yields "vat_amount  ·  číslo".
            foreach (string[] vl in i_aaVlastnosti)
            {
                // vl[3].Length needs the hint column to hold a string; rows without a hint use ""
                // in the table.
                m_P(s, vl[2], m_CestaVlastnosti(vl[0]), "")
                    .m_Prevodom(vl[0] + "  ·  " + m_TypVlastnosti(vl[1]) + (vl[3].Length > 0 ? "  ·  " + vl[3] : ""));
            }
            v.Add(s);

            // Returns the twelve sections in display order, 01 to 12.
            return v;
        }

        /// <summary>
        /// Creates the field, appends it to the section's p_Polia so that catalog order equals call
        /// order, and returns it for chained calls; labels are not checked for duplicates.
        /// </summary>
        static PoleKatalogu m_P(SekciaKatalogu a_s, string a_sNazov, string a_sCesta, string a_sBt)
        {
            PoleKatalogu p = new PoleKatalogu(a_sNazov, a_sCesta, a_sBt);
            a_s.p_Polia.Add(p);
            return p;
        }

        /// <summary>
        /// Searches the section's fields in order for the first whose p_Nazov equals the label
        /// ordinally, attaches the source to it and stops; with duplicate labels only the first
        /// gets the source, and with no match nothing changes.
        /// </summary>
        static void m_Zdroj(SekciaKatalogu a_s, string a_sNazov, string a_sTabulka, string a_sPole)
        {
            foreach (PoleKatalogu p in a_s.p_Polia)
            {
                if (String.Equals(p.p_Nazov, a_sNazov, StringComparison.Ordinal))
                {
                    p.m_Zo(a_sTabulka, a_sPole);
                    return;
                }
            }
        }

        /// <summary>
        /// Adds the party fields shared by the supplier and customer sections in a fixed order with
        /// fixed labels, which m_Zdroj relies on; paths are relative to the section root, e.g.
        /// cac:AccountingSupplierParty/cac:Party.
        /// </summary>
        static void m_Partner(SekciaKatalogu a_s, string a_btNazov, string a_btObchNazov, string a_btIdent,
                               string a_btIco, string a_btIcDph, string a_btUlica, string a_btUlica2,
                               string a_btMesto, string a_btPsc, string a_btKraj, string a_btKrajina,
                               string a_btEndpoint, string a_btKontakt, string a_btTel, string a_btMail)
        {
            m_P(a_s, "Názov",                  "cac:PartyLegalEntity/cbc:RegistrationName",         a_btNazov);
            m_P(a_s, "Obchodný názov",         "cac:PartyName/cbc:Name",                           a_btObchNazov);
            m_P(a_s, "Identifikátor",          "cac:PartyIdentification/cbc:ID",                    a_btIdent);
            m_P(a_s, "IČO / registračné číslo","cac:PartyLegalEntity/cbc:CompanyID",                  a_btIco);
            m_P(a_s, "IČ DPH",                 "cac:PartyTaxScheme/cbc:CompanyID",                 a_btIcDph);
            // The endpoint BT code goes to both the EndpointID element and its schemeID attribute,
            // so these two fields share one BT value.
            m_P(a_s, "Elektronická adresa (DIČ)","cbc:EndpointID",                                a_btEndpoint);
            m_P(a_s, "Schéma el. adresy (0245 = DIČ)","cbc:EndpointID/@schemeID",                 a_btEndpoint);
            m_P(a_s, "Ulica",                 "cac:PostalAddress/cbc:StreetName",                   a_btUlica);
            m_P(a_s, "Ulica 2",               "cac:PostalAddress/cbc:AdditionalStreetName",         a_btUlica2);
            m_P(a_s, "Mesto",                 "cac:PostalAddress/cbc:CityName",                     a_btMesto);
            m_P(a_s, "PSČ",                   "cac:PostalAddress/cbc:PostalZone",                  a_btPsc);
            m_P(a_s, "Kraj",                  "cac:PostalAddress/cbc:CountrySubentity",              a_btKraj);
            m_P(a_s, "Krajina",               "cac:PostalAddress/cac:Country/cbc:IdentificationCode", a_btKrajina);
            m_P(a_s, "Kontaktná osoba",       "cac:Contact/cbc:Name",                               a_btKontakt);
            m_P(a_s, "Telefón",               "cac:Contact/cbc:Telephone",                          a_btTel);
            m_P(a_s, "E-mail",                "cac:Contact/cbc:ElectronicMail",                     a_btMail);
        }
    }
}
