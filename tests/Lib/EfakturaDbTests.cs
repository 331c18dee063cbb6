/*
 * Runs the library against the seeded company database shared through the EfakturaDbProstredie
 * class fixture. It covers context creation on borrowed connections, the message overview queries,
 * storing outgoing XML with attachments, data checks, and UBL generation from an invoice. Each
 * test takes fresh document entries from m_NovyDocEntry, so rows from other tests or earlier runs
 * don't affect its assertions. The helpers build an XmlIoRepository over the context's open
 * connection, turn any overview SQL into rows of trimmed strings keyed by column name, register
 * UBL prefixes for XPath, and create an EfmXmlGenerator that gets new connections from the
 * context's generator connection string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml;
using CALLAZA.EFAKTURY.Lib.Api;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Efm;
using CALLAZA.EFAKTURY.Lib.Xml;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Lib
{
    /// <summary>
    /// Kniznica na databaze firmy (PostgreSQL cez stand-in providera HANA): kontext,
    /// prehlad sprav, ulozenie XML s prilohami, kontroly udajov a generovanie UBL z faktury.
    /// </summary>
    public class EfakturaDbTests : IClassFixture<EfakturaDbProstredie>
    {
        /// <summary>
        /// Base64 text used as the embedded PDF in the test XML and as the first attachment's
        /// stored content; the tests check that it is removed from the stored XML but kept in the
        /// attachment row.
        /// </summary>
        private const string c_sPdf = "JVBERi0xLjQKJSVFT0YK"; // "%PDF-1.4\n%%EOF\n"

        private readonly EfakturaDbProstredie _p;
        private readonly EfakturaKontext _k;

        public EfakturaDbTests(EfakturaDbProstredie a_p)
        {
            _p = a_p;
            _k = a_p.p_Kontext;
        }

        private XmlIoRepository m_Repo()
        {
            // Built per call over the context's shared open connection and schema.
            return new XmlIoRepository(_k.p_Connection, _k.m_SqlSource(), _k.p_Platform, _k.p_CompanyDb);
        }

        /// <summary>
        /// Runs the SQL on the context connection. Each row becomes a dictionary keyed by column
        /// name, NULL becomes "", and other values pass through Convert.ToString and Trim, so
        /// counts compare as text such as "2".
        /// </summary>
        private IList<Dictionary<string, string>> m_Riadky(string a_sSql)
        {
            List<Dictionary<string, string>> lst = new List<Dictionary<string, string>>();
            using (IDbCommand cmd = _k.p_Connection.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                using (IDataReader rd = cmd.ExecuteReader())
                    while (rd.Read())
                    {
                        Dictionary<string, string> r = new Dictionary<string, string>();
                        // If two columns share a name, the indexer keeps only the last value.
                        for (int i = 0; i < rd.FieldCount; i++) r[rd.GetName(i)] = rd.IsDBNull(i) ? "" : Convert.ToString(rd.GetValue(i)).Trim();
                        lst.Add(r);
                    }
            }
            return lst;
        }

        private static XmlNamespaceManager m_Nsm(XmlDocument a_doc)
        {
            // The prefixes inv, cac and cbc map to the UBL 2 Invoice, aggregate and basic
            // component namespaces used by the XPath expressions in the generator test.
            XmlNamespaceManager nsm = new XmlNamespaceManager(a_doc.NameTable);
            nsm.AddNamespace("inv", "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2");
            nsm.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
            nsm.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            return nsm;
        }

        [Fact]
        public void Kontext_PrevzateSpojenieMusiBytNaDatabazeFirmy()
        {
            // Swaps the schema in the generator string for DF_Common to get a connection on the
            // wrong database. The NotEqual check ensures the replace took effect; without it the
            // test could pass while using the company schema.
            string sRetazec = _k.p_ConnectionStringPreGen.Replace("Current Schema=" + _p.p_Firma, "Current Schema=DF_Common");
            Assert.NotEqual(_k.p_ConnectionStringPreGen, sRetazec);
            using (IDbConnection cudzie = DbTovaren.m_Spojenie(DbPlatform.Hana, sRetazec))
            using (IDbConnection vlastne = DbTovaren.m_Spojenie(DbPlatform.Hana, _k.p_ConnectionStringPreGen))
            {
                cudzie.Open();
                // A context made on a connection whose current schema is DF_Common must throw
                // InvalidOperationException, and the message names that schema in quotes.
                InvalidOperationException e = Assert.Throws<InvalidOperationException>(() => EfakturaKontext.m_Vytvor(_p.p_Company, DbPlatform.Hana, cudzie, "DF_Common"));
                Assert.Contains("'DF_Common'", e.Message);

                vlastne.Open();
                // On a connection to the company schema, the context reads the seeded settings,
                // where the sending postman is SFT.
                using (EfakturaKontext k = EfakturaKontext.m_Vytvor(_p.p_Company, DbPlatform.Hana, vlastne, "DF_Common"))
                    Assert.Equal("SFT", k.m_Nastavenia().p_PostarOdoslanie);
                // prevzate spojenie zatvara ten, kto ho dal
                Assert.Equal(ConnectionState.Open, vlastne.State);
            }
        }

        [Fact]
        public void PrehladSprav_ZoznamDokladovABehov()
        {
            // Two runs for the same entry, first in state E and then S, so the overview has to
            // group them into one document row.
            int iEntry = EfakturaDbProstredie.m_NovyDocEntry();
            XmlIoRepository rep = m_Repo();
            string sPrvy = rep.m_Insert(new XmlIoRecord { p_Smer = "O", p_ObjType = "13", p_DocEntry = iEntry, p_DocNum = iEntry,
                p_CardCode = EfakturaDbProstredie.c_sPartner, p_Postman = "SFT", p_Stav = "E" });
            string sDruhy = rep.m_Insert(new XmlIoRecord { p_Smer = "O", p_ObjType = "13", p_DocEntry = iEntry, p_DocNum = iEntry,
                p_CardCode = EfakturaDbProstredie.c_sPartner, p_Postman = "SFT", p_Stav = "S" });

            PrehladSprav pre = new PrehladSprav(_k.m_SqlSource(), _k.p_CompanyDb, _k.p_Platform) { p_Partner = EfakturaDbProstredie.c_sPartner };
            // Single throws if the entry is missing or appears more than once.
            Dictionary<string, string> doklad = m_Riadky(pre.m_SqlDoklady()).Single(r => r["DocEntry"] == iEntry.ToString());
            // jeden riadok za doklad: posledny beh, pocet behov a chyb
            Assert.Equal(sDruhy, doklad["Code"]);
            // ObjType '13' is shown with the label Faktúra.
            Assert.Equal("Faktúra", doklad["Typ dokladu"]);
            Assert.Equal("S", doklad["Posledný stav"]);
            Assert.Equal("2", doklad["Behov"]);
            // Of the two runs only the E one counts as an error.
            Assert.Equal("1", doklad["Chýb"]);

            IList<PrehladKluc> kluce = new List<PrehladKluc> { new PrehladKluc("13", iEntry) };
            // Runs come back newest first: the S run inserted second comes before the E run.
            Assert.Equal(new[] { sDruhy, sPrvy }, m_Riadky(pre.m_SqlBehy(kluce)).Select(r => r["Code"]).ToArray());
            // Setting p_Stav limits the runs to that state, so only the first run remains.
            pre.p_Stav = "E";
            Assert.Equal(new[] { sPrvy }, m_Riadky(pre.m_SqlBehy(kluce)).Select(r => r["Code"]).ToArray());
        }

        [Fact]
        public void XmlIo_UloziXmlAPrilohyAPrecitaIchSpat()
        {
            int iEntry = EfakturaDbProstredie.m_NovyDocEntry();
            string sXml = "<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\" xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\""
                + " xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\"><cbc:ID>FA1</cbc:ID>"
                + "<cac:AdditionalDocumentReference><cbc:ID>faktura.pdf</cbc:ID><cac:Attachment>"
                + "<cbc:EmbeddedDocumentBinaryObject mimeCode=\"application/pdf\" filename=\"faktura.pdf\">" + c_sPdf + "</cbc:EmbeddedDocumentBinaryObject>"
                + "</cac:Attachment></cac:AdditionalDocumentReference></Invoice>";
            XmlIoRepository rep = m_Repo();
            // The record declares two attachments, matching the two names passed next.
            string sCode = rep.m_Insert(new XmlIoRecord { p_Smer = "O", p_ObjType = "13", p_DocEntry = iEntry, p_Stav = "N", p_XmlOut = sXml, p_PocetPriloh = 2 });
            // Parallel arrays give name, content and sent flag per attachment; the second has null
            // content. The test expects an empty string back when both rows are stored.
            Assert.Equal("", rep.m_InsertPrilohy(sCode, new[] { "faktura.pdf", "dodaci.pdf" }, new[] { c_sPdf, null }, new[] { true, false }, true));

            // XML sa uklada bez obsahu priloh - ten je v @CALLAZA_FXMLIO1
            XmlIoObsah o = rep.m_Obsah(sCode);
            Assert.Equal(iEntry, o.p_DocEntry);
            Assert.Contains("<cbc:ID>FA1</cbc:ID>", o.p_XmlOut);
            Assert.Contains("filename=\"faktura.pdf\"", o.p_XmlOut);
            // The filename attribute stays in the stored XML, but the base64 body does not.
            Assert.DoesNotContain(c_sPdf, o.p_XmlOut);

            PrehladSprav pre = new PrehladSprav(_k.m_SqlSource(), _k.p_CompanyDb, _k.p_Platform);
            IList<Dictionary<string, string>> pril = m_Riadky(pre.m_SqlPrilohy(new List<PrehladKluc> { new PrehladKluc("13", iEntry) }));
            // Attachments return in insertion order, and the true/false flags appear as odoslaná
            // and neodoslaná.
            Assert.Equal(new[] { "faktura.pdf", "dodaci.pdf" }, pril.Select(r => r["Príloha"]).ToArray());
            Assert.Equal(new[] { "odoslaná", "neodoslaná" }, pril.Select(r => r["Odoslaná / Prijatá"]).ToArray());
            // The attachment Code is parsed as int for m_SqlPriloha; the first row returns the
            // full base64, and the null content of the second reads back as "" through m_Riadky.
            Dictionary<string, string> prva = m_Riadky(pre.m_SqlPriloha(int.Parse(pril[0]["Code"]))).Single();
            Assert.Equal(c_sPdf, prva["U_CALLAZA_B64"]);
            Assert.Equal("", m_Riadky(pre.m_SqlPriloha(int.Parse(pril[1]["Code"]))).Single()["U_CALLAZA_B64"]);
        }

        [Fact]
        public void PrehladAXmlIo_BezKlucaAZlehoKoduNicNevratia()
        {
            PrehladSprav pre = new PrehladSprav(_k.m_SqlSource(), _k.p_CompanyDb, _k.p_Platform);
            // An empty or null key list must produce SQL that returns no rows instead of throwing.
            Assert.Empty(m_Riadky(pre.m_SqlBehy(new List<PrehladKluc>())));
            Assert.Empty(m_Riadky(pre.m_SqlPrilohy(null)));
            // m_Obsah returns null both for a non-numeric code and for a negative one.
            Assert.Null(m_Repo().m_Obsah("abc"));
            Assert.Null(m_Repo().m_Obsah("-5"));
        }

        [Fact]
        public void Kontroly_HlasiZamernePokazeneUdaje()
        {
            // Unique partner with an empty name, no tax id columns, a space in LicTradNum and no
            // CRD1 billing address; each problem must appear in the Čo chýba text of its row.
            string sZly = "CZLY" + EfakturaDbProstredie.m_NovyDocEntry();
            _p.m_Vykonaj("INSERT INTO \"OCRD\" (\"CardCode\", \"CardName\", \"CardType\", \"LicTradNum\", \"GroupNum\", \"PymCode\") VALUES (:p0, '', 'C', 'SK 99', 1, 'PREVOD')", sZly);
            // The modulo keeps the code at TE plus at most six digits.
            string sDph = "TE" + (EfakturaDbProstredie.m_NovyDocEntry() % 1000000);
            // Exempt group with category 'E' and rate 0; the check reports the missing exemption
            // reason for it.
            _p.m_Vykonaj("INSERT INTO \"OVTG\" (\"Code\", \"Name\", \"Rate\", \"Category\", \"IsEC\", \"Inactive\", \"U_CALLAZA_KAT\") VALUES (:p0, 'Oslobodene', 0, 'O', 'N', 'N', 'E')", sDph);

            using (Kontroly kon = new Kontroly(_k))
            {
                KontrolaVysledok op = kon.m_Partneri();
                // Columns are found by header name, and the severity column comes from
                // m_IndexZavaznosti, so these asserts don't depend on column order.
                int iKod = op.p_Stlpce.FindIndex(s => s.p_Meno == "KódOP");
                int iCo = op.p_Stlpce.FindIndex(s => s.p_Meno == "Čo chýba");
                string[] zly = op.p_Riadky.Single(r => r[iKod] == sZly);
                Assert.Equal("CHYBA", zly[op.m_IndexZavaznosti()]);
                Assert.Contains("názov", zly[iCo]);
                Assert.Contains("DIČ", zly[iCo]);
                Assert.Contains("fakturačná adresa", zly[iCo]);
                Assert.Contains("medzera v identifikátore", zly[iCo]);
                // spravny odberatel do vypisu chyb nepatri
                Assert.DoesNotContain(op.p_Riadky, r => r[iKod] == EfakturaDbProstredie.c_sPartner);

                KontrolaVysledok dph = kon.m_DanoveSkupiny();
                // Here the tax group code is read from fixed column index 1.
                string[] skup = dph.p_Riadky.Single(r => r[1] == sDph);
                Assert.Equal("CHYBA", skup[dph.m_IndexZavaznosti()]);
                Assert.Equal("dôvod oslobodenia", skup[dph.p_Stlpce.FindIndex(s => s.p_Meno == "Čo chýba")]);
                Assert.DoesNotContain(dph.p_Riadky, r => r[1] == EfakturaDbProstredie.c_sDph);
            }
        }

        [Fact]
        public void Kontroly_ZleZoradenieDaVarovanieAPredvolenePoradie()
        {
            // An unknown sort column doesn't fail the check. It adds one warning, keeps the
            // default order, and resets p_Zoradenie to "". With p_Vypis "V", the valid seeded
            // group also appears in the rows.
            using (Kontroly kon = new Kontroly(_k) { p_Zoradenie = "Nie je taky stlpec", p_Vypis = "V" })
            {
                KontrolaVysledok dph = kon.m_DanoveSkupiny();
                Assert.StartsWith("Zoradiť podľa \"Nie je taky stlpec\" sa nedalo", dph.p_Varovania.Single());
                Assert.Contains(dph.p_Riadky, r => r[1] == EfakturaDbProstredie.c_sDph);
                Assert.Equal("", kon.p_Zoradenie);
            }
        }

        private EfmXmlGenerator m_Generator()
        {
            // retazec pre generator je znamy az po otvoreni spojenia kontextu (ako v Efaktura)
            Assert.Equal(ConnectionState.Open, _k.p_Connection.State);
            string sRetazec = _k.p_ConnectionStringPreGen;
            // The factory creates a new provider connection each time the generator asks for one.
            // SppAdresar.m_Najdi(null) supplies the format directory, and DbSchema points the
            // queries at the company schema.
            return new EfmXmlGenerator(EfmDbType.Hana, () => (DbConnection)DbTovaren.m_Spojenie(DbPlatform.Hana, sRetazec), SppAdresar.m_Najdi(null))
                { DbSchema = _k.p_CompanyDb };
        }

        [Fact]
        public void EfmXmlGenerator_UblFakturaZOinvInv1()
        {
            // Two lines: 2 x 50 and 1 x 100, net 200, VAT 20 % gives 40, total 240.
            int iEntry = _p.m_Faktura(2);
            string sDir = Path.Combine(_p.p_Temp, "gen");

            EfmResult res = m_Generator().Generate(13, iEntry, EfakturaDbProstredie.c_sSpp, sDir);

            Assert.True(res.Success, string.Join("; ", res.Errors));
            // meno z predvolenej masky {OADM/TaxIdNum}_{ObjAbbrev} {ODOC/DocNum}.xml
            Assert.Equal(Path.Combine(sDir, "SK2020202020_IN " + iEntry + ".xml"), res.FilePath);
            XmlDocument doc = new XmlDocument();
            doc.Load(res.FilePath);
            XmlNamespaceManager nsm = m_Nsm(doc);
            // If an XPath matches nothing, h throws NullReferenceException, which also fails the
            // test.
            Func<string, string> h = x => doc.SelectSingleNode(x, nsm).InnerText;
            Assert.Equal(iEntry.ToString(), h("/inv:Invoice/cbc:ID"));
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), h("/inv:Invoice/cbc:IssueDate"));
            Assert.Equal("EUR", h("/inv:Invoice/cbc:DocumentCurrencyCode"));
            Assert.Equal("Dodavatel s.r.o.", h("//cac:AccountingSupplierParty/cac:Party/cac:PartyName/cbc:Name"));
            Assert.Equal("SK2020202020", h("//cac:AccountingSupplierParty//cac:PartyTaxScheme/cbc:CompanyID"));
            Assert.Equal("Odberatel a.s.", h("//cac:AccountingCustomerParty/cac:Party/cac:PartyName/cbc:Name"));
            Assert.Equal("Kosice", h("//cac:AccountingCustomerParty//cac:PostalAddress/cbc:CityName"));
            // Amounts are written with two decimals: 40.00 tax, 200.00 net and 240.00 payable,
            // from the totals m_Faktura computed.
            Assert.Equal("40.00", h("/inv:Invoice/cac:TaxTotal/cbc:TaxAmount"));
            Assert.Equal("S", h("/inv:Invoice/cac:TaxTotal/cac:TaxSubtotal/cac:TaxCategory/cbc:ID"));
            Assert.Equal("200.00", h("/inv:Invoice/cac:LegalMonetaryTotal/cbc:LineExtensionAmount"));
            Assert.Equal("240.00", h("/inv:Invoice/cac:LegalMonetaryTotal/cbc:PayableAmount"));
            XmlNodeList riadky = doc.SelectNodes("/inv:Invoice/cac:InvoiceLine", nsm);
            Assert.Equal(2, riadky.Count);
            Assert.Equal("Tovar A", riadky[0].SelectSingleNode("cac:Item/cbc:Name", nsm).InnerText);
            // Quantity is written with three decimals: 2 becomes 2.000.
            Assert.Equal("2.000", riadky[0].SelectSingleNode("cbc:InvoicedQuantity", nsm).InnerText);
            Assert.Equal("H87", riadky[0].SelectSingleNode("cbc:InvoicedQuantity/@unitCode", nsm).Value);
            Assert.Equal("50.00", riadky[0].SelectSingleNode("cac:Price/cbc:PriceAmount", nsm).InnerText);
            // The XML string in the result is exactly the text written to FilePath.
            Assert.Equal(res.Xml, File.ReadAllText(res.FilePath));
        }

        [Fact]
        public void EfmXmlGenerator_NeznamyDokladTypAFormatSuChyby()
        {
            string sDir = Path.Combine(_p.p_Temp, "gen");
            EfmXmlGenerator gen = m_Generator();

            // Entry -1 never exists; the DataSource error names table OINV and the entry.
            EfmResult nie = gen.Generate(13, -1, EfakturaDbProstredie.c_sSpp, sDir);
            Assert.False(nie.Success);
            Assert.Contains("DataSource: Doklad OINV DocEntry=-1 neexistuje", nie.Errors);

            // An existing invoice entry with ObjType 18 gives an unsupported-type error as the
            // only error.
            EfmResult typ = gen.Generate(18, _p.m_Faktura(1), EfakturaDbProstredie.c_sSpp, sDir);
            Assert.False(typ.Success);
            Assert.StartsWith("DataSource: Nepodporovaný ObjType 18", typ.Errors.Single());

            // An existing invoice with an unknown format code fails on the SPP lookup.
            EfmResult spp = gen.Generate(13, _p.m_Faktura(1), "NIE_JE", sDir);
            Assert.False(spp.Success);
            Assert.StartsWith("SPP: SPP 'NIE_JE' sa nenašiel", spp.Errors.Single());
        }
    }
}
