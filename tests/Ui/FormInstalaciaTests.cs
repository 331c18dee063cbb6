/*
 * Tests the installation window CALLAZA_INST, which delivers the postmen into a new shared
 * database and records an operating account in company settings. m_Konta waits on a background
 * task for the FormKonta dialog and fills its text boxes. PrevadzkoveKonto opens the window,
 * enters a fresh database name, queues the confirmation answer and starts m_Konta before pressing
 * BTNAKT, then waits for it. One test checks a successful delivery through PrevadzkoveKonto. The
 * other gives the install account as the operating account and checks the error, the cancel line
 * in the log and the unchanged settings.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Install;
using CALLAZA.EFAKTURY.Tests.Lib;
using CALLAZA.EFAKTURY.Ui;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Ui
{
    /// <summary>
    /// Okno instalacie (CALLAZA_INST): dodavka postarov z Install vedla testov do novej spolocnej
    /// databazy a prevadzkove konto do nastaveni, s kontami zadanymi v okne FormKonta.
    /// </summary>
    public class FormInstalaciaTests : IClassFixture<EfakturaDbProstredie>
    {
        internal const string c_sForm = "CALLAZA_INST";
        private readonly EfakturaDbProstredie _p;

        public FormInstalaciaTests(EfakturaDbProstredie a_p)
        {
            _p = a_p;
        }

        /// <summary>
        /// Each call creates a new UiKlient, so answers queued in one test never reach another.
        /// </summary>
        private UiKlient m_Otvor()
        {
            UiKlient k = new UiKlient(_p);
            new FormInstalacia(k.p_App, k.m_Kontext()) { p_VlastneUdalosti = true, p_VlastnikKontextu = true }.m_Otvor();
            return k;
        }

        /// <summary>V okne kont vyplni instalacne konto (pouzivatel databazy) a prevadzkove konto, potom Pokracovat.</summary>
        internal static Task m_Konta(string a_sPrevadzkove, string a_sHeslo, Action<Form> a_poVyplneni)
        {
            // Returns without blocking. The caller must start it before pressing the button that
            // shows the dialog, then wait on it with Dialog.m_Pockaj. The callback runs on the
            // dialog's own thread.
            return Dialog.m_Odpovedz<Form>(f =>
            {
                // Index 0, the server, keeps the value the dialog shows.
                TextBox[] at = Dialog.m_Ovladace<TextBox>(f).ToArray(); // server, meno, heslo, prevadzkove meno, heslo
                at[1].Text = Environment.GetEnvironmentVariable("CALLAZA_PG_USER") ?? "callaza";
                at[2].Text = Environment.GetEnvironmentVariable("CALLAZA_PG_PASSWORD") ?? "callaza";
                at[3].Text = a_sPrevadzkove;
                at[4].Text = a_sHeslo;
                Dialog.m_Stlac(f, "Pokračovať");
                // Runs after the click, so it can read what the dialog shows after Pokračovať,
                // such as an error label. Pass an empty action when nothing needs reading.
                a_poVyplneni(f);
            }, 60, "FormKonta"); // the accounts dialog (internal to the UI library), not a window left by another test
        }

        [Fact]
        public void Aktualizuj_DodavkaDoNovejSpolocnejDatabazy()
        {
            // The callback runs before BTNAKT is pressed, while the new database does not yet
            // exist.
            using (PrevadzkoveKonto pk = new PrevadzkoveKonto(_p, k =>
            {
                Assert.StartsWith("verzia ", k.m_Text(c_sForm, "V_DODN"));
                Assert.Equal("databáza neexistuje", k.m_Text(c_sForm, "V_STRI"));
            }))
            {
                // The log is read once, after the constructor has waited for the accounts dialog
                // to finish.
                string sDb = pk.p_Db, sKonto = pk.p_Konto, sLog = pk.p_Klient.m_Text(c_sForm, "EDLOG");
                Assert.True(sLog.Contains(">>> ZAČÍNA - databáza " + sDb + "."), sLog);
                Assert.True(sLog.Contains(">>> HOTOVO. Poštári: 158 záznamov do spoločnej databázy " + sDb + "."), sLog);
                Assert.True(Convert.ToInt32(_p.m_Skalar("SELECT COUNT(*) FROM \"" + sDb + "\".\"KurierAPIWebServis\"")) > 0);
                Assert.Equal(sDb, _p.m_Skalar("SELECT \"U_CALLAZA_DBN\" FROM \"@CALLAZA_FNAS\""));
                Assert.StartsWith("verzia ", pk.p_Klient.m_Text(c_sForm, "V_DODI"));
                // zabudovane pravidla vo firemnej databaze; prevadzkove konto zalozene, overene prihlasenim, v nastaveniach
                Assert.True(sLog.Contains("Pravidlá do firemnej DB (samostatný krok): zapísaných 3."), sLog);
                // Dispose later deletes every row whose code starts with '-', so these rows do not
                // stay for other tests.
                Assert.Equal(6, Convert.ToInt32(_p.m_Skalar("SELECT COUNT(*) FROM \"@CALLAZA_FPREV\" WHERE \"Code\" LIKE '-%' AND \"U_CALLAZA_SKUP\" = 'PEPPOL_TYP'")));
                Assert.True(sLog.Contains(">>> HOTOVO - " + sKonto + " má práva a je v nastaveniach."), sLog);
                // roly vlastneho konta ERP firmy (citanie a zapis firemnej schemy) ma aj prevadzkove konto
                Assert.True(sLog.Contains("PRIDELENÁ (podľa " + InstalaciaKonta.m_SapRwKonto(_p.p_Firma) + ")"), sLog);
                Assert.Equal(sKonto, _p.m_Skalar("SELECT \"U_CALLAZA_USRS\" FROM \"@CALLAZA_FSERV\""));
                // An empty result means the login worked; a wrong password must return a message
                // instead.
                Assert.Equal("", InstalaciaKonta.m_OverPrihlasenim(_p.p_Kontext.p_SqlServer, sKonto, PrevadzkoveKonto.c_sHeslo, sDb, _p.p_Firma, DbPlatform.Hana));
                Assert.NotEqual("", InstalaciaKonta.m_OverPrihlasenim(_p.p_Kontext.p_SqlServer, sKonto, "Ine", sDb, _p.p_Firma, DbPlatform.Hana));
            }
        }

        [Fact]
        public void Aktualizuj_PrevadzkoveKontoRovnakeAkoInstalacne_NicSaNezapise()
        {
            // A unique number makes sure the database does not exist yet.
            string sDb = "DF_UJ" + EfakturaDbProstredie.m_NovyDocEntry();
            UiKlient k = m_Otvor();
            k.p_App.m_ZadajHodnotu(c_sForm, "EDDB", sDb);
            string sChyba = null;
            // 'callaza' is also what m_Konta writes as the install user when CALLAZA_PG_USER is
            // unset, so both accounts match.
            Task konta = m_Konta("callaza", "callaza", f =>
            {
                // The last label in the dialog holds the validation message. It is read before
                // Zruš closes the dialog.
                sChyba = Dialog.m_Ovladace<Label>(f).Last().Text;
                Dialog.m_Stlac(f, "Zruš");
            });

            k.p_App.m_StlacPolozku(c_sForm, "BTNAKT");

            // Waiting makes sure sChyba is set before the asserts. The task rethrows any error
            // raised in the callback.
            Dialog.m_Pockaj(konta);
            Assert.Equal("Prevádzkové konto nemá byť to isté, ktorým sa inštaluje - to má práva zakladať databázy.", sChyba);
            string sLog = k.m_Text(c_sForm, "EDLOG");
            Assert.Contains(">>> ZRUŠENÉ - nič sa nezapísalo.", sLog);
            Assert.Contains(sChyba, sLog);
            // The settings still name DF_Common, so the cancelled run wrote nothing.
            Assert.Equal("DF_Common", _p.m_Skalar("SELECT \"U_CALLAZA_DBN\" FROM \"@CALLAZA_FNAS\""));
            Assert.Equal("Aktualizuj", k.m_Text(c_sForm, "BTNAKT"));
            k.p_App.Forms.Item(c_sForm).Close();
        }
    }

    /// <summary>
    /// Inicializacia ePostarov v okne CALLAZA_INST: dodavka do novej spolocnej databazy a nove prevadzkove konto
    /// (okno kont vyplnene ako v FormInstalaciaTests), ktore potom nastavenia firmy menuju. Okno ostane otvorene;
    /// Dispose vrati nastavenia a zmaze databazu aj konto.
    /// </summary>
    public sealed class PrevadzkoveKonto : IDisposable
    {
        public const string c_sHeslo = "Prevadzka1";
        /// <summary>
        /// Both names come from m_NovyDocEntry when the object is built, so each instance gets its
        /// own schema and role.
        /// </summary>
        public readonly string p_Db = "DF_UI" + EfakturaDbProstredie.m_NovyDocEntry();
        public readonly string p_Konto = "efprev" + EfakturaDbProstredie.m_NovyDocEntry();
        public readonly UiKlient p_Klient;
        private readonly EfakturaDbProstredie _p;
        /// <summary>
        /// Saved before the run so Dispose can write the previous account settings back.
        /// </summary>
        private readonly object _oUsrs, _oPusrs;

        public PrevadzkoveKonto(EfakturaDbProstredie a_p, Action<UiKlient> a_predAktualizaciou = null)
        {
            _p = a_p;
            _oUsrs = a_p.m_Skalar("SELECT \"U_CALLAZA_USRS\" FROM \"@CALLAZA_FSERV\"");
            _oPusrs = a_p.m_Skalar("SELECT \"U_CALLAZA_PUSRS\" FROM \"@CALLAZA_FSERV\"");
            p_Klient = new UiKlient(a_p);
            try
            {
                new FormInstalacia(p_Klient.p_App, p_Klient.m_Kontext()) { p_VlastneUdalosti = true, p_VlastnikKontextu = true }.m_Otvor();
                p_Klient.p_App.m_ZadajHodnotu(FormInstalaciaTests.c_sForm, "EDDB", p_Db);
                if (a_predAktualizaciou != null) a_predAktualizaciou(p_Klient);
                // Only one answer is queued: the confirmation before the accounts dialog. Later
                // messages get their defaults.
                p_Klient.p_Odpovede.Enqueue(1); // Aktualizácia ePoštárov - pokračovať
                Task konta = FormInstalaciaTests.m_Konta(p_Konto, c_sHeslo, f => { });
                p_Klient.p_App.m_StlacPolozku(FormInstalaciaTests.c_sForm, "BTNAKT");
                Dialog.m_Pockaj(konta);
            }
            catch
            {
                // Dispose is called here because a using block does not dispose an object whose
                // constructor threw. It undoes partial work before the exception is rethrown.
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            // Closes the window only if one is still open, since the window stays open after
            // construction so tests can read its log.
            if (p_Klient.p_App.Forms.Count > 0) p_Klient.p_App.Forms.Item(FormInstalaciaTests.c_sForm).Close();
            // DF_Common is the value the other test in this file expects when nothing was written.
            _p.m_Vykonaj("UPDATE \"@CALLAZA_FNAS\" SET \"U_CALLAZA_DBN\" = 'DF_Common'");
            _p.m_Vykonaj("UPDATE \"@CALLAZA_FSERV\" SET \"U_CALLAZA_USRS\" = :p0, \"U_CALLAZA_PUSRS\" = :p1", _oUsrs, _oPusrs);
            _p.m_Vykonaj("DELETE FROM \"@CALLAZA_FPREV\" WHERE \"Code\" LIKE '-%'");
            // Errors are ignored so cleanup goes on when delivery failed before the schema was
            // created.
            try { _p.m_Vykonaj("DROP SCHEMA \"" + p_Db + "\" CASCADE"); } catch (Exception) { }
            // rola PostgreSQL plati pre cely klaster: zmaze sa aj s pravami v tejto databaze
            try { _p.m_Vykonaj("GRANT " + p_Konto + " TO CURRENT_USER; DROP OWNED BY " + p_Konto + "; DROP ROLE " + p_Konto); } catch (Exception) { }
        }
    }
}
