using System;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.AddOn
{
    /// <summary>
    /// Firma bez struktur segmentu: nova schema v databaze zo stubs/sql/setup.sh len s tabulkami klienta,
    /// ktore segment cita alebo rozsiruje (OADM kopia, OCRD, OVTG, OINV, INV1 bez poli segmentu, prazdne OFRM a OIDC). Segment sa
    /// v nej spusti ako u hostitela; pred aktualizaciou sa zapisu nastavenia (epostar SFT, rezim A).
    /// </summary>
    public sealed class NovaFirma : IDisposable
    {
        public readonly string p_Firma = "SBODEMO_EFT" + (Environment.TickCount & 0xFFFFF).ToString();
        public readonly SpustenySegment p_Spusteny;
        private readonly SAPbobsCOM.Company _zaklad;

        public NovaFirma()
        {
            _zaklad = SpustenySegment.m_Firma(SpustenySegment.m_Env("CALLAZA_FIRMA_DB", "SBODEMO_SK"));
            string sZdroj = "\"" + _zaklad.CompanyDB + "\"";
            string s = "\"" + p_Firma + "\"";
            SpustenySegment.m_Sql(_zaklad, "CREATE SCHEMA " + s);
            SpustenySegment.m_Sql(_zaklad, "CREATE TABLE " + s + ".\"OADM\" AS SELECT * FROM " + sZdroj + ".\"OADM\"");
            foreach (string sTab in new[] { "OCRD", "OVTG", "OINV", "INV1" })
                SpustenySegment.m_Sql(_zaklad, "CREATE TABLE " + s + ".\"" + sTab + "\" (\"DocEntry\" INTEGER)");
            // tabulky DI API: formaty elektronickych suborov a identifikacne kody (prazdne)
            foreach (string sTab in new[] { "OFRM", "OIDC" })
                SpustenySegment.m_Sql(_zaklad, "CREATE TABLE " + s + ".\"" + sTab + "\" AS SELECT * FROM " + sZdroj + ".\"" + sTab + "\" WHERE 1 = 0");

            p_Spusteny = new SpustenySegment(p_Firma);
            p_Spusteny.m_Spusti(delegate
            {
                SpustenySegment.m_Sql(p_Spusteny.p_Company, "INSERT INTO \"@CALLAZA_FNAS\" (\"Code\", \"Name\", \"U_CALLAZA_IPO\", \"U_CALLAZA_IPP\", \"U_CALLAZA_CRIP\") VALUES ('1', '1', 'SFT', 'SFT', 'N')");
                SpustenySegment.m_Sql(p_Spusteny.p_Company, "INSERT INTO \"@CALLAZA_FSERV\" (\"Code\", \"Name\", \"U_CALLAZA_RS\") VALUES ('1', '1', 'A')");
            });
        }

        public void Dispose()
        {
            p_Spusteny.Dispose();
            SpustenySegment.m_Sql(_zaklad, "DROP SCHEMA \"" + p_Firma + "\" CASCADE");
            _zaklad.Disconnect();
        }
    }

    public class SpustenieTests : IClassFixture<NovaFirma>
    {
        private readonly NovaFirma _f;
        private readonly SpustenySegment _s;

        public SpustenieTests(NovaFirma a_f)
        {
            _f = a_f;
            _s = a_f.p_Spusteny;
        }

        [Fact]
        public void Spustenie_ZdrojeStrukturyDemoNastaveniaMenuUdalostiHacik()
        {
            // 1. zdroje: verzie z CALLAZA_Addon.xml; 2. struktury firmy (aj pole segmentu na tabulke klienta)
            Assert.Equal("1.0.0", _s.p_Prvy.CALLAZA_p_AddOnVersion);
            Assert.True(_s.p_Prvy.CALLAZA_p_CompanyTestOK);
            Assert.Equal("U_CALLAZA_ENDP", SpustenySegment.m_Hodnota(_s.p_Company, "SELECT column_name FROM information_schema.columns WHERE table_schema = '"
                + _f.p_Firma + "' AND table_name = 'OCRD' AND column_name = 'U_CALLAZA_ENDP'"));
            // bez zaznamu verzie segment nie je aktivny: ziadne menu ani udalosti
            Assert.False(_s.p_Prvy.CALLAZA_p_AddOnActive);

            // po aktualizacii: 3. licencia odmietnuta -> demo, 4. nastavenia, 5. menu zo suboru, 6. udalosti, 7. hacik
            CALLAZA_AddOn seg = _s.p_Segment;
            Assert.True(seg.CALLAZA_p_AddOnActive);
            Assert.False(seg.CALLAZA_m_VerifyLicences());
            Assert.True(CALLAZA_DEMO.CALLAZA_p_UseDemo);
            Assert.Equal("SFT", seg.CALLAZA_p_PostarPreOdoslanie);
            Assert.Equal("A", seg.CALLAZA_p_RezimSpracovania);
            Assert.Equal("Nastavenia eFaktúr", _s.p_App.Menus.Item("CALLAZA_EF_NastaveniaS").String);
            Assert.IsType<CALLAZA_SAPFORM>(seg.CALLAZA_p_Form);
        }

        [Fact]
        public void Demo_MenuAPravyKlikBezAkciiModulov_ZaKontrolouCele()
        {
            SAPbouiCOM.Menus menu = _s.p_App.Menus;
            SAPbouiCOM.Form faktura = _s.p_App.m_OtvorFormular("133");
            // licencia odmietnuta: ziadny modul sa v deme skusat neda; v menu su len polozky bez modulu
            foreach (string sModul in new[] { "CALLAZA_EF_PrijemPosty", "CALLAZA_EF_PrehladKomunikacie", "CALLAZA_EF_Mapper", "CALLAZA_EF_InicializaciaPOSTAROV", "CALLAZA_EF_InicializaciaSERVISU" })
                Assert.False(menu.Exists(sModul), sModul);
            Assert.Equal("Kontrola nastavení", menu.Item("CALLAZA_EF_KontrolaNastaveni").String);
            try
            {
                // za kontrolou (vlastnym volanim testu) demo nie je: menu ma aj polozky modulov, pravy klik ponukne akcie
                _s.m_ZaKontrolou();
                Assert.False(CALLAZA_DEMO.CALLAZA_p_UseDemo);
                Assert.Equal("Príjem pošty", menu.Item("CALLAZA_EF_PrijemPosty").String);
                Assert.Equal(new[] { "CALLAZA_EF_SAPFORM_STAV", "CALLAZA_EF_SAPFORM_ODOS", "CALLAZA_EF_SAPFORM_VXML", "CALLAZA_EF_SAPFORM_GXML" }, _s.p_App.m_PraveTlacidlo(faktura.UniqueID));
            }
            finally
            {
                _s.p_Segment.CALLAZA_p_VerifyLicence = true;
                _s.p_Segment.CALLAZA_m_UseDemoSetting();
            }
            Assert.True(CALLAZA_DEMO.CALLAZA_p_UseDemo);
        }
    }
}
