/*
 * Runs OverrideApplier over the sample UBL invoice from XmlPravidlaTests and checks the rewritten
 * XML, the change list, the set stamps and the warnings. xUnit makes a new instance for each test,
 * so each test opens its own database connection in the constructor and closes it in Dispose. The
 * SqlValueResolver built on that connection works out Sql-sourced values and rule conditions on
 * the company database, using a document context of object type 13, entry 1. The helpers m_Sada
 * and m_Pravidlo build active rule sets and active, overwriting rules whose id equals their
 * priority or order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Xml;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Lib
{
    /// <summary>Mapping rules applied to an outgoing UBL the way SendFlow joins them: the SQL value
    /// resolver on the company database (PostgreSQL through the HANA provider stand-in) and the UBL
    /// order table.</summary>
    public class OverrideApplierTests : IDisposable
    {
        private readonly IDbConnection _con;
        private readonly OverrideApplier _app;

        public OverrideApplierTests()
        {
            // Climbs parent directories from the test output folder until one holds the solution
            // file, so the provider DLL under its bin folder is found wherever the tests run from.
            string sKoren = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(sKoren, "CALLAZAEFAKTURY.slnx"))) sKoren = Path.GetDirectoryName(sKoren.TrimEnd('/', '\\'));
            // The provider path is set before m_Spojenie creates the connection that loads it.
            DbTovaren.m_NastavCestuProvidera(Path.Combine(sKoren, "bin", "Sap.Data.Hana.v4.5.dll"));
            _con = DbTovaren.m_Spojenie(DbPlatform.Hana, DbTovaren.m_RetazecHana("127.0.0.1", "SBODEMO_SK", "callaza", "callaza"));
            _con.Open();
            SqlSourceProvider sql = new SqlSourceProvider(DbPlatform.Hana);
            DocumentContext doc = new DocumentContext { p_ObjType = "13", p_DocEntry = 1 };
            // UblSequence supplies the element order used when a missing target has to be created
            // in place.
            _app = new OverrideApplier(new SqlValueResolver(_con, sql, doc, "SBODEMO_SK"), new UblSequence());
        }

        public void Dispose() { _con.Dispose(); }

        private static OverrideRuleSet m_Sada(int a_iPriorita, params OverrideRule[] a_rules)
        {
            // The priority doubles as id and as code suffix, so m_Sada(10) yields code S10; the
            // sets in one test therefore need distinct priorities.
            OverrideRuleSet set = new OverrideRuleSet { p_Id = a_iPriorita, p_Code = "S" + a_iPriorita, p_Priority = a_iPriorita, p_Active = true };
            foreach (OverrideRule r in a_rules) set.p_Rules.Add(r);
            return set;
        }

        private static OverrideRule m_Pravidlo(int a_iPoradie, OverrideAction a_akcia, string a_sCiel, ValueSource a_zdroj, string a_sHodnota)
        {
            // Every rule is active and may overwrite, so a rule is skipped only when its condition
            // fails.
            return new OverrideRule { p_Id = a_iPoradie, p_Order = a_iPoradie, p_Action = a_akcia, p_Target = a_sCiel, p_Source = a_zdroj,
                p_Value = a_sHodnota, p_Active = true, p_Overwrite = true };
        }

        [Fact]
        public void Set_VytvoriChybajuciCielNaMiesteSchemy()
        {
            // The sample has no BuyerReference, so this rule must create the element rather than
            // change an existing one.
            OverrideResult res = _app.m_Apply(XmlPravidlaTests.c_sUbl, new List<OverrideRuleSet> {
                m_Sada(1, m_Pravidlo(1, OverrideAction.Set, "Invoice/cbc:BuyerReference", ValueSource.Constant, "OBJ-7")) });

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(res.p_Xml);
            XmlNode br = doc.SelectSingleNode("/inv:Invoice/cbc:BuyerReference", XmlPravidlaTests.m_Nsm(doc));
            Assert.NotNull(br);
            Assert.Equal("OBJ-7", br.InnerText);
            // UBL 2.1 order: BuyerReference right after DocumentCurrencyCode, before the supplier party
            Assert.Equal("DocumentCurrencyCode", br.PreviousSibling.LocalName);
            // Exactly one change is recorded, and it is flagged as a creation rather than an edit.
            Assert.Single(res.p_Changes);
            Assert.True(res.p_Changes[0].p_Created);
        }

        [Fact]
        public void Poradie_SadyPodlaPriority_SqlHodnotaAPodmienkaNaDatabaze()
        {
            OverrideRule sql = m_Pravidlo(1, OverrideAction.Set, "Invoice/cbc:ID", ValueSource.Sql, "SELECT 'FA-' || '99' FROM DUMMY");
            OverrideRule nesplnena = m_Pravidlo(2, OverrideAction.Set, "Invoice/cbc:IssueDate", ValueSource.Constant, "2000-01-01");
            nesplnena.p_Condition = "1 = 2";
            OverrideRule zmaz = m_Pravidlo(3, OverrideAction.Delete, "Invoice/cac:PaymentMeans/cbc:PaymentID", ValueSource.Constant, "");
            // the set with the lower priority number runs first; the later one overwrites the same target
            OverrideRuleSet neskor = m_Sada(20, m_Pravidlo(1, OverrideAction.Set, "Invoice/cbc:DueDate", ValueSource.Constant, "2027-01-31"));
            OverrideRuleSet skor = m_Sada(10, sql, nesplnena, zmaz, m_Pravidlo(4, OverrideAction.Set, "Invoice/cbc:DueDate", ValueSource.Constant, "2026-12-31"));

            // The sets are passed with priority 20 ahead of 10, so the asserts prove that the
            // applier sorts by priority instead of keeping list order.
            OverrideResult res = _app.m_Apply(XmlPravidlaTests.c_sUbl, new List<OverrideRuleSet> { neskor, skor });

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(res.p_Xml);
            XmlNamespaceManager nsm = XmlPravidlaTests.m_Nsm(doc);
            // The Sql rule's query joins the two literals on the database, giving FA-99.
            Assert.Equal("FA-99", doc.SelectSingleNode("/inv:Invoice/cbc:ID", nsm).InnerText);
            // The condition 1 = 2 is false on the database, so IssueDate keeps the value already
            // in the sample.
            Assert.Equal("2026-12-01", doc.SelectSingleNode("/inv:Invoice/cbc:IssueDate", nsm).InnerText);
            Assert.Null(doc.SelectSingleNode("//cbc:PaymentID", nsm));
            Assert.Equal("2027-01-31", doc.SelectSingleNode("/inv:Invoice/cbc:DueDate", nsm).InnerText);
            // Stamps follow execution order, lower priority number first.
            Assert.Equal(new[] { skor.m_Stamp(), neskor.m_Stamp() }, res.p_Stamps);
        }

        [Fact]
        public void ChybneXml_VratiVstupSVarovanim()
        {
            // An unclosed root cannot be parsed, so the input comes back unchanged with a single
            // warning instead of an exception, even though the set has no rules.
            OverrideResult res = _app.m_Apply("<Invoice>", new List<OverrideRuleSet> { m_Sada(1) });
            Assert.Equal("<Invoice>", res.p_Xml);
            Assert.Single(res.p_Warnings);
        }
    }
}
