/*
 * Builds ModelMapovania the way the main window does and checks both sides of the mapping. The XML
 * rows come from the UBL schema and a sample document, and the database rows come from the tables
 * of the invoice that MapperDb seeds. xUnit shares one MapperDb instance across the class, so
 * every test reads the same invoice, partner and two lines. m_Hodnoty and m_Faktura supply the
 * values, catalogue and XML that m_Postav needs. The credit note test instead passes null for the
 * rules, the catalogue and the values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CALLAZA.EFAKTURY.Mapper;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Mapper
{
    /// <summary>
    /// Model mapovania tak, ako ho stavia hlavne okno: katalog poli, schema UBL, stlpce a hodnoty
    /// vlozenej faktury z databazy, XML z EDS a pravidla sady.
    /// </summary>
    public class ModelTests : IClassFixture<MapperDb>
    {
        /// <summary>
        /// Only the cac and cbc namespace declarations, spliced into the start tag of each root
        /// element so the Invoice and CreditNote documents share them.
        /// </summary>
        private const string c_sUbl = " xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\""
            + " xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\"";

        private readonly MapperDb _db;

        public ModelTests(MapperDb a_db)
        {
            _db = a_db;
        }

        private static XmlDocument m_Xml(string a_sXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(a_sXml);
            return doc;
        }

        /// <summary>Hodnoty dokladu v tvare, v akom ich hlavne okno dava modelu (viac riadkov cez " | ").</summary>
        private Dictionary<string, string> m_Hodnoty()
        {
            // Keys are matched ignoring case; a column with several rows, such as INV1.Dscription
            // from the two seeded lines, becomes one string like Polozka 0 | Polozka 1.
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, List<string>> kv in _db.p_Data.m_HodnotyTabuliek("13", _db.p_DocEntry, MapperDb.c_sPartner))
                dic[kv.Key] = string.Join(" | ", kv.Value.ToArray());
            return dic;
        }

        private ModelMapovania m_Faktura(List<Pravidlo> a_lstPravidla)
        {
            // The document ID is the seeded DocEntry, which also went in as DocNum, so it lines up
            // with the database row; the two lines have IDs 1 and 2.
            string sXml = "<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\"" + c_sUbl + ">"
                + "<cbc:ID>" + _db.p_DocEntry + "</cbc:ID>"
                + "<cac:InvoiceLine><cbc:ID>1</cbc:ID><cbc:InvoicedQuantity unitCode=\"H87\">1</cbc:InvoicedQuantity></cac:InvoiceLine>"
                + "<cac:InvoiceLine><cbc:ID>2</cbc:ID><cbc:InvoicedQuantity unitCode=\"H87\">2</cbc:InvoicedQuantity></cac:InvoiceLine>"
                + "</Invoice>";
            ModelMapovania m = new ModelMapovania();
            // Arguments in order: root name, field catalogue, rules, object type 13, the database
            // catalogue for that type, the database values and the document XML.
            m.m_Postav("Invoice", KatalogPoli.m_Zoznam(), a_lstPravidla, "13", _db.p_Data.m_Katalog("13"), m_Hodnoty(), m_Xml(sXml), false);
            return m;
        }

        [Fact]
        public void m_Postav_FakturaZDatabazy_ObeStranyAKatalog()
        {
            ModelMapovania m = m_Faktura(new List<Pravidlo>());

            // strana XML: prvky zo schemy, hodnoty z XML dokladu, zdroj z katalogu
            RiadokXml id = m.p_Xml.Single(r => r.p_Cesta == "Invoice/cbc:ID");
            Assert.Equal(_db.p_DocEntry.ToString(), id.p_Hodnota);
            Assert.Equal("ODOC.DocNum", id.p_ZdrojSap);
            Assert.True(id.m_Ma(SkupinaFarby.VDoklade) && id.m_Ma(SkupinaFarby.ZDatabazy));
            List<RiadokXml> riadky = m.p_Xml.Where(r => r.p_Cesta == "Invoice/cac:InvoiceLine/cbc:ID").ToList();
            Assert.Equal(new[] { "1", "2" }, riadky.Select(r => r.p_Hodnota).ToArray());
            // Repeated elements keep one row each, with p_Index counting from 1 in document order.
            Assert.Equal(new[] { 1, 2 }, m.p_Xml.Where(r => r.p_Cesta == "Invoice/cac:InvoiceLine").Select(r => r.p_Index).ToArray());
            // prvok zo schemy, ktory XML dokladu nema: v strome je, bez hodnoty, so zdrojom z katalogu
            RiadokXml splatnost = m.p_Xml.Single(r => r.p_Cesta == "Invoice/cbc:DueDate");
            Assert.False(splatnost.m_Ma(SkupinaFarby.VDoklade));
            Assert.Equal("ODOC.DocDueDate", splatnost.p_ZdrojSap);

            // strana SAP: stlpce skutocnych tabuliek dokladu s hodnotami a cielmi z katalogu
            RiadokSap docNum = m.p_Sap.Single(r => r.p_Kluc == "OINV.DocNum");
            Assert.Equal(_db.p_DocEntry.ToString(), docNum.p_Hodnota);
            Assert.True(docNum.p_Namapovany);
            Assert.Contains("Invoice/cbc:ID", docNum.p_Ciele);
            Assert.Equal("Polozka 0 | Polozka 1", m.p_Sap.Single(r => r.p_Kluc == "INV1.Dscription").p_Hodnota);
            Assert.Equal("Odberatel mappera", m.p_Sap.Single(r => r.p_Kluc == "OCRD.CardName").p_Hodnota);
            // Comments has a value but no catalogue target, so it starts unmapped; the next test
            // maps it with a rule.
            Assert.False(m.p_Sap.Single(r => r.p_Kluc == "OINV.Comments").p_Namapovany);
        }

        [Fact]
        public void m_Postav_PravidloZPolaSap_PrepisujeKatalogAZnaciPole()
        {
            // This rule takes ODOC.Comments as the source for Invoice/cbc:Note, which the sample
            // document lacks.
            Pravidlo p = new Pravidlo { p_Sada = 1, p_Poradie = 3, p_Akcia = "SET", p_Ciel = "Invoice/cbc:Note", p_Vyskyt = "1",
                p_Zdroj = "F", p_Tabulka = "ODOC", p_Pole = "Comments", p_Aktivne = true };
            Pravidlo vypnute = new Pravidlo { p_Sada = 1, p_Poradie = 4, p_Akcia = "DEL", p_Ciel = "Invoice/cbc:ID", p_Aktivne = false };

            ModelMapovania m = m_Faktura(new List<Pravidlo> { p, vypnute });

            RiadokXml note = m.p_Xml.First(r => r.p_Cesta == "Invoice/cbc:Note");
            // The row shows the rule that touches it as its order number and action.
            Assert.Equal("#3 SET", note.p_Pravidlo);
            Assert.Equal("ODOC.Comments", note.p_ZdrojSap);
            // p has no p_Code yet, so the row is marked SkupinaFarby.Neulozene; once p_Code is set
            // below, the same rule marks the row NasePravidlo instead.
            Assert.True(note.m_Ma(SkupinaFarby.Neulozene));
            RiadokSap comments = m.p_Sap.Single(r => r.p_Kluc == "OINV.Comments");
            Assert.Equal(MapperDb.c_sPoznamka, comments.p_Hodnota);
            Assert.True(comments.p_Namapovany);
            Assert.Equal(new[] { "Invoice/cbc:Note" }, comments.p_Ciele.ToArray());
            // vypnute pravidlo sa neuplatni
            Assert.Null(m.p_Xml.Single(r => r.p_Cesta == "Invoice/cbc:ID").p_Pravidlo);

            p.p_Code = "77";
            Assert.True(m_Faktura(new List<Pravidlo> { p }).p_Xml.First(r => r.p_Cesta == "Invoice/cbc:Note").m_Ma(SkupinaFarby.NasePravidlo));
        }

        [Fact]
        public void Kostra_BezDokladu_RozsireniaVMennomPriestoreExt()
        {
            // The form is built on the fixture's data, and a type is chosen in _cmbTyp before
            // m_Kostra builds the skeleton, with no document loaded.
            using (MainForm f = new MainForm(_db.p_Data))
            {
                ((ComboBox)Dialogy.m_Pole(f, "_cmbTyp")).SelectedIndex = 0;
                XmlDocument doc = m_Xml((string)Dialogy.m_Akcia(f, "m_Kostra"));
                // The extension element must be found by its namespace URI and must carry the ext
                // prefix.
                XmlNode ext = doc.GetElementsByTagName("UBLExtensions", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2").Cast<XmlNode>().Single();
                Assert.Equal("ext:UBLExtensions", ext.Name);
            }
        }

        [Fact]
        public void m_Postav_Dobropis_PolozkyVCreditNoteLineMajuZdrojZKatalogu()
        {
            string sXml = "<CreditNote xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:CreditNote-2\"" + c_sUbl + ">"
                + "<cbc:ID>5</cbc:ID><cac:CreditNoteLine><cbc:ID>1</cbc:ID><cbc:CreditedQuantity unitCode=\"H87\">3</cbc:CreditedQuantity></cac:CreditNoteLine>"
                + "</CreditNote>";
            ModelMapovania m = new ModelMapovania();
            // Object type 14 with null rules, catalogue and values; the last argument is true
            // here, unlike in the invoice builder.
            m.m_Postav("CreditNote", KatalogPoli.m_Zoznam(), null, "14", null, null, m_Xml(sXml), true);

            RiadokXml mnozstvo = m.p_Xml.Single(r => r.p_Cesta == "CreditNote/cac:CreditNoteLine/cbc:CreditedQuantity");
            Assert.Equal("3", mnozstvo.p_Hodnota);
            // The line quantity gets its source from the field catalogue through DOC1, even though
            // no database catalogue was passed.
            Assert.Equal("DOC1.Quantity", mnozstvo.p_ZdrojSap);
            Assert.True(mnozstvo.m_Ma(SkupinaFarby.ZDatabazy));
        }
    }
}
