using System;
using System.Collections.Generic;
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
            // 1. zdroje: verzie z CALLAZA_Addon.xml; 2. struktury firmy vytvorene cez DI API v PostgreSQL
            Assert.Equal("1.0.0", _s.p_Prvy.CALLAZA_p_AddOnVersion);
            Assert.True(_s.p_Prvy.CALLAZA_p_CompanyTestOK);
            Assert.Equal("13", SpustenySegment.m_Hodnota(_s.p_Company, "SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = '"
                + _f.p_Firma + "' AND table_name LIKE '@CALLAZA\\_F%' OR table_schema = '" + _f.p_Firma + "' AND table_name = '@CALLAZA_XXNAS'"));
            Assert.Equal("U_CALLAZA_ENDP", SpustenySegment.m_Hodnota(_s.p_Company, "SELECT column_name FROM information_schema.columns WHERE table_schema = '"
                + _f.p_Firma + "' AND table_name = 'OCRD' AND column_name = 'U_CALLAZA_ENDP'"));
            // bez zaznamu verzie segment nie je aktivny: ziadne menu ani udalosti
            Assert.False(_s.p_Prvy.CALLAZA_p_AddOnActive);
            Assert.Equal(new List<string> { "Start segment", "TestCompany", "Start segment" }, _s.m_Log());

            // po aktualizacii: 3. licencia odmietnuta -> demo, 4. nastavenia, 5. menu zo suboru, 6. udalosti, 7. hacik
            CALLAZA_AddOn seg = _s.p_Segment;
            Assert.True(seg.CALLAZA_p_AddOnActive);
            Assert.False(seg.CALLAZA_m_VerifyLicences());
            Assert.True(CALLAZA_DEMO.CALLAZA_p_UseDemo);
            Assert.Equal("SFT", seg.CALLAZA_p_PostarPreOdoslanie);
            Assert.Equal("A", seg.CALLAZA_p_RezimSpracovania);
            Assert.Equal("Nastavenia eFaktúr", _s.p_App.Menus.Item("CALLAZA_EF_NastaveniaS").String);
            Assert.IsType<CALLAZA_SAPFORM>(seg.CALLAZA_p_Form);
            SAPbouiCOM.Form faktura = _s.p_App.m_OtvorFormular("133");
            List<string> ponuka = _s.p_App.m_PraveTlacidlo(faktura.UniqueID);
            Assert.Equal(new[] { "CALLAZA_EF_SAPFORM_STAV", "CALLAZA_EF_SAPFORM_ODOS", "CALLAZA_EF_SAPFORM_VXML", "CALLAZA_EF_SAPFORM_GXML" }, ponuka);
        }

        [Fact]
        public void Demo_MenuLenModulySDemom_AkciaBezDemaModuluOdmietnutaSoSpravou()
        {
            CALLAZA_AddOn seg = _s.p_Segment;
            SAPbouiCOM.Menus menu = _s.p_App.Menus;
            // modul s demom Y: v menu s "(demo)"; modul bez dema (EMAP, instalacia sluzby): v menu nie je; bez modulu: bez "(demo)"
            Assert.Equal("Príjem pošty (demo)", menu.Item("CALLAZA_EF_PrijemPosty").String);
            Assert.False(menu.Exists("CALLAZA_EF_Mapper"));
            Assert.False(menu.Exists("CALLAZA_EF_InicializaciaSERVISU"));
            Assert.Equal("Kontrola nastavení", menu.Item("CALLAZA_EF_KontrolaNastaveni").String);

            string sMsg;
            Assert.True(CALLAZA_DEMO.CALLAZA_m_CheckDemo(seg.CALLAZA_p_Menu, seg.CALLAZA_p_Bussiness, out sMsg));
            object oEpost = seg.CALLAZA_p_Moduls["EPOST"];
            seg.CALLAZA_p_Moduls["EPOST"] = "N;N;ePošta";
            try
            {
                // bez dema modulu EPOST akcia z menu neprebehne a povie preco
                int iSpravy = _s.p_App.p_Spravy.Count;
                int iStav = _s.p_App.p_StavovyRiadok.Count;
                _s.p_App.m_KlikniMenu("CALLAZA_EF_PrijemPosty");
                Assert.Equal("Demo verzia: modul EPOST sa bez licencie nedá vyskúšať.", _s.p_App.p_Spravy[iSpravy]);
                Assert.Equal(iStav, _s.p_App.p_StavovyRiadok.Count);

                // za kontrolou (bez overovania licencie) demo nie je a akcia smie bezat
                seg.CALLAZA_p_VerifyLicence = false;
                seg.CALLAZA_m_UseDemoSetting();
                Assert.False(CALLAZA_DEMO.CALLAZA_p_UseDemo);
                Assert.True(CALLAZA_DEMO.CALLAZA_m_CheckDemo(seg.CALLAZA_p_Menu, seg.CALLAZA_p_Bussiness, out sMsg));
            }
            finally
            {
                seg.CALLAZA_p_Moduls["EPOST"] = oEpost;
                seg.CALLAZA_p_VerifyLicence = true;
                seg.CALLAZA_m_UseDemoSetting();
            }
            Assert.True(CALLAZA_DEMO.CALLAZA_p_UseDemo);
        }
    }
}
