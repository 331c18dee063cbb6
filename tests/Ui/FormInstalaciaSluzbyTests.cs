/*
 * Tests the service installation window against the fixture's company database, with the installer
 * stopping at its prerequisites. A wrong SQL password is written into @CALLAZA_FSERV first. The
 * test opens the window, checks the fields taken from company settings, enters a base folder and
 * role, queues answers to both messages and presses install. It then checks the installer's log in
 * the window and that nothing was installed. The password is put back at the end.
 */
using System;
using System.IO;
using System.Linq;
using CALLAZA.EFAKTURY.Tests.Lib;
using CALLAZA.EFAKTURY.Ui;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Ui
{
    /// <summary>
    /// Okno instalacie sluzby (CALLAZA_INSL): spusti instalacku 001 vedla testov (ako vedla doplnku)
    /// s parametrami z nastaveni firmy a ukaze jej log.
    /// </summary>
    public class FormInstalaciaSluzbyTests : IClassFixture<EfakturaDbProstredie>
    {
        private const string c_sForm = "CALLAZA_INSL";
        private readonly EfakturaDbProstredie _p;

        public FormInstalaciaSluzbyTests(EfakturaDbProstredie a_p)
        {
            _p = a_p;
        }

        [Fact]
        public void Instalacia_PredpokladyNesediaANepokracuje_LogInstalackyVOkne()
        {
            UiKlient k = new UiKlient(_p);
            CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext kontext = k.m_Kontext();
            // The window gets this already open connection from the context and reads company
            // settings through it.
            Assert.Equal(System.Data.ConnectionState.Open, kontext.p_Connection.State);
            // SQL konto v nastaveniach so zlym heslom: instalacka skonci na predpokladoch (kod 4)
            _p.m_Vykonaj("UPDATE \"@CALLAZA_FSERV\" SET \"U_CALLAZA_PUSRS\" = 'zle-heslo'");
            string sZaklad = Path.Combine(_p.p_Temp, "sluzba");
            // A snapshot taken before the run, so parameter files left by earlier runs do not fail
            // the check at the end.
            string[] asParametre = Directory.GetFiles(Path.GetTempPath(), "callaza_instsluzby_*.txt");
            new FormInstalaciaSluzby(k.p_App, kontext) { p_VlastneUdalosti = true, p_VlastnikKontextu = true }.m_Otvor();
            Assert.Equal(_p.p_Firma, k.m_Text(c_sForm, "EDFIR"));
            Assert.Equal("callaza", k.m_Text(c_sForm, "EDSQL"));
            k.p_App.m_ZadajHodnotu(c_sForm, "EDZAK", sZaklad);
            k.p_App.m_ZadajHodnotu(c_sForm, "EDROLA", "RECV");
            // p_OdpovedSpravy takes the queued answers in order; without them each message would
            // get its default button.
            k.p_Odpovede.Enqueue(1); // Inštalácia služby - pokračovať
            k.p_Odpovede.Enqueue(2); // Predpoklady nesedia - nepokračovať

            k.p_App.m_StlacPolozku(c_sForm, "BTNINST");

            string sLog = k.m_Text(c_sForm, "EDLOG");
            Assert.True(sLog.Contains("Spúšťam inštaláciu: dFeInstalSluzby.exe"), sLog);
            // log instalacky (jej subor za dnesny den) v okne
            Assert.True(sLog.Contains("služba     dFeFaktura_" + _p.p_Firma + "_RECV"), sLog);
            Assert.True(sLog.Contains("NEPRIPOJILO SA"), sLog);
            Assert.True(sLog.Contains("=== ZASTAVENÉ, PREDPOKLADY NESEDIA - nezmenilo sa nič ==="), sLog);
            Assert.True(sLog.Contains("Zastavené - nič sa nenainštalovalo."), sLog);
            Assert.StartsWith("Predpoklady nesedia", k.p_App.p_Spravy.Last());
            Assert.Equal("Nainštaluj", k.m_Text(c_sForm, "BTNINST"));
            Assert.False(File.Exists(Path.Combine(sZaklad, _p.p_Firma + "_RECV", "dFeFakturaSvc.exe")));
            // subor s heslami po behu nezostal
            Assert.Equal(asParametre, Directory.GetFiles(Path.GetTempPath(), "callaza_instsluzby_*.txt"));
            k.p_App.Forms.Item(c_sForm).Close();
            // Restores the password from CALLAZA_PG_PASSWORD, or 'callaza' when it is unset, for
            // the fixture's other tests.
            _p.m_Vykonaj("UPDATE \"@CALLAZA_FSERV\" SET \"U_CALLAZA_PUSRS\" = :p0", Environment.GetEnvironmentVariable("CALLAZA_PG_PASSWORD") ?? "callaza");
        }
    }
}
