/*
 * Runs REST tests against one service process that all tests in the class share. SvcRestProstredie
 * builds that fixture from the access point and company database fixtures: it switches the service
 * to manual mode, seeds target objects and a supplier, then starts the process with remote REST
 * and a token and waits until GET stav answers. SvcRestTesty calls paths under /dfe/ with that
 * token and checks HTTP codes, JSON fields and the rows the service writes.
 */
using System;
using System.Linq;
using CALLAZA.EFAKTURY.Tests.Kurier;
using CALLAZA.EFAKTURY.Tests.Lib;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Svc
{
    /// <summary>
    /// Jedna sluzba s REST rozhranim aj zvonku (RestVzdialene, RestToken) v rucnom rezime
    /// (@CALLAZA_FSERV.U_CALLAZA_RS = N, beh casovaca nerobi nic), nad firmou z EfakturaDbProstredie,
    /// dodavkou postarov a stand-in pristupoveho bodu; cielove objekty v @CALLAZA_FPREV a dodavatel v OCRD.
    /// </summary>
    public sealed class SvcRestProstredie : IDisposable
    {
        /// <summary>
        /// Written into the service's RestToken setting and sent as X-DFE-Token with every request
        /// made through m_Rest.
        /// </summary>
        public const string c_sToken = "tajny-token-testu";

        public readonly KurierProstredie p_Ap;
        public readonly EfakturaDbProstredie p_Db;
        public readonly SvcProces p_Svc;

        public SvcRestProstredie()
        {
            p_Ap = new KurierProstredie();
            p_Db = new EfakturaDbProstredie();
            // The service mode is written before the process is started below.
            SvcData.m_NastavSluzbu(p_Db, "N");
            // Delete-then-insert makes the seed repeatable on a database left by earlier runs;
            // only 9001 is active, which CieloveObjekty_LenAktivneZFprev relies on.
            p_Db.m_Vykonaj("DELETE FROM \"@CALLAZA_FPREV\" WHERE \"U_CALLAZA_SKUP\" = 'PEPPOL_OBJ'");
            p_Db.m_Vykonaj("INSERT INTO \"@CALLAZA_FPREV\" (\"Code\", \"Name\", \"U_CALLAZA_SKUP\", \"U_CALLAZA_CIEL\", \"U_CALLAZA_POPIS\", \"U_CALLAZA_AKT\")"
                + " VALUES ('9001', '9001', 'PEPPOL_OBJ', '18', 'Dosla faktura', 'Y'), ('9002', '9002', 'PEPPOL_OBJ', '22', 'Objednavka', 'N')");
            // A supplier card with the ID number from SvcData; the dohladaj test expects it as the
            // first candidate for a received message.
            p_Db.m_Vykonaj("DELETE FROM \"OCRD\" WHERE \"CardCode\" = :p0", SvcData.c_sDodavatel);
            p_Db.m_Vykonaj("INSERT INTO \"OCRD\" (\"CardCode\", \"CardName\", \"CardType\", \"AddID\", \"Country\") VALUES (:p0, 'Svc dodavatel s.r.o.', 'S', :p1, 'SK')",
                SvcData.c_sDodavatel, SvcData.c_sIcoDodavatela);

            // Empty role, remote REST switched on and the token; Stav_FirmaARola expects the role
            // to read back as empty.
            p_Svc = new SvcProces("", "RestVzdialene", "true", "RestToken", c_sToken);
            JObject o;
            // Polls for up to 60 seconds; connection errors while the service starts count as not
            // ready, and the whole service log is attached to the failure.
            if (!p_Svc.m_Cakaj(delegate { try { return p_Svc.m_Rest("GET", "stav", c_sToken, out o) == 200; } catch (System.Net.WebException) { return false; } }, 60))
                throw new InvalidOperationException("REST sluzby neodpoveda:" + Environment.NewLine + p_Svc.m_Log());
        }

        public int m_Rest(string a_sMetoda, string a_sCesta, out JObject a_telo)
        {
            return p_Svc.m_Rest(a_sMetoda, a_sCesta, c_sToken, out a_telo);
        }

        public void Dispose()
        {
            p_Svc.Dispose();
            p_Db.Dispose();
            p_Ap.Dispose();
        }
    }

    public class SvcRestTesty : IClassFixture<SvcRestProstredie>
    {
        private readonly SvcRestProstredie _r;

        public SvcRestTesty(SvcRestProstredie a_r)
        {
            _r = a_r;
        }

        /// <summary>Sprava prijata cez POST posta/nacitaj; vrati jej Code.</summary>
        private string m_Prijmi()
        {
            // Puts an invoice into the access point mailbox, loads the mail over REST, and looks
            // up the received row by that invoice number.
            string sCislo = SvcData.m_DoSchranky(_r.p_Ap, "RE");
            JObject o;
            // posta/nacitaj must report success and at least one loaded message before the row is
            // looked up.
            Assert.Equal(200, _r.m_Rest("POST", "posta/nacitaj", out o));
            Assert.True((bool)o["p_OK"], o.ToString());
            Assert.True((int)o["p_PocetSprav"] >= 1, o.ToString());
            string sCode = SvcData.m_Prijata(_r.p_Db, sCislo);
            Assert.NotNull(sCode);
            return sCode;
        }

        [Fact]
        public void Stav_FirmaARola()
        {
            JObject o;
            Assert.Equal(200, _r.m_Rest("GET", "stav", out o));
            Assert.True((bool)o["p_OK"]);
            Assert.Equal(_r.p_Db.p_Firma, (string)o["p_Firma"]);
            Assert.Equal("", (string)o["p_Rola"]);
            // An empty path is answered with the same company data as stav.
            Assert.Equal(200, _r.m_Rest("GET", "", out o));
            Assert.Equal(_r.p_Db.p_Firma, (string)o["p_Firma"]);
        }

        [Fact]
        public void CieloveObjekty_LenAktivneZFprev()
        {
            JObject o;
            Assert.Equal(200, _r.m_Rest("GET", "cieloveobjekty", out o));
            // Row 9002 is inactive, so only one pair of target code and description remains.
            Assert.Equal("[[\"18\",\"Dosla faktura\"]]", o["p_Objekty"].ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void Doklad_ValidujOdosliStav()
        {
            int iEntry = _r.p_Db.m_Faktura(2);
            string sDoklad = "doklad/13/" + iEntry + "/";
            JObject o;

            // validuj accepts only POST; a GET is answered with 405.
            Assert.Equal(405, _r.m_Rest("GET", sDoklad + "validuj", out o));
            Assert.Equal(200, _r.m_Rest("POST", sDoklad + "validuj", out o));
            Assert.True((bool)o["p_Platny"], o.ToString());

            // Sent through postman SFT; the stav call afterwards reports the delivery state for
            // it.
            Assert.Equal(200, _r.m_Rest("POST", sDoklad + "odosli?postar=SFT", out o));
            Assert.True((bool)o["p_Odoslane"], o.ToString());

            Assert.Equal(200, _r.m_Rest("GET", sDoklad + "stav", out o));
            Assert.True((bool)o["p_OK"], o.ToString());
            Assert.Equal("DELIVERED", (string)o["p_StavPostara"]);

            // A non-numeric document entry is rejected with 400.
            Assert.Equal(400, _r.m_Rest("GET", "doklad/13/x1/stav", out o));
        }

        [Fact]
        public void Posta_NacitajAPrehladDokladov()
        {
            JObject o;
            Assert.Equal(405, _r.m_Rest("GET", "posta/nacitaj", out o));
            string sCode = m_Prijmi();

            string sDnes = DateTime.Today.ToString("yyyy-MM-dd");
            // Lists only today's documents, so the message received above must appear; its XML
            // column is expected to show the supplier's name.
            Assert.Equal(200, _r.m_Rest("GET", "doklady?od=" + sDnes + "&do=" + sDnes, out o));
            Assert.Equal(sDnes, (string)o["p_Od"]);
            JToken riadok = o["p_Doklady"].FirstOrDefault(t => (string)t["Code"] == sCode);
            Assert.NotNull(riadok);
            Assert.Equal("Svc dodavatel s.r.o.", (string)riadok["Správa XML"]);
        }

        [Fact]
        public void Kontroly_VsetkyAJedna()
        {
            JObject o;
            Assert.Equal(200, _r.m_Rest("GET", "kontroly", out o));
            Assert.True((bool)o["p_OK"], o.ToString());
            // The check names are compared in their fixed order, so adding or reordering a check
            // changes this list.
            Assert.Equal(new[] { "partneri", "naseudaje", "danoveskupiny", "objemy", "sluzby", "pokusy", "nagenerovanie", "naodoslanie", "nazistenistavu" },
                o["p_Kontroly"].Select(t => (string)t["p_Meno"]).ToArray());

            Assert.Equal(200, _r.m_Rest("GET", "kontroly/sluzby", out o));
            Assert.Equal("sluzby", (string)o["p_Kontroly"].Single()["p_Meno"]);

            // An unknown check name still answers 200, but with p_OK false.
            Assert.Equal(200, _r.m_Rest("GET", "kontroly/nieco", out o));
            Assert.False((bool)o["p_OK"]);
        }

        [Fact]
        public void Kontroly_PartnerBezDicJeChyba()
        {
            // A customer card without a tax ID; deleting it first lets the test run again without
            // a duplicate key.
            _r.p_Db.m_Vykonaj("DELETE FROM \"OCRD\" WHERE \"CardCode\" = 'CTESTBEZDIC'");
            _r.p_Db.m_Vykonaj("INSERT INTO \"OCRD\" (\"CardCode\", \"CardName\", \"CardType\", \"Country\") VALUES ('CTESTBEZDIC', 'Bez DIC s.r.o.', 'C', 'SK')");
            JObject o;
            Assert.Equal(200, _r.m_Rest("GET", "kontroly/partneri", out o));
            // State E with at least one error, since other cards in the database may add more.
            Assert.Equal("E", (string)o["p_Stav"]);
            Assert.True((int)o["p_Chyby"] >= 1, o.ToString());
        }

        [Fact]
        public void Log_KnizniceVProcese()
        {
            // Multiline pattern: some line in the log starts with indentation followed by
            // dFeFaktura and whitespace.
            Assert.Matches(@"(?m)^\s+dFeFaktura\s", _r.p_Svc.m_Log());
        }

        [Fact]
        public void Dodavatel_DohladajATypDokladu()
        {
            string sCode = m_Prijmi();
            JObject o;

            Assert.Equal(405, _r.m_Rest("GET", "dodavatel/" + sCode + "/dohladaj", out o));
            // zapisat=1 also stores the first candidate in the message row, as the U_CALLAZA_CARD
            // check below confirms.
            Assert.Equal(200, _r.m_Rest("POST", "dodavatel/" + sCode + "/dohladaj?zapisat=1", out o));
            Assert.True((bool)o["p_OK"], o.ToString());
            Assert.Equal(SvcData.c_sDodavatel, (string)o["p_Kandidati"][0][0]);
            Assert.Equal(SvcData.c_sDodavatel, (string)_r.p_Db.m_Skalar("SELECT \"U_CALLAZA_CARD\" FROM \"@CALLAZA_FXMLIO\" WHERE \"Code\" = :p0", sCode));

            // Without objtype the request is rejected with 400; with it, the type is stored in
            // U_CALLAZA_OBJTYP.
            Assert.Equal(400, _r.m_Rest("POST", "dodavatel/" + sCode + "/typdokladu", out o));
            Assert.Equal(200, _r.m_Rest("POST", "dodavatel/" + sCode + "/typdokladu?objtype=22", out o));
            Assert.True((bool)o["p_OK"], o.ToString());
            Assert.Equal("22", (string)_r.p_Db.m_Skalar("SELECT \"U_CALLAZA_OBJTYP\" FROM \"@CALLAZA_FXMLIO\" WHERE \"Code\" = :p0", sCode));
        }

        [Fact]
        public void Chyby_NeznamaCestaAZlyToken()
        {
            JObject o;
            Assert.Equal(404, _r.m_Rest("GET", "nieco/ine", out o));
            Assert.False((bool)o["p_OK"]);
            Assert.Contains("Neznama cesta", (string)o["p_Chyba"]);

            // A wrong or missing token is refused with 403, and the body still carries p_OK false.
            Assert.Equal(403, _r.p_Svc.m_Rest("GET", "stav", "zly-token", out o));
            Assert.Equal(403, _r.p_Svc.m_Rest("GET", "stav", null, out o));
            Assert.False((bool)o["p_OK"]);
        }
    }
}
