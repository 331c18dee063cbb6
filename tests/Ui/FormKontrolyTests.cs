/*
 * Tests the checks window on company data that is broken on purpose. Each test inserts a faulty
 * business partner or tax group under a unique code, opens the form through UiKlient, and reads
 * grid columns by their header. The form handles its own events and owns its context, and m_Otvor
 * selects the partner check in the combo before any assertion runs.
 */
using System.Linq;
using CALLAZA.EFAKTURY.Tests.Lib;
using CALLAZA.EFAKTURY.Ui;
using SAPbouiCOM;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Ui
{
    /// <summary>Okno kontrol (CALLAZA_KONTR) na udajoch firmy pokazenych naschval.</summary>
    public class FormKontrolyTests : IClassFixture<EfakturaDbProstredie>
    {
        private const string c_sForm = "CALLAZA_KONTR";
        private readonly EfakturaDbProstredie _p;

        public FormKontrolyTests(EfakturaDbProstredie a_p)
        {
            _p = a_p;
        }

        private UiKlient m_Otvor()
        {
            UiKlient k = new UiKlient(_p);
            new FormKontroly(k.p_App, k.m_Kontext()) { p_VlastneUdalosti = true, p_VlastnikKontextu = true }.m_Otvor();
            // posledna ulozena kontrola moze byt ina - vyber partnerov ako pouzivatel
            k.p_App.m_VyberVCombe(c_sForm, "CBKONT", "OP");
            return k;
        }

        [Fact]
        public void Kontroly_VypisujuPokazenehoPartneraADanovuSkupinu()
        {
            // A unique code from m_NovyDocEntry lets reruns on the same database add new rows; the
            // empty name and the space inside the tax ID are the two faults expected in the
            // missing-data column.
            string sZly = "CZLU" + EfakturaDbProstredie.m_NovyDocEntry();
            _p.m_Vykonaj("INSERT INTO \"OCRD\" (\"CardCode\", \"CardName\", \"CardType\", \"LicTradNum\", \"GroupNum\", \"PymCode\") VALUES (:p0, '', 'C', 'SK 99', 1, 'PREVOD')", sZly);
            // Modulo 1000000 keeps at most six digits after the prefix, for example 12345678 gives
            // TU345678.
            string sDph = "TU" + (EfakturaDbProstredie.m_NovyDocEntry() % 1000000);
            // An exempt group (rate 0, category E) with no exemption reason, which the tax group
            // check reports.
            _p.m_Vykonaj("INSERT INTO \"OVTG\" (\"Code\", \"Name\", \"Rate\", \"Category\", \"IsEC\", \"Inactive\", \"U_CALLAZA_KAT\") VALUES (:p0, 'Oslobodene', 0, 'O', 'N', 'N', 'E')", sDph);

            UiKlient k = m_Otvor();

            Assert.True(k.p_App.Forms.Item(c_sForm).Visible);
            int i = k.m_Riadok(c_sForm, "GRID", "KódOP", sZly);
            Assert.True(i >= 0, k.p_Stav);
            // Row numbers from m_Riadok index the column arrays, so the severity and missing-data
            // text belong to the same partner.
            Assert.Equal("CHYBA", k.m_Stlpec(c_sForm, "GRID", "Závažnosť")[i]);
            string sCo = k.m_Stlpec(c_sForm, "GRID", "Čo chýba")[i];
            Assert.Contains("názov", sCo);
            Assert.Contains("medzera v identifikátore", sCo);
            // The fixture's valid partner must not appear in the list.
            Assert.Equal(-1, k.m_Riadok(c_sForm, "GRID", "KódOP", EfakturaDbProstredie.c_sPartner));
            Assert.StartsWith("riadkov ", k.m_Text(c_sForm, "LBLVYS"));

            // Switching the combo to DPH reloads the grid and changes the form title.
            k.p_App.m_VyberVCombe(c_sForm, "CBKONT", "DPH");
            Assert.Equal("eFAKTURA - Daňové skupiny", k.p_App.Forms.Item(c_sForm).Title);
            int j = k.m_Riadok(c_sForm, "GRID", "Kód", sDph);
            Assert.True(j >= 0, k.p_Stav);
            Assert.Equal("dôvod oslobodenia", k.m_Stlpec(c_sForm, "GRID", "Čo chýba")[j]);

            k.p_App.Forms.Item(c_sForm).Close();
        }

        [Fact]
        public void Dvojklik_PrvyRiadokPartnerovUkazeJehoAdresy()
        {
            // Guarantees the partner check has at least one row to double-click.
            _p.m_Vykonaj("INSERT INTO \"OCRD\" (\"CardCode\", \"CardName\", \"CardType\", \"LicTradNum\", \"GroupNum\", \"PymCode\") VALUES (:p0, '', 'C', '', 1, 'PREVOD')",
                "CZLV" + EfakturaDbProstredie.m_NovyDocEntry());
            UiKlient k = m_Otvor();
            string sPrvy = k.m_Stlpec(c_sForm, "GRID", "KódOP").First();

            // Double-clicking row 0 switches the combo to the partner address check, OPA, filtered
            // to that partner, whose code LBL3 shows.
            k.p_App.m_DvojklikPolozky(c_sForm, "GRID", 0, "KódOP");

            Assert.Equal("OPA", ((ComboBox)k.p_App.Forms.Item(c_sForm).Items.Item("CBKONT").Specific).Selected.Value);
            Assert.Equal("eFAKTURA - Adresy partnerov", k.p_App.Forms.Item(c_sForm).Title);
            Assert.Contains("Partner: " + sPrvy, k.m_Text(c_sForm, "LBL3"));
            k.p_App.Forms.Item(c_sForm).Close();
        }
    }
}
