/*
 * Tests the message overview form against the company database, the access point mailbox and a
 * VIES fixture. Helpers write a UBL invoice into the mailbox, create suppliers with fresh tax IDs,
 * and load mail into @CALLAZA_FXMLIO. m_Otvor opens the form with every filter set to all values;
 * each test then drives grid clicks, right-click menus and modal WinForms dialogs and checks
 * status text, client output and database rows. Unique numbers from m_NovyDocEntry keep runs on a
 * reused database apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CALLAZA.EFAKTURY.Lib.Api;
using CALLAZA.EFAKTURY.Lib.Xml;
using CALLAZA.EFAKTURY.Tests.Kurier;
using CALLAZA.EFAKTURY.Tests.Lib;
using CALLAZA.EFAKTURY.Ui;
using SAPbouiCOM;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Ui
{
    /// <summary>
    /// Prehlad sprav (CALLAZA_PREHL) na databaze firmy so stand-in pristupoveho bodu a VIES:
    /// odoslane a prijate doklady, nahlad, logy, priloha a import prijatej spravy.
    /// </summary>
    public class FormPrehladTests : IClassFixture<KurierProstredie>, IClassFixture<EfakturaDbProstredie>, IClassFixture<ViesProstredie>
    {
        private const string c_sForm = "CALLAZA_PREHL";
        /// <summary>
        /// The attachment is stored in this base64 form, and the saved file is compared with its
        /// decoded bytes.
        /// </summary>
        private const string c_sPdf = "JVBERi0xLjQKJSVFT0YK"; // "%PDF-1.4\n%%EOF\n"

        private readonly KurierProstredie _ap;
        private readonly EfakturaDbProstredie _p;
        private readonly ViesProstredie _vies;

        public FormPrehladTests(KurierProstredie a_ap, EfakturaDbProstredie a_p, ViesProstredie a_vies)
        {
            _ap = a_ap;
            _p = a_p;
            _vies = a_vies;
        }

        /// <summary>Prijata faktura v schranke pristupoveho bodu; a_sStrana = vnutro cac:Party dodavatela.</summary>
        private string m_DoSchranky(string a_sCislo, string a_sStrana)
        {
            string sXml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\""
                + " xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\" xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\">"
                + "<cbc:ID>" + a_sCislo + "</cbc:ID><cbc:IssueDate>" + DateTime.Today.ToString("yyyy-MM-dd") + "</cbc:IssueDate><cbc:DueDate>" + DateTime.Today.AddDays(14).ToString("yyyy-MM-dd") + "</cbc:DueDate>"
                + "<cbc:InvoiceTypeCode>380</cbc:InvoiceTypeCode><cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode>"
                + "<cac:AccountingSupplierParty><cac:Party>" + a_sStrana + "</cac:Party></cac:AccountingSupplierParty>"
                + "<cac:AccountingCustomerParty><cac:Party><cac:PartyName><cbc:Name>Dodavatel s.r.o.</cbc:Name></cac:PartyName>"
                + "<cac:PartyTaxScheme><cbc:CompanyID>SK2020202020</cbc:CompanyID><cac:TaxScheme><cbc:ID>VAT</cbc:ID></cac:TaxScheme></cac:PartyTaxScheme></cac:Party></cac:AccountingCustomerParty>"
                + "<cac:TaxTotal><cbc:TaxAmount currencyID=\"EUR\">6.00</cbc:TaxAmount></cac:TaxTotal>"
                + "<cac:LegalMonetaryTotal><cbc:LineExtensionAmount currencyID=\"EUR\">30.00</cbc:LineExtensionAmount><cbc:TaxInclusiveAmount currencyID=\"EUR\">36.00</cbc:TaxInclusiveAmount>"
                + "<cbc:PayableAmount currencyID=\"EUR\">36.00</cbc:PayableAmount></cac:LegalMonetaryTotal>"
                + m_Riadok(1, "Kancelarsky papier", "2", "10.00", "20.00") + m_Riadok(2, "Doprava", "1", "10.00", "10.00") + "</Invoice>";
            // id transakcii stand-inu idu v novom adresari dat od 1001; databaza z predoslych behov ich uz pozna
            File.WriteAllText(Path.Combine(_ap.p_Data, "sft", "counter.txt"), (EfakturaDbProstredie.m_NovyDocEntry() * 10L).ToString());
            // The file name is the invoice number, so each test's message gets its own inbox file.
            File.WriteAllText(Path.Combine(_ap.p_Data, "sft", "inbox", a_sCislo + ".xml"), sXml);
            return sXml;
        }

        private static string m_Riadok(int a_i, string a_sNazov, string a_sMnozstvo, string a_sCena, string a_sSuma)
        {
            // One line in the standard VAT category S at 20 percent; amounts are inserted as
            // given, so callers keep quantity times price equal to the line sum.
            return "<cac:InvoiceLine><cbc:ID>" + a_i + "</cbc:ID><cbc:InvoicedQuantity unitCode=\"H87\">" + a_sMnozstvo + "</cbc:InvoicedQuantity>"
                + "<cbc:LineExtensionAmount currencyID=\"EUR\">" + a_sSuma + "</cbc:LineExtensionAmount>"
                + "<cac:Item><cbc:Name>" + a_sNazov + "</cbc:Name><cac:ClassifiedTaxCategory><cbc:ID>S</cbc:ID><cbc:Percent>20</cbc:Percent>"
                + "<cac:TaxScheme><cbc:ID>VAT</cbc:ID></cac:TaxScheme></cac:ClassifiedTaxCategory></cac:Item>"
                + "<cac:Price><cbc:PriceAmount currencyID=\"EUR\">" + a_sCena + "</cbc:PriceAmount></cac:Price></cac:InvoiceLine>";
        }

        private static string m_Strana(string a_sNazov, string a_sIcDph)
        {
            // An empty name leaves out PartyName, so only the tax ID identifies the supplier,
            // which the VIES tests rely on.
            return (a_sNazov.Length > 0 ? "<cac:PartyName><cbc:Name>" + a_sNazov + "</cbc:Name></cac:PartyName>" : "")
                + "<cac:PartyTaxScheme><cbc:CompanyID>" + a_sIcDph + "</cbc:CompanyID><cac:TaxScheme><cbc:ID>VAT</cbc:ID></cac:TaxScheme></cac:PartyTaxScheme>";
        }

        /// <summary>Dodavatel v OCRD s IC DPH a DIC.</summary>
        private string m_Dodavatel(string a_sIcDph)
        {
            // LicTradNum gets the full tax ID and VatIdUnCmp the ID without its two-letter prefix,
            // for example SK4000123456 gives 4000123456.
            string sKod = "V" + EfakturaDbProstredie.m_NovyDocEntry();
            _p.m_Vykonaj("INSERT INTO \"OCRD\" (\"CardCode\", \"CardName\", \"CardType\", \"LicTradNum\", \"VatIdUnCmp\", \"Country\", \"GroupNum\")"
                + " VALUES (:p0, 'Dodavatel prijem s.r.o.', 'S', :p1, :p2, 'SK', 1)", sKod, a_sIcDph, a_sIcDph.Substring(2));
            return sKod;
        }

        private static string m_NoveIcDph()
        {
            // Ten digits after SK: 4000000000 plus a unique number modulo 10^9, for example 123456
            // gives SK4000123456.
            return "SK" + (4000000000L + EfakturaDbProstredie.m_NovyDocEntry() % 1000000000L);
        }

        /// <summary>Posta zo schranky do @CALLAZA_FXMLIO; vrati Code spravy s cislom.</summary>
        private string m_Prijmi(string a_sCislo)
        {
            // Loads the mail directly through Efaktura rather than through the form, and fails the
            // test with the log if loading fails.
            EfakturaVysledok res = new Efaktura(_p.p_Kontext).m_NacitajPostu();
            Assert.True(res.p_OK, res.p_Log);
            return m_Code(a_sCislo);
        }

        private string m_Code(string a_sCislo)
        {
            // The code is assigned on load, so the incoming row is found by the invoice number
            // inside its stored XML; Convert.ToString turns a missing row into an empty string.
            return Convert.ToString(_p.m_Skalar("SELECT \"Code\" FROM \"@CALLAZA_FXMLIO\" WHERE \"U_CALLAZA_SMER\" = 'I' AND \"U_CALLAZA_XMLOUT\" LIKE :p0", "%<cbc:ID>" + a_sCislo + "</cbc:ID>%"));
        }

        private string m_Fxmlio(string a_sCode, string a_sPole)
        {
            // The column name is placed into the SQL, and the value is cast to VARCHAR(100) and
            // trimmed so that long-text and padded columns compare as plain strings.
            return Convert.ToString(_p.m_Skalar("SELECT CAST(\"" + a_sPole + "\" AS VARCHAR(100)) FROM \"@CALLAZA_FXMLIO\" WHERE \"Code\" = :p0", a_sCode)).Trim();
        }

        private UiKlient m_Otvor()
        {
            UiKlient k = new UiKlient(_p);
            new FormPrehlad(k.p_App, k.m_Kontext()) { p_VlastneUdalosti = true, p_VlastnikKontextu = true }.m_Otvor();
            // zadanie ako pouzivatel: dnesna komunikacia, oba smery, vsetky typy a stavy
            foreach (string s in new[] { "CSMER", "CTYP", "CSTAV" }) k.p_App.m_VyberVCombe(c_sForm, s, "*");
            return k;
        }

        private static void m_Zavri(UiKlient a_k)
        {
            // Closes the form only when one is still open, because Forms.Item throws once the form
            // is gone.
            if (a_k.p_App.Forms.Count > 0) a_k.p_App.Forms.Item(c_sForm).Close();
        }

        [Fact]
        public void Prehlad_OdoslanyAPrijatyDoklad()
        {
            int iEntry = _p.m_Faktura(2);
            // Sends an invoice with object type 13 so the overview has an outgoing row.
            Assert.True(new Efaktura(_p.p_Kontext).m_Odosli("13", iEntry, "").p_Odoslane);
            string sCislo = "PP" + EfakturaDbProstredie.m_NovyDocEntry();
            m_DoSchranky(sCislo, m_Strana("Cudzi dodavatel s.r.o.", m_NoveIcDph()));
            UiKlient k = m_Otvor();

            // BPOS fetches the mailbox, and the incoming row exists only after this press.
            k.p_App.m_StlacPolozku(c_sForm, "BPOS");

            string sCode = m_Code(sCislo);
            Assert.False(string.IsNullOrEmpty(sCode), k.p_Vystup.ToString());
            int iOdo = k.m_Riadok(c_sForm, "GDOK", "DocEntry", iEntry.ToString());
            Assert.True(iOdo >= 0, k.p_Vystup.ToString());
            // S is the last state shown for the sent document.
            Assert.Equal("S", k.m_Stlpec(c_sForm, "GDOK", "Posledný stav")[iOdo]);
            Assert.Equal(EfakturaDbProstredie.c_sPartner, k.m_Stlpec(c_sForm, "GDOK", "Partner")[iOdo]);
            int iPri = k.m_Riadok(c_sForm, "GDOK", "Code", sCode);
            Assert.True(iPri >= 0, k.p_Vystup.ToString());
            // No card has the fresh tax ID, so the partner name comes from the message itself.
            Assert.Equal("Cudzi dodavatel s.r.o.", k.m_Stlpec(c_sForm, "GDOK", "Názov partnera")[iPri]);
            m_Zavri(k);
        }

        [Fact]
        public void Nahlad_HtmlOdoslanehoDokladu()
        {
            int iEntry = _p.m_Faktura(1);
            Assert.True(new Efaktura(_p.p_Kontext).m_Odosli("13", iEntry, "").p_Odoslane);
            UiKlient k = m_Otvor();
            int i = k.m_Riadok(c_sForm, "GDOK", "DocEntry", iEntry.ToString());

            // Double-clicking the type column writes an HTML preview to a temporary file and
            // reports its path in brackets at the end of the status text.
            k.p_App.m_DvojklikPolozky(c_sForm, "GDOK", i, "Typ dokladu");

            string sStav = k.p_App.StatusBar.p_Text;
            Assert.Contains(".html]", sStav);
            // The path is the text after the last '[' with the closing bracket removed.
            string sHtml = sStav.Substring(sStav.LastIndexOf('[') + 1).TrimEnd(']');
            Assert.Equal(Path.GetTempPath(), Path.GetDirectoryName(sHtml) + Path.DirectorySeparatorChar);
            Assert.Contains(iEntry.ToString(), File.ReadAllText(sHtml));
            Assert.Contains("Odberatel a.s.", File.ReadAllText(sHtml));
            m_Zavri(k);
        }

        [Fact]
        public void Logy_LogOdoslaniaSpravy()
        {
            int iEntry = _p.m_Faktura(1);
            Assert.True(new Efaktura(_p.p_Kontext).m_Odosli("13", iEntry, "").p_Odoslane);
            UiKlient k = m_Otvor();
            // Selecting the sent row fills the run grid GBEH for that document.
            k.p_App.m_VyvolajUdalost(c_sForm, "GDOK", BoEventTypes.et_ITEM_PRESSED, k.m_Riadok(c_sForm, "GDOK", "DocEntry", iEntry.ToString()));
            // zo zoznamu najdenych logov sa berie log odoslania (suhrn nesie aj dlhe riadky kurierskeho logu,
            // ktore TextBox pod Mono meria minuty)
            System.Threading.Tasks.Task vyber = Dialog.m_Odpovedz<FormVyber>(f => Dialog.m_Vyber(f, "_Odoslanie_"));
            string sLog = null, sTitulok = null;
            // Both dialog handlers are registered before the right-click, so they are already
            // waiting when the modal windows open.
            System.Threading.Tasks.Task okno = Dialog.m_Odpovedz<FormXmlText>(f =>
            {
                sTitulok = f.Text;
                sLog = Dialog.m_Ovladace<TextBox>(f).Single(t => t.Multiline).Text;
                f.Close();
            });

            // Right-clicking the first run row with menu CALLAZA_P_LOG opens the choice dialog and
            // then the text window.
            k.p_App.m_PraveTlacidlo(c_sForm, "GBEH", "CALLAZA_P_LOG", 0);

            // Waiting for both handlers ensures the captured title and log text are set before the
            // asserts.
            Dialog.m_Pockaj(vyber);
            Dialog.m_Pockaj(okno);
            Assert.StartsWith("eFAKTURA - Log   Logy k správe 13/" + iEntry, sTitulok);
            Assert.Contains("eFAKTURA - Odoslanie dokladu 13/" + iEntry, sLog);
            Assert.Contains("Výsledok : Odoslané, id", sLog);
            m_Zavri(k);
        }

        [Fact]
        public void Priloha_ZDatabazyDoDocasnehoSuboru()
        {
            int iEntry = EfakturaDbProstredie.m_NovyDocEntry();
            XmlIoRepository rep = new XmlIoRepository(_p.p_Kontext.p_Connection, _p.p_Kontext.m_SqlSource(), _p.p_Kontext.p_Platform, _p.p_Kontext.p_CompanyDb);
            // Inserts an outgoing record with one attachment directly through the repository, with
            // no sending involved.
            string sCode = rep.m_Insert(new XmlIoRecord { p_Smer = "O", p_ObjType = "13", p_DocEntry = iEntry, p_DocNum = iEntry,
                p_CardCode = EfakturaDbProstredie.c_sPartner, p_Postman = "SFT", p_Stav = "S", p_PocetPriloh = 1 });
            // An empty string returned means the attachment was stored.
            Assert.Equal("", rep.m_InsertPrilohy(sCode, new[] { "dodaci list.pdf" }, new[] { c_sPdf }, new[] { true }, true));
            UiKlient k = m_Otvor();
            k.p_App.m_VyvolajUdalost(c_sForm, "GDOK", BoEventTypes.et_ITEM_PRESSED, k.m_Riadok(c_sForm, "GDOK", "DocEntry", iEntry.ToString()));
            // Selecting the row fills the attachment grid GPRI.
            Assert.Equal(new[] { "dodaci list.pdf" }, k.m_Stlpec(c_sForm, "GPRI", "Príloha"));

            k.p_App.m_DvojklikPolozky(c_sForm, "GPRI", 0, "Príloha");

            string sStav = k.p_App.StatusBar.p_Text;
            Assert.Contains("príloha dodaci list.pdf z databázy", sStav);
            string sSubor = sStav.Substring(sStav.LastIndexOf('[') + 1).TrimEnd(']');
            // The temporary file name ends with an underscore followed by the attachment name.
            Assert.EndsWith("_dodaci list.pdf", sSubor);
            Assert.Equal(Convert.FromBase64String(c_sPdf), File.ReadAllBytes(sSubor));
            m_Zavri(k);
        }

        [Fact]
        public void Navrh_ZPrijatejSpravyZnamehoDodavatela()
        {
            string sIcDph = m_NoveIcDph();
            string sKod = m_Dodavatel(sIcDph);
            string sCislo = "PN" + EfakturaDbProstredie.m_NovyDocEntry();
            m_DoSchranky(sCislo, m_Strana("Dodavatel prijem s.r.o.", sIcDph));
            string sCode = m_Prijmi(sCislo);
            // Loading the mail already matched the message to the existing supplier by tax ID.
            Assert.Equal(sKod, m_Fxmlio(sCode, "U_CALLAZA_CARD"));
            UiKlient k = m_Otvor();

            // The returned menu entries must include CALLAZA_P_IROZ, while the row gets object
            // type 112 and a draft document entry.
            List<string> lstPonuka = k.p_App.m_PraveTlacidlo(c_sForm, "GDOK", "CALLAZA_P_IDOK", k.m_Riadok(c_sForm, "GDOK", "Code", sCode));

            Assert.Contains("CALLAZA_P_IROZ", lstPonuka);
            Assert.Equal("112", m_Fxmlio(sCode, "U_CALLAZA_OBJTYP"));
            int iDraft = int.Parse(m_Fxmlio(sCode, "U_CALLAZA_DOCENT"));
            Assert.Contains("predbežne zadaný doklad " + iDraft, k.p_Stav);
            // The draft header holds the supplier and the invoice number, and DRF1 holds both
            // lines, so the expected text is code|number|2.
            Assert.Equal(sKod + "|" + sCislo + "|2", _p.m_Skalar("SELECT D.\"CardCode\" || '|' || D.\"NumAtCard\" || '|' || (SELECT COUNT(*) FROM \"DRF1\" R WHERE R.\"DocEntry\" = D.\"DocEntry\")"
                + " FROM \"ODRF\" D WHERE D.\"DocEntry\" = :p0", iDraft));
            // dvojklik na cislo dokladu ho otvori v klientovi
            Assert.Contains("objekt 112 kľúč " + iDraft, k.p_Vystup.ToString());
            m_Zavri(k);
        }

        [Fact]
        public void Riadky_DoplnenieAUlozenieVOkneRiadkov()
        {
            const string c_sRiad = "CALLAZA_RIAD";
            string sIcDph = m_NoveIcDph();
            m_Dodavatel(sIcDph);
            string sCislo = "PR" + EfakturaDbProstredie.m_NovyDocEntry();
            m_DoSchranky(sCislo, m_Strana("Dodavatel prijem s.r.o.", sIcDph));
            string sCode = m_Prijmi(sCislo);
            UiKlient k = m_Otvor();

            k.p_App.m_PraveTlacidlo(c_sForm, "GDOK", "CALLAZA_P_IROZ", k.m_Riadok(c_sForm, "GDOK", "Code", sCode));

            Assert.True(k.p_App.Forms.Item(c_sRiad).Visible, k.p_Stav);
            Assert.Equal(new[] { "Kancelarsky papier", "Doprava" }, k.m_Stlpec(c_sRiad, "GRID", "Popis"));
            Assert.StartsWith("správa " + sCode, k.m_Text(c_sRiad, "LBL1"));
            // uctovnik doplni kod DPH a ucet (sluzbovy doklad) - bunky mriezky a ich VALIDATE
            Grid g = k.m_Grid(c_sRiad, "GRID");
            for (int i = 0; i < 2; i++)
            {
                g.DataTable.SetValue("Kód DPH", i, EfakturaDbProstredie.c_sDph);
                k.p_App.m_VyvolajUdalost(c_sRiad, "GRID", BoEventTypes.et_VALIDATE, i, "Kód DPH");
                g.DataTable.SetValue("Účet", i, "518000");
                k.p_App.m_VyvolajUdalost(c_sRiad, "GRID", BoEventTypes.et_VALIDATE, i, "Účet");
            }
            // Unsaved edits turn the OK button into Aktualizuj; pressing it saves and turns it
            // back to OK.
            Assert.Equal("Aktualizuj", k.m_Text(c_sRiad, "BOK"));
            k.p_App.m_StlacPolozku(c_sRiad, "BOK");

            Assert.Contains("uložené, riadkov 2   |   všetky hotové", k.p_Stav);
            Assert.Equal("OK", k.m_Text(c_sRiad, "BOK"));
            // Both lines are stored in @CALLAZA_FXMLIO2 with the tax code and the account.
            Assert.Equal(2, Convert.ToInt32(_p.m_Skalar("SELECT COUNT(*) FROM \"@CALLAZA_FXMLIO2\" WHERE \"U_CALLAZA_XMLIO\" = :p0"
                + " AND \"U_CALLAZA_DPH\" = :p1 AND \"U_CALLAZA_UCET\" = '518000'", sCode, EfakturaDbProstredie.c_sDph)));
            // A second press with nothing changed closes the window, so looking it up afterwards
            // throws.
            k.p_App.m_StlacPolozku(c_sRiad, "BOK");
            Assert.Throws<InvalidOperationException>(() => k.p_App.Forms.Item(c_sRiad));
            m_Zavri(k);
        }

        [Fact]
        public void Riadky_PrevadzkovymKontomZInicializacie()
        {
            string sCislo = "PK" + EfakturaDbProstredie.m_NovyDocEntry();
            m_DoSchranky(sCislo, m_Strana("Dodavatel prijem s.r.o.", m_NoveIcDph()));
            string sCode = m_Prijmi(sCislo);
            // prehlad a okno riadkov pracuju s prevadzkovym kontom, ktore nastavenia menuju po inicializacii
            using (new PrevadzkoveKonto(_p))
            {
                // The same line window flow, but run for a supplier without a card and under the
                // operating account that PrevadzkoveKonto sets up for this block.
                UiKlient k = m_Otvor();
                k.p_App.m_PraveTlacidlo(c_sForm, "GDOK", "CALLAZA_P_IROZ", k.m_Riadok(c_sForm, "GDOK", "Code", sCode));

                Assert.Equal(new[] { "Kancelarsky papier", "Doprava" }, k.m_Stlpec("CALLAZA_RIAD", "GRID", "Popis"));
                m_Zavri(k);
            }
        }

        [Fact]
        public void Previazanie_SpravySDoslouFakturouDodavatela()
        {
            string sIcDph = m_NoveIcDph();
            string sKod = m_Dodavatel(sIcDph);
            string sCislo = "PV" + EfakturaDbProstredie.m_NovyDocEntry();
            m_DoSchranky(sCislo, m_Strana("Dodavatel prijem s.r.o.", sIcDph));
            string sCode = m_Prijmi(sCislo);
            int iFak = EfakturaDbProstredie.m_NovyDocEntry();
            // A purchase invoice (object 18) with the same NumAtCard and the same total of 36 as
            // the message, ready to be linked.
            _p.m_Vykonaj("INSERT INTO \"OPCH\" (\"DocEntry\", \"DocNum\", \"ObjType\", \"CardCode\", \"CardName\", \"DocDate\", \"DocTotal\", \"NumAtCard\")"
                + " VALUES (:p0, :p0, '18', :p1, 'Dodavatel prijem s.r.o.', :p2, 36, :p3)", iFak, sKod, DateTime.Today, sCislo);
            UiKlient k = m_Otvor();
            // Answers the choice dialog with the option that links only this message.
            System.Threading.Tasks.Task vyber = Dialog.m_Odpovedz<FormVyber>(f => Dialog.m_Vyber(f, "Len táto správa"));

            k.p_App.m_PraveTlacidlo(c_sForm, "GDOK", "CALLAZA_P_IDOH", k.m_Riadok(c_sForm, "GDOK", "Code", sCode));

            Dialog.m_Pockaj(vyber);
            // The link is stored as object type 18 together with the invoice's document entry.
            Assert.Equal("18|" + iFak, m_Fxmlio(sCode, "U_CALLAZA_OBJTYP") + "|" + m_Fxmlio(sCode, "U_CALLAZA_DOCENT"));
            Assert.Contains("Správa " + sCode + " je previazaná s dokladom 18/" + iFak, k.p_Stav);
            m_Zavri(k);
        }

        [Fact]
        public void Dodavatel_DohladanyPodlaIcDphAZapisany()
        {
            string sIcDph = m_NoveIcDph();
            string sCislo = "PD" + EfakturaDbProstredie.m_NovyDocEntry();
            m_DoSchranky(sCislo, m_Strana("Novy dodavatel s.r.o.", sIcDph));
            string sCode = m_Prijmi(sCislo);
            // No card has this tax ID yet, so the partner stays empty; the card is created only
            // after loading.
            Assert.Equal("", m_Fxmlio(sCode, "U_CALLAZA_CARD"));
            string sKod = m_Dodavatel(sIcDph);
            UiKlient k = m_Otvor();

            // Double-clicking Partner searches by tax ID, asks whether to write the card it found,
            // and stores it.
            k.p_App.m_DvojklikPolozky(c_sForm, "GDOK", k.m_Riadok(c_sForm, "GDOK", "Code", sCode), "Partner");

            Assert.EndsWith("Zapísať?", k.p_App.p_Spravy.Last());
            Assert.Equal(sKod, m_Fxmlio(sCode, "U_CALLAZA_CARD"));
            Assert.Contains("K správe " + sCode + " je zapísaný partner " + sKod, k.p_Stav);
            Assert.Equal(sKod, k.m_Stlpec(c_sForm, "GDOK", "Partner")[k.m_Riadok(c_sForm, "GDOK", "Code", sCode)]);
            m_Zavri(k);
        }

        [Fact]
        public void NovyPartner_NazovAAdresaZViesu()
        {
            string sIcDph = m_NoveIcDph();
            // The VIES fixture knows this tax ID, with the address lines separated by |.
            _vies.m_Pridaj(sIcDph, "Vies Firma s.r.o.", "Mlynska 7|04001 Kosice");
            string sCislo = "PN" + EfakturaDbProstredie.m_NovyDocEntry();
            // The message carries no supplier name, so the form must take the name from VIES.
            m_DoSchranky(sCislo, m_Strana("", sIcDph));
            string sCode = m_Prijmi(sCislo);
            UiKlient k = m_Otvor();
            List<string> lstPolia = null;
            System.Threading.Tasks.Task okno = Dialog.m_Odpovedz<FormNovyPartner>(f =>
            {
                lstPolia = Dialog.m_Ovladace<TextBox>(f).Select(t => t.Text).ToList();
                Dialog.m_Stlac(f, "Otvor kartu OP");
            });

            k.p_App.m_DvojklikPolozky(c_sForm, "GDOK", k.m_Riadok(c_sForm, "GDOK", "Code", sCode), "Partner");

            Dialog.m_Pockaj(okno);
            Assert.EndsWith("Založiť kartu OP z údajov v správe?", k.p_App.p_Spravy.Last());
            // nazov, IC DPH/DIC zo spravy, ulica, mesto a PSC z VIES
            Assert.Equal(new[] { "Vies Firma s.r.o.", "", sIcDph.Substring(2), sIcDph, "Mlynska 7", "Kosice", "040 01", "SK" }, lstPolia.Take(8).ToArray());
            // Pressing Otvor kartu OP opens the client form for object 2.
            Assert.Contains("[otvorený formulár klienta", k.p_Vystup.ToString());
            Assert.Contains("] objekt 2", k.p_Vystup.ToString());
            Assert.Contains("karta OP je otvorená", k.p_Stav);
            m_Zavri(k);
        }

        [Fact]
        public void NovyPartner_NeplatneIcDphVoViese_NazovOstanePrazdny()
        {
            string sIcDph = m_NoveIcDph();
            string sCislo = "PX" + EfakturaDbProstredie.m_NovyDocEntry();
            // This tax ID was never added to the VIES fixture, so the lookup reports it as
            // invalid.
            m_DoSchranky(sCislo, m_Strana("", sIcDph));
            string sCode = m_Prijmi(sCislo);
            UiKlient k = m_Otvor();
            string sNazov = null, sStav = null;
            System.Threading.Tasks.Task okno = Dialog.m_Odpovedz<FormNovyPartner>(f =>
            {
                // Pressing VIES leaves the name empty and shows the invalid-ID notice in a label;
                // Zruš then cancels, so no client form is opened.
                Dialog.m_Stlac(f, "VIES");
                sNazov = Dialog.m_Ovladace<TextBox>(f)[0].Text;
                sStav = string.Join("|", Dialog.m_Ovladace<Label>(f).Select(l => l.Text));
                Dialog.m_Stlac(f, "Zruš");
            });

            k.p_App.m_DvojklikPolozky(c_sForm, "GDOK", k.m_Riadok(c_sForm, "GDOK", "Code", sCode), "Partner");

            Dialog.m_Pockaj(okno);
            Assert.Equal("", sNazov);
            Assert.Contains("VIES hovori, ze take IC DPH platne nie je.", sStav);
            Assert.Contains("eFAKTURA: zrušené", k.p_Stav);
            Assert.DoesNotContain("[otvorený formulár klienta", k.p_Vystup.ToString());
            m_Zavri(k);
        }
    }
}
