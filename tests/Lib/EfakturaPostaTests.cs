/*
 * Drives the Efaktura facade end to end against the seeded company database and the access point
 * environment from KurierProstredie. The tests validate and send an invoice, send one with a PDF
 * attachment, query delivery status, receive and process inbox messages, reject an invoice without
 * lines, and record a failed send in the retry register. Each test makes its own invoice through
 * m_Faktura, so rows from other tests or earlier runs don't match its queries. Results are checked
 * through EfakturaVysledok, the files the access point keeps under its data folder, and direct
 * queries on @CALLAZA_FXMLIO, ECM2, ECM3 and @CALLAZA_FSPOK.
 */
using System;
using System.IO;
using CALLAZA.EFAKTURY.Lib.Api;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Tests.Kurier;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Lib
{
    /// <summary>
    /// Fasada Efaktura na databaze firmy s dodavkou postarov a stand-in pristupoveho bodu
    /// (KurierProstredie): validacia a odoslanie vlozenej faktury, zistenie stavu, prijem posty,
    /// a zlyhane odoslanie v registri pokusov.
    /// </summary>
    public class EfakturaPostaTests : IClassFixture<KurierProstredie>, IClassFixture<EfakturaDbProstredie>
    {
        /// <summary>
        /// Returns the newest run of an invoice entry as "state|id|valid", with a NULL id or valid
        /// flag shown as "". Code is cast to integer so that 10 sorts above 9, and LIMIT 1 keeps
        /// only the newest run.
        /// </summary>
        private const string c_sSelectFxmlio = "SELECT \"U_CALLAZA_STAV\" || '|' || COALESCE(\"U_CALLAZA_ID\", '') || '|' || COALESCE(\"U_CALLAZA_VALID\", '')"
            + " FROM \"@CALLAZA_FXMLIO\" WHERE \"U_CALLAZA_OBJTYP\" = '13' AND \"U_CALLAZA_DOCENT\" = :p0 ORDER BY CAST(\"Code\" AS INTEGER) DESC LIMIT 1";
        /// <summary>
        /// ECM2 action status of the invoice entry; the tests expect S after sending and O after a
        /// delivered status.
        /// </summary>
        private const string c_sSelectEcm2 = "SELECT \"ActStatus\" FROM \"ECM2\" WHERE \"SrcObjType\" = '13' AND \"SrcObjAbs\" = :p0";

        private readonly KurierProstredie _ap;
        private readonly EfakturaDbProstredie _p;
        private readonly Efaktura _ef;

        public EfakturaPostaTests(KurierProstredie a_ap, EfakturaDbProstredie a_p)
        {
            _ap = a_ap;
            _p = a_p;
            // Uses the fixture's context, so the facade sees the settings that were read when that
            // context was built.
            _ef = new Efaktura(a_p.p_Kontext);
        }

        [Fact]
        public void Odoslanie_ValidaciaOdoslanieFxmlioAEcm()
        {
            int iEntry = _p.m_Faktura(2);

            // Validation alone must pass and mark the document valid before sending is tried.
            EfakturaVysledok val = _ef.m_Validuj("13", iEntry, "");
            Assert.True(val.p_OK, val.p_Log);
            Assert.True(val.p_Platny);

            EfakturaVysledok odo = _ef.m_Odosli("13", iEntry, "");
            Assert.True(odo.p_OK, odo.p_Log);
            Assert.True(odo.p_Odoslane);
            // pristupovy bod drzi UBL vygenerovane z dokladu
            string sUbl = File.ReadAllText(Path.Combine(_ap.p_Data, "sft", "out", odo.p_IdDokladu + ".xml"));
            Assert.Contains("<cbc:ID>" + iEntry + "</cbc:ID>", sUbl);
            Assert.Contains("<cbc:PayableAmount currencyID=\"EUR\">240.00</cbc:PayableAmount>", sUbl);
            // After sending, the newest run is S, carries the provider id, and is marked valid Y.
            Assert.Equal("S|" + odo.p_IdDokladu + "|Y", _p.m_Skalar(c_sSelectFxmlio, iEntry));
            Assert.Equal("S", _p.m_Skalar(c_sSelectEcm2, iEntry));
            // The action id the facade returns is the ECM2 AbsEntry of this document.
            Assert.Equal(odo.p_ActionId, Convert.ToInt32(_p.m_Skalar("SELECT \"AbsEntry\" FROM \"ECM2\" WHERE \"SrcObjType\" = '13' AND \"SrcObjAbs\" = :p0", iEntry)));
            // ECM3: vygenerovany subor (R, s menom suboru) a odoslanie (S, s id od poskytovatela)
            Assert.Equal("SK2020202020_IN " + iEntry + ".xml", _p.m_Skalar("SELECT \"ExportFile\" FROM \"ECM3\" WHERE \"AbsEntry\" = :p0 AND \"LogType\" = 'R'", odo.p_ActionId));
            Assert.Equal(odo.p_IdDokladu, _p.m_Skalar("SELECT \"LogData\" FROM \"ECM3\" WHERE \"AbsEntry\" = :p0 AND \"LogType\" = 'S'", odo.p_ActionId));
        }

        [Fact]
        public void Odoslanie_SadaSPdf_PdfFakturyIdeDoSpravy()
        {
            int iEntry = _p.m_Faktura(1);
            // The folder is named by entry, and the PDF inside is named {entry}.pdf so the
            // {DOCENTRY} path template resolves to it.
            string sDir = Path.Combine(Path.GetTempPath(), "pdf_" + iEntry);
            Directory.CreateDirectory(sDir);
            File.WriteAllText(Path.Combine(sDir, iEntry + ".pdf"), "%PDF-1.4\n%%EOF\n");
            // Rule keyed on the customer (KLUCTYP 'C', KLUC c_sPartner) with PDF 'Y'. Its Code is
            // the entry, so cleanup deletes only this row.
            _p.m_Vykonaj("INSERT INTO \"@CALLAZA_FEXTSPP\" (\"Code\", \"Name\", \"U_CALLAZA_KOD\", \"U_CALLAZA_KLUCTYP\", \"U_CALLAZA_KLUC\", \"U_CALLAZA_PDF\", \"U_CALLAZA_PDFLAY\")"
                + " VALUES (:p0, 'PDF', 'PDF', 'C', :p1, 'Y', :p2)", iEntry.ToString(), EfakturaDbProstredie.c_sPartner, sDir + "\\{DOCENTRY}.pdf");
            // Turns attachments on in the shared settings; the finally block resets them to 'N' so
            // other tests keep sending without attachments.
            _p.m_Vykonaj("UPDATE \"@CALLAZA_FNAS\" SET \"U_CALLAZA_PRIL\" = 'Y'");
            // nastavenia sa citaju raz za kontext: novy kontext uz vidi prikladanie priloh
            try
            {
                EfakturaVysledok odo;
                using (EfakturaKontext k = EfakturaKontext.m_ZConfigu(_p.p_Company)) odo = new Efaktura(k).m_Odosli("13", iEntry, "");
                Assert.True(odo.p_Odoslane, odo.p_Log);
                string sUbl = File.ReadAllText(Path.Combine(_ap.p_Data, "sft", "out", odo.p_IdDokladu + ".xml"));
                // The attachment appears in the sent UBL under the PDF's file name.
                Assert.Contains("filename=\"" + iEntry + ".pdf\"", sUbl);
            }
            finally
            {
                // Cleanup runs even when an assert fails, restoring shared settings and removing
                // the rule and folder.
                _p.m_Vykonaj("UPDATE \"@CALLAZA_FNAS\" SET \"U_CALLAZA_PRIL\" = 'N'");
                _p.m_Vykonaj("DELETE FROM \"@CALLAZA_FEXTSPP\" WHERE \"Code\" = :p0", iEntry.ToString());
                Directory.Delete(sDir, true);
            }
        }

        [Fact]
        public void Stav_ZistiSaAZapiseDoEcm()
        {
            int iEntry = _p.m_Faktura(1);
            // Sending must succeed first, because the status query needs a sent document.
            Assert.True(_ef.m_Odosli("13", iEntry, "").p_Odoslane);

            EfakturaVysledok stav = _ef.m_ZistiStav("13", iEntry, "");

            Assert.True(stav.p_OK, stav.p_Log);
            // Provider status DELIVERED is reported to ECM2 as Ok and stored as O in place of the
            // S written when the document was sent.
            Assert.Equal("DELIVERED", stav.p_StavPostara);
            Assert.True(stav.p_ZmenenaECM2, stav.p_Log);
            Assert.Equal("Ok", stav.p_StavECM2);
            Assert.Equal("O", _p.m_Skalar(c_sSelectEcm2, iEntry));
        }

        [Fact]
        public void Prijem_SpravaZoSchrankyDoFxmlioARozkladRiadkov()
        {
            // Fresh invoice number, supplier code and VAT id, so the VAT id lookup finds only this
            // supplier and the LIKE below finds only this message.
            string sCislo = "PR" + EfakturaDbProstredie.m_NovyDocEntry();
            string sDodavatel = "SD" + EfakturaDbProstredie.m_NovyDocEntry();
            string sIcDph = "SK9" + EfakturaDbProstredie.m_NovyDocEntry();
            // The supplier is created with CardType 'S' and the VAT id that the incoming XML
            // carries.
            _p.m_Vykonaj("INSERT INTO \"OCRD\" (\"CardCode\", \"CardName\", \"CardType\", \"LicTradNum\") VALUES (:p0, 'Cudzi dodavatel s.r.o.', 'S', :p1)", sDodavatel, sIcDph);
            string sXml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\""
                + " xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\" xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\">"
                + "<cbc:ID>" + sCislo + "</cbc:ID><cbc:IssueDate>2026-12-01</cbc:IssueDate><cbc:InvoiceTypeCode>380</cbc:InvoiceTypeCode><cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode>"
                + "<cac:AccountingSupplierParty><cac:Party><cac:PartyName><cbc:Name>Cudzi dodavatel s.r.o.</cbc:Name></cac:PartyName>"
                + "<cac:PartyTaxScheme><cbc:CompanyID>" + sIcDph + "</cbc:CompanyID><cac:TaxScheme><cbc:ID>VAT</cbc:ID></cac:TaxScheme></cac:PartyTaxScheme></cac:Party></cac:AccountingSupplierParty>"
                + "<cac:AccountingCustomerParty><cac:Party><cac:PartyName><cbc:Name>Dodavatel s.r.o.</cbc:Name></cac:PartyName></cac:Party></cac:AccountingCustomerParty>"
                + "<cac:LegalMonetaryTotal><cbc:LineExtensionAmount currencyID=\"EUR\">10.00</cbc:LineExtensionAmount><cbc:PayableAmount currencyID=\"EUR\">12.00</cbc:PayableAmount></cac:LegalMonetaryTotal>"
                + "<cac:InvoiceLine><cbc:ID>1</cbc:ID><cbc:InvoicedQuantity unitCode=\"H87\">1</cbc:InvoicedQuantity><cbc:LineExtensionAmount currencyID=\"EUR\">10.00</cbc:LineExtensionAmount>"
                + "<cac:Item><cbc:Name>Vec</cbc:Name><cac:SellersItemIdentification><cbc:ID>V-1</cbc:ID></cac:SellersItemIdentification></cac:Item>"
                + "<cac:Price><cbc:PriceAmount currencyID=\"EUR\">10.00</cbc:PriceAmount></cac:Price></cac:InvoiceLine></Invoice>";
            // id transakcii stand-inu idu od 1001 v kazdom novom adresari dat; na databaze z predoslych behov
            // by ich program bral ako uz stiahnute - pocitadlo stand-inu sa posunie na cislo tohto behu
            File.WriteAllText(Path.Combine(_ap.p_Data, "sft", "counter.txt"), (EfakturaDbProstredie.m_NovyDocEntry() * 10L).ToString());
            // The message is placed in the sft inbox, named by its invoice number.
            File.WriteAllText(Path.Combine(_ap.p_Data, "sft", "inbox", sCislo + ".xml"), sXml);

            EfakturaVysledok res = _ef.m_NacitajPostu();

            Assert.True(res.p_OK, res.p_Log);
            // Exactly one message is expected, because the counter was moved past ids from earlier
            // runs.
            Assert.Equal(1, res.p_PocetSprav);
            // The incoming run is found by direction 'I' and the invoice number inside the stored
            // XML.
            string sCode = Convert.ToString(_p.m_Skalar("SELECT \"Code\" FROM \"@CALLAZA_FXMLIO\" WHERE \"U_CALLAZA_SMER\" = 'I' AND \"U_CALLAZA_XMLOUT\" LIKE :p0", "%" + sCislo + "%"));
            Assert.False(string.IsNullOrEmpty(sCode), res.p_Log);
            // prijata faktura (380) je v SAP dosla faktura (18); dodavatel sa nasiel podla IC DPH
            Assert.Equal("Cudzi dodavatel s.r.o.|SFT|18|" + sDodavatel, _p.m_Skalar("SELECT \"U_CALLAZA_NAME\" || '|' || \"U_CALLAZA_EPOST\" || '|' || \"U_CALLAZA_OBJTYP\""
                + " || '|' || \"U_CALLAZA_CARD\" FROM \"@CALLAZA_FXMLIO\" WHERE \"Code\" = :p0", sCode));
            // potvrdena sprava uz v schranke nie je
            Assert.Equal(0, _ef.m_NacitajPostu().p_PocetSprav);

            // Processing splits the lines into @CALLAZA_FXMLIO2, linked by U_CALLAZA_XMLIO to the
            // run Code. The seller item id V-1 lands in KODD, and RPOC reads 1 for the single
            // InvoiceLine.
            EfakturaVysledok spr = _ef.m_SpracujPrijate();
            Assert.True(spr.p_OK, spr.p_Log);
            Assert.Equal("V-1", _p.m_Skalar("SELECT \"U_CALLAZA_KODD\" FROM \"@CALLAZA_FXMLIO2\" WHERE \"U_CALLAZA_XMLIO\" = :p0", sCode));
            Assert.Equal(1, Convert.ToInt32(_p.m_Skalar("SELECT \"U_CALLAZA_RPOC\" FROM \"@CALLAZA_FXMLIO\" WHERE \"Code\" = :p0", sCode)));
        }

        [Fact]
        public void Odoslanie_ValidaciaZamietneDokladBezRiadkov()
        {
            // An invoice with no lines, so header totals are 0.
            int iEntry = _p.m_Faktura(0);

            EfakturaVysledok odo = _ef.m_Odosli("13", iEntry, "");

            // Validation rejects the document, so nothing is sent and at least one error is
            // counted.
            Assert.False(odo.p_OK);
            Assert.False(odo.p_Odoslane);
            Assert.False(odo.p_Platny);
            Assert.True(odo.p_PocetChyb > 0, odo.p_Log);
            // beh v @CALLAZA_FXMLIO je chybny a validacia ho zamietla
            Assert.Equal("E||N", _p.m_Skalar(c_sSelectFxmlio, iEntry));
        }

        [Fact]
        public void Odoslanie_NedostupnyPristupovyBod_ZlyhanieVRegistriPokusov()
        {
            int iEntry = _p.m_Faktura(1);
            EfakturaVysledok odo;
            // Stops the access point; the finally block restarts it so later tests in the class
            // can reach it even if m_Odosli throws.
            _ap.m_Zastav();
            try { odo = _ef.m_Odosli("13", iEntry, ""); }
            finally { _ap.m_Spusti(); }
            Assert.False(odo.p_Odoslane);
            // The error text starts with SPOJENIE.
            Assert.StartsWith("SPOJENIE", odo.p_Chyba);
            // Only the state E and the empty id are compared; the valid flag after the second bar
            // is not checked.
            Assert.Equal("E|", ((string)_p.m_Skalar(c_sSelectFxmlio, iEntry)).Substring(0, 2));

            // dovod zlyhania do registra pokusov tak, ako ho zapisuje sluzba (EFakturaWatcher.m_Neuspech)
            EfakturaKontext k = _p.p_Kontext;
            // Register for operation SEND over the fixture context's connection.
            PokusyRepository reg = new PokusyRepository(k.p_Connection, k.m_SqlSource(), k.p_CompanyDb, "SEND");
            reg.m_Nacitaj();
            // p_Preco gives the reason when the register table is not available.
            Assert.True(reg.p_Dostupna, reg.p_Preco);
            bool bOdlozeny;
            // First failure: one attempt, not deferred, with the error text stored as given.
            PokusyRepository.Zaznam z = reg.m_Zlyhal("13", iEntry, odo.p_Chyba, out bOdlozeny);
            Assert.Equal(1, z.p_Pokusov);
            Assert.False(bOdlozeny);
            Assert.Equal("1|N|" + odo.p_Chyba, _p.m_Skalar("SELECT CAST(\"U_CALLAZA_POKUSOV\" AS VARCHAR(10)) || '|' || \"U_CALLAZA_ODLOZ\" || '|' || \"U_CALLAZA_CHYBA\""
                + " FROM \"@CALLAZA_FSPOK\" WHERE \"U_CALLAZA_OPER\" = 'SEND' AND \"U_CALLAZA_OBJTYP\" = '13' AND \"U_CALLAZA_DOCENT\" = :p0", iEntry));

            // dalsi beh ho este nesmie skusat; po uspechu zaznam zmizne
            PokusyRepository dalsi = new PokusyRepository(k.p_Connection, k.m_SqlSource(), k.p_CompanyDb, "SEND");
            // A new instance reloads the register and sees the failure recorded above.
            dalsi.m_Nacitaj();
            // m_Preskocit reports true for the entry that just failed.
            Assert.True(dalsi.m_Preskocit("13", iEntry));
            dalsi.m_Podarilo("13", iEntry);
            // After m_Podarilo the row is gone, so m_Skalar finds no row and returns null.
            Assert.Null(_p.m_Skalar("SELECT \"Code\" FROM \"@CALLAZA_FSPOK\" WHERE \"U_CALLAZA_OPER\" = 'SEND' AND \"U_CALLAZA_DOCENT\" = :p0", iEntry));
        }
    }
}
