/*
 * Tests drive the bank payment-order export through a shared fixture. They open settings, sort and
 * batch forms in a simulated UI application, press items and raise events, then check the
 * fixture's collected messages, the database rows, and the exported files parsed as pain.001 XML
 * or as text lines. m_Export sets a format, runs file creation for batch S1 and returns the path,
 * so most format tests only inspect its output. Tests that change shared data, such as a partner
 * address or the numbering function, restore it in finally blocks because every test in the class
 * reuses one fixture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using CALLAZA.EFAKTURY.Tests.AddOn;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Banka
{
    public class BankaTests : IClassFixture<BankaFirma>
    {
        /// <summary>
        /// Every XML lookup prefixes element names with this pain.001.001.03 namespace; without it
        /// Descendants would match nothing and the assertions would compare empty sequences.
        /// </summary>
        private static readonly XNamespace c_ns = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03";
        private readonly BankaFirma _f;
        /// <summary>
        /// Business object of the fixture's segment; its CALLAZA_m_CreateFile is the dispatcher
        /// that several tests call directly with batch codes.
        /// </summary>
        private readonly CALLAZA.BANKA.CALLAZA_Bussiness _bus;

        public BankaTests(BankaFirma a_f)
        {
            _f = a_f;
            _bus = a_f.p_Segment.CALLAZA_p_Bussiness;
            // xUnit builds a new instance per test while the fixture persists, so clearing the
            // message list here lets each test's assertions on p_Spravy see only what that test
            // produced.
            _f.p_App.p_Spravy.Clear();
        }

        /// <summary>Davka S1 cez dispecer v danom formate; vrati cestu k suboru.</summary>
        private string m_Export(string a_sFormat, string a_sSpec1 = "N")
        {
            // The format, and the optional first spec flag, must be set before file creation,
            // because the dispatcher reads the method's output format from stored settings.
            _f.m_Format(a_sFormat, a_sSpec1);
            string sSubor;
            // On failure the collected messages become the assertion text, so the reason for
            // rejection is shown; the later Assert.Empty also requires a successful export to
            // leave no messages.
            Assert.True(_bus.CALLAZA_m_CreateFile("S1", false, out sSubor), string.Join(" | ", _f.p_App.p_Spravy));
            Assert.True(File.Exists(sSubor), sSubor);
            Assert.Empty(_f.p_App.p_Spravy);
            return sSubor;
        }

        [Fact]
        public void Nastavenie_FDSPPL_UkladaAdresarPriponuPredponuFormat()
        {
            string sFrm = _f.p_App.m_OtvorFormular(CALLAZA.BANKA.CALLAZA_SAPFORM.c_sFormPlatobneMetody).UniqueID;
            // Putting T_UI into the OPYM data source makes the settings button open for that
            // payment method rather than an empty one.
            _f.p_App.Forms.Item(sFrm).DataSources.DBDataSources.Add("OPYM").SetValue("PayMethCod", 0, "T_UI");
            _f.p_App.m_StlacPolozku(sFrm, "CALLAZA_BSPPL");
            string sNas = _f.m_Formular("CALLAZA_FDSPPL");
            // The settings form is expected to arrive with the method's bank name already filled
            // in.
            Assert.Equal("Tatra banka", ((SAPbouiCOM.EditText)_f.p_App.Forms.Item(sNas).Items.Item("CALLAZA_EBank").Specific).Value);

            _f.p_App.m_VyberVCombe(sNas, "CALLAZA_CFrmOu", "SEPA05");
            // The folder dialog is replaced by a delegate returning the fixture directory, so
            // pressing the browse button fills the output field with no user input.
            _f.p_App.p_OdpovedPriecinka = delegate (string a_sTitulok) { return _f.p_Adresar; };
            _f.p_App.m_StlacPolozku(sNas, "CALLAZA_BOut");
            SAPbouiCOM.EditText etOut = (SAPbouiCOM.EditText)_f.p_App.Forms.Item(sNas).Items.Item("CALLAZA_EOut").Specific;
            // Polls at most 100 times at 50 ms, about 5 seconds, and stops as soon as the field
            // shows the directory, rather than assuming it is set when the press returns.
            for (int i = 0; i < 100 && etOut.Value != _f.p_Adresar; i++) Thread.Sleep(50);
            _f.p_App.m_ZadajHodnotu(sNas, "CALLAZA_EExt", "xml");
            _f.p_App.m_ZadajHodnotu(sNas, "CALLAZA_EPref", "UI");
            _f.p_App.m_StlacPolozku(sNas, "1");

            Assert.Empty(_f.p_App.p_Spravy);
            // Concatenating the four stored columns with '|' lets one comparison check output
            // directory, extension, prefix and format together.
            Assert.Equal(_f.p_Adresar + "|xml|UI|SEPA05", SpustenySegment.m_Hodnota(_f.p_Company,
                "SELECT \"U_WELRILIO_BOut\" || '|' || \"U_WELRILIO_BExt\" || '|' || \"U_WELRILIO_BPref\" || '|' || \"U_WELRILIO_BStr\" FROM \"OPYM\" WHERE \"PayMethCod\" = 'T_UI'"));
            _f.p_App.Forms.Item(sNas).Close();
        }

        [Fact]
        public void Nastavenie_BezFormatu_OdmietnuteSpravouFormulara()
        {
            string sFrm = _f.p_App.m_OtvorFormular(CALLAZA.BANKA.CALLAZA_SAPFORM.c_sFormPlatobneMetody).UniqueID;
            _f.p_App.Forms.Item(sFrm).DataSources.DBDataSources.Add("OPYM").SetValue("PayMethCod", 0, "T_FMT");
            _f.p_App.m_StlacPolozku(sFrm, "CALLAZA_BSPPL");
            string sNas = _f.m_Formular("CALLAZA_FDSPPL");
            _f.p_App.m_ZadajHodnotu(sNas, "CALLAZA_EExt", "dat");
            // Only an extension is entered, with no format or output directory, so the save must
            // be refused with the form's validation message.
            _f.p_App.m_StlacPolozku(sNas, "1");

            Assert.Equal(new[] { "Nastavenie sa neuložilo: zadajte formát, výstupný adresár a príponu; predpona nesmie obsahovať < > : \" / \\ | ? *" }, _f.p_App.p_Spravy);
            // The stored extension is still "txt" rather than the entered "dat", which shows the
            // refused save wrote nothing.
            Assert.Equal("txt", SpustenySegment.m_Hodnota(_f.p_Company, "SELECT \"U_WELRILIO_BExt\" FROM \"OPYM\" WHERE \"PayMethCod\" = 'T_FMT'"));
            _f.p_App.Forms.Item(sNas).Close();
        }

        [Fact]
        public void Triedenie_FDSRTT_PremenujeNastaviPredvoleneOdmietneObsadenyNazov()
        {
            _f.p_App.m_KlikniMenu("CALLAZA_BA_FDPLN");
            _f.p_App.m_StlacPolozku(_f.m_Formular("CALLAZA_FDPLN"), "CALLAZA_BSRTT");
            string sSrt = _f.m_Formular("CALLAZA_FDSRTT");
            SAPbouiCOM.Matrix mx = (SAPbouiCOM.Matrix)_f.p_App.Forms.Item(sSrt).Items.Item("CALLAZA_MSort").Specific;
            // The sort form starts with two definitions, shown in name order.
            Assert.Equal(2, mx.RowCount);

            // riadok 2 = "Podla splatnosti" (podla nazvu); premenovanie na obsadeny nazov sa odmietne a nazov sa vrati
            mx.Columns.Item("Col1").Cells.Item(2).Click();
            // The rename button puts row 2's name cell into editing; the following validate event
            // decides whether the typed name is accepted.
            _f.p_App.m_StlacPolozku(sSrt, "CALLAZA_BRen");
            ((SAPbouiCOM.EditText)mx.Columns.Item("Col2").Cells.Item(2).Specific).Value = "Podla partnera";
            // m_VyvolajUdalost returns whether the event was accepted; false here means a name
            // used by the other row is refused.
            Assert.False(_f.p_App.m_VyvolajUdalost(sSrt, "CALLAZA_MSort", SAPbouiCOM.BoEventTypes.et_VALIDATE, 2, "Col2"));
            Assert.Equal(new[] { "Triedenie s názvom Podla partnera už existuje." }, _f.p_App.p_Spravy);
            // After the refusal the cell shows the old name again and the row's sort expression is
            // unchanged.
            Assert.Equal("Podla splatnosti|\"DueDate\" ASC", ((SAPbouiCOM.EditText)mx.Columns.Item("Col2").Cells.Item(2).Specific).Value
                + "|" + ((SAPbouiCOM.EditText)mx.Columns.Item("Col3").Cells.Item(2).Specific).Value);

            // bunka ostala v editacii: opraveny nazov premenuje ten isty riadok, novy nevznikne
            ((SAPbouiCOM.EditText)mx.Columns.Item("Col2").Cells.Item(2).Specific).Value = "Podla terminu";
            // The cell is still in edit mode, so a corrected name validates against the same row.
            Assert.True(_f.p_App.m_VyvolajUdalost(sSrt, "CALLAZA_MSort", SAPbouiCOM.BoEventTypes.et_VALIDATE, 2, "Col2"));
            // Count staying at 2 while Code '1' carries the new name proves the rename updated the
            // existing row and did not insert one.
            Assert.Equal("2|Podla terminu", SpustenySegment.m_Hodnota(_f.p_Company,
                "SELECT COUNT(*) || '|' || MAX(CASE WHEN \"Code\" = '1' THEN \"Name\" END) FROM \"@CALLAZA_BSRTT\""));

            mx.Columns.Item("Col1").Cells.Item(2).Click();
            _f.p_App.m_StlacPolozku(sSrt, "CALLAZA_BRen");
            ((SAPbouiCOM.EditText)mx.Columns.Item("Col2").Cells.Item(2).Specific).Value = "Podla datumu";
            Assert.True(_f.p_App.m_VyvolajUdalost(sSrt, "CALLAZA_MSort", SAPbouiCOM.BoEventTypes.et_VALIDATE, 2, "Col2"));
            // Checks that the rename changed only Name and left the original expression, source
            // table and default flag as they were.
            Assert.Equal("Podla datumu|\"DueDate\" ASC|@CALLAZA_BABO1|N", SpustenySegment.m_Hodnota(_f.p_Company,
                "SELECT \"Name\" || '|' || \"U_Orig\" || '|' || \"U_TabSrc\" || '|' || \"U_Dflt\" FROM \"@CALLAZA_BSRTT\" WHERE \"Code\" = '1'"));
            // Exactly one row with the new name, so a second rename of the same row did not
            // duplicate it either.
            Assert.Equal("1", SpustenySegment.m_Hodnota(_f.p_Company, "SELECT COUNT(*) FROM \"@CALLAZA_BSRTT\" WHERE \"Name\" = 'Podla datumu'"));

            // predvolene: riadok 1 = "Podla datumu" po novom zoradeni
            mx.Columns.Item("Col1").Cells.Item(1).Click();
            // "Podla datumu" now sorts before "Podla partnera", so matrix row 1 is Code 1; the
            // default button marks the selected row.
            _f.p_App.m_StlacPolozku(sSrt, "CALLAZA_BDflt");
            // string_agg ordered by Code gives a fixed string, showing the selected row set to Y
            // and the other set to N.
            Assert.Equal("1:Y,2:N", SpustenySegment.m_Hodnota(_f.p_Company,
                "SELECT string_agg(\"Code\" || ':' || \"U_Dflt\", ',' ORDER BY \"Code\") FROM \"@CALLAZA_BSRTT\""));

            // Gets the planning form's object from the segment's open forms so the test can read
            // flags set by the sort form.
            CALLAZA.BANKA.CALLAZA_FDPLN fdpln = (CALLAZA.BANKA.CALLAZA_FDPLN)_f.p_Segment.CALLAZA_p_Forms.First(x => x.CALLAZA_p_FormName == "CALLAZA_FDPLN");
            // Pressing item 2 on the sort form should leave the planning form with a selection
            // recorded but no activation.
            _f.p_App.m_StlacPolozku(sSrt, "2");
            Assert.True(fdpln.CALLAZA_p_SelectedSRTT);
            Assert.False(fdpln.CALLAZA_p_ActivatedSRTT);
            fdpln.CALLAZA_p_SboForm.Close();
        }

        [Fact]
        public void VyberDavky_FZPP_ExportZFormulara_RozneMetodyOdmietne()
        {
            // The export from the form needs an output format, so it is set before the form opens.
            _f.m_Format("SEPA05");
            _f.p_App.m_KlikniMenu("CALLAZA_BA_FVPLN");
            string sVyst = _f.m_Formular("CALLAZA_FVPLN");

            // davky S1 (T_EXP) a S2 (T_CITI) naraz nejdu
            _f.p_App.m_StlacPolozku(sVyst, "CALLAZA_BZPP");
            string sVyb = _f.m_Formular("CALLAZA_FZPP");
            SAPbouiCOM.Matrix mx = (SAPbouiCOM.Matrix)_f.p_App.Forms.Item(sVyb).Items.Item("CALLAZA_MPP").Specific;
            Assert.Equal("S1", ((SAPbouiCOM.EditText)mx.Columns.Item("Col1").Cells.Item(1).Specific).Value);
            mx.Columns.Item("ColYN").Cells.Item(1).Click();
            mx.Columns.Item("ColYN").Cells.Item(2).Click();
            // Batches S1 and S2 use different payment methods, so confirming both is refused and
            // the selection form stays open.
            _f.p_App.m_StlacPolozku(sVyb, "1");
            Assert.Equal(new[] { "Vybrané dávky musia mať rovnakú menu, platobnú metódu, zoskupenie a okamžitú platbu." }, _f.p_App.p_Spravy);
            Assert.NotNull(_f.p_App.Forms.Item(sVyb));

            // len S1: davka ide do formulara exportu, export zapise subor
            mx.Columns.Item("ColYN").Cells.Item(2).Click();
            _f.p_App.m_StlacPolozku(sVyb, "1");
            // m_Formular returns null once the selection form has closed after an accepted choice.
            Assert.Null(_f.m_Formular("CALLAZA_FZPP"));
            Assert.Equal("S1", ((SAPbouiCOM.EditText)_f.p_App.Forms.Item(sVyst).Items.Item("CALLAZA_ESer").Specific).Value);
            // Messages are cleared so that, if the file is missing, the assertion shows only what
            // the export produced.
            _f.p_App.p_Spravy.Clear();
            _f.p_App.m_StlacPolozku(sVyst, "CALLAZA_BExp");
            string sSubor = ((SAPbouiCOM.EditText)_f.p_App.Forms.Item(sVyst).Items.Item("CALLAZA_EFile").Specific).Value;
            Assert.True(File.Exists(sSubor), string.Join(" | ", _f.p_App.p_Spravy));
            Assert.Contains("<InstdAmt Ccy=\"EUR\">1234.00</InstdAmt>", File.ReadAllText(sSubor));
            _f.p_App.Forms.Item(sVyst).Close();
        }

        [Fact]
        public void VyberDavky_FZPP_DvojklikOtvoriDetailSPlatbamiDavky()
        {
            _f.p_App.m_KlikniMenu("CALLAZA_BA_FVPLN");
            string sVyst = _f.m_Formular("CALLAZA_FVPLN");
            _f.p_App.m_StlacPolozku(sVyst, "CALLAZA_BZPP");
            // A double-click on row 1, the first batch, opens the detail form listing that batch's
            // payments.
            _f.p_App.m_DvojklikPolozky(_f.m_Formular("CALLAZA_FZPP"), "CALLAZA_MPP", 1, "Col1");
            string sDet = _f.m_Formular("CALLAZA_FDPPLN");
            Assert.NotNull(sDet);
            SAPbouiCOM.Matrix mx = (SAPbouiCOM.Matrix)_f.p_App.Forms.Item(sDet).Items.Item("CALLAZA_MPL").Specific;
            // Each matrix row is flattened into document, partner, sum, currency and date joined
            // by '|', so both payments are compared in one assertion.
            Assert.Equal(new[] { "7001|Alfa dodávky s.r.o.|150.50|EUR|20250310", "7002|Beta Handel GmbH|1234.00|EUR|20250310" },
                Enumerable.Range(1, mx.RowCount).Select(r => string.Join("|", new[] { "ColDoc", "ColPar", "ColSum", "ColMen", "ColDat" }
                    .Select(c => ((SAPbouiCOM.EditText)mx.Columns.Item(c).Cells.Item(r).Specific).Value))));
            _f.p_App.Forms.Item(sDet).Close();
            _f.p_App.Forms.Item(_f.m_Formular("CALLAZA_FZPP")).Close();
            _f.p_App.Forms.Item(sVyst).Close();
        }

        [Fact]
        public void Export_DveDavkySoSpolocnouPlatbou_SumaPlatbyZostava()
        {
            _f.m_Format("SEPA05");
            string sSubor;
            // Two batches are passed comma-separated; the shared payment's instructed amount must
            // stay 44.44 in each place it appears, not summed or split.
            Assert.True(_bus.CALLAZA_m_CreateFile("S5,S6", false, out sSubor), string.Join(" | ", _f.p_App.p_Spravy));
            Assert.Equal(new[] { "44.44", "44.44" }, XDocument.Load(sSubor).Descendants(c_ns + "InstdAmt").Select(x => (string)x));
        }

        [Theory]
        [InlineData("SEPA01")]
        [InlineData("SEPA04")]
        [InlineData("SEPA05")]
        [InlineData("SEPACB")]
        public void Sepa_Pain001_SumyIbanyMena(string a_sFormat)
        {
            XDocument doc = XDocument.Load(m_Export(a_sFormat));
            Assert.Equal("2", (string)doc.Descendants(c_ns + "GrpHdr").Elements(c_ns + "NbOfTxs").Single());
            // The control sum is the total of both instructed amounts: 150.50 + 1234.00 = 1384.50.
            Assert.Equal("1384.50", (string)doc.Descendants(c_ns + "GrpHdr").Elements(c_ns + "CtrlSum").Single());
            Assert.Equal(new[] { "150.50", "1234.00" }, doc.Descendants(c_ns + "InstdAmt").Select(x => (string)x));
            Assert.Equal(new[] { "SK8975000000000012345671", "DE89370400440532013000" }, doc.Descendants(c_ns + "CdtrAcct").Select(x => x.Value));
            Assert.Equal(new[] { "Alfa dodavky s.r.o.", "Beta Handel GmbH" }, doc.Descendants(c_ns + "Cdtr").Select(x => (string)x.Element(c_ns + "Nm")));
            // Only the first 24 characters, the length of a Slovak IBAN, are compared, so anything
            // following it in the debtor account element does not matter.
            Assert.Equal("SK3111000000002621000001", doc.Descendants(c_ns + "DbtrAcct").First().Value.Substring(0, 24));
        }

        [Theory]
        [InlineData("CitiBank_TX", "N")]
        [InlineData("CitiBank_SX", "N")]
        [InlineData("CitiBank_ZX", "Y")]
        [InlineData("BofA_01", "N")]
        public void Citibank_Pain001_SumyUctyKrajinaVeritela(string a_sFormat, string a_sSpec1)
        {
            // CitiBank_ZX pise adresu veritela len pri volbe formatu 1
            XDocument doc = XDocument.Load(m_Export(a_sFormat, a_sSpec1));
            Assert.Equal(new[] { "150.50", "1234.00" }, doc.Descendants(c_ns + "InstdAmt").Select(x => (string)x));
            // Only digit fragments of each creditor account are required, so formats that write
            // the account differently still pass.
            Assert.All(new[] { "12345671", "532013000" }, s => Assert.Contains(doc.Descendants(c_ns + "CdtrAcct"), x => x.Value.Contains(s)));
            List<XElement> veritelia = doc.Descendants(c_ns + "Cdtr").ToList();
            Assert.Equal("Beta Handel GmbH", (string)veritelia[1].Element(c_ns + "Nm"));
            // krajina veritela je krajina partnera, nie firmy
            XElement adresa = veritelia[1].Element(c_ns + "PstlAdr");
            // The second creditor's address must carry DE from the partner's data.
            Assert.Equal("DE", (string)adresa.Element(c_ns + "Ctry"));
        }

        [Theory]
        [InlineData("SEPA04", "Y")]
        [InlineData("CitiBank_TX", "Y")]
        [InlineData("CitiBank_TX", "N")]
        [InlineData("CitiBank_SX", "N")]
        public void Pain001_AdresaVeritela_PoradiePodlaSchemyUlicaOcistena(string a_sFormat, string a_sSpec1)
        {
            // ulica partnera so znakmi XML, dlhsia ako 35 znakov
            SpustenySegment.m_Sql(_f.p_Company, "UPDATE \"OCRD\" SET \"Address\" = 'Haupt & Neben <Hof> Strasse 5, Hinterhaus links' WHERE \"CardCode\" = 'T_D002'");
            // The try/finally puts the partner address back even when an assertion fails, so other
            // tests see the usual data.
            try
            {
                XDocument doc = XDocument.Load(m_Export(a_sFormat, a_sSpec1));
                // Expected element order inside a postal address; the position in this array is
                // the rank each element is checked against.
                string[] poradie = { "StrtNm", "BldgNb", "PstCd", "TwnNm", "CtrySubDvsn", "Ctry", "AdrLine" };
                foreach (XElement adr in doc.Descendants(c_ns + "PstlAdr"))
                {
                    // Names not in the list map to -1 and so would have to come first; for example
                    // StrtNm, PstCd, Ctry map to 0, 2, 5.
                    int[] aiPoradie = adr.Elements().Select(x => Array.IndexOf(poradie, x.Name.LocalName)).ToArray();
                    // The ranks must already be in ascending order, so any element written out of
                    // sequence fails the test.
                    Assert.Equal(aiPoradie.OrderBy(i => i), aiPoradie);
                }
                // Takes the first leaf value of the last creditor that starts with "Haupt", which
                // is the written street.
                string sUlica = doc.Descendants(c_ns + "Cdtr").Last().Descendants().Where(x => !x.HasElements).Select(x => (string)x).First(s => s.StartsWith("Haupt"));
                // (string) returns unescaped text, so merely escaping '<' would still fail; the
                // character must be removed and the text cut to at most 35 characters.
                Assert.True(sUlica.Length <= 35 && !sUlica.Contains("<"), sUlica);
            }
            finally
            {
                // Restores the partner's plain street address.
                SpustenySegment.m_Sql(_f.p_Company, "UPDATE \"OCRD\" SET \"Address\" = 'Hauptstrasse 5' WHERE \"CardCode\" = 'T_D002'");
            }
        }

        [Fact]
        public void CsobCfa_PriponaKodovanieSumyIban()
        {
            string sSubor = m_Export("MC_CSOBCZ");
            Assert.EndsWith(".CFA", sSubor);
            // The file is read with code page 852, the encoding this format is expected to use.
            string[] riadky = File.ReadAllLines(sSubor, Encoding.GetEncoding(852));
            // TrimEnd is applied to this line only, allowing trailing spaces after the total; the
            // other lines must match exactly.
            Assert.Contains(":02:1384,50", riadky.Select(s => s.TrimEnd()));
            // The amount line holds date, currency and amount with a decimal comma, one line per
            // payment.
            Assert.Contains(":32A:20250310EUR150,50", riadky);
            Assert.Contains(":32A:20250310EUR1234,00", riadky);
            Assert.Contains(":59:/DE89370400440532013000", riadky);
            Assert.Contains("ALFA DODAVKY S.R.O.", riadky);
            // The file must end with this terminator line.
            Assert.Equal("-}", riadky.Last());
        }

        [Theory]
        [InlineData("CitiDirect_Z", "\n150.50", "\nDE89370400440532013000")]
        [InlineData("Derby_Z", "06:15050", "21:DE89370400440532013000")]
        [InlineData("Derby_T", "15050EUR", "000532013000")]
        [InlineData("CDF_Z", "\"150,50\"", "\"DE89370400440532013000\"")]
        [InlineData("PP01_T", "150,50;SK8975000000000012345671;", "1234,00;DE89370400440532013000;")]
        public void TextoveFormaty_SumyUcty(string a_sFormat, string a_sSuma, string a_sUcet)
        {
            // Line endings are normalized so the expected values that begin with "\n" match
            // whichever line ending the format writes.
            string sText = File.ReadAllText(m_Export(a_sFormat)).Replace("\r\n", "\n");
            Assert.Contains(a_sSuma, sText);
            Assert.Contains(a_sUcet, sText);
        }

        [Fact]
        public void PostovaPoukazka_NadLimit_OdmietnutaBezSuboru()
        {
            string sSubor;
            // Batch S3 exceeds the 15000 limit, so creation fails with its message and no file
            // beginning with "P" is left in the directory.
            Assert.False(_bus.CALLAZA_m_CreateFile("S3", false, out sSubor));
            Assert.Equal(new[] { "Poštová poukážka nemôže byť na sumu vyššiu ako 15000." }, _f.p_App.p_Spravy);
            Assert.Empty(Directory.GetFiles(_f.p_Adresar, "P*"));
        }

        [Fact]
        public void Dispecer_MetodaBezFormatu_Odmietnuta()
        {
            string sSubor;
            Assert.False(_bus.CALLAZA_m_CreateFile("S4", false, out sSubor));
            // On a refused dispatch the out parameter is an empty string, not null.
            Assert.Equal("", sSubor);
            Assert.Equal(new[] { "Platobná metóda T_FMT nemá nastavený formát výstupu." }, _f.p_App.p_Spravy);
            Assert.Empty(Directory.GetFiles(_f.p_Adresar, "F*"));
        }

        [Fact]
        public void Cislovanie_DalsieCisloObideExistujuciSubor_BezCislaKonci()
        {
            string s1 = m_Export("CDF_Z");
            // Names are a prefix letter plus a seven-digit number; if s1 is E0000012, E0000013.txt
            // is created empty here, so the next export must skip to E0000014.
            File.WriteAllText(Path.Combine(_f.p_Adresar, "E" + (int.Parse(Path.GetFileNameWithoutExtension(s1).Substring(1)) + 1).ToString("0000000") + ".txt"), "");
            string s2 = m_Export("CDF_Z");
            Assert.Equal(int.Parse(Path.GetFileNameWithoutExtension(s1).Substring(1)) + 2, int.Parse(Path.GetFileNameWithoutExtension(s2).Substring(1)));

            // procedura cislovania bez riadku: sprava a koniec (nie nekonecny cyklus)
            SpustenySegment.m_Sql(_f.p_Company, "CREATE OR REPLACE FUNCTION sp_CALLAZA_BA_GetNextFile(p0 VARCHAR, p1 VARCHAR, p2 VARCHAR)"
                + " RETURNS TABLE (\"CALLAZA_LogErrCode\" VARCHAR, \"VAL\" VARCHAR) AS 'SELECT CAST(NULL AS VARCHAR), CAST(NULL AS VARCHAR) WHERE 1 = 0' LANGUAGE sql");
            try
            {
                string sSubor;
                Assert.False(_bus.CALLAZA_m_CreateFile("S1", false, out sSubor));
                Assert.Equal(new[] { "Číslo výstupného súboru sa nepodarilo získať." }, _f.p_App.p_Spravy);
            }
            finally
            {
                // Re-runs every statement in the sql column of the segment's "Table", which
                // replaces the empty function defined above with the segment's own definitions
                // before other tests run.
                foreach (System.Data.DataRow r in _f.p_Segment.CALLAZA_p_SPDataset.Tables["Table"].Rows) _bus.CALLAZA_m_ExecSQLCommand(r["sql"].ToString());
            }
        }
    }
}
