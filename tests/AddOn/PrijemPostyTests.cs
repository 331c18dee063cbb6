/*
 * Drives the e-invoice segment the way the host runs it. It covers three paths: receiving a
 * message from the SFT mailbox through the menu, the right-click actions on invoice and
 * credit-note forms, and refusal of both paths when the licence is denied. Each test starts a
 * SpustenySegment on the database fixture's company and acts through menu clicks or right-click
 * item selections. It then checks status-bar text, collected messages and rows in @CALLAZA_FXMLIO
 * and ECM2 using m_Skalar. The access-point fixture supplies the data directory; the segment reads
 * the sft inbox and counter files there and writes sent documents into sft/out.
 */
using System;
using System.IO;
using CALLAZA.EFAKTURY.Tests.Kurier;
using CALLAZA.EFAKTURY.Tests.Lib;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.AddOn
{
    /// <summary>
    /// Polozka menu CALLAZA_EF_PrijemPosty a kontextove polozky na formulari faktury segmentu spusteneho
    /// ako u hostitela na firme s nastaveniami (EfakturaDbProstredie: epostar SFT v rezime TEST,
    /// generovanie XML formatom UBL21_Invoice) a so stand-in pristupoveho bodu (KurierProstredie).
    /// </summary>
    public class PrijemPostyTests : IClassFixture<KurierProstredie>, IClassFixture<EfakturaDbProstredie>
    {
        /// <summary>
        /// Access-point fixture; only its p_Data directory is used here, for the sft inbox, counter
        /// and out files.
        /// </summary>
        private readonly KurierProstredie _ap;
        /// <summary>
        /// Database fixture supplying the company name, fresh DocEntry numbers, test invoices and
        /// parameterised scalar queries; xUnit creates both fixtures once for the class and injects
        /// them.
        /// </summary>
        private readonly EfakturaDbProstredie _p;

        public PrijemPostyTests(KurierProstredie a_ap, EfakturaDbProstredie a_p)
        {
            _ap = a_ap;
            _p = a_p;
        }

        [Fact]
        public void PrijemPosty_ZMenuPrijmeSpravuZoSchranky()
        {
            // The invoice number comes from a fresh DocEntry, so the inbox file name and the LIKE
            // lookup below match only this run's message.
            string sCislo = "AO" + EfakturaDbProstredie.m_NovyDocEntry();
            string sXml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\""
                + " xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\" xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\">"
                + "<cbc:ID>" + sCislo + "</cbc:ID><cbc:IssueDate>2026-12-01</cbc:IssueDate><cbc:InvoiceTypeCode>380</cbc:InvoiceTypeCode><cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode>"
                + "<cac:AccountingSupplierParty><cac:Party><cac:PartyName><cbc:Name>Dodavatel segmentu s.r.o.</cbc:Name></cac:PartyName></cac:Party></cac:AccountingSupplierParty>"
                + "<cac:AccountingCustomerParty><cac:Party><cac:PartyName><cbc:Name>Dodavatel s.r.o.</cbc:Name></cac:PartyName></cac:Party></cac:AccountingCustomerParty>"
                + "<cac:LegalMonetaryTotal><cbc:PayableAmount currencyID=\"EUR\">12.00</cbc:PayableAmount></cac:LegalMonetaryTotal></Invoice>";
            // id transakcii stand-inu zacinaju v novom adresari dat od 1001; na databaze z predoslych behov by boli uz stiahnute
            File.WriteAllText(Path.Combine(_ap.p_Data, "sft", "counter.txt"), (EfakturaDbProstredie.m_NovyDocEntry() * 10L).ToString());
            // The message is placed in sft/inbox under its invoice number; the menu action has to
            // pick it up from there.
            File.WriteAllText(Path.Combine(_ap.p_Data, "sft", "inbox", sCislo + ".xml"), sXml);

            using (SpustenySegment s = new SpustenySegment(_p.p_Firma))
            {
                // m_Spusti runs before m_ZaKontrolou, and the status-line count is taken only
                // afterwards, so messages written during startup do not satisfy the later check.
                s.m_Spusti(null);
                s.m_ZaKontrolou();
                int iStav = s.p_App.p_StavovyRiadok.Count;

                // A single menu click must both fetch the message and store it as an incoming row.
                s.p_App.m_KlikniMenu("CALLAZA_EF_PrijemPosty");

                // The received row is located by direction 'I' and by the invoice number inside
                // its stored XML. The name must come from the supplier party of the dropped
                // message, and the mailbox column must read SFT.
                Assert.Equal("Dodavatel segmentu s.r.o.|SFT", _p.m_Skalar("SELECT \"U_CALLAZA_NAME\" || '|' || \"U_CALLAZA_EPOST\" FROM \"@CALLAZA_FXMLIO\""
                    + " WHERE \"U_CALLAZA_SMER\" = 'I' AND \"U_CALLAZA_XMLOUT\" LIKE :p0", "%" + sCislo + "%"));
                Assert.True(s.p_App.p_StavovyRiadok.Count > iStav);
                // Besides a new status-line entry, the last status-bar message must be of success
                // type.
                Assert.Equal(SAPbouiCOM.BoStatusBarMessageType.smt_Success, s.p_App.StatusBar.p_Typ);
            }
        }

        [Fact]
        public void PravyKlik_PrevadzkovymKontom_FakturaADobropisValidaciaGenerovanieOdoslanieStav()
        {
            // The using blocks nest, so the segment is disposed before the PrevadzkoveKonto object
            // at the end of the test.
            using (new Ui.PrevadzkoveKonto(_p))
            using (SpustenySegment s = new SpustenySegment(_p.p_Firma))
            {
                s.m_Spusti(null);
                s.m_ZaKontrolou();
                // formular faktury (133) a dobropisu (179): klient ukazuje doklad, jeho kluc nesie hlavickovy zdroj dat
                foreach (string[] a in new[] { new[] { "133", "INV", "13", "Invoice", "380" }, new[] { "179", "RIN", "14", "CreditNote", "381" } })
                {
                    // The second argument is true only for object type 14, so the credit-note pass
                    // gets a credit note.
                    int iEntry = _p.m_Faktura(2, a[2] == "14");
                    SAPbouiCOM.Form f = s.p_App.m_OtvorFormular(a[0]);
                    // The context actions find the document through this header data source, so
                    // DocEntry and ObjType must be set before the first right-click.
                    SAPbouiCOM.DBDataSource ds = f.DataSources.DBDataSources.Add("O" + a[1]);
                    ds.SetValue("DocEntry", 0, iEntry.ToString());
                    ds.SetValue("ObjType", 0, a[2]);

                    // m_PraveTlacidlo returns the context items offered, expected in exactly this
                    // order, and then selects validation.
                    Assert.Equal(new[] { "CALLAZA_EF_SAPFORM_STAV", "CALLAZA_EF_SAPFORM_ODOS", "CALLAZA_EF_SAPFORM_VXML", "CALLAZA_EF_SAPFORM_GXML" },
                        s.p_App.m_PraveTlacidlo(f.UniqueID, "", "CALLAZA_EF_SAPFORM_VXML"));
                    Assert.StartsWith("eFAKTURA: Doklad je platný", s.p_App.StatusBar.p_Text);
                    // po pravom kliku su polozky z kontextovej ponuky prec
                    Assert.False(s.p_App.Menus.Exists("CALLAZA_EF_SAPFORM_GXML"));

                    s.p_App.m_PraveTlacidlo(f.UniqueID, "", "CALLAZA_EF_SAPFORM_GXML");
                    Assert.StartsWith("eFAKTURA: XML vygenerované", s.p_App.StatusBar.p_Text);

                    // odoslanie: v pristupovom bode UBL s korenom a kodom typu dokladu
                    s.p_App.m_PraveTlacidlo(f.UniqueID, "", "CALLAZA_EF_SAPFORM_ODOS");
                    // After sending, ECM2 holds ActStatus 'S' for this document.
                    Assert.Equal("S", _p.m_Skalar("SELECT \"ActStatus\" FROM \"ECM2\" WHERE \"SrcObjType\" = :p0 AND \"SrcObjAbs\" = :p1", a[2], iEntry));
                    // The outgoing row's U_CALLAZA_ID names the file written to sft/out. If the ID
                    // is missing, the status-bar text becomes the assertion message.
                    object oId = _p.m_Skalar("SELECT \"U_CALLAZA_ID\" FROM \"@CALLAZA_FXMLIO\" WHERE \"U_CALLAZA_OBJTYP\" = :p0 AND \"U_CALLAZA_DOCENT\" = :p1 AND \"U_CALLAZA_ID\" IS NOT NULL", a[2], iEntry);
                    Assert.True(oId != null, s.p_App.StatusBar.p_Text);
                    string sUbl = File.ReadAllText(Path.Combine(_ap.p_Data, "sft", "out", oId + ".xml"));
                    // For the credit-note row this expects <CreditNote xmlns="...CreditNote-2" and
                    // <cbc:CreditNoteTypeCode>381</cbc:CreditNoteTypeCode>.
                    Assert.Contains("<" + a[3] + " xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:" + a[3] + "-2\"", sUbl);
                    Assert.Contains("<cbc:" + a[3] + "TypeCode>" + a[4] + "</cbc:" + a[3] + "TypeCode>", sUbl);

                    s.p_App.m_PraveTlacidlo(f.UniqueID, "", "CALLAZA_EF_SAPFORM_STAV");
                    // The status query must report DELIVERED and move the ECM2 status from 'S' to
                    // 'O'.
                    Assert.Equal("eFAKTURA: Stav: DELIVERED", s.p_App.StatusBar.p_Text);
                    Assert.Equal("O", _p.m_Skalar("SELECT \"ActStatus\" FROM \"ECM2\" WHERE \"SrcObjType\" = :p0 AND \"SrcObjAbs\" = :p1", a[2], iEntry));
                }
            }
        }

        [Fact]
        public void Demo_AkciaZMenuAPravyKlikOdmietnuteBezZmenyVDatabaze()
        {
            // The invoice is created before the segment starts, and no PrevadzkoveKonto is used
            // here; this test expects the licence check to refuse the EPOST module.
            int iEntry = _p.m_Faktura(2);
            using (SpustenySegment s = new SpustenySegment(_p.p_Firma))
            {
                s.m_Spusti(null);
                // licencia odmietnuta: akcia z menu povie preco; prijem posty v menu nie je
                s.p_App.m_KlikniMenu("CALLAZA_EF_KontrolaNastaveni");
                // The refusal reason is read from the last entry in p_Spravy.
                Assert.Equal("Demo verzia: modul EPOST sa bez licencie nedá vyskúšať.", s.p_App.p_Spravy[s.p_App.p_Spravy.Count - 1]);
                // The receive item is not registered in the menu, so clicking it throws.
                Assert.Throws<InvalidOperationException>(() => s.p_App.m_KlikniMenu("CALLAZA_EF_PrijemPosty"));
                // pravy klik na fakture odoslanie neponukne a nic sa nezapise
                SAPbouiCOM.Form f = s.p_App.m_OtvorFormular("133");
                SAPbouiCOM.DBDataSource ds = f.DataSources.DBDataSources.Add("OINV");
                ds.SetValue("DocEntry", 0, iEntry.ToString());
                ds.SetValue("ObjType", 0, "13");
                // Without a licence the send item is not offered, and selecting it throws.
                Assert.Throws<InvalidOperationException>(() => s.p_App.m_PraveTlacidlo(f.UniqueID, "", "CALLAZA_EF_SAPFORM_ODOS"));
                // Neither an ECM2 row nor any @CALLAZA_FXMLIO row may exist for the invoice, which
                // proves the refused action wrote nothing.
                Assert.Null(_p.m_Skalar("SELECT \"ActStatus\" FROM \"ECM2\" WHERE \"SrcObjType\" = '13' AND \"SrcObjAbs\" = :p0", iEntry));
                Assert.Equal("0", Convert.ToString(_p.m_Skalar("SELECT COUNT(*) FROM \"@CALLAZA_FXMLIO\" WHERE \"U_CALLAZA_DOCENT\" = :p0", iEntry)));
            }
        }
    }
}
